/*
 * Thin static layer over the Facebook SDK's app-event logging. LogEvent and LogPurchase forward to
 * FB.LogAppEvent and FB.LogPurchase, and EventTypes holds the event-name strings callers pass in.
 * OfferEventType maps an upsell Recommendation to its click event name, so callers can log an
 * offer tap without a switch of their own.
 */
using Facebook.Unity;
using EvmeLor;
using System.Collections.Generic;
using UnityEngine;
using Logger = EvmeLor.Logger;

/// <summary>
/// Extension to communicate with Facebook SDK.
/// </summary>
class AnalyticsLogger
{
	/// <summary>
	/// Class containing event names.
	/// Length limitations per item based on Facebook SDK: http://developers.facebook.com/docs/reference/ios/current/constant/FBSDKAppEventNameParameterLimit/
	/// </summary>
	public static class EventTypes
	{
		/// <summary>
		/// Each value is sent verbatim as the app event name, so changing a string changes the name
		/// under which that event is recorded.
		/// </summary>
		public const string ActivatePowerUpInvincible = "Activate Candy PowerUp";
		public const string ActivatePowerUpShield = "Activate Umbrella PowerUp";
		public const string ChooseCostume = "Choose Costume";
		public const string CostumeClickBack = "Costume Click Back";
		public const string FacebookClicked = "Facebook Tap";
		public const string FastForwardCostumeCountdown = "Fast Forward Costume Countdown";
		public const string GameCenterClicked = "Game Center Clicked";
		public const string InvincibleClickedToStore = "Candy Clicked to Store";
		public const string LaunchedFromAndroidNotification = "Launched From Android Notification";
		public const string LevelUp = "Level Up";
		public const string MenuToCostumes = "Menu To Costumes";
		public const string NewBestScore = "New Best Score";
		public const string NewHighestWave = "New Highest Wave";
		public const string NotificationOptIn = "Notification Opt In";
		public const string NotificationOptInIOS = "Notification Opt In iOS";
		public const string NotificationToggleAndroid = "Notification Toggle Android";
		public const string PlayerDeath = "Player Death";
		public const string RateGame = "Rate Game";
		public const string ResultsShare = "Results Share";
		public const string ResultsTouchToContinue = "Results Touch To Continue";
		public const string RewardsToCostumes = "Rewards To Costumes";
		public const string ShareClicked = "Share Tap";
		public const string ShieldClickedToStore = "Umbrella Clicked to Store";
		public const string StartFromMenu = "Start from Menu";
		public const string StartFromReward = "Start from Reward";
		public const string StoreCandyShelfClicked = "Store Candy Shelf Clicked";
		public const string StoreClickedToStore = "Store Clicked to Store";
		public const string StoreCoinShelfClicked = "Store Coin Shelf Clicked";
		public const string StoreUmbrellaShelfClicked = "Store Umbrella Shelf Clicked";
		public const string TutorialCompleted = "Tutorial Completed";
		public const string TutorialStarted = "Tutorial Started";
		public const string TwitterClicked = "Twitter Tap";
		public const string UpsellCandyClicked = "Upsell Candy Clicked";
		public const string UpsellClaimAndContinue = "Upsell Claim and Continue";
		public const string UpsellPeachClicked = "Upsell Peach Clicked";
		public const string UpsellShareClicked = "Upsell Share Clicked";
		public const string UpsellShareCompleted = "Upsell Share Completed";
		public const string UpsellSkip = "Upsell Skip";
		public const string UpsellUmbrellaClicked = "Upsell Umbrella Clicked";
		public const string UpsellVideoClicked = "Upsell Video Clicked";
		public const string UpsellVideoClosed = "Upsell Video Closed";
		public const string UpsellVideoRewarded = "Upsell Video Rewarded";
		public const string WalletClickedToStore = "Coin Clicked to Store";
		public const string WatchVideoFromResults = "Watch Video from Results";
		public const string WatchVideoFromStore = "Watch Video from Store";
		public const string WaveUp = "Wave Up";
	}

	/// <summary>
	/// valueToSum and parameters are optional and passed through unchanged. A null name skips the
	/// SDK call with a warning, but the trailing debug log still runs on every call.
	/// </summary>
	public static void LogEvent(string eventName, float? valueToSum = null, Dictionary<string, object> parameters = null)
	{
	

		if (eventName != null)
		{
			FB.LogAppEvent(
				eventName,
				valueToSum,
				parameters);
		}
		else
		{
			Logger.LogWarning("Event name is null");
		}
		Logger.Log("* * * * TESTING FACEBOOK APP EVENT LOG: " + eventName);
	}

	public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
	{
		// Amount, optional currency and parameters go to FB.LogPurchase as given, with no checks
		// here.
		FB.LogPurchase(
			logPurchase, currency,
			parameters);
	}

	/// <summary>
	/// Maps each listed Recommendation to its upsell click name, for example Recommendation.Candy
	/// gives UpsellCandyClicked. Any other value returns null, which LogEvent turns into a warning
	/// instead of an SDK call.
	/// </summary>
	public static string OfferEventType(Recommendation offer)
	{
		switch (offer)
		{
			case Recommendation.Share:
				return AnalyticsLogger.EventTypes.UpsellShareClicked;
			case Recommendation.Candy:
				return AnalyticsLogger.EventTypes.UpsellCandyClicked;
			case Recommendation.Umbrella:
				return AnalyticsLogger.EventTypes.UpsellUmbrellaClicked;
			case Recommendation.Peach:
				return AnalyticsLogger.EventTypes.UpsellPeachClicked;
			case Recommendation.Video:
				return AnalyticsLogger.EventTypes.UpsellVideoClicked;
			default:
				return null;
		}
	}
}
