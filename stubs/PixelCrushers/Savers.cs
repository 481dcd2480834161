// Stand-in for Pixel Crushers save system: Saver and the savers the game uses (DestructibleSaver, MultiActiveSaver, DialogueSystemSaver).
using System;
using UnityEngine;

namespace PixelCrushers
{
    /// <summary>A component whose state goes into saved games: registered with the SaveSystem while enabled.</summary>
    public abstract class Saver : MonoBehaviour
    {
        /// <summary>The key when set; otherwise the GameObject's name, kept from the first use on.</summary>
        public string _internalKeyValue;

        public virtual string key
        {
            get
            {
                if (string.IsNullOrEmpty(_internalKeyValue)) _internalKeyValue = name;
                return _internalKeyValue;
            }
            set => _internalKeyValue = value;
        }

        public virtual void Awake()
        {
        }

        public virtual void Start()
        {
        }

        public virtual void OnEnable()
        {
            SaveSystem.RegisterSaver(this);
        }

        public virtual void OnDisable()
        {
            SaveSystem.UnregisterSaver(this);
        }

        public virtual void OnDestroy()
        {
        }

        public abstract string RecordData();

        public abstract void ApplyData(string s);
    }

    /// <summary>Records that its GameObject was destroyed; a loaded game destroys it again.</summary>
    public class DestructibleSaver : Saver
    {
        [Serializable]
        public class DestructibleData
        {
            public bool destroyed;
            public Vector3 position;
        }

        protected DestructibleData m_data = new DestructibleData();

        public override void OnDestroy()
        {
            m_data.position = transform.position;
            _internalKeyValue = key;
            SaveSystem.OnDestroyed(this, gameObject.scene);
        }

        public virtual void RecordDestruction()
        {
            m_data.destroyed = true;
            SaveSystem.UpdateSaveData(this, SaveSystem.Serialize(m_data));
        }

        public override string RecordData()
        {
            return SaveSystem.Serialize(m_data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize(s, new DestructibleData());
            if (data.destroyed) Destroy(gameObject);
        }
    }

    /// <summary>Records the active states of a set of GameObjects.</summary>
    public class MultiActiveSaver : Saver
    {
        [Serializable]
        public class Data
        {
            public bool[] states;
        }

        public GameObject[] gameObjectsToWatch = new GameObject[0];

        public override void Awake()
        {
        }

        public override string RecordData()
        {
            var data = new Data { states = new bool[gameObjectsToWatch.Length] };
            for (int i = 0; i < gameObjectsToWatch.Length; i++) data.states[i] = gameObjectsToWatch[i] != null && gameObjectsToWatch[i].activeSelf;
            return SaveSystem.Serialize(data);
        }

        public override void ApplyData(string s)
        {
            var data = SaveSystem.Deserialize<Data>(s);
            if (data?.states == null) return;
            for (int i = 0; i < Mathf.Min(data.states.Length, gameObjectsToWatch.Length); i++)
            {
                if (gameObjectsToWatch[i] != null) gameObjectsToWatch[i].SetActive(data.states[i]);
            }
        }
    }
}

namespace PixelCrushers.Wrappers
{
    public class DestructibleSaver : PixelCrushers.DestructibleSaver
    {
    }

    public class MultiActiveSaver : PixelCrushers.MultiActiveSaver
    {
    }
}

namespace PixelCrushers.DialogueSystem
{
    /// <summary>Saves the dialogue variables and quest states, as Lua code that sets them back.</summary>
    public class DialogueSystemSaver : Saver
    {
        public override string RecordData()
        {
            return DialogueLua.GetSaveData();
        }

        public override void ApplyData(string s)
        {
            if (string.IsNullOrEmpty(s)) return;
            DialogueLua.ResetDatabase();
            Lua.Run(s);
        }
    }
}
