/*
 * Shows Unity's current full-screen state in a toggle on wake and applies each toggle change
 * straight to Screen.fullScreen, with no separate stored setting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class FullScreenToggle : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;

        private void Awake()
        {
            toggle.isOn = Screen.fullScreen;
        }

        public void OnValueChange(bool value)
        {
            Screen.fullScreen = value;
        }
    }
}
