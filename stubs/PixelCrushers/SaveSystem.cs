// Stand-in for Pixel Crushers save system: SaveSystem, SavedGameData, SavedGameDataStorer (slots kept as files under Application.persistentDataPath).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PixelCrushers
{
    [Serializable]
    public class SavedGameData
    {
        [Serializable]
        public class SaveRecord
        {
            public string key;
            public int sceneIndex;
            public string data;
        }

        public string sceneName;
        public List<SaveRecord> records = new List<SaveRecord>();

        public string GetData(string key)
        {
            return records.Find(r => r.key == key)?.data;
        }

        public void SetData(string key, int sceneIndex, string data)
        {
            var record = records.Find(r => r.key == key);
            if (record == null) records.Add(record = new SaveRecord { key = key });
            record.sceneIndex = sceneIndex;
            record.data = data;
        }
    }

    /// <summary>
    /// This is a plain class here. In the Pixel Crushers save system the storer is a MonoBehaviour
    /// component on the Save System GameObject.
    /// </summary>
    public abstract class SavedGameDataStorer
    {
        public abstract bool HasDataInSlot(int slotNumber);
        public abstract void StoreSavedGameData(int slotNumber, SavedGameData savedGameData);
        public abstract SavedGameData RetrieveSavedGameData(int slotNumber);
        public abstract void DeleteSavedGameData(int slotNumber);
    }

    /// <summary>Keeps each slot as a JSON file, so slots outlive the run.</summary>
    public class DiskSavedGameDataStorer : SavedGameDataStorer
    {
        private static string GetSaveGameFilename(int slotNumber)
        {
            return Path.Combine(Application.persistentDataPath, "save_" + slotNumber + ".dat");
        }

        public override bool HasDataInSlot(int slotNumber)
        {
            return File.Exists(GetSaveGameFilename(slotNumber));
        }

        public override void StoreSavedGameData(int slotNumber, SavedGameData savedGameData)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(GetSaveGameFilename(slotNumber), JsonUtility.ToJson(savedGameData));
        }

        public override SavedGameData RetrieveSavedGameData(int slotNumber)
        {
            var filename = GetSaveGameFilename(slotNumber);
            return File.Exists(filename) ? JsonUtility.FromJson<SavedGameData>(File.ReadAllText(filename)) : null;
        }

        public override void DeleteSavedGameData(int slotNumber)
        {
            File.Delete(GetSaveGameFilename(slotNumber));
        }
    }

    /// <summary>Collects the registered savers' data into slots and hands it back to them on load.</summary>
    public class SaveSystem : MonoBehaviour
    {
        private static SaveSystem m_instance;
        private static readonly List<Saver> savers = new List<Saver>();
        private static readonly List<(DestructibleSaver saver, Scene scene)> destroyed = new List<(DestructibleSaver, Scene)>();
        private static string sceneToApply;

        public static SavedGameData currentSavedGameData { get; set; } = new SavedGameData();

        /// <summary>
        /// This stub defaults to the disk storer. The Pixel Crushers save system instead adds a
        /// PlayerPrefs storer when its GameObject has no storer component.
        /// </summary>
        public static SavedGameDataStorer storer { get; set; } = new DiskSavedGameDataStorer();

        public static SaveSystem instance
        {
            get
            {
                if (m_instance == null) m_instance = FindObjectOfType<SaveSystem>();
                return m_instance;
            }
        }

        static SaveSystem()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected virtual void Awake()
        {
            if (m_instance != null && m_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            m_instance = this;
            DontDestroyOnLoad(gameObject);
        }

        protected virtual void Update()
        {
            RecordDestroyedObjects();
        }

        public static string Serialize(object data)
        {
            return JsonUtility.ToJson(data);
        }

        /// <summary>Reads s into existing when given (so missing fields keep their values), else into a new T; an empty s gives existing.</summary>
        public static T Deserialize<T>(string s, T existing = default)
        {
            if (string.IsNullOrEmpty(s)) return existing;
            if (existing == null) return JsonUtility.FromJson<T>(s);
            JsonUtility.FromJsonOverwrite(s, existing);
            return existing;
        }

        public static void RegisterSaver(Saver saver)
        {
            if (!savers.Contains(saver)) savers.Add(saver);
        }

        public static void UnregisterSaver(Saver saver)
        {
            savers.Remove(saver);
        }

        public static void UpdateSaveData(Saver saver, string data)
        {
            currentSavedGameData.SetData(saver.key, SceneManager.GetActiveScene().buildIndex, data);
        }

        public static SavedGameData RecordSavedGameData()
        {
            RecordDestroyedObjects();
            currentSavedGameData.sceneName = SceneManager.GetActiveScene().name;
            foreach (var saver in savers.ToArray())
            {
                if (saver != null) UpdateSaveData(saver, saver.RecordData());
            }
            return currentSavedGameData;
        }

        public static void ApplySavedGameData()
        {
            foreach (var saver in savers.ToArray())
            {
                var data = saver != null ? currentSavedGameData.GetData(saver.key) : null;
                if (data != null) saver.ApplyData(data);
            }
        }

        public static void SaveToSlot(int slotNumber)
        {
            storer.StoreSavedGameData(slotNumber, RecordSavedGameData());
        }

        /// <summary>Makes the slot's data current, loads its scene and, once the scene's objects have started, applies the data to every saver.</summary>
        public static void LoadFromSlot(int slotNumber)
        {
            var data = storer.RetrieveSavedGameData(slotNumber);
            if (data == null)
            {
                Debug.LogWarning("Save System: No saved game in slot " + slotNumber + ".");
                return;
            }
            destroyed.Clear();
            currentSavedGameData = data;
            if (string.IsNullOrEmpty(data.sceneName))
            {
                ApplySavedGameData();
                return;
            }
            sceneToApply = data.sceneName;
            SceneManager.LoadScene(data.sceneName);
        }

        public static bool HasSavedGameInSlot(int slotNumber)
        {
            return storer.HasDataInSlot(slotNumber);
        }

        /// <summary>Forgets the current game's data and sets the dialogue variables and quests back to their initial values.</summary>
        public static void ResetGameState()
        {
            destroyed.Clear();
            currentSavedGameData = new SavedGameData();
            DialogueManager.ResetDatabase();
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneToApply == null || scene.name != sceneToApply) return;
            sceneToApply = null;
            if (instance != null) instance.StartCoroutine(ApplyAfterStart());
            else ApplySavedGameData();
        }

        private static IEnumerator ApplyAfterStart()
        {
            yield return null;
            ApplySavedGameData();
        }

        /// <summary>A destroyed saver's destruction is recorded a frame later, unless its scene was unloaded meanwhile.</summary>
        internal static void OnDestroyed(DestructibleSaver saver, Scene scene)
        {
            destroyed.Add((saver, scene));
        }

        private static void RecordDestroyedObjects()
        {
            var pending = destroyed.ToArray();
            destroyed.Clear();
            foreach (var (saver, scene) in pending)
            {
                if (scene.isLoaded) saver.RecordDestruction();
            }
        }
    }
}
