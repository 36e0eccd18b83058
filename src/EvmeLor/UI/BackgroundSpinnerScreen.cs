/*
 * Manages one full-screen wait overlay that is loaded once from Resources and shared by every
 * BackgroundSpinnerScreen through static fields, so each instance reparents the same object to its
 * camera. Show fades the overlay in with its animator, or for transparent instances just activates
 * it with zero alpha. Hide reverses that, and in the transparent case can first play a splatter
 * Out and an explosion in sequence. A shared closing flag coordinates the two methods, and every
 * wait polls animator state through UIManager's promise timer.
 */
using System;
using System.Collections.Generic;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeLor.UI
{
    public class BackgroundSpinnerScreen
    {
        /// <summary>
        /// Static, so every instance drives the same overlay object.
        /// </summary>
        private static GameObject _spinnerScreenPrefab;
        /// <summary>
        /// Set for the duration of a Hide and cleared in DeactivateSpinner.
        /// </summary>
        private static bool _isSpinnerClosing;
        private GameObject _camera;
        private bool _isTransparent;

        /// <summary>
        /// Each construction points the shared overlay's canvas at this camera and parents the
        /// overlay there, taking it from any previous owner.
        /// </summary>
        public BackgroundSpinnerScreen(GameObject camera, bool isTransparent = false)
        {
            _camera = camera;
            _isTransparent = isTransparent;
            IsSpinnerVisible = true;
            SplatterColor = new Color(0.6f, 0.87f, 0.2f);
            
            
            Canvas canvas = SpinnerScreenPrefab.GetComponent<Canvas>();
            canvas.worldCamera = _camera.GetComponent<Camera>();
            SpinnerScreenPrefab.transform.SetParent(_camera.transform);
        }

        public Color SplatterColor { get; set; }
        public bool ShouldExplode { get; set; }

        /// <summary>
        /// Created on first access at local z 3 on a fixed layer; later accesses return the same
        /// object. A destroyed instance compares equal to null, so it would be recreated.
        /// </summary>
        public GameObject SpinnerScreenPrefab
        {
            get
            {
                if (_spinnerScreenPrefab == null)
                {
                    _spinnerScreenPrefab =
                        UnityEngine.Object.Instantiate(Resources.Load("UI/ExternalWaitScreen", typeof (GameObject))) as GameObject;
                    Vector3 pos = _spinnerScreenPrefab.transform.localPosition;
                    pos = new Vector3(pos.x, pos.y, 3.0f);
                    _spinnerScreenPrefab.transform.localPosition = pos;
                    _spinnerScreenPrefab.name = "ExternalWaitScreen";
                    _spinnerScreenPrefab.layer = 16;
                }
                return _spinnerScreenPrefab;
            }
        }

        /// <summary>
        /// Read by Show to decide whether the spinner child is displayed.
        /// </summary>
        public bool IsSpinnerVisible { get; set; }

        public GameObject OverlayBackground { get { return SpinnerScreenPrefab.transform.Find("OverlayBackground").gameObject; } }
        public GameObject SplatterParent { get { return OverlayBackground.transform.Find("SplatterParent").gameObject; } }

        /// <summary>
        /// All waits poll on UIManager's timer, so they advance only while that timer is updated.
        /// </summary>
        private PromiseTimer promiseTimer { get { return UIManager.Instance.promiseTimer; } }

        public IPromise Show()
        {
            // Showing while a Hide is still closing the overlay waits for that Hide to finish, so
            // the overlay is shown again instead of being deactivated under this caller.
            if (_isSpinnerClosing && SpinnerScreenPrefab.activeInHierarchy)
            {
                return promiseTimer.WaitUntil(_ => !_isSpinnerClosing).Then(() => Show());
            }

            // If the overlay is already showing, this returns without reapplying this instance's
            // transparency or spinner settings.
            if (SpinnerScreenPrefab.activeInHierarchy)
            {
                return Promise.Resolved();
            }

            // Alpha 191 of 255, as Color takes it from 0 to 1.
            float overlayAlpha = 191.0f / 255.0f;
            bool shouldEnableAnimator = true;

            if (_isTransparent)
            {
                overlayAlpha = 0.0f;
                shouldEnableAnimator = false;
            }

            var overlayBackgroundImage = OverlayBackground.GetComponent<Image>();
            overlayBackgroundImage.color = new Color(overlayBackgroundImage.color.r, overlayBackgroundImage.color.g, overlayBackgroundImage.color.b, overlayAlpha);

            var animator = OverlayBackground.GetComponent<Animator>();
            // Hide checks this flag to choose between the animated close and the splatter and
            // explosion sequence.
            animator.enabled = shouldEnableAnimator;

            _isSpinnerClosing = false;
            
            var spinner = SpinnerScreenPrefab.transform.Find("OverlayBackground/Spinner").gameObject;
            spinner.SetActive(IsSpinnerVisible);
            
            SpinnerScreenPrefab.SetActive(true);

            if (_isTransparent)
            {
                return Promise.Resolved();
            }

            // The first wait lets the animator actually enter In, which happens on a later update.
            // The second waits until normalizedTime reaches 1, the end of one pass.
            return Promise.Resolved().Then(() =>
            {
                animator.Play("In", 0, 0f);
            }).Then(() =>
            {
                return promiseTimer.WaitUntil(time =>
                {
                    return animator.GetCurrentAnimatorStateInfo(0).IsName("In");
                });
            }).Then(() =>
            {
                return promiseTimer.WaitUntil(_ =>
                {
                    return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
                });
            });
        }
        
        

        /// <summary>
        /// Tints the splatter with SplatterColor and plays its In at double speed. The promise
        /// resolves when the clip finishes, after speed is set back to 1.
        /// </summary>
        public IPromise DisplaySplat()
        {
            var splatter = SplatterParent.transform.Find("Splatter").gameObject;
            
            var image = splatter.GetComponent<Image>();
            image.color = SplatterColor;
            
            var animator = splatter.GetComponent<Animator>();

            SplatterParent.SetActive(true);

            return Promise.Resolved().Then(() =>
            {
                animator.gameObject.SetActive(true);
                animator.speed = 2.0f;
                animator.Play("In", 0, 0f);
            }).Then(() =>
            {
                return promiseTimer.WaitUntil(time =>
                {
                    // Both waits also require the animator to be active and enabled, so they
                    // cannot resolve while the splatter is inactive.
                    return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("In");
                });
            }).Then(() =>
            {
                return promiseTimer.WaitUntil(_ =>
                {
                    return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
                });
            }).Then(() =>
            {
                animator.speed = 1.0f;
            });
        }

        /// <summary>
        /// Mirror of DisplaySplat using Out; it ends with the splatter deactivated, so the next
        /// Hide skips this step.
        /// </summary>
        private IPromise HideSplat()
        {
            var splatter = SplatterParent.transform.Find("Splatter").gameObject;
            var animator = splatter.GetComponent<Animator>();
            
            return Promise.Resolved().Then(() =>
            {
                animator.speed = 2.0f;
                animator.Play("Out", 0, 0f);
            }).Then(() =>
            {
                return promiseTimer.WaitUntil(time =>
                {
                    return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("Out");
                });
            }).Then(() =>
            {
                return promiseTimer.WaitUntil(_ =>
                {
                    return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
                });
            }).Then(() =>
            {
                animator.speed = 1.0f;
                splatter.SetActive(false);
            });
        }

        public IPromise Hide()
        {
            // _isSpinnerClosing, shared as the overlay is, makes overlapping Hide calls resolve
            // right away instead of running the close twice.
            if (!_isSpinnerClosing && SpinnerScreenPrefab.activeInHierarchy)
            {
                _isSpinnerClosing = true;

                var spinner = SpinnerScreenPrefab.transform.Find("OverlayBackground/Spinner").gameObject;
                spinner.SetActive(false);

                var animator = SpinnerScreenPrefab.GetComponentInChildren<Animator>();
                
                // An enabled animator means a non-transparent Show, so the overlay plays Out
                // before deactivating.
                if (animator.enabled)
                {
                    return Promise.Resolved().Then(() =>
                    {
                        animator.Play("Out");
                    }).Then(() =>
                    {
                        return promiseTimer.WaitUntil(time =>
                        {
                            return animator.GetCurrentAnimatorStateInfo(0).IsName("Out");
                        });
                    }).Then(() =>
                    {
                        return promiseTimer.WaitUntil(_ =>
                        {
                            return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
                        });
                    }).Then(() =>
                    {
                        DeactivateSpinner(true);
                    });
                }
                else
                {
                    var splatter = SplatterParent.transform.Find("Splatter").gameObject;
                    
                    // Promise.Sequence calls these factories one after another, each starting once
                    // the previous promise resolves.
                    var steps = new List<Func<IPromise>>();

                    if (splatter.activeInHierarchy)
                    {
                        steps.Add(HideSplat);
                    }

                    if (ShouldExplode)
                    {
                        steps.Add(Explode);
                    }
                    
                    steps.Add(() =>
                    {
                        return Promise.Resolved().Then(() =>
                        {
                            DeactivateSpinner(false);
                        });
                    });
                    
                    return Promise.Sequence(steps);
                }
            }
            return Promise.Resolved();
        }

        /// <summary>
        /// No Play call is made here; the first wait relies on the animator entering CostumePlosion
        /// after the object is activated.
        /// </summary>
        private IPromise Explode()
        {
            var splosion = OverlayBackground.transform.Find("Fartexplosion").gameObject;
            Animator animator = splosion.GetComponent<Animator>();
            splosion.SetActive(true);

            return Promise.Resolved().Then(() =>
            {
                return promiseTimer.WaitUntil(time =>
                {
                    return animator.GetCurrentAnimatorStateInfo(0).IsName("CostumePlosion");
                });
            }).Then(() =>
            {
                return promiseTimer.WaitUntil(_ =>
                {
                    return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
                });
            }).Then(() =>
            {
                splosion.SetActive(false);
            });
        }

        /// <summary>
        /// Ends both close paths. Clearing _isSpinnerClosing releases any Show waiting on it and
        /// lets the next Hide run.
        /// </summary>
        private void DeactivateSpinner(bool playAnimation)
        {
            var spinner = SpinnerScreenPrefab.transform.Find("OverlayBackground/Spinner").gameObject;

            if (spinner.activeInHierarchy)
            {
                spinner.SetActive(false);
            }
        
            if (playAnimation)
            {
                var animator = SpinnerScreenPrefab.GetComponentInChildren<Animator>();
                animator.Play("Out");
            }
            
            SpinnerScreenPrefab.SetActive(false);

            _isSpinnerClosing = false;
        }
    }
}
