// Stand-in for UnityEngine (Unity engine core): Application, and the PlayerPrefs it keeps in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Application and a PlayerPrefs kept as a JSON file under persistentDataPath; every Set,
    /// DeleteKey and DeleteAll rewrites that file at once, whereas Unity writes preferences on Save
    /// or at quit.
    /// </summary>
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        private static string persistent;

        /// <summary>
        /// Fixed at false, where Unity gives true in the editor.
        /// </summary>
        public static bool isEditor => false;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");

        public static string persistentDataPath
        {
            get
            {
                if (persistent == null)
                {
                    persistent = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(persistent))
                    {
                        var home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        persistent = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, "UnityStandIn");
                    }
                    Directory.CreateDirectory(persistent);
                }
                return persistent;
            }
        }

        /// <summary>
        /// Sends OnApplicationQuit and saves preferences but, unlike a Unity player, leaves the
        /// process running.
        /// </summary>
        public static void Quit()
        {
            foreach (var b in EngineLoop.behaviours.ToArray())
            {
                if (!b.isDestroyed) EngineLoop.CallMessage(b, "OnApplicationQuit");
            }
            PlayerPrefs.Save();
        }
    }

    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Store Data
        {
            get
            {
                if (store == null)
                {
                    try
                    {
                        store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null;
                    }
                    catch (JsonException)
                    {
                        store = null;
                    }
                    store ??= new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Data.ints[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Remove(key);
            Data.floats[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.strings[key] = value ?? "";
            Save();
        }

        public static void DeleteKey(string key)
        {
            Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            store = new Store();
            Save();
        }

        public static void Save()
        {
            if (store != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(store));
        }

        private static void Remove(string key)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }
    }
}
