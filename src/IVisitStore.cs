using System;

/// <summary>
/// Raised when the store opens.
/// </summary>
public interface IVisitStore : IEventSource
{
	event Action VisitStore;
}
