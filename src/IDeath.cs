using System;

/// <summary>
/// Raised when the player dies, with the hazard, deaths by it and deaths in total.
/// </summary>
public interface IDeath : IEventSource
{
	event Action<PropType, uint, uint> Death;
}
