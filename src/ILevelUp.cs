using System;

/// <summary>
/// Raised when the player reaches a new level; also gives the level reached.
/// </summary>
public interface ILevelUp : IEventSource
{
	event Action<int> LevelUp;

	int playerLevelInt { get; }
}
