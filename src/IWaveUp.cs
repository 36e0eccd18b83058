using System;

/// <summary>
/// Raised when a new wave is reached.
/// </summary>
public interface IWaveUp : IEventSource
{
	event Action<int> WaveUp;
}
