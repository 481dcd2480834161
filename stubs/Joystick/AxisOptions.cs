// Part of the Joystick Pack (on-screen joystick), kept with its stand-in: the axes a joystick reads.
/// <summary>
/// Which input axes are taken into account.
/// </summary>
public enum AxisOptions
{
	Both,
	Horizontal,
	Vertical
}
