/*
 * Toggle bound to the saved tutorial setting: it shows the stored value on Awake and saves each
 * change without raising any event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class ShowTutorialToggle : MonoBehaviour
    {
        [SerializeField]
        private Toggle toggle;

        private void Awake()
        {
            toggle.isOn = SettingsValues.GetShouldShowTutorial();
        }

        public void OnValueChange(bool value)
        {
            SettingsValues.SetShouldShowTutorial(value);
        }
    }
}
