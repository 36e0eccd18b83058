using System;

/// <summary>
/// Raised when a rewarded video has been watched.
/// </summary>
public interface IWatchAd : IEventSource
{
	event Action WatchAd;
}
