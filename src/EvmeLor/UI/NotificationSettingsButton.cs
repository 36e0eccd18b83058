/*
 * Toggles notification opt-in from a button. A click plays a sound, detaches listeners, logs an
 * analytics event, plays the click animation on the component's own timer, switches registration
 * and then reattaches the listeners. Show only sets the resting On or Off state.
 */
using RSG;
using EvmeLor.UI.Animation;
using UnityEngine;

namespace EvmeLor.UI {
    public class NotificationSettingsButton : CostumeNotificationController {
        private AudioSource audio;

        protected override void Awake() {
            base.Awake();
            audio = GetComponentInChildren<AudioSource>();
        }

        public override void OnClicked() {
            // SKIP CLICKS BEING ADDED TO THE QUEUE WHILE THE ANIMATION IS PLAYING
            audio.Play();
            UnregisterListeners();

            AnalyticsLogger.LogEvent("Notification Toggle Android");

            AnimationHelper.AnimationOptions options = new AnimationHelper.AnimationOptions {
                timer = _promiseTimer
            };

            // The clip reflects the state before toggling, so a player who is already opted in
            // sees ClickOff.
            string intro = "ClickOn";
            if (HasOptedIn)
                intro = "ClickOff";

            // A failed toggle is logged, and the listeners come back either way.
            AnimationHelper.RunAnimation(_buttonAnimator, intro, options)
                    .Then(() => ToggleNotifications())
                    .Catch(e => Logger.LogError(e))
                    .Done(() => RegisterListeners());
        }

        protected override void Show() {
            _buttonAnimator.Play(HasOptedIn ? "On" : "Off");
        }

        /// <summary>
        /// The click chain waits on the returned promise before restoring listeners.
        /// </summary>
        private IPromise ToggleNotifications() => HasOptedIn
                ? UnregisterForNotifications()
                : RegisterForNotifications();
    }
}
