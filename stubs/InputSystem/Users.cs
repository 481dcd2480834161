// Stand-in for UnityEngine.InputSystem.Users (Input System): the player's user, its control scheme and the change event.
using System;

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange { DeviceLost, DeviceRegained, ControlSchemeChanged }

    public class InputUser
    {
        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        public InputControlScheme? controlScheme { get; }
    }
}

namespace UnityEngine.InputSystem
{
    public readonly struct InputControlScheme
    {
        public string name { get; }
    }
}
