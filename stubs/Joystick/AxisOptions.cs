// The game's own src/AxisOptions.cs of the first commit, moved here unchanged but for this line: the joystick stand-in's Joystick uses it, and Stubs.csproj can't reference the game.
/// <summary>
/// Which input axes are taken into account.
/// </summary>
public enum AxisOptions
{
	Both,
	Horizontal,
	Vertical
}
