using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The day and night cycle: each wave moves on to the next time of day, wrapping round after the
/// last. There is no scene lighting behind it here; it keeps the time of day and reports changes.
/// </summary>
public class LightingManager : MonoBehaviour, ITimeOfDay
{
	public static LightingManager instance;

	public event Action<TimeOfDay, TimeOfDay> TimeOfDayChange;

	private TimeOfDay timeOfDay;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		XPManager.Instance.WaveUp += OnWaveUp;
	}

	void OnWaveUp(int waveLevel)
	{
		TimeOfDay previous = timeOfDay;
		timeOfDay = TimeOfDayOf(waveLevel);
		if (TimeOfDayChange != null)
			TimeOfDayChange(previous, timeOfDay);
	}

	static TimeOfDay TimeOfDayOf(int waveLevel)
	{
		return (TimeOfDay)((waveLevel - 1) % Enum.GetValues(typeof(TimeOfDay)).Length);
	}

	/// <summary>
	/// Winds the cycle back to the first wave's time of day over the given seconds. Going back
	/// passes no time of day, so nothing is reported.
	/// </summary>
	public IEnumerator ResetDayNightCycle(int waveLevel, int seconds)
	{
		yield return new WaitForSeconds(seconds);
		timeOfDay = TimeOfDayOf(1);
	}
}
