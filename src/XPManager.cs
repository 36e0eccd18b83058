using System;
using UnityEngine;

/// <summary>
/// Turns time survived into the player's fractional level and the round's waves. The level counts
/// the lifetime score in whole seconds, so during play it moves once a second.
/// </summary>
public class XPManager : MonoBehaviour, ILevelUp, IWaveUp
{
	public static XPManager Instance { get; private set; }

	public event Action<int> LevelUp;
	public event Action<int> WaveUp;

	public float PlayerLevelStart = 1f;
	public float PlayerLevelMax = 100f;
	/// <summary>
	/// Getting n levels above the start takes n to the power Difficulty minutes, e.g. 9 minutes
	/// for 3 levels with 2.
	/// </summary>
	public float Difficulty = 2f;

	/// <summary>
	/// A wave is waveLength seconds of play, then insanityLength seconds of drops at full
	/// difficulty whose last insanityBufferEnd seconds are spared.
	/// </summary>
	public float waveLength = 30f;
	public float insanityLength = 5f;
	public float insanityBufferEnd = 1f;

	[HideInInspector] public float waveStart;
	[HideInInspector] public int waveLevel = 1;
	[HideInInspector] public double playerLevel;
	[HideInInspector] public double playerLevelPrev;

	// The lifetime score when this attempt began; the attempt's own score counts on top of it.
	private double scoreAtStart;

	public int playerLevelInt
	{
		get { return (int)playerLevel; }
	}

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		// Again once every Awake has run and the statistics are read, so the menu shows the saved level.
		OnEnable();
	}

	/// <summary>
	/// Starts a new attempt at wave 1 from the lifetime score saved so far.
	/// </summary>
	public void OnEnable()
	{
		scoreAtStart = StatsManager.instance != null ? StatsManager.instance.scoreAllTime : 0;
		waveStart = 0f;
		waveLevel = 1;
		playerLevel = playerLevelPrev = GetPlayerLevel((int)scoreAtStart / 60f);
	}

	void Update()
	{
		playerLevelPrev = playerLevel;
		playerLevel = GetPlayerLevel((int)(scoreAtStart + GameLoop.CurrentScore) / 60f);
		if (playerLevelInt > (int)playerLevelPrev && LevelUp != null)
			LevelUp(playerLevelInt);

		int wave = GetWaveLevel(GameLoop.CurrentScore);
		if (wave > waveLevel)
		{
			waveLevel = wave;
			waveStart = (wave - 1) * (waveLength + insanityLength);
			if (WaveUp != null)
				WaveUp(waveLevel);
			StartCoroutine(UIManager.DisplayWaveReward());
		}
	}

	public double GetPlayerLevel(float minutes)
	{
		return Math.Min(PlayerLevelStart + Math.Pow(minutes, 1.0 / Difficulty), PlayerLevelMax);
	}

	/// <summary>
	/// The wave a score in seconds falls in, counting from 1.
	/// </summary>
	public int GetWaveLevel(double seconds)
	{
		return 1 + (int)(seconds / (waveLength + insanityLength));
	}
}
