using System;

/// <summary>
/// Raised when the tutorial is finished.
/// </summary>
public interface ICompleteTutorial : IEventSource
{
	event Action CompleteTutorial;
}
