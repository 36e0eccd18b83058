using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvmeLor;
using EvmeLor.Store;
using UnityEngine;

/// <summary>
/// The player's statistics: logins, attempts, deaths, scores, coins, the upsell bookkeeping, the
/// costume timer, rating and notification settings. Every instance field not marked NonSerialized
/// is kept in a file; OnStart (also run on Awake) reads it back and each change writes it.
/// </summary>
public class StatsManager : MonoBehaviour, IStatistics, IDeath, ICollectCoins, ICompleteTutorial
{
	private const string STATS_FILE_NAME = "stats.sig0";
	/// <summary>
	/// After a rating the rate button stays hidden this many days.
	/// </summary>
	private const int RATING_TIMEOUT_DAYS = 30;

	public static StatsManager instance;

	[field: NonSerialized] public event Action<PropType, uint, uint> Death;
	[field: NonSerialized] public event Action<ulong> CollectCoins;
	[field: NonSerialized] public event Action CompleteTutorial;

	public DateTime lastLogin;
	public bool tutorialCompleted;
	public uint attempts;
	public uint totalDeaths;
	// Indexed by the PropType value.
	private uint[] deathsByHazard = new uint[Enum.GetValues(typeof(PropType)).Length];

	// Scores are seconds survived.
	public double highScore;
	public double scoreAllTime;
	public int highestWave { get; private set; }

	// Coins this round and this wave; reset by ProcessAttempt and GameLoop.
	[NonSerialized] public uint currencyCurrent;
	[NonSerialized] public uint currencyWave;
	private ulong _currencyCollected;
	public int mostCoinsEarnedInASession { get; private set; }

	// Upsell: peaches fed this showing, and the hidden points that size the claim prize.
	public int peachesFed;
	public uint packagePoints;
	public int UpsellClaimCount { get; private set; }
	public DateTime LastTimeOfClaim;

	public int CurrentCostumeTier { get; private set; }
	public DateTime NextCostumeAward { get; private set; }
	private GoodType currentCostumeType = GoodType.GIBLETCLASSIC;

	public bool HasRated;
	public DateTime RatingTimeout;
	public bool HasOptedInForCostumeNotifications;
	public int lastAndroidNotificationId;
	public ShareType LastShareType;

	/// <summary>
	/// Coins collected in all; each change is reported through CollectCoins.
	/// </summary>
	public ulong currencyCollected
	{
		get { return _currencyCollected; }
		set {
			_currencyCollected = value;
			if (CollectCoins != null)
				CollectCoins(value);
		}
	}

	public bool NeverClaimedPrize
	{
		get { return UpsellClaimCount == 0; }
	}

	public Costume CurrentCostume
	{
		get { return CostumeDataManager.Costumes.First(c => c.Type == currentCostumeType); }
	}

	void Awake()
	{
		instance = this;
		// Read here too, so the components reading the statistics in their own Start (the costume
		// worn, the notification opt-in, the player level) see the saved values whatever the order.
		OnStart();
		NativeShare.NativeShareComplete += OnShareComplete;
	}

	void OnDestroy()
	{
		NativeShare.NativeShareComplete -= OnShareComplete;
	}

	void OnShareComplete(bool result, ShareType shareType)
	{
		if (result) {
			LastShareType = shareType;
			Save();
		}
	}

	public void OnStart()
	{
		var saved = FileUtility.ReadFile<Dictionary<string, object>>(STATS_FILE_NAME);
		if (saved == null)
			return;
		// A field missing from an older file keeps its default.
		foreach (FieldInfo field in SavedFields().Where(f => saved.ContainsKey(f.Name)))
			field.SetValue(this, saved[field.Name]);
	}

	private void Save()
	{
		FileUtility.SaveFile(STATS_FILE_NAME, SavedFields().ToDictionary(f => f.Name, f => f.GetValue(this)));
	}

	private IEnumerable<FieldInfo> SavedFields()
	{
		return GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
			.Where(f => !f.IsNotSerialized);
	}

	public TimeSpan TimeSpanSinceLastLogin()
	{
		return DateTime.Now - lastLogin;
	}

	public void UpdateLogin()
	{
		lastLogin = DateTime.Now;
		Save();
	}

	public void CompletedTutorial()
	{
		tutorialCompleted = true;
		Save();
		if (CompleteTutorial != null)
			CompleteTutorial();
	}

	public void ProcessAttempt()
	{
		attempts++;
		currencyCurrent = 0;
		Save();
	}

	public void PlayerDied(PropType hazard)
	{
		deathsByHazard[(int)hazard]++;
		totalDeaths++;
		Save();
		if (Death != null)
			Death(hazard, deathsByHazard[(int)hazard], totalDeaths);
	}

	public void ProcessScore(double score, int waveLevel, long levelFloor)
	{
		highScore = Math.Max(highScore, score);
		scoreAllTime += score;
		highestWave = Math.Max(highestWave, waveLevel);
		Save();
		SocialManager.PostScore(score, waveLevel, levelFloor);
	}

	public void ProcessCurrency()
	{
		mostCoinsEarnedInASession = Math.Max(mostCoinsEarnedInASession, (int)currencyCurrent);
		Save();
		SocialManager.PostCoins(currencyCurrent, currencyCollected);
	}

	public void ProcessCurrentCostume(Costume costume)
	{
		currentCostumeType = costume.Type;
		Save();
	}

	public void ProcessCostumeTimerChange(DateTime nextAward, int nextTier)
	{
		NextCostumeAward = nextAward;
		CurrentCostumeTier = nextTier;
		Save();
	}

	public void ProcessUpsellClaim()
	{
		UpsellClaimCount++;
		Save();
	}

	/// <summary>
	/// Each offer taken adds to the claim prize: a peach 1 point, a video or a share 5, a candy or
	/// umbrella pack 10 for each size up (tier 0 gives 10, tier 2 gives 30).
	/// </summary>
	public void GiftHiddenPoints(Recommendation offer, int tier)
	{
		switch (offer)
		{
		case Recommendation.Peach:
			packagePoints += 1;
			break;
		case Recommendation.Candy:
		case Recommendation.Umbrella:
			packagePoints += (uint)(10 * (tier + 1));
			break;
		default:
			packagePoints += 5;
			break;
		}
		Save();
	}

	public void ResetHiddenPoints()
	{
		packagePoints = 0;
		Save();
	}

	public void ProcessRated()
	{
		HasRated = true;
		RatingTimeout = DateTime.Now.AddDays(RATING_TIMEOUT_DAYS);
		Save();
	}

	public void OptInForNotifications(bool optIn)
	{
		HasOptedInForCostumeNotifications = optIn;
		Save();
	}

	public int getNextAndroidNotificationId()
	{
		lastAndroidNotificationId++;
		Save();
		return lastAndroidNotificationId;
	}
}
