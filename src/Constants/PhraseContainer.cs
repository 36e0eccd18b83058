/*
 * Holds the fixed user-facing text for the results screen, purchase outcomes, store alerts,
 * notifications, the costume hatch screen, Google Play Games sign-in, Android backup status and
 * store stock, as constants grouped by the comments above them. Several values begin with a
 * newline, so when shown they start one line lower than the text beside them.
 */
using UnityEngine;

namespace Constants
{
	/// <summary>
	/// Only const members, read as PhraseContainer.Name; no instance is needed.
	/// </summary>
	public class PhraseContainer
	{
		// results screen
		public const string Complete = "Complete!";
		public const string GotMonies = "Monies Nabbed";
		public const string Bonus = "BONUS!";
		public const string Rewards = "rewards!";
		public const string Oops = "Oops!";
		public const string GetRewardsForVids = "Get rewards for watching vids!"; 

		// iap success
		public const string PurchasedCoinsFlavorText = "\nOooh, Shiney!"; 
		public const string PurchasedCoinsSpentAll = "Don't spend them all in one...\n...nevermind!"; 
		public const string PurchasedPowerUps = "\nRight On!";
		public const string PurchasedPowerUpsFlavorText = "Maybe they will help you\nlose less badly?"; 
		
		// iap failures
		public const string PurchaseFailed = "\nPurchase Failed!";
		public const string PurchaseFailedFlavorText = "Oops! Your In App Purchase transaction died!";
		public const string PurchaseCostumeSucceeded = "\nPurchase Succeeded!";
		public const string PurchaseCostumeSucceededFlavorText = "Giblet has a brand new look,\nsame great taste.";
		
		// Store Alerts
		public const string CantConnect = "Can't Connect";
		/// <summary>
		/// Identical to the literal message AdManager shows in its no-internet alert, where
		/// NoInternet below serves as the title.
		/// </summary>
		public const string CantConnectFlavorText = "The action you are attempting \nrequires an active internet \nconnection. Please check your \ndevice settings and try again.\nThank you.";
		public const string Timeout = "\nLoading Timeout";
		public const string TimeoutFlavorText = "There hasn't been a response. What you were trying to do could still happen later.";
		/// <summary>
		/// NoVideo and NoVideoFlavorText match the title and message AdManager shows when no
		/// rewarded video is ready.
		/// </summary>
		public const string NoVideo = "Video Not Available";
		public const string NoVideoFlavorText = "The action you attempted failed because there was no video. Check settings or try again later.";
		public const string NoInternet = "No Internet Connection";
		
		// Notifications
		public const string NotificationSuccess = "Success!";
		public const string NotificationSuccessFlavorText = "You will receive a notification when your costume is ready!";
		
		//custom IAP
		public const string NotEnoughMonies = "You do not have enough money to purchase this.";

		//hatch screen 
		public const string CT_COSTUME_READY_LEFT = "Feed the\nGoatsie";
		public const string CT_COSTUME_READY_RIGHT = "Claim your\nCostume";
		// costumes timer active
		public const string CT_TIMER_ACTIVE_LEFT = "Feed the\nGoatsie";
		public const string CT_TIMER_ACTIVE_RIGHT = "Peaches help\nfinish faster";
		// player has unlocked all costumes
		public const string CT_ALL_UNLOCKED_LEFT = "Feed the\nGoatsie";
		public const string CT_ALL_UNLOCKED_RIGHT = "Get the\nMonies";
		
		//customAndroidAuth
		public const string GameServicesAuthFail = "Google Play Games\nAuthentication failed";
		public const string GameServicesAuthFailInstructions = "Please check your connection settings and your Google Play Games settings and try again. Thank you.";
		public const string GameServicesAuthFailInstructions_Store = "You must be online and logged in to use the store.";
		
		//android backup checker 
		public const string BackupFail = "\nAndroid Data Backup Disabled";
        public const string BackupSuccess = "\nAndroid Data Backup Enabled";

        //stock
        public const string StockUnavailable = "\nCould not reach the store. Please authenticate to Google Play and try again.";

    }
}
