/*
 * Keeps a toggle in step with the stored joystick orientation setting. Each change is saved first
 * and then announced through a parameterless static event, so listeners read the new value from
 * the settings store.
 */
using System;
using VeldeFen.Library.Localization;

namespace VeldeFen.Highwater.UI.Settings
{
    public class JoyStickOrientation : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField] private UnityEngine.UI.Toggle toggle;
        public static event Action OnOrientationChange;

        private void Awake()
        {
            toggle.isOn = SettingsValues.GetJoystickOrientation();
        }

        public void OnValueChange(bool value)
        {
            SettingsValues.SetIsJoystickOrientation(value);
            OnOrientationChange?.Invoke();
        }
    }
}
