/*
 * Drives the opt-in button. It plays its In clip on start and listens for clicks while enabled. On
 * a click it stops listening, logs the opt-in and asks the manager at Core/Notifications to
 * register. Once the manager reports it is registered, it opens a confirmation notice on the
 * overlay camera. Its PromiseTimer only advances in Update, so the wait can resolve only while
 * this object is active.
 */
using RSG;
using UnityEngine;
using UnityEngine.UI;
using EvmeLor.UI;

namespace EvmeLor {
    /// <summary>
    /// The "notify me when the costume is ready" button. A click opts in to local notifications
    /// through the NotificationManager and confirms it with a notice.
    /// </summary>
    public class CostumeNotificationController : MonoBehaviour {
        /// <summary>
        /// This timer is created in Awake and advanced in Update; WaitUntil conditions are checked
        /// only when it advances.
        /// </summary>
        protected PromiseTimer _promiseTimer;
        protected Animator _buttonAnimator;

        protected bool HasOptedIn { get { return StatsManager.instance.HasOptedInForCostumeNotifications; } }

        /// <summary>
        /// The manager is looked up by path on every access, so the Core/Notifications object must
        /// exist whenever this property is read.
        /// </summary>
        private NotificationManager Notifications { get { return GameObject.Find("Core/Notifications").GetComponent<NotificationManager>(); } }

        protected virtual void Awake() {
            _promiseTimer = new PromiseTimer();
            _buttonAnimator = GetComponent<Animator>();
        }

        void Start() {
            Show();
        }

        void Update() {
            _promiseTimer.Update(Time.deltaTime);
        }

        void OnEnable() {
            RegisterListeners();
        }

        void OnDisable() {
            UnregisterListeners();
        }

        protected void RegisterListeners() {
            GetComponent<Button>().onClick.AddListener(OnClicked);
        }

        protected void UnregisterListeners() {
            // RemoveAllListeners clears every runtime listener on the button, not only OnClicked.
            GetComponent<Button>().onClick.RemoveAllListeners();
        }

        public virtual void OnClicked() {
            // Removing the listener first means later clicks are ignored, so a single click
            // registers only once.
            UnregisterListeners();
            AnalyticsLogger.LogEvent(AnalyticsLogger.EventTypes.NotificationOptIn);

            RegisterForNotifications().Then(() => new GenericModal(Constants.PhraseContainer.NotificationSuccess,
                Constants.PhraseContainer.NotificationSuccessFlavorText, GameObject.Find("UI Camera (Overlay)"), true).Open());
        }

        protected virtual void Show() {
            _buttonAnimator.Play("In", 0, 0f);
        }

        /// <summary>
        /// Resolves once the manager holds a registration, one frame after asking.
        /// </summary>
        protected IPromise RegisterForNotifications() {
            Notifications.RegisterForNotifications();
            // The condition is tested at each timer update, so the promise resolves on a later
            // frame.
            return _promiseTimer.WaitUntil(_ => Notifications.IsRegistered);
        }

        protected IPromise UnregisterForNotifications() {
            // Running the call inside Then turns any exception it throws into a rejection instead
            // of a throw.
            return Promise.Resolved().Then(() => Notifications.UnregisterForNotifications());
        }
    }
}
