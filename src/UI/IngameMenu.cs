/*
 * Pause menu panel. Showing it pauses the music and sound-effect buses and raises
 * GamePaused(true); closing resumes them and raises GamePaused(false). It holds a static god-mode
 * flag set from a toggle, asks for confirmation before leaving for the main menu, and shows the
 * restart button only during battle.
 */
using System;
using VeldeFen.Highwater.Game;
using VeldeFen.Highwater.Scenes;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using SettingsValues = VeldeFen.Highwater.UI.Settings.SettingsValues;
using VolumeControlBuss = VeldeFen.Highwater.UI.Settings.VolumeControl.VolumeControlBuss;

namespace VeldeFen.Highwater.UI
{
    public class IngameMenu : UIPanel
    {
        [SerializeField] private GameObject loadingScreen;
        [SerializeField] private Toggle godModeButton;
        [SerializeField] private RectTransform restartButton;
        [SerializeField] private Button collectablesButton;
        /// <summary>
        /// Static, so the flag outlives this panel. Show and Close copy it back into the toggle so
        /// the UI matches it.
        /// </summary>
        public static bool godMode;

        [SerializeField] private ConfirmationPanel confirmationPanel;

        public static event Action<bool> GamePaused;
        public static event Action<bool> OnGodMode;
        public static event Action OnRestartBattle;

        [UsedImplicitly]
        public void LoadMainMenu()
        {
            // The scene change happens only through the confirmation callback.
            confirmationPanel.Show(GoToMainMenu);
            return;
        }

        public void GoToMainMenu()
        {
            FocusLost();
            FindObjectOfType<SceneLoader>().LoadScene("MainMenu");
            // Turned on after the scene load is requested, covering the screen while the main menu
            // loads.
            loadingScreen.gameObject.SetActive(true);
        }
        
        public void Show()
        {
            gameObject.SetActive(true);
            PauseSounds();
            // Restart is offered only when the current game state is Battle.
            restartButton.gameObject.SetActive(LevelManager.CurrentGameState == GameState.Battle);
            godModeButton.isOn = godMode;
            GamePaused?.Invoke(true);
            collectablesButton.gameObject.SetActive(true);
        }

        public void Close()
        {
            UnpauseSounds();
            godModeButton.isOn = godMode;
            gameObject.SetActive(false);
            GamePaused?.Invoke(false);
        }

        /// <summary>
        /// Routes the base panel's close handling through Close, so sounds resume and
        /// GamePaused(false) is raised.
        /// </summary>
        protected override void ClosePanel()
        {
            Close();
        }

        public void CheckGodMode(bool isChecked)
        {
            godMode = isChecked;
            OnGodMode?.Invoke(godMode);
        }

        public void RestartBattle()
        {
            // Closing first resumes sounds and raises GamePaused(false) before the restart
            // listeners run.
            ClosePanel();
            OnRestartBattle?.Invoke();
        }

        private void PauseSounds()
        {
            RuntimeManager.GetBus(SettingsValues.VOLUME_BUSSES[VolumeControlBuss.Music]).setPaused(true);
            RuntimeManager.GetBus(SettingsValues.VOLUME_BUSSES[VolumeControlBuss.SoundEffect]).setPaused(true);
        }

        /// <summary>
        /// Public and static, so the buses can be resumed without a menu instance.
        /// </summary>
        public static void UnpauseSounds()
        {
            RuntimeManager.GetBus(SettingsValues.VOLUME_BUSSES[VolumeControlBuss.Music]).setPaused(false);
            RuntimeManager.GetBus(SettingsValues.VOLUME_BUSSES[VolumeControlBuss.SoundEffect]).setPaused(false);
        }
    }
}
