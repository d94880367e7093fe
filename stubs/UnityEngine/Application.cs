// Stands in for UnityEngine.Application, Debug (with ILogger), PlayerPrefs and SystemLanguage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Chinese,
        English,
        ChineseSimplified,
        ChineseTraditional,
        Unknown,
    }

    /// <summary>
    /// The player settings come from ProjectSettings.json beside the program; dataPath and
    /// persistentDataPath from KINMAS_DATA_PATH and KINMAS_PERSISTENT_DATA_PATH, read at each call.
    /// </summary>
    public static class Application
    {
        private static JObject settings;

        private static string Setting(string key)
        {
            // If ProjectSettings.json is missing or cannot be parsed, productName, companyName,
            // version and cloudProjectId throw here, and so does persistentDataPath when its
            // variable is unset. In Unity these values are always available.
            settings ??= JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ProjectSettings.json")));
            return (string)settings[key] ?? "";
        }

        public static string productName => Setting("productName");
        public static string companyName => Setting("companyName");
        public static string version => Setting("version");
        public static string cloudProjectId => Setting("cloudProjectId");

        public static string dataPath =>
            Environment.GetEnvironmentVariable("KINMAS_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "KinmasMaster_Data");

        /// <summary>The folder is made when asked for, as Unity makes it.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("KINMAS_PERSISTENT_DATA_PATH")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>From the current culture (which .NET takes from LANG/LC_ALL).</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "zh" when c.Name == "zh":
                        return SystemLanguage.Chinese;
                    case "zh":
                        return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO")
                            ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "en":
                        return SystemLanguage.English;
                    // Any language other than Chinese or English gives Unknown here. Unity's
                    // SystemLanguage has values for many more languages.
                    default:
                        return SystemLanguage.Unknown;
                }
            }
        }

        /// <summary>The frame loop stops: RunFrame returns false from this frame on.</summary>
        public static void Quit()
        {
            PlayerLoop.quitRequested = true;
        }
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    /// <summary>Writes to standard error, as the player writes its log; nothing while logEnabled is false.</summary>
    public static class Debug
    {
        private sealed class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        public static ILogger unityLogger { get; } = new Logger();

        private static void Write(string level, object message)
        {
            if (unityLogger.logEnabled)
            {
                Console.Error.WriteLine(level + message);
            }
        }

        public static void Log(object message) => Write("", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    /// <summary>Kept in the JSON file "prefs" under persistentDataPath; every change is written at once.</summary>
    public static class PlayerPrefs
    {
        private static string loadedFrom;
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "prefs");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out string value) ? value : "";
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }
}
