using System;
using System.IO;
using UnityEngine;

namespace VeldeFen.Highwater.Tests
{
    /// <summary>
    /// Base of every test: a fresh engine (no objects, time at zero, no scene), empty PlayerPrefs
    /// and no save slots, kept in a folder of this test run.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        static EngineTest()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH",
                Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
        }

        protected EngineTest()
        {
            EngineLoop.Reset();
            foreach (string file in Directory.GetFiles(Application.persistentDataPath)) File.Delete(file);
            PlayerPrefs.DeleteAll();
        }

        public virtual void Dispose() => EngineLoop.Reset();
    }
}
