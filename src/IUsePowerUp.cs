using System;

/// <summary>
/// Raised when a power-up is used.
/// </summary>
public interface IUsePowerUp : IEventSource
{
	event Action<GoodType> UsePowerUp;
}
