/*
 * Plays named Animator states as promises. The options are filled in and the state is played. The
 * promise settles once the state is seen starting and then reaching its end, and the object can
 * optionally be deactivated afterwards. Entry runs activate the object first, and exit runs force
 * deactivation on completion. Waiting is polled through the PromiseTimer held in the options.
 */
using System;
using RSG;
using UnityEngine;

namespace EvmeLor.UI.Animation
{
    public static class AnimationHelper
    {
        /// <summary>
        /// Fields already set in options win over the arguments, and the passed options object is
        /// modified in place, so reusing one options instance keeps the animator and animation from
        /// its first use.
        /// </summary>
        private static AnimationOptions SetupOptions(Animator animator, string animation, AnimationOptions options = null)
        {
            if (options == null)
            {
                options = new AnimationOptions();
            }
            options.animator = options.animator ?? animator;
            if (options.animator == null)
            {
                throw new ArgumentNullException("animator", "You must pass in an animator!");
            }
            options.animation = options.animation ?? animation;

            // With disableOnExit, an inactive object counts as both started and finished, so
            // deactivating the object mid-run ends both waits.
            if (options.disableOnExit)
            {
                // These closures read the animator and animation that are played, from options.
                options.hasAnimationStarted = options.hasAnimationStarted ?? (() => !options.animator.gameObject.activeInHierarchy || options.animator.GetCurrentAnimatorStateInfo(0).IsName(options.animation));
                options.hasAnimationFinished = options.hasAnimationFinished ?? (() => !options.animator.gameObject.activeInHierarchy || options.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
            }
            else
            {
                options.hasAnimationStarted = options.hasAnimationStarted ?? (() => options.animator.GetCurrentAnimatorStateInfo(0).IsName(options.animation));
                options.hasAnimationFinished = options.hasAnimationFinished ?? (() => options.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
            }

            // Speed is written to the Animator itself and stays in effect for later playback on
            // it.
            options.animator.speed = options.speed;

            return options;
        }

        public static IPromise RunEntryAnimation(string path, string animation, AnimationOptions options = null)
        {
            // GameObject.Find only matches active objects, so the path must point at an active
            // object that carries an Animator.
            Animator animator = GameObject.Find(path).GetComponent<Animator>();
            return RunEntryAnimation(animator, animation, options);
        }

        public static IPromise RunEntryAnimation(Animator animator, string animation, AnimationOptions options = null)
        {
            if (!animator.gameObject.activeInHierarchy)
            {
                animator.gameObject.SetActive(true);
            }
            return RunAnimation(animator, animation, options);
        }

        public static IPromise RunExitAnimation(Animator animator, string animation, AnimationOptions options = null)
        {
            if (options == null)
            {
                options = new AnimationOptions();
            }
            options.disableOnExit = true;
            return RunAnimation(animator, animation, options);
        }

        public static IPromise RunAnimation(Animator animator, string animation, AnimationOptions options = null)
        {
            options = SetupOptions(animator, animation, options);

            IPromise p = Promise.Resolved()
                .Then(() =>
                    {
                        options.animator.Play(options.animation, options.layer, options.normalizedStartTime);
                    })
                .Then(() => options.timer.WaitUntil(timeData => options.hasAnimationStarted()))
                .Then(() => options.timer.WaitUntil(timeData => options.hasAnimationFinished()));

            if (options.disableOnExit)
            {
                p = p.Then(() => options.animator.gameObject.SetActive(false));
            }

            return p;
        }

        public static IPromise RunAnimation(string path, string animation, AnimationOptions options)
        {
            Animator animator = GameObject.Find(path).GetComponent<Animator>();

            return RunAnimation(animator, animation, options);
        }

        public class AnimationOptions
        {
            public Animator animator;
            public string animation;
            public PromiseTimer timer;
            public Func<bool> hasAnimationStarted;
            public Func<bool> hasAnimationFinished;
            public bool disableOnExit;

            public float speed = 1f;
            /// <summary>
            /// The default started and finished checks read layer 0 state info regardless of this
            /// layer.
            /// </summary>
            public int layer = -1;
            public float normalizedStartTime = float.NegativeInfinity;

            public AnimationOptions()
            {
                // Constructing options needs UIManager.Instance; an object initializer can replace
                // the timer afterwards.
                timer = UIManager.Instance.promiseTimer;
            }
        }
    }
}
