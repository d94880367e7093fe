// Stands in for the StandaloneFileBrowser file dialogs (SFB.StandaloneFileBrowser): no dialog is
// shown; the answer is the path that the arguments name.
using System;
using System.IO;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// Answers at once with the full path of directory/defaultName.extension (the extension is
        /// not added twice; an empty directory is the current one).
        /// </summary>
        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            string name = defaultName.EndsWith("." + extension) ? defaultName : defaultName + "." + extension;
            cb(Path.GetFullPath(Path.Combine(directory, name)));
        }
    }
}
