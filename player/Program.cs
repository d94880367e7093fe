using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start of the program. In Unity the engine loads the first scene, Login, whose GameManager
/// survives every scene change, and then runs the frame loop. There are no scene files here, so
/// this plays the engine's part and no more.
/// </summary>
public static class Player
{
    /// <summary>
    /// Loads the first scene and creates its GameManager, whose Awake starts the app.
    /// </summary>
    public static GameManager Start()
    {
        AsyncOperation load = SceneManager.LoadSceneAsync(GameManager.Scene_Login);
        while (!load.isDone)
        {
            PlayerLoop.RunFrame();
        }
        return new GameObject("GameManager").AddComponent<GameManager>();
    }

    public static void Main()
    {
        Start();
        // The app switches its own logging off, so the player says once that it is up.
        Console.WriteLine($"{Application.productName} {Application.version} is up; data folder {Application.dataPath}");
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            PlayerLoop.Post(() => GameManager.Instance.QuitGame());
        };
        while (PlayerLoop.RunFrame())
        {
            Thread.Sleep(16);
        }
    }
}
