// Stand-in for UnityEngine.InputSystem (Input System): the devices src reads, their controls at rest (no device input here).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public class InputDevice
    {
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; set; }
        public ButtonControl buttonEast { get; } = new ButtonControl();
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; set; }
        public ButtonControl spaceKey { get; } = new ButtonControl();
        public ButtonControl shiftKey { get; } = new ButtonControl();
        public ButtonControl oKey { get; } = new ButtonControl();
        public ButtonControl cKey { get; } = new ButtonControl();
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; set; }
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
    }

    public class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; set; }
        public TouchControl primaryTouch { get; } = new TouchControl();
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>No device input reaches the stand-in: every control stays at rest.</summary>
    public class ButtonControl
    {
        public bool isPressed => false;
        public bool wasPressedThisFrame => false;
        public bool wasReleasedThisFrame => false;
    }

    public class AxisControl
    {
        public float ReadValue() => 0f;
    }

    public class Vector2Control
    {
        public AxisControl x { get; } = new AxisControl();
        public AxisControl y { get; } = new AxisControl();

        public Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
    }
}
