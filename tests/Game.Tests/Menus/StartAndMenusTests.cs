/*
 * Drives the game from the splash screen through the menus as a player would, pressing shown
 * buttons by label and stepping the engine between presses. Each test starts from the MenuTest
 * launch state. Restart stands for quitting and reopening, so what a test writes before it (save
 * slots, PlayerPrefs, the finished flag) is checked after it. Some tests build their own scenes in
 * code with RegisterScene instead of using the registered ones.
 */
using System.Linq;
using Example;
using Example.Scenes;
using FMODUnity;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VeldeFen.Highwater.Inputs;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.Scenes;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.Messages;
using VeldeFen.Highwater.UI.Settings;
using VeldeFen.Library.Localization;
using Xunit;

namespace VeldeFen.Highwater.Tests.Menus
{
    public class StartAndMenusTests : MenuTest
    {
        [Fact]
        public void Job01_Start_SplashHandsOverToMainMenu()
        {
            SceneManager.LoadScene("Splash");
            // Stops half a second before the splash timeline ends, to show that the splash has not
            // handed over early.
            EngineLoop.RunUntil(() => Time.time >= Splash.TimelineSeconds - 0.5f);
            Assert.Equal("Splash", Scene);

            EngineLoop.RunUntil(() => Scene == "MainMenu", 600);
            Player.Settle();

            Assert.True(Shown("New Game"));
            // On a first start with no saves, only New Game is offered; Continue and Chapters need
            // a save.
            Assert.False(Shown("Continue"));
            Assert.False(Shown("Chapters"));
        }

        [Fact]
        public void Job02_NewGame_IntroThenChapterOneAskingFirstWhenASaveExists()
        {
            StartGame();
            Press("New Game");
            // The intro message scene comes between the menu and chapter one, and slot 0 already
            // holds a save.
            Assert.Equal(new[] { "Splash", "MainMenu", "Chapter_00_IntroMessage", Chapter1 }, Loaded);
            Assert.True(SaveSystem.HasSavedGameInSlot(0));

            Restart();
            Press("New Game");
            // With a save in slot 0, New Game asks first instead of loading, so the scene stays on
            // the menu until Yes is pressed.
            Assert.Equal("MainMenu", Scene);
            // Cleared so the list below holds only the scenes loaded after confirming.
            Loaded.Clear();
            Press("Yes");
            Assert.Equal(new[] { "Chapter_00_IntroMessage", Chapter1 }, Loaded);
        }

        [Fact]
        public void Job03_Continue_LoadsTheSavedSceneWithItsSavers()
        {
            StartGame();
            Press("New Game");
            Object.FindObjectOfType<LevelSaver>().SaveGameAfterCinematic(); // as the opening's end signal calls it
            EngineLoop.Run(5);

            Restart();
            Assert.True(Shown("Continue"));
            Press("Continue");

            Assert.Equal(Chapter1, Scene);
            // HasFinishedLevelStart shows that the level's savers ran when the saved scene was
            // loaded.
            Assert.True(Object.FindObjectOfType<LevelSaver>().HasFinishedLevelStart);
        }

        [Fact]
        public void Job04_Chapters_ButtonPerSavedChapterLoadsItsSlot()
        {
            StartGame();
            Press("New Game");
            Restart();

            Press("Chapters");
            // This is the chapter-one button's label; the saved game's scene name confirms which
            // slot was loaded.
            Press("Sunrise Over the Wasteland");

            Assert.Equal(Chapter1, Scene);
            Assert.Equal(Chapter1, SaveSystem.currentSavedGameData.sceneName);
        }

        [Fact]
        public void Job05_StorySwitch_ExtraStoriesOnceTheGameIsFinished()
        {
            StartGame();
            Assert.False(Shown("Extra Stories"));
            // The finished flag survives Restart, and only then is the Extra Stories switch shown.
            SettingsValues.SetGameFinished();
            Restart();

            Press("Extra Stories");
            Press("Ark");
            // Picking Ark moves saving to slot 100 and switches fog to linear; Back returns to
            // slot 0 and shows the switch again.
            Assert.Equal(100, SaveSystemValues.CurrentSaveSlot);
            Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
            Assert.True(Shown("Back"));
            Assert.False(Shown("Extra Stories"));

            Press("Back");
            Assert.Equal(0, SaveSystemValues.CurrentSaveSlot);
            Assert.True(Shown("Extra Stories"));
        }

        [Fact]
        public void Job06_PauseMenu_PausesResumesAndLeavesAfterConfirmation()
        {
            StartGame();
            Press("New Game");

            Press("Pause");
            // Pausing is expected to pause the FMOD music bus and stop scaled time; Resume undoes
            // both.
            RuntimeManager.GetBus("bus:/Music").getPaused(out bool musicPaused);
            Assert.True(musicPaused);
            Assert.Equal(0f, Time.timeScale);
            Press("God Mode");
            Assert.True(IngameMenu.godMode);

            Press("Resume");
            RuntimeManager.GetBus("bus:/Music").getPaused(out musicPaused);
            Assert.False(musicPaused);
            Assert.Equal(1f, Time.timeScale);

            Press("Pause");
            Press("Main Menu");
            // Leaving for the main menu needs the Yes confirmation, and the scene is unchanged
            // until then.
            Assert.Equal(Chapter1, Scene);
            Press("Yes");
            Assert.Equal("MainMenu", Scene);
        }

        [Fact]
        public void Job07_Settings_ChangesAreSavedAndShownAgain()
        {
            StartGame();
            Press("Settings");
            // The slider's 5 is expected to be stored as 0.5 under bus_vol_Master.
            Object.FindObjectOfType<Slider>().value = 5f;
            Press("Game Tab");
            Press("Subtitles");
            Press("Full Screen");
            // Each option row takes one step left; after Restart, the labels are expected to show
            // 1600x900 and Medium.
            MoveLeft<ResolutionSettingsPC>();
            MoveLeft<QualitySettingsDropDownPC>();
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("bus_vol_Master"));
            Assert.Equal(0, PlayerPrefs.GetInt("subtitle_"));

            Restart();
            Press("Settings");
            Assert.Equal(5f, Object.FindObjectOfType<Slider>().value);
            Press("Game Tab");
            Assert.False(((Toggle)Player.Shown("Subtitles")).isOn);
            Assert.False(((Toggle)Player.Shown("Full Screen")).isOn);
            Assert.Equal("1600x900", Object.FindObjectOfType<ResolutionSettingsPC>().GetComponentInChildren<TMP_Text>().text);
            Assert.Equal("Medium", Object.FindObjectOfType<QualitySettingsDropDownPC>().GetComponentInChildren<TMP_Text>().text);
        }

        /// <summary>The player's left arrow on a left/right option row.</summary>
        private static void MoveLeft<T>() where T : Component
        {
            var row = Object.FindObjectOfType<T>().gameObject;
            // Sends the move event straight to the row's GameObject, so the row does not have to
            // be selected in the EventSystem.
            ExecuteEvents.Execute(row, new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Left }, ExecuteEvents.moveHandler);
            Player.Settle();
        }

        [Fact]
        public void Job08_KeyBindings_RebindSavedReloadedAndReset()
        {
            StartGame();
            Press("Settings");
            Press("Controls Tab");
            Rebind("Interact", "f");
            Rebind("Pause", "p");
            Assert.Equal("f", Label("Interact"));
            Press("Audio Tab");

            Restart();
            var interact = Object.FindObjectOfType<PlayerInput>().actions["Player/Interact"];
            // The saved binding is applied to the PlayerInput actions at start, before the
            // settings page is opened.
            Assert.Equal("<Keyboard>/f", interact.bindings[0].effectivePath);
            Press("Settings");
            Press("Controls Tab");
            Assert.Equal(("f", "p"), (Label("Interact"), Label("Pause")));
            // p is already bound to Pause, so this rebind is expected to be refused, and Interact
            // keeps f in both the action and its label.
            Rebind("Interact", "p");
            Assert.Equal("<Keyboard>/f", interact.bindings[0].effectivePath);
            Assert.Equal("f", Label("Interact"));

            // Reset restores e and escape and deletes the key_bindings pref rather than saving the
            // defaults.
            Press("Reset Controls");
            Assert.Equal("<Keyboard>/e", interact.bindings[0].effectivePath);
            Assert.Equal(("e", "escape"), (Label("Interact"), Label("Pause")));
            Assert.False(PlayerPrefs.HasKey("key_bindings"));
        }

        private static void Rebind(string row, string key)
        {
            Press(row);
            // Simulates pressing the key as the input that the row's rebinding waits for.
            InputActionRebindingExtensions.RebindingOperation.Actuate("<Keyboard>/" + key);
            Player.Settle();
        }

        /// <summary>
        /// Reads the key label shown in the first TMP_Text under the row.
        /// </summary>
        private static string Label(string row) => Player.Shown(row).GetComponentInChildren<TMP_Text>().text;

        [Fact]
        public void Job09_EndMessagesAndCredits_FinishingTheGameOffersCredits()
        {
            StartGame();
            Assert.False(Shown("Credits"));
            // Sets the Dialogue System variable that the win/lose condition below tests, so the
            // win cinematic is chosen.
            DialogueLua.SetVariable("BattleWon", true);
            GameObject win = null, lose = null, rolls = null;
            // Builds the Ending scene in code; after each component, the arguments pair a member
            // name with its value.
            EngineLoop.RegisterScene("Ending", () =>
            {
                var ending = Go("Ending");
                Add<SetCreditsTrue>(ending, "winCinematic", win = Go("Win Cinematic", ending), "looseCinematic", lose = Go("Lose Cinematic", ending),
                    "coditionWinLoose", "Variable[\"BattleWon\"] == true");
                Add<GameEndMessage>(ending, "textMeshProUGUI", Text(ending, ""), "fadeInTime", 0.5f, "fadeOutTime", 0.5f,
                    "winMessages", new System.Collections.Generic.List<MessageBase> { new MessageBase { messageID = "victory_label", duration = 1f } });
                Add<SceneLoader>(Go("SceneLoader"), "banksMap", Example.Scenes.MainMenu.EmptyBanks());
                Add<EventSystem>(Go("EventSystem"));
                rolls = Go("Credits UI", ending, false);
                var row = Text(rolls, "");
                // The template row is inactive, so GetComponentsInChildren below, which skips
                // inactive objects by default, counts only the rows the credits add.
                row.gameObject.SetActive(false);
                var ui = Add<CreditsUI>(rolls, "scrollSpeed", 1000f, "content", Go("Content", rolls).AddComponent<RectTransform>(), "roleTexts", row, "namesTexts", row,
                    "roleLocalizationSettingsList", Lines("Director\nMusic"), "nameFiles", Lines("Ana\nBo"), "rougeRoleLocalizationSettingsList", Lines("Port"),
                    "rougeNameFiles", Lines("Cy"), "testronicRoleLocalizationSettingsList", Lines("QA"), "testronicNameFiles", Lines("Di"));
                // Each credits group gets its own grid parent, and the three groups are expected
                // to list in this order.
                foreach (string grid in new[] { "quateviaParent", "rougeParent", "testronicParent" }) ui.Set(grid, Go(grid, rolls).AddComponent<GridLayoutGroup>());
                Add<Credits>(ending, "quateviaLogo", Add<Image>(Go("Logo", ending)), "menu", Add<IngameMenu>(Go("Menu", ending, false), "loadingScreen", Go("Loading")), "creditsUI", ui);
            });
            SceneManager.LoadScene("Ending");
            EngineLoop.Frame();
            // After 60 frames, the victory_label message is expected to show as Victory, fully
            // faded in, with only the win cinematic active.
            Object.FindObjectOfType<GameEndMessage>().ShowEndMessage(true);
            EngineLoop.Run(60);

            Assert.True(win.activeSelf);
            Assert.False(lose.activeSelf);
            var text = Object.FindObjectOfType<TextMeshProUGUI>();
            Assert.Equal(("Victory", 1f), (text.text, text.color.a));

            Object.FindObjectOfType<Credits>().StartCredits(); // as the win cinematic's end signal calls it
            Assert.True(EngineLoop.RunUntil(() => rolls.activeSelf, 600));
            // Each role is followed by its name: Director, Ana, Music, Bo, then Port with Cy and
            // QA with Di.
            Assert.Equal(new[] { "Director", "Ana", "Music", "Bo", "Port", "Cy", "QA", "Di" }, rolls.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
            Player.Settle();
            // When the rolls finish, the game returns to the main menu, which now offers Credits.
            Assert.Equal("MainMenu", Scene);
            Assert.True(Shown("Credits"));
        }

        [Fact]
        public void Job09_DeviceLost_UnpluggingTheGamepadInUseShowsTheNotice()
        {
            CanvasGroup notice = null;
            // Replaces the main menu scene with the built one plus a Device Lost notice, timed to
            // stay for 1 second between half-second fades.
            EngineLoop.RegisterScene("MainMenu", () =>
            {
                Example.Scenes.MainMenu.Build();
                var canvas = Go("Device Lost");
                Add<DeviceLost>(canvas, "duration", 1f, "fadeInTime", 0.5f, "fadeOutTime", 0.5f, "canvasGroup", notice = Add<CanvasGroup>(Go("Message", canvas)));
            });
            StartGame();
            var gamepad = new Gamepad();
            var keyboard = new Keyboard();
            // Both devices are paired to one user, so switching its control scheme decides which
            // device counts as in use.
            var user = InputUser.PerformPairingWithDevice(gamepad);
            InputUser.PerformPairingWithDevice(keyboard, user);

            user.ActivateControlScheme("Gamepad");
            Assert.True(InputManager.IsControllerInUse && !InputManager.IsKeyboardInUse);
            InputSystem.RemoveDevice(gamepad);
            // Removing the gamepad while it is in use raises the notice to full alpha.
            Assert.True(EngineLoop.RunUntil(() => notice.alpha == 1f, 120));
            float shown = Time.unscaledTime;
            Assert.True(EngineLoop.RunUntil(() => notice.alpha < 1f, 600));
            // The notice holds full alpha for the 1-second duration before fading, then hides with
            // alpha 0.
            Assert.InRange(Time.unscaledTime - shown, 1f, 1.1f);
            Assert.True(EngineLoop.RunUntil(() => !notice.gameObject.activeSelf, 120));
            Assert.Equal(0f, notice.alpha);

            user.ActivateControlScheme("Keyboard&Mouse");
            Assert.True(InputManager.IsKeyboardInUse && !InputManager.IsControllerInUse);
            // Losing the keyboard while it is in use is expected not to show the notice.
            InputSystem.RemoveDevice(keyboard);
            EngineLoop.Run(60);
            Assert.False(notice.gameObject.activeSelf);
        }

        /// <summary>
        /// Wraps newline-separated text as a one-language English localization file for the credits
        /// fields.
        /// </summary>
        private static LocalizationSettings Lines(string text)
        {
            var file = ScriptableObject.CreateInstance<LocalizationSettings>();
            file.languageList.Add(new Language { languageID = SystemLanguage.English, languageFile = new TextAsset(text) });
            return file;
        }
    }
}
