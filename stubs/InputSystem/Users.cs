// Stand-in for UnityEngine.InputSystem.Users (Input System): the player's user, its control scheme and the change event.
using System;

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange { DeviceLost, DeviceRegained, ControlSchemeChanged }

    public class InputUser
    {
        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        public InputControlScheme? controlScheme { get; private set; }

        /// <summary>Host entry: the user switches to the named scheme (e.g. "Gamepad", "Keyboard&amp;Mouse").</summary>
        public void ActivateControlScheme(string schemeName)
        {
            controlScheme = new InputControlScheme(schemeName);
            Notify(InputUserChange.ControlSchemeChanged, null);
        }

        /// <summary>Host entry: reports any other change, such as a lost device.</summary>
        public void Notify(InputUserChange change, InputDevice device) => onChange?.Invoke(this, change, device);
    }
}

namespace UnityEngine.InputSystem
{
    public readonly struct InputControlScheme
    {
        public InputControlScheme(string name) => this.name = name;

        public string name { get; }
    }
}
