// Part of the Joystick Pack (on-screen joystick), kept with its stand-in: what a joystick reports to its listeners.
using UnityEngine;

/// <summary>
/// Data holder for a stick direction plus active and cancel flags.
/// </summary>
public class JoystickArgData
{
    public Vector2 direction;
    public bool isActive;
    public bool isCancel;
}
