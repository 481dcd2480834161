using System.Linq;
using PixelCrushers;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeldeFen.Highwater.SaversSystem;
using VeldeFen.Highwater.UI;
using VeldeFen.Highwater.UI.Settings;
using Xunit;

namespace VeldeFen.Highwater.Tests.Menus
{
    public class MenuRulesTests : MenuTest
    {
        private static int[] Slots() => Enumerable.Range(0, 300).Where(SaveSystem.HasSavedGameInSlot).ToArray();

        [Fact]
        public void SaveSlots_StoryBaseSlotsChapterCopiesAndLoadMapping()
        {
            SceneManager.LoadScene("DLC_Ark_Chapter_2");
            EngineLoop.Frame();
            SaveSystemValues.SetNotShouldSave();
            SaveSystemValues.SaveGame(3);
            Assert.Empty(Slots());

            SaveSystemValues.SetIsShouldSave();
            SaveSystemValues.StoryType = StoryType.Ark;
            SaveSystemValues.SaveGame(3);
            SaveSystemValues.SaveGame(150);
            ChaptersMenu.SaveChapter("DLC_Ark_Chapter_2");
            Assert.Equal(new[] { 3, 21, 100 }, Slots());

            SceneManager.LoadScene("MainMenu");
            EngineLoop.Frame();
            SaveSystemValues.LoadGame(200);
            EngineLoop.Frame();
            Assert.Equal("DLC_Ark_Chapter_2", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void Settings_DefaultsAndValuesReadBackFromPlayerPrefs()
        {
            Assert.Equal((1f, true, true, true, false, true, 3, 0, 0, SystemLanguage.English),
                (SettingsValues.GetVolumeValue(VolumeControl.VolumeControlBuss.Music), SettingsValues.GetShouldShowSubtitles(),
                    SettingsValues.GetShouldShowTutorial(), SettingsValues.GetCameraShakeEnabled(), SettingsValues.GetLockJoystick(),
                    SettingsValues.GetJoystickOrientation(), SettingsValues.GetReflectionScale(), SettingsValues.GetSubtitleSize(),
                    SettingsValues.GetDialogSize(), SettingsValues.GetLanguage()));

            SettingsValues.SetVolumeValue(VolumeControl.VolumeControlBuss.Music, 0.25f);
            SettingsValues.SetShouldShowSubtitles(false);
            SettingsValues.SetShouldShowTutorial(false);
            SettingsValues.SetCameraShakeEnabled(false);
            SettingsValues.SetLockJoystick(true);
            SettingsValues.SetIsJoystickOrientation(false);
            SettingsValues.SetReflectionScale(1);
            SettingsValues.SetSubtitleSize(1);
            SettingsValues.SetDialogSize(1);
            SettingsValues.SetLanguage(SystemLanguage.German);
            QualitySettings.vSyncCount = 0;
            SettingsValues.SetVSync();
            QualitySettings.vSyncCount = 1;
            SettingsValues.InitializeVSync();

            Assert.Equal((0.25f, false, false, false, true, false, 1, 1, 1, SystemLanguage.German, 0),
                (SettingsValues.GetVolumeValue(VolumeControl.VolumeControlBuss.Music), SettingsValues.GetShouldShowSubtitles(),
                    SettingsValues.GetShouldShowTutorial(), SettingsValues.GetCameraShakeEnabled(), SettingsValues.GetLockJoystick(),
                    SettingsValues.GetJoystickOrientation(), SettingsValues.GetReflectionScale(), SettingsValues.GetSubtitleSize(),
                    SettingsValues.GetDialogSize(), SettingsValues.GetLanguage(), QualitySettings.vSyncCount));
        }
    }
}
