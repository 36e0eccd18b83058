using System;
using System.Reflection;
using EvmeLor;
using UnityEngine;
using Xunit;

public class StateTests : GameTest
{
	static StatsManager NewStats()
	{
		return new GameObject("Stats").AddComponent<StatsManager>();
	}

	/// <summary>Sets the round's score, which GameLoop counts up while the player is alive.</summary>
	internal static void SetScore(double seconds)
	{
		typeof(GameLoop).GetField("currentScore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, seconds);
	}

	static void PlayRound(StatsManager stats, double score, uint coins, int wave, long level)
	{
		stats.ProcessAttempt();
		stats.currencyCurrent += coins;
		stats.currencyCollected += coins;
		stats.ProcessScore(score, wave, level);
		stats.ProcessCurrency();
	}

	[Fact]
	public void RoundsUpdateRecordsAndLeaderboardsAndSurviveARestart()
	{
		Social.ReportedScores.Clear();
		var stats = NewStats();
		PlayRound(stats, 42.5, 7, 2, 3);
		PlayRound(stats, 10, 3, 1, 3);

		Assert.Contains((42500L, LeaderboardConstants.HIGH_SCORE), Social.ReportedScores);
		Assert.Contains((3L, LeaderboardConstants.MOST_COINS_IN_MATCH), Social.ReportedScores);
		Assert.Contains((10L, LeaderboardConstants.MOST_COINS_ALL_TIME), Social.ReportedScores);

		EngineLoop.Reset();
		stats = NewStats();
		Assert.Equal(42.5, stats.highScore);
		Assert.Equal(52.5, stats.scoreAllTime);
		Assert.Equal(2u, stats.attempts);
		Assert.Equal(2, stats.highestWave);
		Assert.Equal(7, stats.mostCoinsEarnedInASession);
		Assert.Equal(10ul, stats.currencyCollected);
		Assert.Equal(0u, stats.currencyCurrent);
	}

	[Fact]
	public void DeathRaisesDeathWithTheHazardsAndTotalCounts()
	{
		var stats = NewStats();
		(PropType, uint, uint) last = default;
		stats.Death += (hazard, byHazard, total) => last = (hazard, byHazard, total);

		stats.PlayerDied(PropType.Cow);
		stats.PlayerDied(PropType.Anvil);
		stats.PlayerDied(PropType.Cow);

		Assert.Equal((PropType.Cow, 2u, 3u), last);
		Assert.Equal(3u, stats.totalDeaths);
	}

	[Fact]
	public void CrossingALevelRaisesLevelUpAndAWaveWaveUp()
	{
		var stats = NewStats();
		stats.scoreAllTime = 50;
		var xp = new GameObject("Loot").AddComponent<XPManager>();
		xp.Difficulty = 1f;
		xp.waveLength = 10f;
		xp.insanityLength = 5f;
		int levelUp = 0, waveUp = 0;
		xp.LevelUp += level => levelUp = level;
		xp.WaveUp += wave => waveUp = wave;
		SetScore(0);
		xp.OnEnable();

		SetScore(9.5);
		Frames(1);
		Assert.Equal(0, levelUp);
		SetScore(10);
		Frames(1);
		Assert.Equal(2, levelUp);
		Assert.True(xp.playerLevel % 1 < xp.playerLevelPrev % 1);
		Assert.Equal(0, waveUp);

		SetScore(15);
		Frames(1);
		Assert.Equal(2, waveUp);
		Assert.Equal(15f, xp.waveStart);
		Assert.Equal(3, xp.GetWaveLevel(30));
	}

	[Fact]
	public void CostumeTimerTierAndDueTimePersist()
	{
		var stats = NewStats();
		var notifications = new GameObject("Notifications").AddComponent<NotificationManager>();
		var timer = new CostumeTimer(stats, null, notifications);
		timer.OnGameStart();
		Assert.Equal(1, stats.CurrentCostumeTier);
		Assert.True(timer.IsCostumeReady);

		timer.Reset();
		DateTime due = stats.NextCostumeAward;
		Assert.InRange(due - DateTime.Now, TimeSpan.FromMinutes(5.9), TimeSpan.FromMinutes(6));

		EngineLoop.Reset();
		stats = NewStats();
		Assert.Equal(2, stats.CurrentCostumeTier);
		Assert.Equal(due, stats.NextCostumeAward);
		Assert.False(new CostumeTimer(stats, null, notifications).IsCostumeReady);
	}
}
