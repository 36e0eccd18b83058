using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System;
using RSG;
using System.Collections;
using System.Runtime.InteropServices;


/// <summary>
/// Handle all game to UI and UI to game communication
/// </summary>
public partial class UIManager : MonoBehaviour, IEventSource, IPurchaseVirtualGood, IVisitStore
{
    /// <summary>
    /// Display New Time results and if new best, do that after
    /// </summary>
    /// <returns></returns>
    private IPromise DisplayCurrentTimeResults()
    {
        return DisplayNewTimeResults().Then((startTime) =>
        {
            if (Time.time < startTime + 1)
                return Promise.All(
                    DisplayResultsShimmer("Shimmer"),
                    PlayAudio("UI Camera (Overlay)/Canvas/Results/Sounds/HarpChimes"),
                    Promise.Sequence(()=>promiseTimer.WaitFor(4f / 60),
                        () => {
                        GameObject.Find("UI Camera (Overlay)/Canvas/Results/Best").SetActive(false);
                        GameObject.Find("UI Camera (Overlay)/Canvas/Results/New").SetActive(false);
                        return Promise.Resolved();
                        },
                        () => DisplayNewBestTimeResults(startTime),
                        () => Promise.All(
                            DisplayConfettiAndSplat("Green"),
                            promiseTimer.WaitFor(10.5f / 60).Then(() =>
                                DisplaySessionMoniesResults())
                            )
                        ));
            else
                return Promise.All(
                     DisplaySplat("Brown"),
                     DisplayFart(),
                     promiseTimer.WaitFor(10.5f / 60).Then(() =>
                            DisplaySessionMoniesResults())
                     );
        });      
    }

    private IPromise DisplayConfettiAndSplat(string color)
    {
        DisplayConfetti();
        return DisplaySplat(color);
    }

    /// <summary>
    /// Display New Time results animations
    /// </summary>
    /// <returns>returns current time we started</returns>
    private IPromise<float> DisplayNewTimeResults()
    {
        Animator animator = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results/New").GetComponent<Animator>();
        float timeGate = 0.0f;
        float startTime = Time.time;
        float duration = 1.0f;
        return Promise.Resolved().Then(()=>
        {
            animator.gameObject.SetActive(true);
            animator.Play("In", 0, 0);
        }
        ).ThenAll(() => new[]
        {
            Promise.Sequence(
                () => promiseTimer.WaitUntil((timeData) => { return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f; }),
                () => Promise.Resolved().Then(() => { animator.Play("Pulse", 0, 0); })
                ),
            promiseTimer.WaitUntil((timeData) =>
                {
                    float u = Mathf.Clamp01((Time.time - startTime) / duration);
                    double s = Math.Min(GameLoop.CurrentScore * u, Math.Min(GameLoop.CurrentScore, StatsManager.instance.highScore));
                    var rollingTimeSpan = TimeSpan.FromSeconds(s);
                    if (rollingTimeSpan.Minutes > 0)
                    {
                        animator.transform.Find("NewTime/Time/Minutes").gameObject.SetActive(true);
                        animator.transform.Find("NewTime/Time/:").gameObject.SetActive(true);
                        animator.transform.Find("NewTime/Time/Minutes").GetComponent<TextMeshProUGUI>().text = $" {rollingTimeSpan.Minutes}";
                        animator.transform.Find("NewTime/Time/:").GetComponent<TextMeshProUGUI>().text = ":";
                        animator.transform.Find("NewTime/Time/Seconds").GetComponent<TextMeshProUGUI>().text = $"{rollingTimeSpan.Seconds % 60:00}";
                    }
                    else
                    {
                        animator.transform.Find("NewTime/Time/Minutes").gameObject.SetActive(false);
                        animator.transform.Find("NewTime/Time/:").gameObject.SetActive(false);
                        animator.transform.Find("NewTime/Time/Seconds").GetComponent<TextMeshProUGUI>().text = $" {rollingTimeSpan.Seconds % 60:0}";
                    }
                    animator.transform.Find("NewTime/Time/Milliseconds").GetComponent<TextMeshProUGUI>().text = $"{rollingTimeSpan.Milliseconds / 10:00}";
                    animator.transform.Find("NewTime/Wave").GetComponent<TextMeshProUGUI>().text = $" Wave {XPManager.Instance.GetWaveLevel(s)}";
                    if (Time.time > timeGate)
                    {
                        timeGate = Time.time + (1.0f / (Mathf.Lerp(7, 10, u)));
                        PlayAudio("UI Camera (Overlay)/Canvas/Results/Sounds/Clock", 0.8f, Mathf.Lerp(1.0f, 1.3f, u), true);
                    }
                    return s >= Math.Min(StatsManager.instance.highScore, GameLoop.CurrentScore) || Time.time >= startTime + duration;
                })
        }).Then(() => animator.Stop()).Then(()=>Promise<float>.Resolved(startTime));
    }

    private IPromise DisplayResultsShimmer(string name)
    {
        Animator animator = GameObject.Find("UI Camera (Overlay)").transform.Find($"Canvas/Results/{name}").GetComponent<Animator>();
        return Promise.Resolved().Then(() =>
        {
            animator.gameObject.SetActive(true);
            animator.Play("In", 0, 0);
        }
        ).Then(() => promiseTimer.WaitUntil((timeData) =>
        {
            return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("In");
        })).Then(() => promiseTimer.WaitUntil((timeData) =>
        {
            return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
        })).Then(() => animator.gameObject.SetActive(false));
    }

    /// <summary>
    /// Display New Best Time results animations
    /// </summary>
    /// <returns></returns>
    private IPromise DisplayNewBestTimeResults(float startTime)
    {
        float timeGate = 0.0f;
        Animator animator = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results/NewBest").GetComponent<Animator>();
        float duration = 2.0f;
        return Promise.Resolved().Then(() =>
        {
            animator.gameObject.SetActive(true);
            animator.Play("Pulse", 0, 0);
        })
        .Then(() => promiseTimer.WaitUntil((timeData) =>
        {
                    float u = Mathf.Clamp01((Time.time - startTime) / duration);
            double s = StatsManager.instance.highScore + (u * (GameLoop.CurrentScore - StatsManager.instance.highScore));
            var rollingTimeSpan = TimeSpan.FromSeconds(s);
            if (rollingTimeSpan.Minutes > 0)
            {
                animator.transform.Find("NewBestTime/Time/Minutes").gameObject.SetActive(true);
                animator.transform.Find("NewBestTime/Time/:").gameObject.SetActive(true);
                animator.transform.Find("NewBestTime/Time/Minutes").GetComponent<TextMeshProUGUI>().text = $" {rollingTimeSpan.Minutes}";
                animator.transform.Find("NewBestTime/Time/:").GetComponent<TextMeshProUGUI>().text = ":";
                animator.transform.Find("NewBestTime/Time/Seconds").GetComponent<TextMeshProUGUI>().text = $"{rollingTimeSpan.Seconds % 60:00}";
            }
            else
            {
                animator.transform.Find("NewBestTime/Time/Minutes").gameObject.SetActive(false);
                animator.transform.Find("NewBestTime/Time/:").gameObject.SetActive(false);
                animator.transform.Find("NewBestTime/Time/Seconds").GetComponent<TextMeshProUGUI>().text = $" {rollingTimeSpan.Seconds % 60:0}";
            }
            animator.transform.Find("NewBestTime/Time/Milliseconds").GetComponent<TextMeshProUGUI>().text = $"{rollingTimeSpan.Milliseconds / 10:00}";
            animator.transform.Find("NewBestTime/Wave").GetComponent<TextMeshProUGUI>().text = $" Wave {XPManager.Instance.GetWaveLevel(s)}";
            if (Time.time > timeGate)
            {
                timeGate = Time.time + (1.0f / (Mathf.Lerp(7, 10, u)));
                PlayAudio("UI Camera (Overlay)/Canvas/Results/Sounds/Clock", 0.8f, Mathf.Lerp(1.0f, 1.3f, u), true);
            }
            return s >= GameLoop.CurrentScore;
        })).Then(() => animator.Stop());
    }

    private IPromise DisplaySessionMoniesResults()
    {
        float startTime = Time.time;
        float duration = 1.0f;
        uint counterPrev = 0;
        Animator animator = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results/Monies").GetComponent<Animator>();
        TextMeshProUGUI text = animator.transform.Find("MoniesAmount/Amount").GetComponent<TextMeshProUGUI>();
        return Promise.Resolved().Then(() =>
        {
            animator.gameObject.SetActive(true);
            animator.transform.Find("Coin").GetComponent<Animator>().Play("Spin", 0, 0);
            text.text = $" +{0}";
        }).Then(() => promiseTimer.WaitUntil((timeData) =>
        {
            float u = Mathf.Clamp01((Time.time - startTime) / duration);
            uint counter = (uint)(StatsManager.instance.currencyCurrent * u);
            text.text = $" +{counter}";
            if (counter != counterPrev)
            {
                PlayAudio("UI Camera (Overlay)/Canvas/Results/Sounds/Triangle", true);
            }
            counterPrev = counter;
            return Time.time >= startTime + duration;
        })).Then(() => animator.transform.Find("Coin").GetComponent<Animator>().Play("Idle", 0, 0)).ThenAll(() => new[] {
            DisplayResultsShimmer("ShimmerCoin"),
            promiseTimer.WaitFor(4f / 60).Then(() => animator.transform.Find("Coin").GetComponent<Animator>().Play("Idle", 0, 0))
        });

    }

    /// <summary>
    /// Display rate button
    /// </summary>
    /// <returns></returns>
    public IPromise DisplayRate()
    {
        var rate = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Upsell/RateGame").GetComponent<EvmeLor.UI.RateGameButton>();
        rate.Show();
        return Promise.Resolved();
    }

    public IPromise HideRate()
    {
        var rate = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Upsell/RateGame").GetComponent<EvmeLor.UI.RateGameButton>();
        rate.Hide();
        return Promise.Resolved();
    }

    private IPromise DisplayShare()
    {
        Animator animator = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results/Photo/Share").GetComponent<Animator>();
        return Promise.Resolved().Then(() =>
        {
#if UNITY_ANDROID
            string google = "UI/icon_google_nativeshare";
            EvmeLor.Logger.Log(google);
            animator.transform.Find("Native/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>(google);
#elif UNITY_IOS
            string apple = "UI/icon_apple_nativeshare";
            EvmeLor.Logger.Log(apple);
            animator.transform.Find("Native/Image").GetComponent<Image>().sprite = Resources.Load<Sprite>(apple);
#endif
            animator.gameObject.SetActive(true);
            animator.Play("In", 0, 0);
            animator.transform.Find("Native").GetComponent<Animator>().Play("Pulse", 0, 0);
            animator.transform.Find("Native").GetComponent<Button>().onClick.RemoveAllListeners();
            animator.transform.Find("Native").GetComponent<Button>().onClick.AddListener(() =>
            {
                EvmeLor.Logger.Log("Attach Native Sharing");
                EvmeLor.ShareImageChooser chooser = new EvmeLor.ShareImageChooser(StatsManager.instance.LastShareType, GameLoop.phase);
                EvmeLor.NativeShare.Share(GameLoop.phase, chooser.ImagePath);
            });
        }).Then(() => promiseTimer.WaitUntil((timeData) => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("In")))
        .ThenAll(() => new[]{
            PlayAudio("UI Camera (Overlay)/Canvas/Results/Sounds/CorkPop"),
            promiseTimer.WaitFor(4f / 60).Then(() => PlayAudio("UI Camera (Overlay)/Canvas/Results/Sounds/CorkPop")),
            promiseTimer.WaitUntil((timeData) => { return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f; })
        }
        );
    }

    private IPromise DisplayPrompt()
    {
        Animator animator = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results/Photo/Prompt").GetComponent<Animator>();
        return Promise.Resolved().Then(() =>
        {
            string text = GameLoop.CurrentScore > StatsManager.instance.highScore ? successText[UnityEngine.Random.Range(0, successText.Length)] : failureText[UnityEngine.Random.Range(0, failureText.Length)];
            animator.transform.Find("Flavor").GetComponent<TextMeshProUGUI>().text = text;
            animator.gameObject.SetActive(true);
            animator.Play("In", 0, 0);
            PlayAudio("UI Camera (Overlay)/Canvas/Results/Sounds/AirBubble");
        }).Then(() => promiseTimer.WaitUntil(timeData => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("In")))
        .Then(() => promiseTimer.WaitUntil(timeData => animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f));
    }

    /// <summary>
    /// Display 'Continue' UI and handle post post processing update to screenshot
    /// </summary>
    /// <returns></returns>
    private IPromise DisplayContinue()
    {
        TextMeshProUGUI text = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Continue").GetComponent<TextMeshProUGUI>();
        text.transform.localScale = Vector3.one;
        float startTime = Time.time;
        float ramp = 0;
        float timescale = 0.5f;
        Promise.Resolved().Then(() =>
        {
            text.gameObject.SetActive(true);
        }).Then(() => promiseTimer.WaitUntil(timeData =>
        {
            ramp = Mathf.Clamp01((Time.time - startTime) / timescale);
            text.color = Color.Lerp(new Color(1, 1, 1, 0), Color.white, ramp);
            return Time.time >= startTime + timescale || !text.gameObject.activeSelf;
        }));
        return Promise.Resolved();
    }

    /// <summary>
    /// Remove 'Result' canvas.
    /// Destory screenshot.
    /// </summary>
    /// <returns></returns>
    private IPromise DisplayResultsOut()
    {
        Animator animator = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results").GetComponent<Animator>();
        return Promise.Resolved().Then(() =>
        {
            animator.Play("Out", 0, 0);
        }).Then(() => promiseTimer.WaitUntil((timeData) =>
        {
            return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("Out");
        })).Then(() =>
        {
            return PlayAudio("Sounds/UI/PanelSwoosh", 0.3f, 1f);
        }).Then(() => promiseTimer.WaitUntil((timeData) =>
        {
            return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
        })).Then(() =>
        {
            for (int i = 0; i < animator.transform.childCount; i++)
            {
                animator.transform.GetChild(i).gameObject.SetActive(false);
            }
            animator.transform.Find("Sounds").gameObject.SetActive(true);
        }).Then(() =>
        {
            GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results/Photo/Share").gameObject.SetActive(false);
            GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results/Photo/Prompt").gameObject.SetActive(false);
            Image screenshotImage = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Results/Photo/Image").GetComponent<Image>();
            screenshotImage.gameObject.SetActive(false);
            Destroy(screenshotImage.sprite.texture);
            screenshotImage.sprite = null;
            screenshotImage.color = new Color(1, 1, 1, 0);
        });
    }

    /// <summary>
    /// Hide 'Continue' and kill the screenshot behind it
    /// </summary>
    /// <returns></returns>
    private IPromise HideContinue()
    {
        TextMeshProUGUI text = GameObject.Find("UI Camera (Overlay)").transform.Find("Canvas/Continue").GetComponent<TextMeshProUGUI>();
        float startTime = Time.time;
        float duration = 1f / 6;
        float ramp = 0;
        return Promise.Resolved().Then(() => promiseTimer.WaitUntil(timeData =>
        {
            ramp = Mathf.Clamp01((Time.time - startTime) / duration);
            text.color = Color.Lerp(Color.white, new Color(1, 1, 1, 0), ramp);
            text.transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.2f, ramp);
            return Time.time >= startTime + duration;
        })).Then(() => text.gameObject.SetActive(false));
    }

    public void SetAllInteractableButtons(bool state, bool animate = true)
    {
        GameObject[] buttons = GameObject.FindGameObjectsWithTag("MainButton");
        foreach (GameObject item in buttons)
        {
            if (item.activeInHierarchy)
            {
                item.GetComponent<Button>().interactable = state;
                if(animate)
                {
                    var anim = item.transform.Find("Background").GetComponent<Animator>();
                    anim.Play(state ? "Enabled" : "Disabled", 0, anim.GetCurrentAnimatorStateInfo(0).IsName(state ? "Enabled" : "Disabled") ? 1 : 0);
                }
            }
        }
    }

    /// <summary>
    /// Hide results crap!
    /// </summary>
    /// <returns></returns>
    public IPromise HideResults()
    {
        SetAllInteractableButtons(false);
        return Promise.All(DisplayResultsOut(), HideContinue(), DisplayRightPanel("Wallet"), DisplayRightPanel("Powerups"),
            SetButtonInteractability("Powerups/Invincible",false),
            SetButtonInteractability("Powerups/Shield",false)
            ).Then(() => Destroy(screenshot));

    }

    public void PlayUpsellMusic()
    {
        EvmeLor.AudioManager.Instance.soundTrack = Camera.main.transform.Find("Soundtracks/Upsell/One").GetComponent<AudioSource>();
        EvmeLor.AudioManager.Instance.soundTrackB = Camera.main.transform.Find("Soundtracks/Upsell/Two").GetComponent<AudioSource>();
    }

    /// <summary>
    /// Begin the process of Displaying the Upsell UI
    /// </summary>
    /// <returns></returns>
    public IPromise DisplayUpsell()
    {
        PlayUpsellMusic();
        RecommendationEngine engine = new RecommendationEngine();
        List<int[]> rolls = new List<int[]>();
        rolls.Add(engine.Next());
        rolls.Add(engine.Next());
        rolls.Add(engine.Next());
        return Promise.Resolved().Then(() =>
        {
            return DisplayStack();
        }
        ).ThenAll(() => new[] {
            DisplayStackPanel(1, rolls[0]),
            promiseTimer.WaitFor(10f/60).Then(()=>DisplayStackPanel(2,rolls[1])),
            promiseTimer.WaitFor(20f/60).Then(()=>DisplayStackPanel(3,rolls[2]))
        }).Then(()=>
        {
            AdManager.instance.HasWatchedVideoRecently = false;
        }).Then(() => AnimatePanelGlyphs()).Then(()=>{
            DisplayGoat();
            promiseTimer.WaitFor(2f/60).Then(()=> DisplayMountain()).ThenAll(()=>new[] {
                DisplayClaimButton(),
            });
            promiseTimer.WaitFor(2f/60).Then(()=> DisplayTrees());
            DisplayCostumeTimer();
        });
    }

    /// <summary>
    /// Display costume timer! Hot
    /// </summary>
    /// <returns></returns>
    public IPromise DisplayCostumeTimer()
    {
        var timer = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/CostumeTimer").transform.Find("Controller").GetComponent<CostumeTimerController>();
        timer.Show();
        return Promise.Resolved();
    }
    public IPromise HideCostumeTimer()
    {
        var timer = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/CostumeTimer").transform.Find("Controller").GetComponent<CostumeTimerController>();
        timer.Hide();
        return Promise.Resolved();
    }

    /// <summary>
    /// Moves the stacking panels out of the way
    /// </summary>
    /// <returns></returns>
    private IPromise DisplayStack()
    {
        Animator animator = GameObject.Find("UI Camera (Overlay)/Canvas/Upsell").transform.Find("Stack").GetComponent<Animator>();
        return Promise.Resolved().Then(() =>
        {
            if(GameLoop.phasePrevious != GamePhase.Store)
            {
                StatsManager.instance.peachesFed = 0;
            }
            animator.gameObject.SetActive(true);
            animator.Play("In", 0, 0);
        }).Then(() => promiseTimer.WaitUntil((timeData) =>
        {
            return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).IsName("In");
        })).Then(() =>
        {
            return PlayAudio("Sounds/UI/PanelSwoosh", 0.3f, 1.1f);
        }).Then(() => promiseTimer.WaitUntil((timeData) =>
        {
            return animator.isActiveAndEnabled && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f;
        }));
    }
}
