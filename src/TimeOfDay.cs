/// <summary>
/// The phases of the day and night cycle.
/// </summary>
public enum TimeOfDay
{
	Morning,
	Day,
	Evening,
	Night
}
