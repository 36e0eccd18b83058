using System;

/// <summary>
/// Raised when the app is opened.
/// </summary>
public interface IOpenApp : IEventSource
{
	event Action OpenApp;
}
