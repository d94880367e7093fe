// Stands in for UnityEngine.SceneManagement. There are no scene files: a load changes the active
// scene's name and destroys every object not kept by DontDestroyOnLoad.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string activeSceneName = "";

        public static Scene GetActiveScene()
        {
            return new Scene { name = activeSceneName };
        }

        /// <summary>The load happens at the end of the next frame; isDone is true from then on.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            PlayerLoop.FinishLater(() =>
            {
                foreach (GameObject root in PlayerLoop.roots.ToArray())
                {
                    if (!root.dontDestroyOnLoad)
                    {
                        PlayerLoop.DestroyNow(root);
                    }
                }
                activeSceneName = sceneName;
                operation.Finish();
            });
            return operation;
        }
    }
}
