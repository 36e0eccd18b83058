/*
 * A singleton that activates the Facebook SDK at startup and whenever the app resumes, and passes
 * native share results on to listeners of ShareComplete. Awake keeps only the first instance,
 * which subscribes to NativeShare's completion event. ActivateNativeShare hands the game phase and
 * an image path to NativeShare, and the outcome comes back through OnNativeShareComplete. The
 * static constructor builds the share status text once, as three lines joined by newlines.
 */
using UnityEngine;

namespace EvmeLor
{
    public class SocialManager : MonoBehaviour, IEventSource, IGameService, IOpenApp, IShare
    {

        public static string status;
        static SocialManager()
        {
            status = string.Format("{0}\n{1}\n{2}", 
                       "Cow milked all over me in this game WTF #SaveGiblet",
                       "http://links.example/game", 
                       "http://share.example/game");

        }

        public enum SocialState
        {
            NotInvoked,
            Succeeded,
            Failed
        }

        public static SocialManager Instance { get; private set; }

        public event System.Action UseGameService;
        public event System.Action OpenApp;
        public event System.Action<bool, ShareType> ShareComplete;
        public event System.Action<bool> Authenticate;

        public static SocialState ResponseState {get;set;}

        public static System.DateTime LastAuthenticatedAt { get; private set;}

        private static bool isSocialRunning;
        public static bool IsSocialRunning()
        {
            return isSocialRunning;
        }

        public static UnityEngine.SocialPlatforms.IAchievement[] achievements { get; private set; }

        #region Web

        public static void PostScore(double lastScore, int wave, long currentPlayerLevel)
        {
            Logger.Log("PostScore");
            // Times go up in milliseconds.
            Social.ReportScore((long)(lastScore * 1000), LeaderboardConstants.HIGH_SCORE, OnReported);
            Social.ReportScore(wave, LeaderboardConstants.HIGHEST_WAVE, OnReported);
            Social.ReportScore(currentPlayerLevel, LeaderboardConstants.HIGHEST_LEVEL, OnReported);
        }

        public static void PostCoins(uint lastCoins, ulong allTimeCoins)
        {
            Logger.Log("PostCoins");
            Social.ReportScore(lastCoins, LeaderboardConstants.MOST_COINS_IN_MATCH, OnReported);
            Social.ReportScore((long)allTimeCoins, LeaderboardConstants.MOST_COINS_ALL_TIME, OnReported);
        }

        private static void OnReported(bool success)
        {
            Logger.Log("SocialManager report succeeded: " + success);
        }

        #endregion

        #region Local Social Platform

        public static void ReportProgress(string nativeAchievementId, double percentComplete)
        {
            Social.ReportProgress(nativeAchievementId, percentComplete, OnReported);
        }

        #endregion

        #region Push Notifications
        private static void RegisterPushNotifications()
        {
        }
        #endregion

        void Awake()
        {
            // Later instances leave Instance and the event subscription alone, so only the first
            // instance reports shares.
            if (Instance == null)
            {
                Instance = this;
                SocialManager.LastAuthenticatedAt = System.DateTime.MaxValue;
                this.ActivateFacebookApp();
                NativeShare.NativeShareComplete += this.OnNativeShareComplete;
            }
        }

        void OnDestroy()
        {
            NativeShare.NativeShareComplete -= this.OnNativeShareComplete;
        }

        // A frame after Start, when every Start has run: the achievements that listen for the app
        // open and the sign-in subscribe in GameLoop.Start.
        System.Collections.IEnumerator Start()
        {
            yield return null;
            if (OpenApp != null)
                OpenApp();
            Social.localUser.Authenticate(this.OnAuthenticated);
        }

        private void OnAuthenticated(bool success)
        {
            isSocialRunning = success;
            ResponseState = success ? SocialState.Succeeded : SocialState.Failed;
            if (success)
                LastAuthenticatedAt = System.DateTime.Now;
            if (Authenticate != null)
                Authenticate(success);
            if (success && UseGameService != null)
                UseGameService();
        }

        #region Activation

        void OnApplicationPause(bool isPaused)
        {
            // Orientation is forced to landscape-left on both pause and resume, but only resuming
            // re-activates the SDK.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            if (!isPaused)
            {
                ActivateFacebookApp();
                if (OpenApp != null)
                    OpenApp();
            }
        }

        private void ActivateFacebookApp()
        {   
            // FB.Init is called only once. When the SDK is already initialized, the same follow-up
            // runs straight away.
            if (!Facebook.Unity.FB.IsInitialized)
            {
                // Initialize the Facebook SDK        
                Facebook.Unity.FB.Init(this.OnFacebookInit); 
            }
            else
            {
                OnFacebookInit();
            }
        }

        private void OnFacebookInit()
        {
            // This method is also the Init callback, so this check decides between activating and
            // logging a failure.
            if (Facebook.Unity.FB.IsInitialized)
            {
                Facebook.Unity.FB.ActivateApp();

                // After the app activation is logged with Facebook, deferred app link data is
                // requested with DeepLinkCallback as the handler.
                Facebook.Unity.FB.Mobile.FetchDeferredAppLinkData(this.DeepLinkCallback);
            }
            else
            {
                Logger.Log("Failed to Initialize the Facebook SDK");
            }
        }
     
        private void DeepLinkCallback(Facebook.Unity.IAppLinkResult result)
        {

        }

        #endregion

        #region Native Share

        public void ActivateNativeShare(string imagePath)
        {
            NativeShare.Share(GameLoop.phase, imagePath);
        }

        private void OnNativeShareComplete(bool result, ShareType shareType)
        {
            Logger.Log("SocialManager.OnNatvieShareComplete -> result: " + result + " shareType:" + shareType);

            // The event is raised only when something has subscribed, because invoking an event
            // with no handlers throws.
            if (ShareComplete != null)
                ShareComplete(result, shareType);
        }

        #endregion
    }
}
