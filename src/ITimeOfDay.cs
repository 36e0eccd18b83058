using System;

/// <summary>
/// Raised when the day and night cycle passes into a new phase, with the previous and the new one.
/// </summary>
public interface ITimeOfDay : IEventSource
{
	event Action<TimeOfDay, TimeOfDay> TimeOfDayChange;
}
