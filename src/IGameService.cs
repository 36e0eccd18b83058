using System;

/// <summary>
/// Raised when the player signs in to the game service.
/// </summary>
public interface IGameService : IEventSource
{
	event Action UseGameService;
}
