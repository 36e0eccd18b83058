/*
 * Decides whether a rate-the-game button should appear and animates it in and out. Show makes it
 * visible either once the player has reached the death threshold without rating, or after they
 * have rated and the stored rating timeout has passed; it then slides the button in with DOTween.
 * A click plays the "ClickOn" animator state, whose completion is timed by a PromiseTimer that
 * Update advances each frame, then slides the button out. The click also records the rating in
 * StatsManager, logs an analytics event and opens the store URL. The click listener is added on
 * enable and removed on disable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RSG;
using EvmeLor.UI.Animation;

namespace EvmeLor.UI
{
    public class RateGameButton : MonoBehaviour
    {
        const int DEATH_COUNT_REQUIRED = 5; // Amount of Deaths before first rating popup

        private static readonly string RATE_URL_ANDROID = "market://details?id=YOUR_ANDROID_PACKAGE_ID";
        private static readonly string RATE_URL_IOS = "itms-apps://itunes.apple.com/app/idYOUR_IOS_APP_ID";

        private Animator _buttonAnimator;
        /// <summary>
        /// Promises from this timer only progress while Update feeds it deltaTime, so deactivating
        /// the object stalls any pending slide-out.
        /// </summary>
        private PromiseTimer _promiseTimer = new PromiseTimer();

        void Awake()
        {
            _buttonAnimator = transform.Find("Button").GetComponent<Animator>();
        }

        void Update()
        {
            _promiseTimer.Update(Time.deltaTime);
        }

        void OnEnable()
        {
            RegisterListener();
        }

        void OnDisable()
        {
            UnregisterListener();
        }

        private void RegisterListener()
        {
            GetComponentInChildren<Button>().onClick.AddListener(OnButtonClicked);
        }

        private void UnregisterListener()
        {
            // This clears every listener on the child button, not only OnButtonClicked.
            GetComponentInChildren<Button>(true).onClick.RemoveAllListeners();
        }

        private void OnButtonClicked()
        {
            PlayOut();
            StatsManager.instance.ProcessRated();
            AnalyticsLogger.LogEvent("Rate Game", null, null);
            Application.OpenURL(RATE_URL_ANDROID);
        }

        public void Show()
        {
            // For example, 5 attempts and not yet rated gives true; 3 attempts, already rated and
            // a timeout in the past also gives true.
            bool shouldShow = ShouldShowRatingFirstTime() || ShouldShowRatingAfterTimeout();
            this.gameObject.SetActive(shouldShow);
            if (shouldShow)
                PlayIn();
        }

        private bool ShouldShowRatingFirstTime()
        {
            uint attempts = StatsManager.instance.attempts;
            return (attempts >= DEATH_COUNT_REQUIRED && !StatsManager.instance.HasRated);
        }

        private bool ShouldShowRatingAfterTimeout()
        {
            // Compared against local time from DateTime.Now.
            if (StatsManager.instance.HasRated)
                return DateTime.Now > StatsManager.instance.RatingTimeout;
            else
                return false;
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        private void PlayIn()
        {
            // Slides the anchored X position to 5 over 0.2 seconds; PlayOut moves it back to -100.
            gameObject.GetComponent<RectTransform>().DOAnchorPosX(5f, 0.2f);
        }

        private void PlayOut()
        {
            var options = new AnimationHelper.AnimationOptions() 
                {
                    timer = _promiseTimer
                };

            // The slide-out only starts once the animation promise resolves.
            AnimationHelper.RunAnimation(_buttonAnimator, "ClickOn", options).Then(() => {
                gameObject.GetComponent<RectTransform>().DOAnchorPosX(-100f, 0.2f);
            });
        }
    }

}
