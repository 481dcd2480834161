// Stand-in for UnityEngine.InputSystem.Users (Input System): the player's user, its paired devices, its control scheme and the change event.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange { DeviceLost, DeviceRegained, ControlSchemeChanged }

    public class InputUser
    {
        private static readonly List<InputUser> users = new List<InputUser>();
        private readonly List<InputDevice> devices = new List<InputDevice>();

        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        public InputControlScheme? controlScheme { get; private set; }

        /// <summary>Host entry: pairs the device with the user, or with a new user when none is given.</summary>
        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = null)
        {
            if (user == null) users.Add(user = new InputUser());
            if (!user.devices.Contains(device)) user.devices.Add(device);
            return user;
        }

        /// <summary>Host entry: the user switches to the named control scheme ("Gamepad", "Keyboard&amp;Mouse").</summary>
        public void ActivateControlScheme(string schemeName)
        {
            controlScheme = new InputControlScheme(schemeName);
            Notify(this, InputUserChange.ControlSchemeChanged, null);
        }

        internal static void DeviceRemoved(InputDevice device)
        {
            foreach (var user in users.ToArray())
            {
                if (user.devices.Remove(device)) Notify(user, InputUserChange.DeviceLost, device);
            }
        }

        /// <summary>Each handler is called on its own: one that throws is logged and the others still run.</summary>
        private static void Notify(InputUser user, InputUserChange change, InputDevice device)
        {
            foreach (Action<InputUser, InputUserChange, InputDevice> handler in onChange?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    handler(user, change, device);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.InputSystem
{
    public readonly struct InputControlScheme
    {
        public InputControlScheme(string name) => this.name = name;

        public string name { get; }
    }

    public static class InputSystem
    {
        /// <summary>Host entry: the device is unplugged; every user it was paired with loses it.</summary>
        public static void RemoveDevice(InputDevice device) => InputUser.DeviceRemoved(device);
    }
}
