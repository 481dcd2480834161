/// <summary>
/// Which input axes are taken into account.
/// </summary>
public enum AxisOptions
{
	Both,
	Horizontal,
	Vertical
}
