// Stand-in for UnityEngine.InputSystem (Input System): the devices src reads; a caller presses and releases buttons and sets the pointer position.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public class InputDevice
    {
    }

    public class Gamepad : InputDevice
    {
        /// <summary>
        /// Anyone can assign current here; in the Input System its setter is private and it changes
        /// when a device is made current.
        /// </summary>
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
    public class ButtonControl
    {
        private int changedFrame = -1;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && changedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => !isPressed && changedFrame == Time.frameCount;

        /// <summary>Host entries: the button goes down / up (counted for the frame running or, between frames, the next one).</summary>
        public void Press() => Set(true);
        public void Release() => Set(false);

        private void Set(bool pressed)
        {
            if (isPressed == pressed) return;
            isPressed = pressed;
            changedFrame = Time.frameCount;
        }
    }

    public class AxisControl
    {
        internal float value;

        public float ReadValue() => value;
    }

    public class Vector2Control
    {
        public AxisControl x { get; } = new AxisControl();
        public AxisControl y { get; } = new AxisControl();

        public Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());

        /// <summary>Host entry: the pointer moves to value.</summary>
        public void Set(Vector2 value)
        {
            x.value = value.x;
            y.value = value.y;
        }
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
    }
}
