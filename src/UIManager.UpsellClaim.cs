/*
 * Runs the upsell screen on the overlay canvas: it fills and animates up to three offer boards,
 * brings in scenery, a goat and a claim button, waits for the claim click, then either plays the
 * prize sequence and applies the reward or skips out. Each step returns an RSG promise and waits
 * on Animator state by polling through promiseTimer, so callers must chain the steps to keep the
 * animations in order. StatsManager's peachesFed count picks the numbered animation states and
 * decides whether the poop and egg sequences run at all. ClaimUpsellReward joins click, award or
 * skip and the hidden-point reset, and reports whether a prize was claimed, which ShowTips then
 * uses.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using RSG;
using EvmeLor;
using EvmeLor.Store;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class UIManager : MonoBehaviour, IEventSource, IPurchaseVirtualGood, IVisitStore
{
    /// <summary>
    /// offering[0] is cast to a Recommendation and picks the board's icon, label and click handler;
    /// for Candy and Umbrella offering[1] picks the store item whose type number is 200 or 300 plus
    /// that value, e.g. offering {Candy, 2} looks for type 202. The returned promise resolves only
    /// after the In animation has run to its end.
    /// </summary>
    IPromise DisplayStackPanel(int panelNum, int[] offering)
    {
        // panelNum selects both the BoardN object and its "In"+panelNum animation state, so both
        // must exist for every number passed in.
        Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Stack")
            .transform.Find("Board" + panelNum).GetComponent<Animator>();
        Color col = new Color(182 / 255f, 142 / 255f, 106 / 255f);
        string icon = null;
        string text = null;

        // offering needs at least one element; the Candy and Umbrella cases also read offering[1].
        Recommendation panelType = (Recommendation)offering[0];

        // Ensure weird rough types default to video to avoid over-award
        if (panelType != Recommendation.Peach &&
            panelType != Recommendation.Share &&
            panelType != Recommendation.Candy &&
            panelType != Recommendation.Umbrella &&
            panelType != Recommendation.Video)
        {
            // The switch below has cases for only these five values, so defaulting here guarantees
            // that icon, text and a click listener are always set.
            EvmeLor.Logger.Log("panelType before defaulting to video: " + panelType);
            panelType = Recommendation.Video;
        }

        // The board tint is reapplied on every call, built from 0–255 components scaled into
        // Unity's 0–1 range.
        anim.GetComponent<Image>().color = col;
        // Listeners are cleared before the switch adds one, so a reused board never also fires the
        // handler of an earlier offer.
        anim.GetComponent<Button>().onClick.RemoveAllListeners();
        switch (panelType)
        {
            case Recommendation.Peach:
                icon = "icon_giftbox_filled";
                text = "Tap here";
                anim.GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    OfferClicked(panelNum, Recommendation.Peach, 0, null);
                });
                break;
            case Recommendation.Video:
                icon = "icon_video_filled";
                text = "Tap video";
                anim.GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    OfferClicked(panelNum, Recommendation.Video, 0, null);
                });
                break;
            case Recommendation.Share:
                icon = "icon_google_nativeshare_framed";
                text = "Tap share";
                anim.GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    OfferClicked(panelNum, Recommendation.Share, 0, null);
                });
                break;
            case Recommendation.Candy:
                icon = "invincibility_regular";
                var candy = GoodsManager.StoreStock.FirstOrDefault(g => (int)g.Type == 200 + offering[1]);
                // An Amount of one gives the singular label; any other count, e.g. 3, gives "Buy 3
                // Candies".
                text = (candy.Amount == 1) ? "Buy a Candy" : "Buy " + candy.Amount + " Candies";
                anim.GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    // The store item found above is captured by the handler and passed on together
                    // with offering[1].
                    OfferClicked(panelNum, Recommendation.Candy, offering[1], candy);
                });
                break;
            case Recommendation.Umbrella:
                icon = "shield_regular";
                var umbrella = GoodsManager.StoreStock.FirstOrDefault(g => (int)g.Type == 300 + offering[1]);
                text = (umbrella.Amount == 1) ? "Buy a Umbrella" : "Buy " + umbrella.Amount + " Umbrellas";
                anim.GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    OfferClicked(panelNum, Recommendation.Umbrella, offering[1], umbrella);
                });
                break;
        }

        // specialized case for chained walls to skip peach offering
        if ( GameLoop.phasePrevious == GamePhase.Results)
        {
            // After a Results phase the board is forced clickable and its text turned white with a
            // dark outline; otherwise interactable keeps its current value, which
            // SetPeachButtonState and AnimatePanelGlyphs then read.
            anim.GetComponent<Button>().interactable = true;
            anim.transform.Find("Text").GetComponent<TextMeshProUGUI>().outlineColor = new Color32(34,34,34,255);
            anim.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = Color.white;
        }

        if (icon != null)
            anim.transform.Find("Glyph/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>(icon);
        if (text != null)
            anim.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = text + "\nto feed!";
        anim.gameObject.SetActive(true);
        anim.Play("In" + panelNum, 0, 0);
        // Playing at normalized time 1 puts the glyph background straight at the end of its
        // Enabled state instead of playing it through.
        anim.transform.Find("Glyph/Background").GetComponent<Animator>().Play("Enabled", 0, 1);

        // Waiting for the In state to become current before checking normalizedTime makes sure the
        // time read belongs to the new state and not to the previous one. The swoosh pitch rises
        // with the board number: 1.1666 for board 1, 1.2998 for board 3.
        return Promise.Resolved()
            .Then(delegate () { return SetPeachButtonState(panelNum); })
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("In" + panelNum); }); })
            .Then(delegate () { return PlayAudio("Sounds/UI/PanelSwoosh", 0.3f, 1.1f + .0666f * panelNum, false); })
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; }); });
    }

    /// <summary>
    /// Shows the Peach child when the board is interactable or the last phase was Results, and the
    /// PeachComplete child otherwise, so exactly one of the two is active. The work runs inside
    /// Then, so it happens when the chain reaches it rather than when the method is called.
    /// </summary>
    IPromise SetPeachButtonState(int panelNum)
    {
        return Promise.Resolved().Then(delegate ()
        {
            Button btn = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Stack")
                .transform.Find("Board" + panelNum).GetComponent<Button>();

            // specialized case for chained walls to skip peach offering
            if (GameLoop.phasePrevious == GamePhase.Results || btn.IsInteractable())
            {
                btn.transform.Find("Peach").gameObject.SetActive(true);
                btn.transform.Find("PeachComplete").gameObject.SetActive(false);
            }
            else
            {
                btn.transform.Find("Peach").gameObject.SetActive(false);
                btn.transform.Find("PeachComplete").gameObject.SetActive(true);
            }
        });
    }

    IPromise AnimatePanelGlyphs()
    {
        return Promise.Resolved().Then(delegate ()
        {
            // Boards 1 to 3 are checked; a board that is neither interactable nor in the Results
            // case keeps a still glyph.
            for (int i = 1; i < 4; i++)
            {
                Button btn = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Stack")
                    .transform.Find("Board" + i).GetComponent<Button>();
                // specialized case for chained walls to skip peach offering
                if ( GameLoop.phasePrevious == GamePhase.Results || btn.IsInteractable())
                {
                    btn.transform.Find("Glyph").GetComponent<Animator>().enabled = true;
                    btn.transform.Find("Glyph").GetComponent<Animator>().Play("Pulse", 0, 0);
                }
            }
        });
    }

    /// <summary>
    /// Activates the Mountain animator and plays In from the start, then waits first for In to be
    /// current and then for it to reach its end, with the mountain sound played between the two
    /// waits.
    /// </summary>
    IPromise DisplayMountain()
    {
        Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
            .transform.Find("Mountain").GetComponent<Animator>();
        return Promise.Resolved()
            .Then(delegate ()
            {
                anim.gameObject.SetActive(true);
                anim.Play("In", 0, 0);
            })
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("In"); });})
            .Then(delegate () { return PlayAudio("Sounds/UI/Upsell/Mountain", 0.8f, 1.0f, false); })
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; });});
    }

    /// <summary>
    /// Same sequence as DisplayMountain for the Trees object, without any sound.
    /// </summary>
    IPromise DisplayTrees()
    {
        Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
            .transform.Find("Trees").GetComponent<Animator>();
        return Promise.Resolved()
            .Then(delegate ()
            {
                anim.gameObject.SetActive(true);
                anim.Play("In", 0, 0);
            })
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("In"); });})
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; });});
    }

    IPromise DisplayGoat()
    {
        // peachesFed is read once, when the method is called, and names the state, e.g. 2 plays
        // "In2". The landing sound plays 0.4 s after that state begins and again at pitch 1.25
        // after it ends.
        int progress = StatsManager.instance.peachesFed;
        Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
            .transform.Find("Goat").GetComponent<Animator>();

        return Promise.Resolved()
            .Then(delegate ()
            {
                anim.gameObject.SetActive(true);
                anim.Play("In" + progress, 0, 0);
            })
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("In" + progress); }); })
            .Then(delegate () { return promiseTimer.WaitFor(0.4f); })
            .Then(delegate () { return PlayAudio("Sounds/UI/Upsell/GoatLand", 0.7f, 1.0f, false); })
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; });})
            .Then(delegate () { return PlayAudio("Sounds/UI/Upsell/GoatLand", 0.7f, 1.25f, false); });
    }

    IPromise DisplayClaimButton()
    {
        // With zero or fewer peaches fed the button reads "Skip" with the skip icon; otherwise it
        // reads "Claim & Continue" with icon number peachesFed + 1, e.g. 2 fed gives
        // icon_giftclaim_03.
        int progress = StatsManager.instance.peachesFed;
        Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
            .transform.Find("Claim").GetComponent<Animator>();
        return Promise.Resolved()
            .Then(delegate ()
            {
                // WaitForClaimClick later compares this label with "Skip" to choose between skip
                // and claim, so the two strings must stay the same.
                anim.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = (progress > 0) ? "Claim &\nContinue" : "Skip";
                string icon = "icon_giftclaim_0" + (progress + 1);
                if ( progress <= 0) icon = "icon_skip";
                anim.transform.Find("Image").GetComponent<Image>().sprite = Resources.Load<Sprite>(icon);

                anim.gameObject.SetActive(true);
                anim.Play("In", 0, 0);
            })
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("In"); });})
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; });});
    }

    /// <summary>
    /// Waits for the claim click, disables the screen's buttons and the offer boards, runs the
    /// award sequence when the click produced a roll and the skip sequence when it did not, resets
    /// hidden points, and only then resolves. The chain is ended with Done instead of being
    /// returned, so callers wait on the separate Promise&lt;bool&gt;.
    /// </summary>
    public IPromise<bool> ClaimUpsellReward()
    {
        Button button = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Claim").GetComponent<Button>();
        bool didClaimPrize = false;
        Promise<bool> promise = new Promise<bool>();
        Promise.Resolved()
            .Then(delegate () { return WaitForClaimClick(); })
            .Then(delegate (int[] roll)
            {
                SetAllInteractableButtons(false, true);
                DisableUpsellOfferButtons();
                
                if (roll != null)
                {
                    // The flag is captured by the closures and read in the final step.
                    didClaimPrize = true;

                    return Promise.Resolved().Then(delegate () { return AwardUpsellReward(button, roll); });
                }
                else
                {
                    return Promise.Resolved().Then(delegate () { return SkipUpsell(button); });
                }
            })
            .Then( delegate () {
                // Hidden points are reset on both branches, and only after the award or skip
                // animations have finished.
                StatsManager.instance.ResetHiddenPoints();
            })
            .Then(delegate ()
            {
                // Return whether or not received prize back to UpsellScreen
                promise.Resolve(didClaimPrize);
            })
            .Done();
        return promise;
    }

    /// <summary>
    /// Hides through the tip cloud's own Hide only when the cloud exists and is active in the
    /// hierarchy; in every other case it resolves at once.
    /// </summary>
    public IPromise HideTips()
    {
        if ( _tipCloud != null && _tipCloud.activeInHierarchy )
        {
            return _tipCloud.GetComponent<TipCloud>().Hide();
        }
        return Promise.Resolved();
    }

    public IPromise ShowTips(bool didClaimPrize)
    {
        // The cloud stays hidden after a claimed prize or with fewer than three deaths, e.g. 2
        // deaths hides it, while 3 deaths without a prize shows and refreshes it. All of this
        // happens before the already-resolved promise is returned.
        if ( didClaimPrize || StatsManager.instance.totalDeaths < 3 )
        {
            // hide if they won or haven't lost 3 times yet
            if ( _tipCloud != null )
            {
                _tipCloud.SetActive(false);
            }
        }
        else
        {
            // show
            _tipCloud.SetActive(true);
            _tipCloud.GetComponent<TipCloud>().Refresh();
        }
        return Promise.Resolved();
    }

    void DisableUpsellOfferButtons()
    {
        for (int i = 1; i <= 3; i++)
        {
            Button btn = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Stack/Board" + i).GetComponent<Button>();
            // Only boards that are still interactable are changed, so boards already disabled are
            // not touched again.
            if (btn.interactable)
            {
                btn.interactable = false;
                btn.transform.Find("Glyph").GetComponent<Animator>().enabled = false;
                // Scale is reset because the glyph's Pulse animation is stopped on the line above,
                // and resetting returns it to its normal size.
                btn.transform.Find("Glyph").localScale = Vector3.one;
                btn.transform.Find("Glyph/Background").GetComponent<Animator>().Play("Disabled");
            }
        }
    }

    /// <summary>
    /// Runs three stages, each waiting for all of its parts. First, the claim button hides once its
    /// click animation ends, while goat poop and egg drop start together 1/6 s in. Second, the
    /// upsell is hidden while the egg rotates. Third, the egg shatters while the prize is
    /// displayed, and the reward is applied once the display finishes.
    /// </summary>
    IPromise AwardUpsellReward(Button button, int[] roll)
    {
        return Promise.Resolved()
            .ThenAll(delegate ()
            {
                return new IPromise[]
                {
                    promiseTimer.WaitUntil(delegate (TimeData _) { return button.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; })
                        .Then(delegate () { button.gameObject.SetActive(false); }),
                    promiseTimer.WaitFor(1f / 6f)
                        .ThenAll(delegate ()
                        {
                            return new IPromise[] { DisplayGoatPoop(), DropEgg() };
                        })
                };
            })
            .ThenAll(delegate ()
            {
                return new IPromise[] { HideUpsell(true), RotateEgg() };
            })
            .ThenAll(delegate ()
            {
                return new IPromise[]
                {
                    ShatterEgg(),
                    DisplayPrize((Recommendation)roll[0], roll[1])
                        .Then(delegate ()
                        {
                            // roll[0] is the Recommendation and roll[1] its value: e.g. {Monies,
                            // 50} adds 50 to currency, and Costume unlocks the costume whose type
                            // number equals roll[1]. Any other type grants nothing here.
                            int rewardAmount = roll[1];
                            int originalPoints;
                            switch ((Recommendation)roll[0])
                            {
                                default:
                                    break;
                                case Recommendation.Monies:
                                    // The total is read before the change so the counter animation
                                    // starts from the old figure.
                                    originalPoints = (int)GoodsManager.GetCurrencyAmount();
                                    GoodsManager.ModifyCurrencyAmount(rewardAmount);
                                    StartCoroutine(AnimateUpdateToMonies(rewardAmount, originalPoints));
                                    break;
                                case Recommendation.Costume:
                                    Costume costume = CostumeDataManager.Costumes.FirstOrDefault(c => (int)c.Type == rewardAmount);
                                    GoodsManager.UnlockCostume(costume);
                                    break;
                            }

                            // Saved after every branch, including the default, so the inventory is
                            // written even when nothing was granted here.
                            GoodsManager.SaveInventory();
                        })
                };
            });
    }

    /// <summary>
    /// Waits for the claim button's click animation to finish, hides the button, then hides the
    /// upsell with false while a lower-pitched swoosh plays.
    /// </summary>
    IPromise SkipUpsell(Button button)
    {
        return Promise.Resolved()
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return button.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; }); })
            .Then(delegate () { button.gameObject.SetActive(false); })
            .ThenAll(delegate ()
            {
                return new IPromise[] { HideUpsell(false), PlayAudio("Sounds/UI/PanelSwoosh", 0.3f, 0.75f, false) };
            });
    }

    /// <summary>
    /// Enables the claim button and installs a single handler. The returned promise waits until the
    /// button is in its Click state, which only the handler starts, and then yields roll: null for
    /// Skip and the PrizeEngine result for a claim. ClaimUpsellReward treats null as a skip.
    /// </summary>
    IPromise<int[]> WaitForClaimClick()
    {
        int[] roll = null;
        Button button = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Claim").GetComponent<Button>();
        button.interactable = true;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(delegate ()
        {
            // Disabled at once so a second tap cannot run the handler again while the click plays.
            button.interactable = false;
            StatsManager.instance.LastTimeOfClaim = System.DateTime.Now;
            Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
                .transform.Find("Claim").GetComponent<Animator>();
            string choice = anim.transform.Find("Text").GetComponent<TextMeshProUGUI>().text;

            if (choice == "Skip")
            {
                AnalyticsLogger.LogEvent("Upsell Skip");
                // award will be false by default
            }
            else
            {
                AnalyticsLogger.LogEvent("Upsell Claim and Continue");
                StatsManager.instance.ProcessUpsellClaim();

                // attempt to award
                CostumeTimer costumeTimer = new EvmeLor.CostumeTimer();
                CostumeTimerController costumeController = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/CostumeTimer").transform.Find("Controller").GetComponent<CostumeTimerController>();
                // The roll uses package points, peaches fed, the new CostumeTimer and the goods
                // manager.
                roll = PrizeEngine.Roll(StatsManager.instance.packagePoints, StatsManager.instance.peachesFed, costumeTimer, GoodsManager.Instance);

                // disable per design spec that means if you have an upsell prize "now", but get the costume prize instead, you lose that header reward
                if (costumeTimer.IsCostumeReady && costumeTimer.HasCostumeAvailable)
                {
                    // This wait is started but not joined to the returned chain, so the claim flow
                    // goes on while the timer reset waits for the CostumeTimer controller to leave
                    // the hierarchy.
                    promiseTimer.WaitUntil(delegate (TimeData _)
                    {
                        return !costumeController.gameObject.activeInHierarchy;
                    })
                    .Then(delegate ()
                    {
                        costumeTimer.Reset();
                    });
                }
            }

            // Starting Click is what satisfies the wait below and lets the returned promise
            // resolve.
            button.GetComponent<Animator>().Play("Click", 0, 0);
        });

        // roll is read when this last step runs, after the handler has set it, because the
        // delegate captures the variable and not its value at the time the delegate was created.
        return Promise.Resolved()
            .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return button.isActiveAndEnabled && button.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Click"); }); })
            .Then(delegate () { return Promise<int[]>.Resolved(roll); });
    }

    /// <summary>
    /// Runs only when peachesFed is above zero and otherwise resolves at once. It plays
    /// "Poop"+progress and starts three sounds together once that state is current. It then waits
    /// for the poop threshold, stops two of those sounds, plays the grunt, and waits for the clip
    /// to end.
    /// </summary>
    IPromise DisplayGoatPoop()
    {
        int progress = StatsManager.instance.peachesFed;
        Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Goat").GetComponent<Animator>();
        if (progress > 0)
        {
            return Promise.Resolved()
                .Then(delegate () { anim.Play("Poop" + progress); })
                .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("Poop" + progress); }); })
                .Then(delegate () {
                    PlayAudio("Sounds/UI/Upsell/Scream", false);
                    PlayAudio("Sounds/UI/Upsell/Fart", false);
                    PlayAudio("Sounds/UI/Upsell/Splatter", false);
                })
                .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _)
                {
                    // Recoloring inside the WaitUntil predicate runs on every poll, so the colors
                    // cycle while the condition is pending. Offsets of 0, 0.333 and 0.666 s shift
                    // each layer's phase.
                    anim.transform.Find("Poop/Flow").GetComponent<Image>().color = GetRainbowColor(0 / 3f);
                    anim.transform.Find("Poop/Outer").GetComponent<Image>().color = GetRainbowColor(0.333f);
                    anim.transform.Find("Poop/In").GetComponent<Image>().color = GetRainbowColor(0.666f);

                    return anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.549450576f;
                }); })
                .Then(delegate () {
                    // These sources are looked up by the same paths that PlayAudio was given
                    // above.
                    GameObject.Find("Sounds/UI/Upsell/Fart").GetComponent<AudioSource>().Stop();
                    GameObject.Find("Sounds/UI/Upsell/Splatter").GetComponent<AudioSource>().Stop();
                })
                .Then(delegate () { return PlayAudio("Sounds/UI/Upsell/Grunt", false); })
                .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; }); });
        }
        else
        {
            return Promise.Resolved();
        }
    }

    Color GetRainbowColor(float offset)
    {
        Color c = Color.white;
        // Each channel is |sin(π·t/2)| with a phase shift, which repeats every 2 s. At t − offset
        // = 1 this gives r = 1, g = |sin(150°)| = 0.5 and b = |sin(210°)| = 0.5.
        c.r = Mathf.Abs(Mathf.Sin( (Time.time - offset) / 2f * Mathf.PI));
        c.g = Mathf.Abs(Mathf.Sin( (Time.time - offset ) / 2f * Mathf.PI + Mathf.PI / 3f));
        c.b = Mathf.Abs(Mathf.Sin( (Time.time -offset ) / 2f * Mathf.PI + 2f * Mathf.PI / 3f));
        // Color addition works per component, so the small constant is added to alpha as well, and
        // results may go above 1.
        return c + Color.white * 0.0627451f;
    }

    /// <summary>
    /// Runs only when peachesFed is above zero. After 1.5 s it activates the Prize animator and
    /// plays "In"+progress. Once that state is current it starts four sounds at fixed delays
    /// counted from that moment, then waits for the clip to end.
    /// </summary>
    IPromise DropEgg()
    {
        int progress = StatsManager.instance.peachesFed;
        if (progress > 0)
        {
            Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
                .transform.Find("Prize").GetComponent<Animator>();
            return promiseTimer.WaitFor(1.5f)
                .Then(delegate ()
                {
                    anim.gameObject.SetActive(true);
                })
                .Then(delegate () { anim.Play("In" + progress, 0, 0); })
                .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("In" + progress); }); })
                .ThenAll(delegate ()
                {
                    // ThenAll waits for all four delayed sounds, so the harp at about 1.83 s also
                    // holds back the end-of-clip wait.
                    return new IPromise[]
                    {
                        promiseTimer.WaitFor(0.3f).Then(delegate () { return PlayAudio("Sounds/UI/Upsell/Platter", false); }),
                        promiseTimer.WaitFor(0.53333336f).Then(delegate () { return PlayAudio("Sounds/UI/Upsell/Pop", false); }),
                        promiseTimer.WaitFor(0.96666664f).Then(delegate () { return PlayAudio("Sounds/UI/Upsell/EggImpact", false); }),
                        promiseTimer.WaitFor(1.8333334f).Then(delegate () { return PlayAudio("Sounds/UI/Upsell/Harp", false); })
                    };
                })
                .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; }); });
        }
        else
        {
            return Promise.Resolved();
        }
    }

    /// <summary>
    /// Runs only when peachesFed is above zero. It plays "Out"+progress on the Prize animator,
    /// plays the explosion once that state is current and the rocket 0.667 s later, then waits for
    /// the clip to end. In AwardUpsellReward this runs alongside HideUpsell(true).
    /// </summary>
    IPromise RotateEgg()
    {
        int progress = StatsManager.instance.peachesFed;
        if (progress > 0)
        {
            Animator anim = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell")
                .transform.Find("Prize").GetComponent<Animator>();
            return Promise.Resolved()
                .Then(delegate () { anim.Play("Out" + progress, 0, 0); })
                .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).IsName("Out" + progress); }); })
                .Then(delegate () { return PlayAudio("Sounds/UI/Upsell/Explosion", false); })
                .Then(delegate () { return promiseTimer.WaitFor(0.6666667f); })
                .Then(delegate () { return PlayAudio("Sounds/UI/Upsell/Rocket", false); })
                .Then(delegate () { return promiseTimer.WaitUntil(delegate (TimeData _) { return anim.isActiveAndEnabled && anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; }); });
        }
        else
        {
            return Promise.Resolved();
        }
    }
}
