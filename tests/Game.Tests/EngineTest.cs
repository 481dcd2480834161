global using static Example.Scenes.Kit;
using System;
using System.Collections;
using System.IO;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace VeldeFen.Highwater.Tests
{
    /// <summary>
    /// Base of every test: a fresh engine (no objects, time at zero, no scene), empty PlayerPrefs, an empty dialogue
    /// database and no save slots, kept in a folder of this test run. A test fails if the game logged an error or an exception
    /// (the frame loop logs what it catches).
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        static EngineTest()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH",
                Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
        }

        private static readonly TextWriter console = Console.Error;
        private readonly StringWriter errors = new StringWriter();

        protected EngineTest()
        {
            Console.SetError(errors);
            EngineLoop.Reset();
            foreach (string file in Directory.GetFiles(Application.persistentDataPath)) File.Delete(file);
            PlayerPrefs.DeleteAll();
            var db = DialogueManager.databaseManager.DefaultDatabase;
            foreach (IList list in new IList[] { db.actors, db.items, db.variables, db.conversations }) list.Clear();
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            Console.SetError(console);
            Assert.True(errors.ToString() == "", errors.ToString());
        }
    }
}
