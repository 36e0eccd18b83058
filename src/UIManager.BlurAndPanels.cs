/*
 * Drives the overlay UI's timed transitions as chains of RSG promises. Each method finds scene
 * objects by hierarchy path, starts an Animator state or a per-poll interpolation, and resolves
 * once the state is entered and its normalized time reaches 1. Blur works in two layers:
 * ToggleBlurScene swaps the main UI canvas for the blur camera, projection and BlurOptimized
 * component, while BlurScene and UnblurScene move blurSize between zero and _initialBlurSize over
 * a third of a second. The methods share promiseTimer, which re-evaluates each WaitUntil predicate
 * until it returns true, and DisplayCostumes runs several of the other methods in parallel through
 * ThenAll.
 */
using System.Collections;
using TMPro;
using RSG;
using EvmeLor.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Events;
using DG.Tweening;
using EvmeLor;
using System.Collections.Generic;

public partial class UIManager : MonoBehaviour, IEventSource, IPurchaseVirtualGood, IVisitStore {
    /// <summary>
    /// Feeds the peach on board panelNum to the goat. After a 1/15 s wait it puts the overlay peach
    /// where the board's peach is, then runs three branches in parallel: the inhale and gulp
    /// animation with sounds, a scale-up of the peach, and its flight to the mouth. The promise
    /// resolves when all three have finished.
    /// </summary>
    IPromise FeedGoatsie(int panelNum){
        // This animation runs in it's own animator.

        var startTime = Time.time;
        var animator = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Goat").GetComponent<Animator>();
        var peach = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
            .transform.Find("PeachToEat");
        // Filled in only after the peach has been aligned. The flight branch reads it as its
        // starting point.
        var startPos = Vector3.zero;
        // Read once, so the animation state names stay fixed even if the count changes while the
        // animation is running.
        var progress = StatsManager.instance.peachesFed;

        return promiseTimer
            .WaitFor (1f / 15f)
            .Then (() => {
                // Align the peach screen location
                var boardPeach = peach.parent.transform.Find($"Stack/Board{panelNum}/Peach");
                // Copies both position and rotation so the overlay peach first appears exactly
                // where the board's peach was.
                peach.position = boardPeach.position;
                peach.rotation = boardPeach.rotation;
                peach.gameObject.SetActive(true);
                startPos = peach.position;
             })
            .ThenAll (
                () => new [] {
                    Promise
                        .Resolved()
                        .Then(() => {
                            animator.enabled = true;
                            // Restarts the state from time 0 on layer 0. The WaitUntil below then
                            // checks that the animator has actually switched to it before the
                            // audio starts.
                            animator.Play ($"Inhale{progress}", 0, 0f);
                        })
                        .Then(() =>
                            promiseTimer.WaitUntil (
                                (TimeData _) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName(
                                    $"Inhale{progress}")))
                        .Then (
                            () => PlayAudio("Sounds/UI/Upsell/Inhale", 0.5f, UnityEngine.Random.Range(0.85f, 1.15f), false))
                        .Then (() => promiseTimer.WaitFor (14f / 15f))
                        .Then (() => {
                            // Stops the inhale sound early so it does not overlap the gulp, which
                            // starts 14/15 s after the inhale began.
                            GameObject.Find("Sounds/UI/Upsell/Inhale").GetComponent<AudioSource>().Stop();
                            PlayAudio("Sounds/UI/Upsell/Gulp", 0.3f, UnityEngine.Random.Range(0.85f, 1.15f), false);
                        })
                        .Then (() =>
                            promiseTimer.WaitUntil (
                                (TimeData _) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo (0)
                                                    .normalizedTime >= 1.0f)),
                    promiseTimer.WaitUntil (
                        (TimeData _) => {
                            // Scales the peach from 1 to 1.4 over 1/6 s, measured from startTime.
                            const float duration = 1f / 6f;
                            var percentComplete = Mathf.Clamp01 ((Time.time - startTime) / duration);
                            peach.localScale = Vector3.one * Mathf.Lerp (1f, 1.4f, percentComplete);
                            return percentComplete >= 1f;
                        }),
                    promiseTimer.WaitUntil (
                        (TimeData _) => {
                            const float duration = 17f / 30f;
                            var percentComplete = Mathf.Clamp01 ((Time.time - startTime) / duration);
                            // Looked up on every poll, so the target follows the mouth as the
                            // goat's head animates.
                            var mouthPosition = GameObject
                                .Find ("UI Camera (Overlay)/Canvas/Upsell/Goat/Head/Mouth")
                                .transform
                                .position;
                            // The fourth-power easing keeps the peach slow at first and fast at
                            // the end. At half of the 17/30 s it has covered only 0.5^4 = 6.25% of
                            // the distance.
                            peach.position =
                            Vector3.Lerp (startPos, mouthPosition, Mathf.Pow(percentComplete, 4f));
                            return percentComplete >= 1f;
                        }).Then(() => peach.gameObject.SetActive(false))
                });
    }

    /// <summary>
    /// Plays the claim button's Flop animation. After 2/15 s, in the middle of the flip, it swaps
    /// in the next reward icon and the "Claim!" text, then waits until Flop has been entered and
    /// has run to its end.
    /// </summary>
    IPromise UpdateClaimButton(){
        // This animation runs in it's own animator.

        var claimButtonAnimator = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Claim").GetComponent<Animator>();
        // Picks the icon: with 2 peaches fed the sprite path becomes "icon_giftclaim_03".
        var progress = StatsManager.instance.peachesFed;

            return Promise
            .Resolved()
            .Then(() => {
                claimButtonAnimator.Play ($"Flop", 0, 0f);
            })
            .Then (() => promiseTimer.WaitFor (2f / 15f))
            .Then (() => {
                // change the reward text
                string rewardImagePath = $"icon_giftclaim_0{(progress + 1 )}";
                claimButtonAnimator.transform.Find ("Image").GetComponent<Image>().sprite = Resources.Load<Sprite> (rewardImagePath);
                claimButtonAnimator.transform.Find ("Text").GetComponent<TextMeshProUGUI>().text = "Claim!";
            })
            .Then (() =>
                promiseTimer.WaitUntil (
                    (TimeData _) => claimButtonAnimator.isActiveAndEnabled && claimButtonAnimator.GetCurrentAnimatorStateInfo (0)
                            .IsName ($"Flop")))
            .Then (() =>
                promiseTimer.WaitUntil (
                    (TimeData _) => claimButtonAnimator.isActiveAndEnabled && claimButtonAnimator.GetCurrentAnimatorStateInfo (0)
                            .normalizedTime >= 1.0f));
    }

    /// <summary>
    /// Turns the blur objects on, then raises blurSize from 0 to _initialBlurSize over 1/3 s.
    /// Halfway, at 1/6 s, blurSize is half of _initialBlurSize. When animate is false it sets the
    /// full value and resolves on the first poll.
    /// </summary>
    public IPromise BlurScene(bool animate = true) {
        var startTime = Time.time;
        const float duration = (1f / 3f);

        Camera blurCamera = null;
        BlurOptimized blurCameraBlurComponent = null;
        return Promise
            .Resolved()
            .Then(() => ToggleBlurScene(true))
            .Then(() => {
                // Done only after ToggleBlurScene(true), because GameObject.Find returns only
                // active objects and the blur camera is inactive until then.
                blurCamera = GameObject.Find("BlurCamera").GetComponent<Camera>();
                blurCameraBlurComponent = blurCamera.GetComponent<BlurOptimized>();
            })
            .Then(() => {
                return promiseTimer
                    .WaitUntil((TimeData _) => {
                        if (animate) {
                            var percentComplete = Mathf.Clamp01 ((Time.time - startTime) / duration);
                            blurCameraBlurComponent.blurSize = Mathf.Lerp(0f, _initialBlurSize, percentComplete);
                            return Time.time >= startTime + duration;
                        } else {
                            blurCameraBlurComponent.blurSize = _initialBlurSize;
                            return true;
                        }
                    });
            });
    }

    /// <summary>
    /// Reverses BlurScene: lowers blurSize from _initialBlurSize to 0 over 1/3 s, and only then
    /// switches the blur objects off. The camera is reached through Transform.Find under
    /// Camera.main, which also finds inactive children.
    /// </summary>
    public IPromise UnblurScene() {
        var startTime = Time.time;
        const float duration = (1f / 3f);
        var blurCameraTransform = Camera.main.transform.Find("BlurParent/BlurCamera");
        var blurCamera = blurCameraTransform.GetComponent<Camera>();
        var blurCameraBlurComponent = blurCamera.GetComponent<BlurOptimized>();

        return
            Promise
            .Resolved()
            .Then(() => {
                return promiseTimer
                    .WaitUntil((TimeData _) => {
                        var percentComplete = Mathf.Clamp01 ((Time.time - startTime) / duration);
                        blurCameraBlurComponent.blurSize = Mathf.Lerp(_initialBlurSize, 0f, percentComplete);
                        return Time.time >= startTime + duration;
                    });
            })
            .Then(() => ToggleBlurScene(false));
    }

    /// <summary>
    /// Shows the blur or the main UI, never both. Enabling hides the main UI canvas and activates
    /// the blur camera, its BlurOptimized component and the projection object; disabling does the
    /// reverse. BlurParent is found with GameObject.Find, so it must stay active; its children are
    /// reached with Transform.Find, so they can be inactive.
    /// </summary>
    IPromise ToggleBlurScene(bool isEnabled) {
        EvmeLor.Logger.Log("ToggleBlur with enabled: " + isEnabled);
        return Promise
            .Resolved()
            .Then(() => {
                // Main UI Element
                var mainUi = GameObject.Find("Main Camera/UI").GetComponent<Canvas>();
                mainUi.enabled = !isEnabled;

                var blurParent = GameObject.Find("BlurParent");
                var blurCameraGameObject = blurParent.transform.Find("BlurCamera").gameObject;
                var blurProjectionGameObject = blurParent.transform.Find("BlurProjection").gameObject;

                // Blur Camera
                blurCameraGameObject.SetActive(isEnabled);
                var blurCamera = blurCameraGameObject.GetComponent<Camera>();
                blurCamera.enabled = isEnabled;

                // Blur Projection
                blurProjectionGameObject.SetActive(isEnabled);
                var blurCameraBlurComponent = blurCameraGameObject.GetComponent<BlurOptimized>();
                blurCameraBlurComponent.enabled = isEnabled;
            });
    }

    /// <summary>
    /// Plays the Out animation of the overlay element at path, starting at normalizedTime. It first
    /// waits until the Score animator under the main camera has finished or is inactive. Each wait
    /// also resolves if the element's animator becomes inactive, so disabling the element part-way
    /// does not leave the promise pending.
    /// </summary>
    public IPromise Out(string path, float normalizedTime = 0f) {
        var animator = GameObject.Find("UI Camera (Overlay)/Canvas")
            .transform.Find(path).GetComponent<Animator>();
        var waveUpAnimator = Camera.main.transform.Find("UI/Elements/Score").GetComponent<Animator>();
        return Promise
            .Resolved()
            .Then(() =>
                promiseTimer.WaitUntil(
                    (TimeData _) => !waveUpAnimator.isActiveAndEnabled || waveUpAnimator
                            .GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
            .Then(() => {
                animator.gameObject.SetActive(true);
                animator.Play ("Out", 0, normalizedTime);
            })
            .Then(() => promiseTimer.WaitUntil(
                (TimeData _) => !animator.isActiveAndEnabled
                        || animator.GetCurrentAnimatorStateInfo(0).IsName("Out")))
            .Then(() => promiseTimer.WaitUntil(
                (TimeData _) => !animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f));
    }

    /// <summary>
    /// Activates the element at path and plays Flop from the start. These waits require the
    /// animator to stay active, so the promise stays pending if the element is deactivated before
    /// the animation ends.
    /// </summary>
    public IPromise Flop(string path) {
        var animator = GameObject.Find("UI Camera (Overlay)/Canvas")
            .transform.Find(path)
            .GetComponent<Animator>();
        return Promise
            .Resolved()
            .Then(() => {
                animator.gameObject.SetActive(true);
                animator.Play("Flop", 0, 0f);
            })
            .Then(() =>
                promiseTimer.WaitUntil((TimeData _) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0)
                        .IsName("Flop")))
            .Then(() =>
                promiseTimer.WaitUntil((TimeData _) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f));
    }

    /// <summary>
    /// Changes button.interactable immediately, before any animation runs. The Background animator
    /// plays "Enabled" or "Disabled".
    /// </summary>
    public IPromise SetButtonInteractability(string path, bool isInteractable = true) {
        var button = GameObject.Find("UI Camera (Overlay)/Canvas")
            .transform.Find(path).GetComponent<Button>();
        var buttonAnimator = button.transform.Find("Background").GetComponent<Animator>();

        button.interactable = isInteractable;
        // If the target state is already playing, the animator is put at its end (time 1) instead
        // of replaying it. So calling with true twice makes the second call resolve without
        // another animation.
        var isEndpointActive = buttonAnimator.GetCurrentAnimatorStateInfo(0).IsName(isInteractable ? "Enabled" : "Disabled");
        buttonAnimator.Play(isInteractable ? "Enabled" : "Disabled", 0, isEndpointActive ? 1f : 0f);

        return Promise
            .Resolved()
            .Then(() =>
                promiseTimer.WaitUntil(
                    (TimeData _) => buttonAnimator.isActiveAndEnabled && buttonAnimator.GetCurrentAnimatorStateInfo(0)
                            .IsName(isInteractable ? "Enabled" : "Disabled")))
            .Then(() =>
                promiseTimer.WaitUntil(
                    (TimeData _) => buttonAnimator.isActiveAndEnabled && buttonAnimator.GetCurrentAnimatorStateInfo(0)
                            .normalizedTime >= 1.0f));
    }

    /// <summary>
    /// Slides in the right-side panel named by element. "Wallet" refreshes the wallet first and
    /// "Powerups" rebinds its two buttons and refreshes their counts; any other name is only
    /// animated.
    /// </summary>
    public IPromise DisplayRightPanel(string element) {
        var animator = GameObject.Find($"UI Camera (Overlay)").transform
            .Find($"Canvas/{element}").GetComponent<Animator>();
        return
            Promise
            .Resolved()
            .Then(() => {
                switch (element) {
                case "Wallet":
                    UpdateWallet();
                    break;
                case "Powerups":
                    // Old listeners are removed before adding new ones so that showing the panel
                    // again does not stack duplicate click handlers.
                    animator.transform.Find("Invincible").GetComponent<Button>().onClick.RemoveAllListeners();
                    animator.transform.Find("Invincible").GetComponent<Button>().onClick
                        .AddListener(OnInvincibleClicked);

                    animator.transform.Find("Invincible/Text").GetComponent<TextMeshProUGUI>().text = FormatGoodAmount((int)GoodsManager.GetInvincibilityAmount());

                    animator.transform.Find("Shield").GetComponent<Button>().onClick.RemoveAllListeners();
                    animator.transform.Find("Shield").GetComponent<Button>().onClick
                        .AddListener(OnShieldClicked);

                    animator.transform.Find("Shield/Text").GetComponent<TextMeshProUGUI>().text = FormatGoodAmount((int)GoodsManager.GetShieldAmount());
                    break;

                }

                animator.gameObject.SetActive(true);
            })
            .Then(() => { animator.Play("In"); })
            .Then(() => promiseTimer.WaitUntil(
                (TimeData _) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("In")))
            .Then(() => promiseTimer.WaitUntil(
                (TimeData _) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f));
    }

    /// <summary>
    /// Returns an already resolved promise when the panel has no Animator or is not active.
    /// Otherwise it plays Out and deactivates the panel afterwards. The waits also pass once the
    /// animator is inactive, so hiding a panel that is switched off part-way still resolves.
    /// </summary>
    public IPromise HideRightPanel(string element) {
        var animator = GameObject.Find($"UI Camera (Overlay)").transform
            .Find($"Canvas/{element}").GetComponent<Animator>();
        if (animator == null || !animator.isActiveAndEnabled)
            return Promise.Resolved();
        return Promise
            .Resolved()
            .Then(() => { animator.Play("Out"); })
            .Then(() => promiseTimer.WaitUntil(
                (TimeData _) => !animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).IsName("Out")))
            .Then(() => promiseTimer.WaitUntil(
                (TimeData _) => !animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
            .Then(() => animator.gameObject.SetActive(false));
    }

    public string FormatGoodAmount(int newTotal) {
        return CurrencyUtility.FormatAmount(newTotal);
    }

    /// <summary>
    /// Opens the store modal for shelf id. It logs the analytics event for shelves 0, 1 or 2,
    /// raises the WorldUI canvas to sorting order 11, and starts the StoreScreen0 background's In
    /// animation.
    /// </summary>
    IPromise DisplayShelfItemClickPromise(int id){
        EvmeLor.Logger.Log("DisplayShelfItemClickPromise");

        var eventName = string.Empty;

        switch(id){
            case 0:
                eventName = "Store Coin Shelf Clicked";
                break;
            case 1:
                eventName = "Store Candy Shelf Clicked";
                break;
            case 2:
                eventName = "Store Umbrella Shelf Clicked";
                break;
        }

        AnalyticsLogger.LogEvent(eventName);

        EvmeLor.Logger.Log("Setting WorldUI Canvas sorting order to: 11");
        var worldUiCanvas = GameObject.Find("/WorldUI").GetComponent<Canvas>();
        worldUiCanvas.sortingOrder = 11;

        // This variable is reassigned to the denomination modal in the next step. From then on,
        // the play, both waits and the Cancel binding all act on "Modal{id}", not on StoreScreen0.
        var StoreScreenAnimator = GameObject.Find("/WorldUI").transform.Find("StoreScreen0").GetComponent<Animator>();

        StoreScreenAnimator.gameObject.SetActive(true);

        return Promise
            .Resolved()
            .Then(() => { StoreScreenAnimator.Play("In", 0, 0f); })
            .Then(() => {
                    // For id 1 this is "DenominationModals/Modal1", filled by
                    // PopulateShelfModal(1) before it animates in.
                    StoreScreenAnimator = GameObject.Find("/WorldUI").transform.Find("DenominationModals/Modal"+id).GetComponent<Animator>();
                    StoreScreenAnimator.gameObject.SetActive(true);
                    PopulateShelfModal(id);
            })
            .Then(() => { StoreScreenAnimator.Play("In", 0, 0f); })
            .Then(() =>
                promiseTimer.WaitUntil(
                    (TimeData _) => StoreScreenAnimator.isActiveAndEnabled && StoreScreenAnimator.GetCurrentAnimatorStateInfo(0)
                        .IsName("In"))
            )
            .Then(() =>
                promiseTimer.WaitUntil(
                    (TimeData _) => StoreScreenAnimator.isActiveAndEnabled && StoreScreenAnimator.GetCurrentAnimatorStateInfo(0)
                        .normalizedTime >= 1.0f))
                        .Then(
                            ()=> StoreScreenAnimator.transform.Find("Heading/Cancel").GetComponent<Button>().onClick.RemoveAllListeners()
                        )
                        .Then(
                            ()=> StoreScreenAnimator.transform.Find("Heading/Cancel").GetComponent<Button>().onClick.AddListener(()=> CloseModal(id) )
                        );
                        
    }

    /// <summary>
    /// Shows or hides the Back button. When showing, it waits until neither the StoreScreen0
    /// background nor spinnerScreen is active in the hierarchy, then activates the button, plays
    /// its sound at pitch 1, rebinds OnBackClicked and plays In. Hiding plays Out and resolves
    /// without waiting, because both final predicates short-circuit when isInteractable is false.
    /// </summary>
    IPromise DisplayBack(bool isInteractable = true) {
        var animator = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("Back").GetComponent<Animator>();
        var source = animator.GetComponent<AudioSource>();
        var animationName = string.Empty;
        var background = GameObject.Find ("/WorldUI").transform.Find ("StoreScreen0").gameObject;

        return promiseTimer.WaitUntil(
            (TimeData _) => {
                if (!isInteractable)
                    return true;
                if (background != null && background.activeInHierarchy)
                    return false;
                if (spinnerScreen != null && spinnerScreen.activeInHierarchy)
                    return false;
                return true;
            })
            .Then(() => {
                if (isInteractable) {
                    animator.gameObject.SetActive (true);
                    source.pitch = 1f;
                    source.Play ();
                    var buttonComponent = animator.transform.Find ("Button").GetComponent<Button> ();
                    buttonComponent.onClick.RemoveAllListeners ();
                    buttonComponent.onClick.AddListener (OnBackClicked);
                    animationName = "In";
                    animator.Play (animationName, 0, 0f);
                } else {
                    animationName = "Out";
                    animator.Play (animationName, 0, 0f);
                }

                // The promise returned here is not chained, so the button background's animation
                // runs on its own and is not awaited.
                SetButtonInteractability ("Back/Button", isInteractable);
            })
            .Then(() => { })
            .Then(() =>
                promiseTimer
                    .WaitUntil(
                        (TimeData _) => isInteractable == false || (animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0)
                                    .IsName(animationName))))
            .Then(() =>
                promiseTimer
                    .WaitUntil((TimeData _) => isInteractable == false || (animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0)
                            .normalizedTime >= 1.0f)));
    }

    /// <summary>
    /// Shows the costume button. It keeps the button non-interactable during the Enabled animation
    /// and makes it interactable only after the animation has finished, so it cannot be clicked
    /// part-way through.
    /// </summary>
    public IPromise ShowChangeCostumeButton() {
        var animator = GameObject.Find("UI Camera (Overlay)").transform
            .Find("Canvas/Costumes").GetComponent<Animator>();

        return Promise
            .Resolved()
            .Then(() => {
                // Button Setup
                animator.transform.Find("Button").GetComponent<Button>().interactable = false;
                animator.transform.Find("Button").GetComponent<Button>().onClick.RemoveAllListeners();
                animator.transform.Find("Button").GetComponent<Button>().onClick
                    .AddListener(OnChangeCostumeButtonClicked);

                animator.transform.Find("Button").gameObject.SetActive(true);
                animator.gameObject.SetActive(true);
            })
            .Then(() => { animator.Play("Enabled"); })
            .Then(() =>
                promiseTimer.WaitUntil((TimeData _) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0)
                        .IsName("Enabled")))
            .Then(() =>
                promiseTimer.WaitUntil((TimeData _) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
            .Then(() => {
                animator.transform.Find("Button").GetComponent<Button>().interactable = true;
            });
    }

    /// <summary>
    /// Clears interactable and the click listeners even when the button is already hidden. It
    /// animates Disabled and deactivates the object only if the object is active itself.
    /// </summary>
    public IPromise HideChangeCostumeButton() {
        var animator = GameObject.Find("UI Camera (Overlay)").transform
            .Find("Canvas/Costumes").GetComponent<Animator>();

        animator.transform.Find("Button").GetComponent<Button>().interactable = false;
        animator.transform.Find("Button").GetComponent<Button>().onClick.RemoveAllListeners();
        if (animator.gameObject.activeSelf)
            return Promise
                .Resolved()
                .Then(() => { animator.Play("Disabled"); })
                .Then(() =>
                    promiseTimer.WaitUntil(
                        (TimeData _) => !animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).IsName("Disabled")))
                .Then(() =>
                    promiseTimer.WaitUntil(
                        (TimeData _) => !animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f))
                .Then(() => animator.gameObject.SetActive(false));
        return Promise.Resolved();
    }

    /// <summary>
    /// Disables the button and drops its listener first, so a second click cannot start the costume
    /// flow twice. The phase is set before DisplayCostumes, whose analytics branch reads
    /// phasePrevious.
    /// </summary>
    void OnChangeCostumeButtonClicked() {
        var animator = GameObject.Find("UI Camera (Overlay)").transform
            .Find("Canvas/Costumes").GetComponent<Animator>();
        animator.transform.Find("Button").GetComponent<Button>().interactable = false;
        animator.transform.Find("Button").GetComponent<Button>().onClick.RemoveAllListeners();

        GameLoop.phase = GamePhase.Costumes;

        DisplayCostumes(true);
    }

    /// <summary>
    /// Marks a modal as up and hides the tutorial in both cases. When activating, it first waits
    /// for the click-press animation and for the tips to hide. It then runs four branches in
    /// parallel: the swoosh sound with other panels hidden, the blur, the player disappearing, and
    /// the costume selection. When isActivating is false it only unblurs.
    /// </summary>
    IPromise DisplayCostumes(bool isActivating = true) {
        GameLoop.isModalUp = true;

        StartCoroutine(DisplayTutorial(false));

        if (isActivating) {
            // Analytics
            if(GameLoop.phasePrevious == GamePhase.Menu)
                AnalyticsLogger.LogEvent("Menu To Costumes");
            else
                AnalyticsLogger.LogEvent("Rewards To Costumes");

            return Promise
                .Resolved()
            	.ThenAll(()=>{
                    return new[] {
        		        AnimateCostumeClickPress(),
                        HideTips()
            		};
            	})
                .ThenAll(() => new[] {
                    Promise.Resolved().Then(() => {
                        GameObject.Find("Sounds/UI/PanelSwoosh").GetComponent<AudioSource>().Play();

                        // DisplayMenu runs as a separate coroutine, and the HideRightPanel promise
                        // is not chained, so neither holds up the ThenAll.
                        StartCoroutine(DisplayMenu(false));
                        HideRightPanel("Powerups");
                        HideRate();
                        if (GameLoop.phasePrevious == GamePhase.Upsell) {
                            HidePrize();
                        }
                    }),
                    BlurScene(),
                    Promise.Resolved().Then(() => {
                        GameLoop.player.Disappear();
                    }),
                    DisplayCostumeSelection()
                });
        }
        return UnblurScene();
    }

    /// <summary>
    /// Turns a coroutine into a promise: promise is resolved only after the nested coroutine has
    /// run to its end.
    /// </summary>
    IEnumerator RunCoroutine(IEnumerator coroutine, Promise promise) {
        yield return StartCoroutine(coroutine);
        promise.Resolve();
    }
}
