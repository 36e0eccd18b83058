using System;

/// <summary>
/// Raised when a good is bought with in-game currency, with its quantity.
/// </summary>
public interface IPurchaseVirtualGood : IEventSource
{
	event Action<GoodType, int> PurchaseVirtualGood;
}
