/*
 * Static store for player settings backed by PlayerPrefs, where each setting has a getter with its
 * default and a setter. Some setters also push the value into FMOD buses, the localization manager
 * or the Dialogue System. InitializeValues must run first at startup: it keeps the input action
 * asset used by the key binding methods and reapplies saved bindings, bus volumes, language and
 * vsync.
 */
using VeldeFen.Library.Localization;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace VeldeFen.Highwater.UI.Settings
{
    public static class SettingsValues
    {
        /// <summary>
        /// Keys are stored exactly as written, so renaming one orphans values already saved under
        /// the old key.
        /// </summary>
        private const string BUS_VOL_PREFIX = "bus_vol_";
        private const string LANGUAGE_PREFIX = "language_";
        private const string TUTORIAL_PREFIX = "tutorial_";
        private const string TUTORIAL_PREFIX_PROMPT = "tutorial_prompt";
        private const string SUBTITLE_PREFIX = "subtitle_";
        private const string SUBTITLE_FONT_PREFIX = "subtitle_font_";
        private const string LOCK_JOYSTICK_PREFIX = "joystick_lock_";
        private const string ORIENTATION_JOYSTICK_PREFIX = "joystick_orientation_";
        private const string CAMERA_SHAKE_ENABLED = "camera_shake_";
        private const string REFLECTION_SCALE = "water_reflection_";
        private const string SCREEN_RESOLUTION = "screen_resolution";
        private const string KEY_BINDINGS = "key_bindings";
        private const string DIALOG_FONT_PREFIX = "dialog_font_";
        private const string GAME_FINISHED = "game_finished";
        private const string V_SYNC = "vsync";

        /// <summary>
        /// Null until InitializeValues runs, so the key binding methods need that call first.
        /// </summary>
        private static InputActionAsset actionAsset;

        /// <summary>
        /// Maps each volume control to its FMOD bus path, where "bus:/" is FMOD's master bus. Every
        /// enum member needs an entry here or the lookups throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<VolumeControl.VolumeControlBuss, string> VOLUME_BUSSES = new()
        {
            { VolumeControl.VolumeControlBuss.Master, "bus:/" },
            { VolumeControl.VolumeControlBuss.HPR, "bus:/HPR" },
            { VolumeControl.VolumeControlBuss.SoundEffect, "bus:/Sound Effects" },
            { VolumeControl.VolumeControlBuss.UI, "bus:/UI" },
            { VolumeControl.VolumeControlBuss.Ambiance, "bus:/Ambience" },
            { VolumeControl.VolumeControlBuss.Music, "bus:/Music" }
        };

        #region Volume Settings

        /// <summary>
        /// Applies the volume to the bus and saves it under the enum name, e.g. "bus_vol_Music", so
        /// renaming an enum member loses its saved volume. VolumeControl passes volumes on a 0 to 1
        /// scale.
        /// </summary>
        public static void SetVolumeValue(VolumeControl.VolumeControlBuss bussType, float volume)
        {
            RuntimeManager.GetBus(VOLUME_BUSSES[bussType]).setVolume(volume);
            PlayerPrefs.SetFloat(BUS_VOL_PREFIX + bussType.ToString(), volume);
        }

        public static float GetVolumeValue(VolumeControl.VolumeControlBuss buss)
        {
            // Defaults to full volume, 1, when nothing is saved.
            return PlayerPrefs.GetFloat(BUS_VOL_PREFIX + buss.ToString(), 1);
        }

        #endregion

        #region Language Settings
        /// <summary>
        /// Sets the language on both the localization manager and the Dialogue System so UI text
        /// and dialogue match, then saves the enum as an int.
        /// </summary>
        public static void SetLanguage(SystemLanguage languageID)
        {
            LocalizationManager.Instance.ChangeLanguage(languageID);
            DialogueManager.SetLanguage(Localization.GetLanguage(languageID));

            PlayerPrefs.SetInt(LANGUAGE_PREFIX, (int)languageID);
        }

        public static SystemLanguage GetLanguage()
        {
            // English when nothing is saved.
            return (SystemLanguage) PlayerPrefs.GetInt(LANGUAGE_PREFIX, (int) SystemLanguage.English);
        }

        #endregion

        #region Tutorial

        public static void SetShouldShowTutorial(bool show)
        {
            PlayerPrefs.SetInt(TUTORIAL_PREFIX, show ? 1 : 0);
        }

        public static bool GetShouldShowTutorial()
        {
            // Tutorials default to shown.
            return PlayerPrefs.GetInt(TUTORIAL_PREFIX, 1) != 0;
        }

        public static void SetShouldShowTutorialPrompt(bool show)
        {
            PlayerPrefs.SetInt(TUTORIAL_PREFIX_PROMPT, show ? 1 : 0);
        }

        public static bool GetShouldShowTutorialPrompt()
        {
            return false;
        }

        #endregion

        #region Joystick

        public static void SetLockJoystick(bool lockJoystick)
        {
            PlayerPrefs.SetInt(LOCK_JOYSTICK_PREFIX, lockJoystick ? 1 : 0);
        }

        public static bool GetLockJoystick()
        {
            // Defaults to unlocked.
            return PlayerPrefs.GetInt(LOCK_JOYSTICK_PREFIX, 0) != 0;
        }

        public static void SetIsJoystickOrientation(bool leftJoystick)
        {
            PlayerPrefs.SetInt(ORIENTATION_JOYSTICK_PREFIX, leftJoystick ? 1 : 0);
        }

        public static bool GetJoystickOrientation()
        {
            // Defaults to 1, the value the setter writes for a left joystick.
            return PlayerPrefs.GetInt(ORIENTATION_JOYSTICK_PREFIX, 1) != 0;
        }

        #endregion

        #region Subtitle

        public static void SetShouldShowSubtitles(bool show)
        {
            PlayerPrefs.SetInt(SUBTITLE_PREFIX, show ? 1 : 0);
        }

        public static bool GetShouldShowSubtitles()
        {
            // Subtitles default to shown. The size getters below default to 0, the first option,
            // which is NORMAL in the subtitle size controls.
            return PlayerPrefs.GetInt(SUBTITLE_PREFIX, 1) != 0;
        }

        public static void SetSubtitleSize(int size)
        {
            PlayerPrefs.SetInt(SUBTITLE_FONT_PREFIX, size);
        }

        public static int GetSubtitleSize()
        {
            return PlayerPrefs.GetInt(SUBTITLE_FONT_PREFIX, 0);
        }

        public static void SetDialogSize(int size)
        {
            PlayerPrefs.SetInt(DIALOG_FONT_PREFIX, size);
        }

        public static int GetDialogSize()
        {
            return PlayerPrefs.GetInt(DIALOG_FONT_PREFIX, 0);
        }

        #endregion

        #region Camera Shake

        public static void SetCameraShakeEnabled(bool cameraShake)
        {
            PlayerPrefs.SetInt(CAMERA_SHAKE_ENABLED, cameraShake ? 1 : 0);
        }

        public static bool GetCameraShakeEnabled()
        {
            return PlayerPrefs.GetInt(CAMERA_SHAKE_ENABLED, 1) != 0;
        }

        #endregion

        #region water reflection

        public static void SetReflectionScale(int reflectionScale)
        {
            PlayerPrefs.SetInt(REFLECTION_SCALE, reflectionScale);
        }

        public static int GetReflectionScale()
        {
            // Defaults to 3, the last of the four options in WaterReflectionSettings.
            return PlayerPrefs.GetInt(REFLECTION_SCALE, 3);
        }

        #endregion

        #region Input Action

        public static void InitializeInputActions()
        {
            // GetString returns an empty string when the key is missing, so in that case the
            // asset's own bindings stay in place.
            string serializedJSON = PlayerPrefs.GetString(KEY_BINDINGS);
            if (!string.IsNullOrEmpty(serializedJSON))
                actionAsset.LoadBindingOverridesFromJson(serializedJSON);
        }

        public static void SaveKeyBindings()
        {
            // Only overrides are saved, so the stored JSON holds just the changes from the asset's
            // defaults.
            string serializedBindings = actionAsset.SaveBindingOverridesAsJson();

            PlayerPrefs.SetString(KEY_BINDINGS, serializedBindings);
        }

        /// <summary>
        /// Clears overrides on every map and deletes the saved JSON, so the next
        /// InitializeInputActions loads nothing.
        /// </summary>
        public static void ResetAllBindings()
        {
            foreach (InputActionMap map in actionAsset.actionMaps)
                map.RemoveAllBindingOverrides();

            PlayerPrefs.DeleteKey(KEY_BINDINGS);
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Reapplies the saved language through SetLanguage, which also writes the same value back
        /// to PlayerPrefs.
        /// </summary>
        private static void InitializeLanguage()
        {
            SetLanguage(GetLanguage());
        }

        /// <summary>
        /// Pushes each saved volume straight to its bus without rewriting PlayerPrefs.
        /// </summary>
        private static void InitializeVolume()
        {
            RuntimeManager.GetBus(VOLUME_BUSSES[VolumeControl.VolumeControlBuss.Master]).setVolume(GetVolumeValue(VolumeControl.VolumeControlBuss.Master));
            RuntimeManager.GetBus(VOLUME_BUSSES[VolumeControl.VolumeControlBuss.HPR]).setVolume(GetVolumeValue(VolumeControl.VolumeControlBuss.HPR));
            RuntimeManager.GetBus(VOLUME_BUSSES[VolumeControl.VolumeControlBuss.SoundEffect]).setVolume(GetVolumeValue(VolumeControl.VolumeControlBuss.SoundEffect));
            RuntimeManager.GetBus(VOLUME_BUSSES[VolumeControl.VolumeControlBuss.UI]).setVolume(GetVolumeValue(VolumeControl.VolumeControlBuss.UI));
            RuntimeManager.GetBus(VOLUME_BUSSES[VolumeControl.VolumeControlBuss.Ambiance]).setVolume(GetVolumeValue(VolumeControl.VolumeControlBuss.Ambiance));
            RuntimeManager.GetBus(VOLUME_BUSSES[VolumeControl.VolumeControlBuss.Music]).setVolume(GetVolumeValue(VolumeControl.VolumeControlBuss.Music));
        }

        /// <summary>
        /// The asset is stored before InitializeInputActions uses it.
        /// </summary>
        public static void InitializeValues(InputActionAsset actions)
        {
            actionAsset = actions;
            InitializeInputActions();
            InitializeVolume();
            InitializeLanguage();
            InitializeVSync();
        }
        #endregion

        #region VSync

        public static void InitializeVSync()
        {
            // Defaults to 1, syncing every vertical blank. VSyncToggle calls this again after a
            // quality change to restore the saved value.
            QualitySettings.vSyncCount = PlayerPrefs.GetInt(V_SYNC, 1);
        }
        #endregion

        public static bool HasFinishedGame() => PlayerPrefs.GetInt(GAME_FINISHED, 0) != 0;

        /// <summary>
        /// Once set, nothing here clears it.
        /// </summary>
        public static void SetGameFinished() => PlayerPrefs.SetInt(GAME_FINISHED, 1);

        /// <summary>
        /// Stores whatever vSyncCount currently is, so QualitySettings must be changed before
        /// calling this.
        /// </summary>
        public static void SetVSync() => PlayerPrefs.SetInt(V_SYNC, QualitySettings.vSyncCount);
    }
}
