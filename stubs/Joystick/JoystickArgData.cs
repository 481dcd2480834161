// The game's own src/JoystickArgData.cs of the first commit, moved here unchanged but for this line: the joystick stand-in's Joystick uses it, and Stubs.csproj can't reference the game.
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
