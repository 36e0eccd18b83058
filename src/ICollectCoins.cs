using System;

/// <summary>
/// Raised with the all-time total of coins collected.
/// </summary>
public interface ICollectCoins : IEventSource
{
	event Action<ulong> CollectCoins;
}
