/*
 * Mirrors the stored camera-shake setting in a UI toggle when the object wakes, and writes every
 * later toggle change back to the settings store.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class CameraShakeToggle : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;

        private void Awake()
        {
            toggle.isOn = SettingsValues.GetCameraShakeEnabled();
        }

        public void OnValueChange(bool value)
        {
            SettingsValues.SetCameraShakeEnabled(value);
        }
    }
}
