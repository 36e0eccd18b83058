/*
 * Drives the costume-selection screen, the menu, store and progress panels, and the animated
 * counters for the wallet and power-ups. Most show and hide steps are RSG promise chains that poll
 * every frame through promiseTimer.WaitUntil, and several run side by side under Promise.All or
 * ThenAll. The coroutines are started with StartCoroutine and are not awaited unless yielded.
 * Every method looks up its scene objects by hierarchy path on each call, so renaming or moving a
 * UI object breaks the lookups here. GameLoop.phase selects which panels come back, and the
 * soundtrack fields on AudioManager are reassigned as screens change.
 */
using System;
using System.Collections;
using DG.Tweening;
using EvmeLor;
using EvmeLor.UI.Animation;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RSG;
using EvmeLor.UI;

public partial class UIManager : MonoBehaviour, IEventSource, IPurchaseVirtualGood, IVisitStore
{
    /// <summary>
    /// The costume panel hides and the scene unblurs at the same time. The swoosh plays only after
    /// both finish, and then the phase decides what to restore. GameLoop.isModalUp is cleared only
    /// in the last step, so it stays true until the promise p from the middle step settles.
    /// </summary>
    public IPromise HideCostumes() {
        return Promise
               .Resolved()
               .ThenAll(() => new[] {
                   HideCostumeSelection(),
                   UnblurScene()
               })
               .Then(() =>
               {
                   AudioSource swoosh = GameObject.Find("Sounds/UI/PanelSwoosh").GetComponent<AudioSource>();
                   swoosh.Play();
               })
               .Then(() =>
               {
                   // Only the Upsell branch resolves p itself, after all of its parallel displays
                   // finish. The Menu branch passes p to RunCoroutine together with the
                   // DisplayMenu coroutine.
                   Promise p = new Promise();
                   switch (GameLoop.phase)
                   {
                       case GamePhase.Menu:
                           {
                               StartCoroutine(RunCoroutine(UIManager.DisplayMenu(true), p));
                           }
                           break;
                       case GamePhase.Upsell:
                           {
                               DisplayRightPanel("Wallet");
                               DisplayRightPanel("Powerups");
                               SetButtonInteractability("Powerups/Invincible", false);
                               SetButtonInteractability("Powerups/Shield", false);

                               // This inner chain is ended with Done rather than returned, so p is
                               // the only link back to the outer chain. DisplayProgress is started
                               // as a coroutine inside one of these promises, so that promise
                               // resolves at once and does not wait for the progress animation.
                               Promise
                               .Resolved()
                               .ThenAll(() => new[] {
                                   ShowChangeCostumeButton(),
                                   DisplayThumbToPlay(),
                                   DisplayRate(),
                                   ShowTips(false),
                                   Promise.Resolved().Then(() =>
                                   {
                                       // A positive fed-peach count hides the prize flare and the
                                       // prize image on the Upsell screen. With zero or fewer,
                                       // both are left as they are.
                                       int peaches = StatsManager.instance.peachesFed;

                                       if (peaches > 0)
                                       {
                                           GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Prize").transform.Find("Flare").gameObject.SetActive(false);
                                           GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Prize").transform.Find("Prize").gameObject.SetActive(false);
                                       }
                                   }),
                                   Promise.Resolved().Then(() =>
                                   {
                                       StartCoroutine(DisplayProgress(true));
                                   })
                               })
                               .Then(() =>
                               {
                                   p.Resolve();
                               })
                               .Done();
                           }
                           break;

                       default:
                           break;
                   }
                   return p;
               })
               .Then(() =>
               {
                   GameLoop.isModalUp = false;
               });
    }

    /// <summary>
    /// Plays the costume button's press animation to its end and then deactivates the button.
    /// </summary>
    IPromise AnimateCostumeClickPress()
    {
        Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Costumes/Button").GetComponent<Animator>();

        return Promise
               .Resolved()
               .Then(() =>
               {
                   anim.Play("ClickOn");
               })
               .Then(() =>
               {
                   // Animator.Play only takes effect on the animator's next update. Without this
                   // wait, the normalizedTime check below could read the previous state and pass
                   // at once.
                   return promiseTimer.WaitUntil((time) =>
                   {
                       return anim.GetCurrentAnimatorStateInfo(0).IsName("ClickOn");
                   });
               })
               .Then(() =>
               {
                   return promiseTimer.WaitUntil((time) =>
                   {
                       return anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
                   });
               })
               .Then(() =>
               {
                   anim.gameObject.SetActive(false);
               });
    }

    /// <summary>
    /// The costume soundtracks are assigned before the parallel reveal starts. The returned promise
    /// resolves when the slowest part has finished.
    /// </summary>
    IPromise DisplayCostumeSelection()
    {
        PlayCostumeMusic();

        return Promise.All(
                   DisplayCostumeSelectionPoof(),
                   DisplayCostumeSelectionPreview(),
                   DisplayCostumeSelectionName(),
                   DisplayCostumeSelectionButton(),
                   DisplayCostumeSelectionBackButton(),
                   DisplayCostumeSelectionRestoreButton(),
                   ShowCostumeHint()
               );
    }

    void PlayCostumeMusic()
    {
        EvmeLor.AudioManager.Instance.soundTrack = Camera.main.transform.Find("Soundtracks/Costume/One").GetComponent<AudioSource>();
        EvmeLor.AudioManager.Instance.soundTrackB = Camera.main.transform.Find("Soundtracks/Costume/Two").GetComponent<AudioSource>();
    }
    
    
    /// <summary>
    /// Only the Upsell phase swaps the soundtracks back to the Upsell pair here. In any other phase
    /// the costume tracks stay assigned.
    /// </summary>
    public IPromise HideCostumeSelection()
    {
        if (GameLoop.phase == GamePhase.Upsell)
        {
            EvmeLor.AudioManager.Instance.soundTrack = Camera.main.transform.Find("Soundtracks/Upsell/One").GetComponent<AudioSource>();
            EvmeLor.AudioManager.Instance.soundTrackB = Camera.main.transform.Find("Soundtracks/Upsell/Two").GetComponent<AudioSource>();
        }
        
        return Promise.All(
                   HideCostumeSelectionPreview(),
                   HideCostumeSelectionName(),
                   HideCostumeSelectionButton(),
                   HideCostumeSelectionBackButton(),
                   HideCostumeSelectionRestoreButton(),
                   HideCostumeHint()
               );
    }

    IPromise DisplayCostumeSelectionPoof()
    {
        // Poof!
        GameObject spawn = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect").transform.Find("Spawn").gameObject;
        Animator anim = spawn.GetComponent<Animator>();

        return Promise
               .Resolved()
               .Then(() =>
               {
                   spawn.SetActive(true);
                   // Layer 0 and time 0 restart the Poof state from its first frame even if it is
                   // already playing. The spawn object stays active after the animation ends.
                   anim.Play("Poof", 0, 0f);
               })
               .Then(() =>
               {
                   return promiseTimer.WaitUntil((time) =>
                   {
                       return anim.GetCurrentAnimatorStateInfo(0).IsName("Poof");
                   });
               })
               .Then(() =>
               {
                   return promiseTimer.WaitUntil((time) =>
                   {
                       return anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
                   });
               });
    }

    /// <summary>
    /// Shows the CostumeUIManager first, then calls ScaleIn on every ScrollViewContentScaler found
    /// under the scroll view's content.
    /// </summary>
    IPromise DisplayCostumeSelectionPreview()
    {
        return Promise
               .Resolved()
               .Then(() =>
               {
                   GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect").GetComponent<CostumeUIManager>().Show();
               })
               .Then(() =>
               {
                   ScrollViewContentScaler[] scalers = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect").transform.Find("Scroll View/Viewport/Content").transform.GetComponentsInChildren<ScrollViewContentScaler>();

                   for (int i = 0; i < scalers.Length; i++)
                   {
                       scalers[i].ScaleIn();
                   }
               });
    }

    /// <summary>
    /// Works in the reverse order of the display: ScaleOut is called on each scaler, then the
    /// CostumeUIManager is hidden.
    /// </summary>
    IPromise HideCostumeSelectionPreview()
    {
        return Promise
               .Resolved()
               .Then(() =>
               {
                   ScrollViewContentScaler[] scalers = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect").transform.Find("Scroll View/Viewport/Content").transform.GetComponentsInChildren<ScrollViewContentScaler>();

                   for (int i = 0; i < scalers.Length; i++)
                   {
                       scalers[i].ScaleOut();
                   }
               })
               .Then(() =>
               {
                   GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect").GetComponent<CostumeUIManager>().Hide();
               });
    }

    /// <summary>
    /// startTime is captured when the method is called, not when the wait begins. The step before
    /// it runs synchronously on an already resolved promise, so the two are almost the same.
    /// </summary>
    IPromise DisplayCostumeSelectionName()
    {
        var go = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("CostumeSelect/Name").gameObject;
        var startTime = Time.time;
        var duration = 1f / 6f;

        return Promise
               .Resolved()
               .Then(() =>
               {
                   go.SetActive(true);
               })
               .Then(() =>
               {
                   return Instance.promiseTimer.WaitUntil((time) =>
                   {
                       // The ramp is square-rooted, which makes the scale-up fast at first and
                       // slow near the end. At a quarter of the 1/6 s duration, ramp is 0.25 and
                       // scale is 0.5. On the last frame the ramp clamps to 1, so the scale ends
                       // at exactly 1.
                       var ramp = Mathf.Clamp01((Time.time - startTime) / duration);
                       go.transform.localScale = Vector3.one * Mathf.Lerp(0f, 1f, Mathf.Pow(ramp, 0.5f));
                       return Time.time >= startTime + duration;
                   });
               });
    }

    /// <summary>
    /// Mirror of the name reveal: the scale goes from 1 to 0 over 1/6 s with the same square-root
    /// ease. At a quarter of the time the scale is 0.5. The object is deactivated only after the
    /// scale reaches 0.
    /// </summary>
    IPromise HideCostumeSelectionName()
    {
        var go = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("CostumeSelect/Name").gameObject;
        var startTime = Time.time;
        var duration = 1f / 6f;

        return Promise
               .Resolved()
               .Then(() =>
               {
                   return Instance.promiseTimer.WaitUntil((time) =>
                   {
                       var ramp = Mathf.Clamp01((Time.time - startTime) / duration);
                       go.transform.localScale = Vector3.one * Mathf.Lerp(1f, 0f, Mathf.Pow(ramp, 0.5f));
                       return Time.time >= startTime + duration;
                   });
               })
               .Then(() =>
               {
                   go.SetActive(false);
               });
    }

    /// <summary>
    /// Same square-root scale-in as the name label, applied to the select button. A quarter of the
    /// way through the 1/6 s, the button is at half size.
    /// </summary>
    IPromise DisplayCostumeSelectionButton()
    {
        var go     = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("CostumeSelect/Button").gameObject;
        var startTime = Time.time;
        var duration = 1f / 6f;

        return Promise
               .Resolved()
               .Then(() =>
               {
                   go.SetActive(true);
               })
               .Then(() =>
               {
                   return Instance.promiseTimer.WaitUntil((time) =>
                   {
                       var ramp = Mathf.Clamp01((Time.time - startTime) / duration);
                       go.transform.localScale = Vector3.one * Mathf.Lerp(0f, 1f, Mathf.Pow(ramp, 0.5f));
                       return Time.time >= startTime + duration;
                   });
               });
    }

    IPromise DisplayCostumeSelectionBackButton()
    {
        GameObject button = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("CostumeSelect/Back").gameObject;
        Animator anim = button.GetComponent<Animator>();

        return AnimationHelper.RunEntryAnimation(anim, "In", new AnimationHelper.AnimationOptions
                                                 {
                                                     speed = 1.45f
                                                 });
    }

    /// <summary>
    /// The restore button has no animation in either direction. This method and its hide
    /// counterpart return already resolved promises so they still fit in the Promise.All lists.
    /// </summary>
    IPromise DisplayCostumeSelectionRestoreButton()
    {
        return Promise.Resolved();
    }

    IPromise HideCostumeSelectionBackButton()
    {
        GameObject button = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("CostumeSelect/Back").gameObject;
        Animator anim = button.GetComponent<Animator>();

        return AnimationHelper.RunExitAnimation(anim, "Out", new AnimationHelper.AnimationOptions
                                                 {
                                                     speed = 1.45f
                                                 });
    }

    IPromise HideCostumeSelectionRestoreButton()
    {
        return Promise.Resolved();
    }

    /// <summary>
    /// Scales the select button from 1 to 0 with the square-root ease and then deactivates it, the
    /// same way the name label is hidden.
    /// </summary>
    IPromise HideCostumeSelectionButton()
    {
        var go = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("CostumeSelect/Button").gameObject;
        var startTime = Time.time;
        var duration = 1f / 6f;

        return Promise
               .Resolved()
               .Then(() =>
               {
                   return Instance.promiseTimer.WaitUntil((time) =>
                   {
                       var ramp = Mathf.Clamp01((Time.time - startTime) / duration);
                       go.transform.localScale = Vector3.one * Mathf.Lerp(1f, 0f, Mathf.Pow(ramp, 0.5f));
                       return Time.time >= startTime + duration;
                   });
               })
               .Then(() =>
               {
                   go.SetActive(false);
               });
    }

    /// <summary>
    /// Fades the hint's alpha linearly from 0 to 0.71 over 0.45 s. Halfway, at 0.225 s, the alpha
    /// is about 0.355. The wait also ends as soon as the hint becomes inactive, for example after
    /// HideCostumeHint deactivates it.
    /// </summary>
    IPromise ShowCostumeHint()
    {
        TextMeshProUGUI hintText = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/CostumeSelect/CostumeHint").GetComponent<TextMeshProUGUI>();
        var startTime = Time.time;
        var ramp      = 0f;
        var duration = 0.45f;
        Color targetColor = new Color(1f, 1f, 1f, 0.71f);
        Color startColor = new Color(1f, 1f, 1f, 0f);

        Promise
               .Resolved()
               .Then(() =>
               {
                   hintText.gameObject.SetActive(true);
               })
               .Then(() =>
               {
                   return _promiseTimer.WaitUntil((time) =>
                   {
                       ramp = Mathf.Clamp01((Time.time - startTime) / duration);
                       hintText.color = Color.Lerp(startColor, targetColor, ramp);
                       return Time.time >= startTime + duration || hintText.gameObject.activeSelf == false;
                   });
               });

        // The fade chain above is not returned. DisplayCostumeSelection's Promise.All therefore
        // does not wait for the hint fade.
        return Promise.Resolved();
    }

    /// <summary>
    /// Fades the hint's alpha from 0.71 to 0 over 0.45 s and then deactivates it. If the hint is
    /// already inactive, the wait ends after its first tick.
    /// </summary>
    IPromise HideCostumeHint()
    {
        TextMeshProUGUI hintText = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/CostumeSelect/CostumeHint").GetComponent<TextMeshProUGUI>();
        var startTime = Time.time;
        var ramp      = 0f;
        var duration = 0.45f;
        Color targetColor = new Color(1f, 1f, 1f, 0f);
        Color startColor = new Color(1f, 1f, 1f, 0.71f);

        return Promise
               .Resolved()
               .Then(() =>
               {
                   return _promiseTimer.WaitUntil((time) =>
                   {
                       ramp = Mathf.Clamp01((Time.time - startTime) / duration);
                       hintText.color = Color.Lerp(startColor, targetColor, ramp);
                       // Checking activeSelf lets this fade and a still-running ShowCostumeHint
                       // fade both stop once the hint is deactivated. Without it, the two loops
                       // would keep writing the colour.
                       return Time.time >= startTime + duration || hintText.gameObject.activeSelf == false;
                   });
               })
               .Then(() =>
               {
                   hintText.gameObject.SetActive(false);
               });
    }
    /// <summary>
    /// The score is hidden and the stock shown before the camera animator is sent toward the store.
    /// The store soundtrack is assigned only after the animator reports the Store state.
    /// </summary>
    IPromise DisplayStore()
    {
        Animator anim = Camera.main.GetComponent<Animator>();

        return Promise
               .Resolved()
               .Then(() =>
               {
                   StartCoroutine(DisplayScore(false));
               })
               .Then(() =>
               {
                   DisplayStock(true);
               })
               .Then(() =>
               {
                   anim.SetBool("toStore", true);
               })
               .Then(() =>
               {
                   return promiseTimer.WaitUntil((time) =>
                   {
                       // isActiveAndEnabled is checked first, so the Store state is read only from
                       // an animator that is running.
                       return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("Store");
                   });
               })
               .Then(() =>
               {
                   GameObject soundtracks = Camera.main.transform.Find("Soundtracks").gameObject;
                   AudioSource soundtrack = soundtracks.transform.Find("Store").GetComponent<AudioSource>();
                   EvmeLor.AudioManager.Instance.soundTrack = soundtrack;
               });
    }

    /// <summary>
    /// Reads the major version from the OS string. For "iPhone OS 10.3.1", the prefix is stripped
    /// to give "10.3.1", the part before the first dot is "10", and the result is 10.
    /// </summary>
    private static float iOSVersion()
    {
        float n = -1f;
        string s = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);

        // float.TryParse writes 0 to its out argument when parsing fails, so an unparsable string
        // gives 0 rather than the initial -1.
        float.TryParse(s.Split('.')[0], out n);

        return n;
    }

    /// <summary>
    /// Instantiates the wait screen under "Main Camera", then the tweet modal and the generic modal
    /// under the wait screen's OverlayBackground child. All three are stored in static fields.
    /// </summary>
    static void SetupExternalWaitScreen()
    {
        // Instantiate appends "(Clone)" to names. Each instance is renamed so that path lookups
        // such as Find("OverlayBackground") and the stored names match.
        spinnerScreen = Instantiate(Resources.Load("UI/ExternalWaitScreen", typeof(GameObject))) as GameObject;
        spinnerScreen.name = "ExternalWaitScreen";
        GameObject mainCamera = GameObject.Find("Main Camera");
        spinnerScreen.transform.SetParent(mainCamera.transform);

        twitterDialog = Instantiate(Resources.Load("UI/TweetModal", typeof(GameObject))) as GameObject;
        twitterDialog.name = "TweetModal";
        Transform t = spinnerScreen.transform.Find("OverlayBackground");
        twitterDialog.transform.SetParent(t);

        GameObject overlayBackground = spinnerScreen.transform.Find("OverlayBackground").gameObject;
        GameObject modal = Instantiate(Resources.Load("UI/GenericModal", typeof(GameObject))) as GameObject;
        modal.name = "GenericModal";
        modal.transform.SetParent(overlayBackground.transform);
        genericModal = modal;
    }

    /// <summary>
    /// Activating starts the title soundtrack, logo and options. Deactivating hides the logo, high
    /// score, options and change-costume button. Both paths then yield on DisplayTutorial, so the
    /// coroutine ends only after the tutorial display finishes.
    /// </summary>
    public static IEnumerator DisplayMenu(bool isActivating)
    {
        if (isActivating)
        {
            GameObject soundtracks = Camera.main.transform.Find("Soundtracks").gameObject;
            AudioSource soundtrack = soundtracks.transform.Find("Title").GetComponent<AudioSource>();
            EvmeLor.AudioManager.Instance.soundTrack = soundtrack;

            StartCoroutine(DisplayLogo(true));
            StartCoroutine(DisplayOptions(true, false));
            
            // The costume button, high score, progress and wallet appear only once at least one
            // attempt has been recorded. On a first launch only the logo, options and tutorial
            // show.
            if (StatsManager.instance.attempts > 0)
            {
                Instance.ShowChangeCostumeButton();
                StartCoroutine(DisplayHighScore(true));
                StartCoroutine(DisplayProgress(true));
                Instance.DisplayRightPanel("Wallet");

            }
            yield return StartCoroutine(DisplayTutorial(true));
        }
        else
        {
            StartCoroutine(DisplayLogo(false));
            StartCoroutine(DisplayHighScore(false));
            StartCoroutine(DisplayOptions(false, false));
            Instance.HideChangeCostumeButton();

            // Only the Costumes phase hides the wallet and progress. The thumb-to-play prompt is
            // also hidden if the costume screen was opened from Upsell.
            switch (GameLoop.phase)
            {
                case GamePhase.Costumes:
                    Instance.HideRightPanel("Wallet");
                    StartCoroutine(DisplayProgress(false));
                    if (GameLoop.phasePrevious == GamePhase.Upsell)
                        instance.HideThumbToPlay();
                    break;
            }


            yield return StartCoroutine(DisplayTutorial(false));
        }
    }

    /// <summary>
    /// Only activation does anything: it waits for the score display. Deactivation returns without
    /// changes.
    /// </summary>
    public static IEnumerator DisplayPlay(bool isActivating)
    {
        if (isActivating)
        {
            yield return StartCoroutine(DisplayScore(true));
        }
    }

    /// <summary>
    /// Writes the stored currency amount to the wallet label. During Play it also schedules a
    /// delayed tick sound.
    /// </summary>
    public static void UpdateWallet()
    {
        uint currentAmount = GoodsManager.GetCurrencyAmount();
        TextMeshProUGUI walletTextComponent = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("Wallet/Button/Text").GetComponent<TextMeshProUGUI>();

        walletTextComponent.text = Instance.FormatGoodAmount((int)currentAmount);

        switch (GameLoop.phase)
        {
            case GamePhase.Play:
                StartCoroutine(
                    PlayDelayedCurrencyTick());
                break;
        }

        Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("Wallet/Button").GetComponent<Animator>();

        // The throb restarts from frame 0, and only when an animator exists and the wallet button
        // is active in the hierarchy.
        if (anim != null && anim.gameObject.activeInHierarchy)
        {
            anim.Play("Throb", 0, 0f);
        }
    }

    /// <summary>
    /// The reward amount and name come from the placement. With shouldReward false, no goods
    /// change, but the Results-phase buttons are still re-enabled. The coroutine ends after a
    /// single yield.
    /// </summary>
    public static IEnumerator DisplayAdReward(SupersonicPlacement placement, bool shouldReward = true)
    {

        int placementTotalAmount = placement.getRewardAmount();


        if(shouldReward)
        {
            // StartCoroutine runs the counter up to its first yield right away, so currentAmount
            // is read before the Modify call below. The counter of the rewarded good therefore
            // starts from the old amount.
            switch (placement.getRewardName())
            {
                case "Monies":
                    StartCoroutine(AnimateUpdateToMonies(placementTotalAmount, (int)GoodsManager.GetCurrencyAmount()));
                    GoodsManager.ModifyCurrencyAmount(placementTotalAmount);
                    break;
                case "Star Candies":
                    StartCoroutine(AnimateUpdateToCandies(placementTotalAmount, (int)GoodsManager.GetInvincibilityAmount()));
                    GoodsManager.ModifyInvincibilityAmount(placementTotalAmount);
                    break;
                case "Umbrellas":
                    StartCoroutine(AnimateUpdateToUmbrellas(placementTotalAmount, (int)GoodsManager.GetShieldAmount()));
                    GoodsManager.ModifyShieldAmount(placementTotalAmount);
                    break;
            }

            // The inventory is saved and SetGoods is run even when the reward name matches none of
            // the three cases. In that case nothing was modified.
            GoodsManager.SaveInventory();

            StartCoroutine(SetGoods(0f));
        }

        switch (GameLoop.phase)
        {
            case GamePhase.Results:
                StartCoroutine(EnableVideoOp(true));
                StartCoroutine(EnableBack(true));
                break;
        }

        yield return true;
    }

    public static IEnumerator AnimateUpdateToMonies(int rewardAmount, int currentAmount)
    {
        TMPro.TextMeshProUGUI walletTextComponent = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("Wallet/Button/Text").GetComponent<TMPro.TextMeshProUGUI>();
        AudioSource source = Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>();

        yield return AnimateUpdateToGoods(walletTextComponent, rewardAmount, currentAmount, source);
    }

    public static IEnumerator AnimateUpdateToCandies(int rewardAmount, int currentAmount)
    {
        TMPro.TextMeshProUGUI candiesTextComponent = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("Powerups/Invincible/Text").GetComponent<TMPro.TextMeshProUGUI>();
        AudioSource source = GameObject.Find("/WorldUI/Sounds/Pop").GetComponent<AudioSource>();

        yield return AnimateUpdateToGoods(candiesTextComponent, rewardAmount, currentAmount, source);
    }

    public static IEnumerator AnimateUpdateToUmbrellas(int rewardAmount, int currentAmount)
    {
        TMPro.TextMeshProUGUI umbrellasTextComponent = GameObject.Find("UI Camera (Overlay)/Canvas").transform.Find("Powerups/Shield/Text").GetComponent<TMPro.TextMeshProUGUI>();
        AudioSource source = GameObject.Find("/WorldUI/Sounds/Pop").GetComponent<AudioSource>();

        yield return AnimateUpdateToGoods(umbrellasTextComponent, rewardAmount, currentAmount, source);
    }

    /// <summary>
    /// Counts a label from currentAmount up, or down, by rewardAmount in steps timed with real
    /// time, so the time scale does not affect it. It calls UpdateWallet at the end, which writes
    /// the stored currency amount back into the wallet label.
    /// </summary>
    public static IEnumerator AnimateUpdateToGoods(TMPro.TextMeshProUGUI goodsTextComponent, int rewardAmount, int currentAmount, AudioSource source, bool accentedEndSound = true)
    {
        // The counter does not begin while AudioListener.pause is set. startTime is read only
        // after the pause ends, so the full duration is still played.
        while(AudioListener.pause)
        {
            yield return 0;
        }

        int placementTotalAmount = rewardAmount;

        float duration = 1f;
        float startTime = Time.realtimeSinceStartup;
        uint intervals = 10;
        int reward = 0;

        // A reward of 25 uses 10 steps over 1 s, one every 0.1 s. A reward of 3 uses 3 steps over
        // 0.75 s, one every 0.25 s. A reward of 0 makes intervals 0, so the loop never runs and no
        // division by zero happens.
        if (System.Math.Abs(rewardAmount) < 10)
        {
            duration = 0.75f;
            intervals = (uint)System.Math.Abs(rewardAmount);
        }

        for (int i = 1; i <= intervals; i++)
        {
            float volumeScale = 0;

            while (Time.realtimeSinceStartup < (startTime + (i * duration / intervals)))
            {
                yield return 0;
            }

            // With the accented end, a reward of 25 adds 25/10 = 2 at half volume in steps 1 to 9.
            // The last step adds 2 + 25%10 = 7 at full volume, for a total of 25. For -25, C#
            // truncation gives -2 per step and -7 at the end. Without the accent, the remainder is
            // never added, so 25 shows only +20.
            if (accentedEndSound)
            {
                if (i < intervals)
                {
                    reward = placementTotalAmount / ((int)intervals);
                    volumeScale = 0.5f;
                }
                else
                {
                    reward = placementTotalAmount / ((int)intervals) + placementTotalAmount % ((int)intervals);
                    volumeScale = 1.0f;
                }
            }
            else
            {
                reward = placementTotalAmount / ((int)intervals);
                volumeScale = 1.0f;
            }

            currentAmount = currentAmount + reward;

            source.PlayOneShot(source.clip, volumeScale);
            goodsTextComponent.text = Instance.FormatGoodAmount(currentAmount);
        }

        UpdateWallet();
    }

    /// <summary>
    /// Waits 0.25 s of scaled time, then plays one currency tick at half volume.
    /// </summary>
    static IEnumerator PlayDelayedCurrencyTick()
    {
        AudioSource source = Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>();
        var start = Time.time;
        while (Time.time <= start + 0.25f)
        {
            yield return 0;
        }
        source.PlayOneShot(source.clip, 0.5f);
    }

    /// <summary>
    /// Activating shows the progress element, fills it and waits for its "In" animation to finish.
    /// Deactivating plays "Out" to its end and then deactivates the element.
    /// </summary>
    public static IEnumerator DisplayProgress(bool isActivating)
    {
        Animator animator = Camera.main.transform.Find("UI/Elements/Progress").GetComponent<Animator>();

        if (isActivating)
        {
            animator.gameObject.SetActive(true);

            // The yield gives the newly activated Animator a frame to update before its state is
            // queried below.
            yield return 0;

            SetProgress();

            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("In"))
            {
                animator.Play("In");
            }

            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return 0;
            }
        }
        else
        {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                animator.Play("Out", 0, 0f);
            }

            // Both waits also end if the element becomes inactive elsewhere. Without that check,
            // the loops could poll an inactive animator forever, and the final SetActive(false)
            // would never run.
            while (animator.gameObject.activeInHierarchy && !animator.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                yield return 0;
            }

            while (animator.gameObject.activeInHierarchy && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return 0;
            }

            animator.gameObject.SetActive(false);
        }
    }

    public static void SetProgress()
    {
        SetProgressRadial();
        SetProgressText();
    }

    public static void SetProgressRadial()
    {
        switch (GameLoop.phase)
        {
            case GamePhase.Play:
                if (GameLoop.prevScore % 1 > GameLoop.CurrentScore % 1)
                {
                    Camera.main.transform.Find("UI/Elements/Progress/Radial").GetComponent<Animator>().Play("Throb", 0, 0f);
                    Camera.main.transform.Find("UI/Elements/Progress/Radial/Current").GetComponent<Image>().fillAmount = (float)(XPManager.Instance.playerLevel % 1);
                    float next = (float)XPManager.Instance.GetPlayerLevel((int)(
                    StatsManager.instance.scoreAllTime + GameLoop.CurrentScore + 1) / 60f) % 1;
                    Camera.main.transform.Find("UI/Elements/Progress/Radial/Next").GetComponent<Image>().fillAmount = next;
                }
                break;
            // Outside Play, the Current fill is the fractional part of playerLevel: a level of 3.4
            // gives a fill of 0.4. The Next fill is cleared to 0.
            default:
                Camera.main.transform.Find("UI/Elements/Progress/Radial/Current").GetComponent<Image>().fillAmount = (float)(XPManager.Instance.playerLevel % 1);
                Camera.main.transform.Find("UI/Elements/Progress/Radial/Next").GetComponent<Image>().fillAmount = 0f;
                break;
        }
    }

    static void SetProgressText()
    {
        // The level label truncates, so 3.4 shows "Lv.3".
        Camera.main.transform.Find("UI/Elements/Progress/Level").GetComponent<TextMeshProUGUI>().text = string.Format("Lv.{0}", (int)XPManager.Instance.playerLevel);

        // The gain is the hazard scale as a percentage above 100. A scale of 1.5 gives (int)150 -
        // 100 = 50 and shows "+50%" over "Monies".
        Camera.main.transform.Find("UI/Elements/Progress/Gain").GetComponent<TextMeshProUGUI>().text = string.Format("+{0}%\nMonies", (int)(LootManager.instance.GetHazardScale((int)XPManager.Instance.playerLevel) * 100) - 100);
    }
}
