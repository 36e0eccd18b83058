using System;

/// <summary>
/// Raised when a power-up saves the player from a hazard, with that power-up.
/// </summary>
public interface IBlockWithPowerUp : IEventSource
{
	event Action<GoodType> BlockWithPowerUp;
}
