/*
 * Vsync toggle that shows as on only when vSyncCount is 1 and saves each change through
 * SettingsValues. After the PC quality dropdown changes the quality level, it reapplies the saved
 * vsync.
 */
using VeldeFen.Library.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class VSyncToggle : MonoBehaviour
    {
        [SerializeField]
        Toggle toggle;

        private void Awake()
        {
            toggle.isOn = QualitySettings.vSyncCount == 1;
            QualitySettingsDropDownPC.OnQualityChanged += OnQualityLevelChange;
        }

        private void OnDestroy()
        {
            QualitySettingsDropDownPC.OnQualityChanged -= OnQualityLevelChange;
        }


        private void OnQualityLevelChange(int level)
        {
            // Each quality level carries its own vSyncCount, so switching levels can overwrite the
            // player's choice; this restores it.
            SettingsValues.InitializeVSync();
        }

        public void OnValueChange(bool value)
        {
            QualitySettings.vSyncCount = value ? 1 : 0;
            SettingsValues.SetVSync();
        }
    }
}
