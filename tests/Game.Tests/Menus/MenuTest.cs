using System.Collections.Generic;
using Example;
using Example.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using Xunit;

namespace VeldeFen.Highwater.Tests.Menus
{
    /// <summary>
    /// Runs the game as the start does: the start's scenes registered, the splash loaded, and the player's presses.
    /// </summary>
    public abstract class MenuTest : EngineTest
    {
        protected readonly List<string> Loaded = new List<string>();

        protected MenuTest()
        {
            Build.RegisterScenes();
            Launch();
            SceneManager.sceneLoaded += OnLoaded;
        }

        /// <summary>The game's static state as a new process has it.</summary>
        private static void Launch()
        {
            SaveSystemValues.StoryType = StoryType.Main;
            SaveSystemValues.SetNotLoading();
            SaveSystemValues.SetNotShouldSave();
            SaveSystemValues.IsNewGame = false;
            IngameMenu.godMode = false;
        }

        public override void Dispose()
        {
            SceneManager.sceneLoaded -= OnLoaded;
            base.Dispose();
        }

        private void OnLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode) => Loaded.Add(scene.name);

        protected static string Scene => SceneManager.GetActiveScene().name;

        protected static void StartGame()
        {
            SceneManager.LoadScene("Splash");
            EngineLoop.RunUntil(() => Scene == "MainMenu", 3600);
            Player.Settle();
        }

        /// <summary>Quits and starts the game again: the engine is fresh, PlayerPrefs and save slots stay.</summary>
        protected static void Restart()
        {
            EngineLoop.Reset();
            Launch();
            StartGame();
        }

        protected static bool Shown(string label) => Player.Shown(label) != null;

        protected static void Press(string name)
        {
            Assert.True(Player.Press(name), name + " is not shown");
            Player.Settle();
        }
    }
}
