using System;

/// <summary>
/// Raised when a share ends, with whether it went through and where.
/// </summary>
public interface IShare : IEventSource
{
	event Action<bool, ShareType> ShareComplete;
}
