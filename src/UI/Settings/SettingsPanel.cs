/*
 * Settings panel that, each time it opens, hides the mobile settings and shows the PC settings
 * platform panel.
 */
using VeldeFen.Highwater.Game.Realtime;
using UnityEngine;

namespace VeldeFen.Highwater.UI.Settings
{
    public class SettingsPanel : UIPanel
    {
        [SerializeField]
        private SettingsPanelPlatform mobilePlatform;

        [SerializeField]
        private SettingsPanelPlatform pcPlatform;

        [SerializeField]
        private SettingsPanelPlatform consolePlatform;

        public override void OnEnable()
        {
            base.OnEnable();
            mobilePlatform.gameObject.SetActive(false);
            // Turning the PC panel off and back on makes its OnDisable and OnEnable run again even
            // if it was already active.
            pcPlatform.gameObject.SetActive(false);
            pcPlatform.gameObject.SetActive(true);
        }

        public override void OnDisable()
        {
            mobilePlatform.gameObject.SetActive(false);
            base.OnDisable();
        }
    }
}
