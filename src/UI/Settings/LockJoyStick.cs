/*
 * Toggle that loads the stored lock-joystick value on Awake and writes every change back through
 * SettingsValues.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VeldeFen.Highwater.UI.Settings
{
    public class LockJoyStick : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;

        private void Awake()
        {
            toggle.isOn = SettingsValues.GetLockJoystick();
        }

        public void OnValueChange(bool value)
        {
            SettingsValues.SetLockJoystick(value);
        }
    }
}
