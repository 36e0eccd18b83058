/*
 * Runs the upsell screen's animations as chains of RSG promises. Each method finds a scene object
 * by its hierarchy path and plays an Animator state. It then uses promiseTimer.WaitUntil twice:
 * first until that state is current, then until its normalizedTime reaches 1. Only after that does
 * it switch objects on or off. HideUpsell runs several hide chains in parallel with staggered
 * delays. OfferClicked handles a board click: it processes the offer, closes the board and routes
 * failures to HandleUpsellOfferException. StatsManager.instance.peachesFed picks the numbered
 * Shatter and Out states, and CloseOffer increments it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using RSG;
using EvmeLor;
using EvmeLor.Store;
using EvmeLor.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Logger = EvmeLor.Logger;

    public partial class UIManager : MonoBehaviour, IEventSource, IPurchaseVirtualGood, IVisitStore
    {
        /// <summary>
        /// Plays the shatter state that matches the number of peaches fed, for example 2 gives
        /// "Shatter2", on the Animator of Upsell/Prize. It waits until that state finishes. When
        /// peachesFed is zero or negative nothing plays and an already resolved promise is
        /// returned.
        /// </summary>
        private IPromise ShatterEgg()
        {
            var progress = StatsManager.instance.peachesFed;
            if (progress > 0)
            {
                var prize = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
                    .transform.Find("Prize")
                    .GetComponent<Animator>();
                return Promise.Resolved()
                    .Then(() =>
                    {
                        prize.Play($"Shatter{progress}", 0, 0);
                    })
                    .Then(() => promiseTimer.WaitUntil(_ => prize.isActiveAndEnabled
                                                            && prize.GetCurrentAnimatorStateInfo(0).IsName($"Shatter{progress}")))
                    .Then(() =>
                    {
                        // Both sounds start in the same step and neither is awaited, so the chain
                        // goes straight on to waiting for the animation to end.
                        PlayAudio("Sounds/UI/Upsell/Grenade", false);
                        PlayAudio("Sounds/UI/Upsell/Yeehaw", false);
                    })
                    .Then(() => promiseTimer.WaitUntil(_ => prize.isActiveAndEnabled
                                                            && prize.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f));
            }
            return Promise.Resolved();
        }

        /// <summary>
        /// Shows the prize panel for a reward. For Monies, amount is the count shown, so 1 gives "1
        /// Monie" and 5 gives "5 Monies". For Costume, amount is compared with the integer value of
        /// each costume's Type. Other reward values play the intro animations but leave the image
        /// and text as they were.
        /// </summary>
        private IPromise DisplayPrize(Recommendation reward, int amount)
        {
            // This Prize object is Upsell/Prize/Prize, a child of the Animator that ShatterEgg
            // drives. Flare and Prize are its siblings under Upsell/Prize.
            var flare = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Prize")
                .transform.Find("Flare")
                .GetComponent<Animator>();
            var prize = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Prize")
                .transform.Find("Prize")
                .GetComponent<Animator>();

            var glyph = prize.transform.Find("Glyph")
                .GetComponent<Animator>();

            var image = glyph.transform.Find("Image")
                .GetComponent<Animator>();

            var text = prize.transform.Find("Text")
                .GetComponent<Animator>();
            var quantity = text.transform.Find("Middle")
                .GetComponent<TextMeshProUGUI>();

            return Promise.Resolved()
                .Then(() =>
                {
                    // Removes the costume instance kept in prizeCostume from an earlier display,
                    // so at most one shown costume is tracked by the field.
                    Destroy(prizeCostume);
                    flare.gameObject.SetActive(true);
                    prize.gameObject.SetActive(true);
                })
                .Then(() =>
                {
                    flare.Play("In", 0, 0);
                    prize.Play("In", 0, 0);
                    glyph.Play("Throb", 0, 0);
                    // The text starts halfway through its Throb cycle, so it pulses out of step
                    // with the glyph.
                    text.Play("Throb", 0, 0.5f);
                    
                    switch (reward)
                    {
                        case Recommendation.Monies:
                            
                            image.gameObject.SetActive(true);
                            quantity.text = $"{amount} {(amount == 1 ? "Monie" : "Monies")}";
                            
                            image.Play("Monie", 0, 0);
                            break;
                        case Recommendation.Costume:
                            
                            // The Monie image is hidden here because the costume instance created
                            // below takes its place.
                            image.gameObject.SetActive(false);
                            quantity.text = "a costume";

                            // If no costume has a Type equal to amount, nothing is created, though
                            // the text still reads "a costume".
                            var costume = CostumeDataManager.Costumes.FirstOrDefault(c => (int)c.Type == amount);
                            
                            if (costume != null)
                            {
                                // Loads the prefab from Resources at "Characters/Costumes/"
                                // followed by the costume's Name, and keeps the instance in
                                // prizeCostume for the next call to destroy.
                                prizeCostume = Instantiate(Resources.Load($"{"Characters/Costumes"}/{costume.Name}")) as GameObject;
                                prizeCostume.name = "CostumePrize";
                                var costumeUIManager = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect").GetComponent<CostumeUIManager>();
                                prizeCostume.transform.SetParent(prize.transform);
                                // Placing the costume at the hidden image's local position, under
                                // the same Prize parent, puts it in the image's slot.
                                prizeCostume.transform.localPosition = image.transform.localPosition;
                                // The costume takes the unlocked material from the CostumeSelect
                                // screen's CostumeUIManager, so it is drawn the same way an
                                // unlocked costume is drawn there.
                                prizeCostume.GetComponent<Image>().material = costumeUIManager.unlocked;
                            }
                            break;
                    }
                })
                .Then(() => promiseTimer.WaitUntil(_ => prize.GetCurrentAnimatorStateInfo(0).IsName("In")))
                .Then(() => promiseTimer.WaitUntil(_ => prize.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f));
        }

        /// <summary>
        /// Plays Out on the flare and the prize and waits for both in parallel, then deactivates
        /// them. Each wait returns true at once for an animator that is null or inactive, so a
        /// missing or hidden element does not hold up the other.
        /// </summary>
        public IPromise HidePrize()
        {
            var flare = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Prize")
                .transform.Find("Flare")
                .GetComponent<Animator>();
            var prize = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Prize")
                .transform.Find("Prize")
                .GetComponent<Animator>();

            return Promise.Resolved()
                .Then(() =>
                {
                    // Only active animators are asked to play Out. An inactive one is skipped, and
                    // the waits below treat it as already finished.
                    if (flare != null && flare.isActiveAndEnabled)
                    {
                        flare.Play("Out", 0, 0);
                    }
                    if (prize != null && prize.isActiveAndEnabled)
                    {
                        prize.Play("Out", 0, 0);
                    }
                })
                .ThenAll(() => new IPromise[]
                {
                    promiseTimer.WaitUntil(_ => prize != null && prize.isActiveAndEnabled
                        ? prize.GetCurrentAnimatorStateInfo(0).IsName("Out")
                        : true),
                    promiseTimer.WaitUntil(_ => flare != null && flare.isActiveAndEnabled
                        ? flare.GetCurrentAnimatorStateInfo(0).IsName("Out")
                        : true)
                })
                .ThenAll(() => new IPromise[]
                {
                    promiseTimer.WaitUntil(_ => prize != null && prize.isActiveAndEnabled
                        ? prize.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f
                        : true),
                    promiseTimer.WaitUntil(_ => flare != null && flare.isActiveAndEnabled
                        ? flare.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f
                        : true)
                })
                .Then(() =>
                {
                    // Both objects are deactivated only after every wait above has resolved.
                    flare.gameObject.SetActive(false);
                    prize.gameObject.SetActive(false);
                });
        }

        /// <summary>
        /// Activates the ThumbToPlay element, plays In to the end and then starts Throb. The
        /// returned promise resolves as soon as Throb begins, not when it ends.
        /// </summary>
        public IPromise DisplayThumbToPlay()
        {
            var animator = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
                .transform.Find("ThumbToPlay")
                .GetComponent<Animator>();

            return Promise.Resolved()
                .Then(() => {
                    // The object must be active before Play, and the waits also require
                    // isActiveAndEnabled, so they do not finish while it is off.
                    animator.gameObject.SetActive(true);
                })
                .Then(() => {
                    animator.Play("In", 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("In")))
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() => {
                    animator.Play("Throb", 0, 0);
                });
        }

        /// <summary>
        /// Hides ThumbToPlay with its Out animation. If the object or its Animator is missing, or
        /// the object is inactive, it returns a resolved promise at once.
        /// </summary>
        public IPromise HideThumbToPlay()
        {
            var thumbToPlay = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/ThumbToPlay");

            if (thumbToPlay == null) {
                return Promise.Resolved();
            }

            if (!thumbToPlay.activeInHierarchy) {
                return Promise.Resolved();
            }

            var animator = thumbToPlay.GetComponent<Animator>();

            if (animator == null || !animator.isActiveAndEnabled) {

                // The object is active but its Animator is disabled. It is switched off directly,
                // because an Out animation could not play.
                if (animator != null && !animator.isActiveAndEnabled) {
                    thumbToPlay.SetActive(false);
                }

                return Promise.Resolved();
            }

            return Promise.Resolved()
                .Then(() => {
                    animator.Play("Out", 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => !animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).IsName("Out")))
                .Then(() => promiseTimer.WaitUntil(_ => !animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() => {
                    animator.gameObject.SetActive(false);
                });
        }

        /// <summary>
        /// Starts the goat, costume timer, mountain and trees hide chains at once. The stack hide
        /// starts after a 0.36666667 second wait. The unblur starts after 0.1 seconds and is
        /// followed by the scene reset. The result resolves only when every one of these has
        /// finished.
        /// </summary>
        private IPromise HideUpsell(bool isPrizeClaimed = false)
        {
            return Promise.Resolved()
                .ThenAll(() => new IPromise[]
                {
                    HideGoat(isPrizeClaimed),
                    HideCostumeTimer(),
                    HideMountain(),
                    HideTrees(),
                    promiseTimer.WaitFor(0.36666667f)
                        .Then(() => HideStack()),
                    promiseTimer.WaitFor(0.1f)
                        .Then(() => UnblurScene())
                        .Then(() => GameLoop.Instance.ResetScene())
                });
        }

        /// <summary>
        /// Plays the slide state named by dir on the Upsell Animator. The animator is enabled only
        /// for this slide and disabled once the state ends. It must stay enabled until then, or the
        /// waits do not complete.
        /// </summary>
        private IPromise SlideUpsell(string dir)
        {
            var upsell = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell").GetComponent<Animator>();
            return Promise.Resolved()
                .Then(() =>
                {
                    upsell.enabled = true;
                })
                .Then(() =>
                {
                    upsell.Play(dir, 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => upsell.isActiveAndEnabled && upsell.GetCurrentAnimatorStateInfo(0).IsName(dir)))
                .Then(() => promiseTimer.WaitUntil(_ => upsell.isActiveAndEnabled && upsell.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() =>
                {
                    upsell.enabled = false;
                });
        }

        private IPromise HideGoat(bool isPrizeClaimed = false)
        {
            // A claimed prize always uses "Out0". Otherwise the state follows peachesFed, for
            // example 3 gives "Out3".
            var progress = isPrizeClaimed ? 0 : StatsManager.instance.peachesFed;
            
            var goat = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Goat").GetComponent<Animator>();
            return Promise.Resolved()
                .Then(() =>
                {
                    goat.Play($"Out{progress}", 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => goat.isActiveAndEnabled && goat.GetCurrentAnimatorStateInfo(0).IsName($"Out{progress}")))
                .Then(() => promiseTimer.WaitUntil(_ => goat.isActiveAndEnabled && goat.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() =>
                {
                    // The goat is deactivated only after its Out state has fully played.
                    goat.gameObject.SetActive(false);
                });
        }

        private IPromise HideMountain()
        {
            var mountain = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Mountain").GetComponent<Animator>();
            return Promise.Resolved()
                .Then(() =>
                {
                    mountain.Play("Out", 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => mountain.isActiveAndEnabled && mountain.GetCurrentAnimatorStateInfo(0).IsName("Out")))
                .Then(() => promiseTimer.WaitUntil(_ => mountain.isActiveAndEnabled && mountain.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() => {
                    mountain.gameObject.SetActive(false);
                });
        }

        /// <summary>
        /// Animates the Claim element out and deactivates it only when isPrizeClaimed is false.
        /// When it is true, a resolved promise is returned and the element is left as it is.
        /// </summary>
        private IPromise HideClaim(bool isPrizeClaimed = false)
        {
            var claim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Claim").GetComponent<Animator>();
            
            if (!isPrizeClaimed)
            {
                return Promise.Resolved()
                    .Then(() => {
                        claim.Play("Out", 0, 0);
                    })
                    .Then(() => promiseTimer.WaitUntil(_ => claim.isActiveAndEnabled && claim.GetCurrentAnimatorStateInfo(0).IsName("Out")))
                    .Then(() => promiseTimer.WaitUntil(_ => claim.isActiveAndEnabled && claim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                    .Then(() => {
                        claim.gameObject.SetActive(false);
                    });
            }
            
            return Promise.Resolved();
        }

        private IPromise HideTrees()
        {
            var animator = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Trees").GetComponent<Animator>();
            return Promise.Resolved()
                .Then(() => {
                    animator.Play("Out", 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("Out")))
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() => {
                    animator.gameObject.SetActive(false);
                });
        }

        /// <summary>
        /// Hides or shows the trees by setting the alpha of every CanvasRenderer under Trees to 0
        /// or 1. Active state is not changed, so the objects stay in the hierarchy.
        /// </summary>
        private void ToggleTrees(bool enabled)
        {
            Logger.Log("ToggleTrees with enabled: " + enabled);
            var trees = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Trees");
            var renderers = trees.GetComponentsInChildren<CanvasRenderer>();
            foreach (var renderer in renderers)
            {
                renderer.SetAlpha(enabled ? 1.0f : 0.0f);
            }
        }

        /// <summary>
        /// After the stack's Out animation ends, all three boards are deactivated before the Stack
        /// itself. A board that is later reactivated on its own therefore does not show until the
        /// Stack is active again.
        /// </summary>
        private IPromise HideStack()
        {
            var animator = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Stack").GetComponent<Animator>();
            return Promise.Resolved()
                .Then(() => {
                    animator.Play("Out", 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("Out")))
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() => {
                    animator.transform.Find("Board1").gameObject.SetActive(false);
                    animator.transform.Find("Board2").gameObject.SetActive(false);
                    animator.transform.Find("Board3").gameObject.SetActive(false);
                    animator.gameObject.SetActive(false);
                });
        }

        /// <summary>
        /// Sets interactable on the Button of each active object tagged UpsellUI.
        /// FindGameObjectsWithTag returns only active objects. Each tagged object is expected to
        /// carry a Button.
        /// </summary>
        private void ToggleAllUpsellElements(bool enabled)
        {
            var elements = GameObject.FindGameObjectsWithTag("UpsellUI");

            foreach (var element in elements)
            {
                if (element.activeInHierarchy)
                {
                    element.GetComponent<UnityEngine.UI.Button>().interactable = enabled;
                }
            }
        }

        /// <summary>
        /// panelNum is appended to "Board" to find the clicked board, for example 2 gives
        /// Upsell/Stack/Board2. Steps run in order: click animation, analytics event, offer
        /// processing, hidden points, the costume timer's PeachFed, and then CloseOffer and
        /// FeedGoatsie in parallel.
        /// </summary>
        private void OfferClicked(int panelNum, Recommendation offer, int tier = 0, Good good = null)
        {
            var animator = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Stack/Board" + panelNum)
                .GetComponent<Animator>();

            // All upsell buttons are disabled before anything else, so no second click can start
            // another sequence. They are turned back on at the end of the chain and also in
            // HandleUpsellOfferException.
            ToggleAllUpsellElements(false);

            promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled)
                .Then(() => {
                    animator.Play("Click", 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("Click")))
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() => {
                    AnalyticsLogger.LogEvent(AnalyticsLogger.OfferEventType(offer));
                })
                .Then(() => {
                    // The step waits on the promise from Process. If Process rejects, the points,
                    // timer, close and feed steps are skipped and the Catch handler runs.
                    return EvmeLor.Upsell.UpsellOfferFactory.Create(offer, good).Process();
                })
                .Then(() => {
                    // Points are awarded only after the offer has processed without rejection,
                    // with tier passed through from the caller.
                    StatsManager.instance.GiftHiddenPoints(offer, tier);
                })
                .Then(() => {
                    var countdownController = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/CostumeTimer").transform.Find("Controller").GetComponent<CostumeTimerController>();
                    countdownController.PeachFed();
                })
                .ThenAll(() => new IPromise[] {
                    CloseOffer(panelNum),
                    FeedGoatsie(panelNum)
                })
                .Catch(e => {
                    HandleUpsellOfferException(e);
                })
                .Then(() => UpdateClaimButton())
                .Then(() => ToggleAllUpsellElements(true))
                .Done();
        }

        /// <summary>
        /// Maps each known offer exception type to a modal under the UI camera. A ModalException is
        /// only logged. NotEnoughCurrencyException shows the exception's own message. Any other
        /// type is logged as an error. Buttons are re-enabled in every case.
        /// </summary>
        private void HandleUpsellOfferException(Exception exception)
        {
            var uiParent = GameObject.Find("UI Camera (Overlay)");
            
            if (exception is ModalException)
            {
                Logger.Log("Modal canceled.");
            }
            else if (exception is TimeoutException)
            {
                var generic = new GenericModal(
                    "\nLoading Timeout",
                    "There hasn't been a response. What you were trying to do could still happen later.",
                    uiParent, true);
                generic.Open();
            }
            else if (exception is TransactionFailedException)
            {
                var generic = new GenericModal(
                    "\nPurchase Failed!",
                    "Oops! Your In App Purchase transaction died!",
                    uiParent, true);
                generic.Open();
            }
            else if (exception is NoInternetException)
            {
                var generic = new GenericModal(
                    "Can't Connect",
                    "The action you are attempting \nrequires an active internet \nconnection. Please check your \ndevice settings and try again.\nThank you.",
                    uiParent, true
                );
                generic.Open();
            }
            else if (exception is NoVideoAvailableException)
            {
                var generic = new GenericModal(
                    "Video Not Available",
                    "The action you attempted failed because there was no video. Check settings or try again later.",
                    uiParent, true
                );
                generic.Open();
            }
            else if (exception is NotEnoughCurrencyException)
            {
                var generic = new GenericModal(
                    "Oops!",
                    exception.Message,
                    uiParent, true);
                generic.Open();
            }
            else if (exception is StockUnavailableException)
            {
                var generic = new GenericModal(
                    "Oops!",
                    "\nCould not reach the store. Please authenticate to Google Play and try again.",
                    uiParent, true);
                generic.Open();
            }
            else
            {
                Logger.LogError(exception);
            }

            ToggleAllUpsellElements(true);
        }

        /// <summary>
        /// Waits for the end of the current frame, then swaps the board text's font. The font is
        /// loaded from Resources on each call, and its material is assigned along with it so that
        /// the two match.
        /// </summary>
        private IEnumerator UpdateOfferFont(int panelNum)
        {
            yield return new WaitForEndOfFrame();
            var board = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Stack/Board" + panelNum + "/Text");
            var boardText = board.GetComponent<TextMeshProUGUI>();
            TMP_FontAsset font = (TMP_FontAsset)Resources.Load("Cloudy_Updated/Cloudy_1016_Recessed", typeof(TMP_FontAsset));
            boardText.font = font;
            boardText.fontMaterial = font.material;
        }

        /// <summary>
        /// Marks a board as used. It increments peachesFed and removes the board's click listeners
        /// and interactivity. It recolours the board and dims its glyph, then plays PeachComplete's
        /// SuccessIn and hides the Peach image once that finishes.
        /// </summary>
        private IPromise CloseOffer(int panelNum)
        {
            var button = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Stack/Board" + panelNum)
                .GetComponent<Button>();

            Animator animator = null;

            // plankColor tints the board, the PeachComplete image and, multiplied in, the text.
            Color plankColor = new Color(0.6f, 0.6666667f, 0.53333336f);

            return Promise.Resolved()
                .Then(() => {
                    StartCoroutine(UpdateOfferFont(panelNum));
                    Color darkColor = new Color(0.60784316f, 0.52156866f, 0.4745098f);
                    // Every closed board adds one here. ShatterEgg and HideGoat read this count to
                    // pick their numbered states.
                    StatsManager.instance.peachesFed++;
                    button.onClick.RemoveAllListeners();
                    button.interactable = false;

                    button.GetComponent<Image>().color = plankColor;
                    // Color multiplication is componentwise. The red channel, for example, becomes
                    // 0.60784316 × 0.6 ≈ 0.365.
                    button.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = darkColor * plankColor;
                    // The outline colour is given an alpha of 0, which makes the outline
                    // invisible.
                    button.transform.Find("Text").GetComponent<TextMeshProUGUI>().outlineColor = new Color(0.13333334f, 0.13333334f, 0.13333334f, 0.0f);
                })
                .Then(() => {
                    // The glyph's Animator is stopped and its scale reset to one, so it does not
                    // stay at a mid-throb size.
                    button.transform.Find("Glyph").GetComponent<Animator>().enabled = false;
                    button.transform.Find("Glyph").localScale = Vector3.one;
                    // animator is reassigned in each step. The waits below read it when they run,
                    // so they track PeachComplete and not Glyph/Background.
                    animator = button.transform.Find("Glyph/Background").GetComponent<Animator>();
                    animator.Play("Disabled", 0, 0);
                })
                .Then(() => {
                    animator = button.transform.Find("PeachComplete").GetComponent<Animator>();
                    animator.transform.Find("Image").GetComponent<Image>().color = plankColor;
                    animator.gameObject.SetActive(true);
                    animator.Play("SuccessIn", 0, 0);
                })
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled
                                                    && animator.GetCurrentAnimatorStateInfo(0).IsName("SuccessIn")))
                .Then(() => promiseTimer.WaitUntil(_ => animator.isActiveAndEnabled
                                                    && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() => {
                    // The Peach image is hidden only after SuccessIn has finished playing.
                    button.transform.Find("Peach").gameObject.SetActive(false);
                });
        }
    }
