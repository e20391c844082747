// Stands in for the Unity engine's Application, PlayerPrefs, Resources, Screen and SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>The folder named by GAME_DATA_PATH, else a folder under the system's temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The game's resources folder, GAME_RESOURCES_PATH, else "Resources" beside the program.</summary>
        public static string resourcesPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Resources") : path;
            }
        }

        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.quanotro.thisgame";
        /// <summary>
        /// Settable here and Android unless changed, unlike Unity, where platform is read-only and
        /// reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// Always true here, while in Unity it is false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only prints the link, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        /// <summary>
        /// Only prints, where Unity closes the player.
        /// </summary>
        public static void Quit() { Console.WriteLine("Application.Quit"); }

        internal static void Report(string text, LogType type)
        {
            if (logMessageReceived != null) logMessageReceived(text, "", type);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        Dutch = 9,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Swedish = 35,
        Turkish = 37,
        Unknown = 42
    }

    /// <summary>Kept as one JSON file in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, JsonElement> Load()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }

        private static void Set(string key, object value)
        {
            Dictionary<string, JsonElement> all = Load();
            all[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }

        public static bool HasKey(string key) { return Load().ContainsKey(key); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }

        public static string GetString(string key, string defaultValue = "")
        {
            return Load().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Load().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Load().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }

        public static void DeleteKey(string key)
        {
            Dictionary<string, JsonElement> all = Load();
            all.Remove(key);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }

        /// <summary>
        /// Does nothing here because each set or delete already rewrites the whole file, while
        /// Unity keeps changes in memory until Save or quit.
        /// </summary>
        public static void Save() { }
    }

    public static class Resources
    {
        /// <summary>
        /// A ".asset" file is a ScriptableObject of the type its name gives, its fields in JSON; other
        /// files load as TextAsset, or as a blank asset of the asked type (missing art).
        /// </summary>
        public static Object Load(string path, Type type)
        {
            string folder = Path.GetDirectoryName(Path.Combine(Application.resourcesPath, path));
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(folder)) return null;
            foreach (string file in Directory.GetFiles(folder, stem + ".*"))
            {
                Object asset;
                if (file.EndsWith(".asset", StringComparison.Ordinal))
                {
                    Type assetType = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                        .FirstOrDefault(t => t.Name == stem && typeof(ScriptableObject).IsAssignableFrom(t));
                    asset = assetType == null ? null : (Object)JsonUtility.FromJson(File.ReadAllText(file), assetType);
                }
                else if (type.IsAssignableFrom(typeof(TextAsset)))
                {
                    asset = new TextAsset(File.ReadAllText(file));
                }
                else
                {
                    asset = (Object)Activator.CreateInstance(type, true);
                }
                if (asset != null && type.IsInstanceOfType(asset))
                {
                    asset.name = stem;
                    return asset;
                }
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable and fixed at these sizes here, unlike Unity, where width and height are
        /// read-only and give the real screen.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 320f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        /// <summary>
        /// Gives the machine name, the same as deviceModel, where Unity gives an identifier for the
        /// device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
    }
}
