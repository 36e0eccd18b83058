/*
 * Static coroutines and helpers on UIManager that drive panels found by path under the main
 * camera: the level-up, logo, high-score, score, session, result-text and wave-reward panels, plus
 * the run timer, the currency readout and the powerup buttons. Most Display coroutines take
 * isActivating, then either show a panel and play its entry clip or play its exit clip and hide
 * it. Before polling normalizedTime they wait until the Animator reports the requested state, so
 * the numbers come from the new clip. Longer sequences fire sounds and change text when the clip
 * passes fixed fractions of its length. GameLoop.phase and phasePrevious choose clips and text.
 * StatsManager, XPManager, LootManager and GoodsManager supply the numbers. Nested coroutines are
 * started on Instance, so Instance must exist while these run.
 */
using DG.Tweening;
using CsvHelper;
using RSG;
using EvmeLor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public partial class UIManager : MonoBehaviour, IEventSource, IPurchaseVirtualGood, IVisitStore
{
    //--------------------------
    // Static Functions
    //--------------------------

    public static IEnumerator DisplayLevelUp(bool isActivating)
    {
        // Both powerup buttons stay locked for the whole sequence; the last two lines unlock them
        // again from current stock.
        AnalyticsLogger.LogEvent("Level Up", null, null);
        UIManager.Instance.SetButtonInteractability("Powerups/Invincible", false);
        UIManager.Instance.SetButtonInteractability("Powerups/Shield", false);
        // Shows the progress ring as complete: Current is full and Next is empty.
        Camera.main.transform.Find("UI/Elements/Progress/Radial/Current").GetComponent<Image>().fillAmount = 1f;
        Camera.main.transform.Find("UI/Elements/Progress/Radial/Next").GetComponent<Image>().fillAmount = 0f;

        Animator flare = Camera.main.transform.Find("UI/Elements/Progress/Flare").GetComponent<Animator>();
        flare.gameObject.SetActive(true);
        flare.Play("In");

        Animator panel = Camera.main.transform.Find("UI/Elements/LevelUp").GetComponent<Animator>();
        panel.gameObject.SetActive(true);
        panel.Play("In");
        // ignoreListenerPause lets these sounds play even while AudioListener.pause is set.
        panel.transform.Find("Sound/Hallelujah").GetComponent<AudioSource>().ignoreListenerPause = true;
        panel.transform.Find("Sound/Hallelujah").GetComponent<AudioSource>().Play();
        // Right after Play the Animator can still report the previous state, and reading
        // normalizedTime then would use the wrong clip.
        while (!panel.GetCurrentAnimatorStateInfo(0).IsName("In"))
        {
            yield return null;
        }

        // The hazard scale becomes a percent bonus; for example 1.357 gives (int)135.7 = 135,
        // minus 100, so the label reads "35%".
        panel.transform.Find("Amount").GetComponent<TextMeshProUGUI>().text = string.Format("{0}%", (int)(LootManager.instance.GetHazardScale((int)XPManager.Instance.playerLevel) * 100d) - 100);

        // Each cue is expressed as n/27 of the clip; 21/27 is about 0.78 of the way through.
        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < (21f / 27f))
        {
            yield return null;
        }
        panel.transform.Find("Sound/Fart").GetComponent<AudioSource>().ignoreListenerPause = true;
        panel.transform.Find("Sound/Fart").GetComponent<AudioSource>().Play();

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < (21.9f / 27f))
        {
            yield return null;
        }
        panel.transform.Find("Sound/Woosh").GetComponent<AudioSource>().ignoreListenerPause = true;
        panel.transform.Find("Sound/Woosh").GetComponent<AudioSource>().Play();

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < (24f / 27f))
        {
            yield return null;
        }
        // Woosh is played again here, which restarts the same source.
        panel.transform.Find("Sound/Woosh").GetComponent<AudioSource>().ignoreListenerPause = true;
        panel.transform.Find("Sound/Woosh").GetComponent<AudioSource>().Play();
        panel.transform.Find("Sound/Ding").GetComponent<AudioSource>().ignoreListenerPause = true;
        panel.transform.Find("Sound/Ding").GetComponent<AudioSource>().Play();

        // The level label changes at 24/27 of the clip, while the panel is still covering the
        // ring.
        Camera.main.transform.Find("UI/Elements/Progress/Level").GetComponent<TextMeshProUGUI>().text = string.Format("Lv.{0}", (int)XPManager.Instance.playerLevel);

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < (25.8f / 27f))
        {
            yield return null;
        }
        // Uses the same percent formula as the panel text, so the "Gain" label under the ring
        // shows the same number.
        Camera.main.transform.Find("UI/Elements/Progress/Gain").GetComponent<TextMeshProUGUI>().text = string.Format(
            "+{0}%\nMonies", (int)(LootManager.instance.GetHazardScale((int)XPManager.Instance.playerLevel) * 100d) - 100);

        panel.transform.Find("Sound/Ding").GetComponent<AudioSource>().ignoreListenerPause = true;
        panel.transform.Find("Sound/Ding").GetComponent<AudioSource>().Play();

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
        {
            yield return null;
        }
        panel.gameObject.SetActive(false);

        // The flare usually finishes before the panel does, and then this loop exits at once.
        while (flare.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
        {
            yield return null;
        }
        flare.gameObject.SetActive(false);
        // A button becomes clickable only when its stock is above zero and the player can
        // currently become invincible; the shield button checks that same flag.
        UIManager.Instance.SetButtonInteractability("Powerups/Invincible", ((GoodsManager.GetInvincibilityAmount() <= 0u || !GameLoop.player.canBecomeInvincible) ? false : true));
        UIManager.Instance.SetButtonInteractability("Powerups/Shield", ((GoodsManager.GetShieldAmount() <= 0u || !GameLoop.player.canBecomeInvincible) ? false : true));
    }

    public static IEnumerator DisplayLogo(bool isActivating)
    {
        // Nests AnimatePanel so that callers which yield on this coroutine also wait for the clip.
        Animator panel = Camera.main.transform.Find("UI/Elements/Logo").GetComponent<Animator>();

        if (isActivating)
        {
            yield return ((MonoBehaviour)Instance).StartCoroutine(AnimatePanel(panel, "In"));
        }
        else
        {
            yield return ((MonoBehaviour)Instance).StartCoroutine(AnimatePanel(panel, "Out"));
        }
    }

    public static IEnumerator DisplayHighScore(bool isActivating)
    {
        Animator panel = Camera.main.transform.Find("UI/Elements/HighScore").GetComponent<Animator>();

        if (isActivating)
        {
            panel.gameObject.SetActive(true);
            // For example, 125.37 s gives minutes 2, seconds 05, and hundredths 37 on the lines
            // below.
            panel.transform.Find("Score/Min").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", (int)(StatsManager.instance.highScore / 60.0)).ToString();
            panel.transform.Find("Score/Seconds").GetComponent<TextMeshProUGUI>().text = ((int)(StatsManager.instance.highScore % 60)).ToString("00");
            // Whole seconds are removed, leaving the fraction of a second that the next line turns
            // into hundredths.
            double milliseconds = StatsManager.instance.highScore - Math.Truncate(StatsManager.instance.highScore);
            panel.transform.Find("Score/Milliseconds").GetComponent<TextMeshProUGUI>().text = string.Format("{0:00}", (int)Math.Truncate(milliseconds * 100));

            panel.Play("In");
            // Waits for the "In" state to appear, then for one full pass of it.
            while (!panel.GetCurrentAnimatorStateInfo(0).IsName("In"))
            {
                yield return null;
            }
            while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return null;
            }
        }
        else
        {
            panel.Play("Out");
            // An inactive Animator never updates, so without the activeInHierarchy checks these
            // loops would spin forever when the panel is already hidden.
            while (panel.gameObject.activeInHierarchy && !panel.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                yield return null;
            }
            while (panel.gameObject.activeInHierarchy && panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return null;
            }
            panel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks the score-panel transition from the current and previous phase. A null name keeps the
    /// panel untouched. An empty name shows or hides the panel without playing a clip.
    /// </summary>
    public static IEnumerator DisplayScore(bool isActivating)
    {
        Animator panel = Camera.main.transform.Find("UI/Elements/Score").GetComponent<Animator>();
        // Starting as empty means that unmatched phase pairs show the panel without playing a
        // clip.
        string aniName = string.Empty;

        if (isActivating)
        {
            switch (GameLoop.phase)
            {
                // Arriving at the menu leaves aniName empty, so the panel is switched on with no
                // clip.
                case GamePhase.Menu:
                    break;
                case GamePhase.Store:
                    switch (GameLoop.phasePrevious)
                    {
                        case GamePhase.Menu:
                            // From Menu to Store the panel is not touched at all, but the wave
                            // label below is still refreshed.
                            aniName = null;
                            break;
                        case GamePhase.Upsell:
                            aniName = "MenuToPlay";
                            break;
                    }
                    break;
                case GamePhase.Play:
                    switch (GameLoop.phasePrevious)
                    {
                        case GamePhase.Menu:
                            aniName = "MenuToPlay";
                            break;
                        case GamePhase.Results:
                            aniName = "ResultsToPlay";
                            break;
                    }
                    break;
                case GamePhase.Results:
                    switch (GameLoop.phasePrevious)
                    {
                        case GamePhase.Play:
                            aniName = "PlayToResults";
                            break;
                        case GamePhase.Store:
                            aniName = "ShopToResults";
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            if (aniName != null)
            {
                panel.gameObject.SetActive(true);
                // Normal update mode follows Time.timeScale, so these clips slow down or freeze
                // along with game time.
                panel.updateMode = AnimatorUpdateMode.Normal;

                if (aniName != string.Empty)
                {
                    panel.Play(aniName);
                    while (!panel.GetCurrentAnimatorStateInfo(0).IsName(aniName))
                    {
                        yield return null;
                    }
                    while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
                    {
                        yield return null;
                    }
                }
            }

            // This runs in every activating case, including a null aniName, so the wave number
            // stays current.
            panel.transform.Find("Text/Wave").GetComponent<TextMeshProUGUI>().text = string.Format("Wave {0}", XPManager.Instance.waveLevel);
        }
        else
        {
            if (panel.gameObject.activeInHierarchy)
            {
                // Returning to the menu always uses "ResultsToMenu" whatever the previous phase
                // was. Store plays "PlayToMenu" only when coming from Results or Upsell.
                switch (GameLoop.phase)
                {
                    case GamePhase.Menu:
                        aniName = "ResultsToMenu";
                        break;
                    case GamePhase.Store:
                        switch (GameLoop.phasePrevious)
                        {
                            case GamePhase.Results:
                            case GamePhase.Upsell:
                                aniName = "PlayToMenu";
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                // Hides the panel with a clip chosen by phase. It runs only while the panel is
                // active; a phase with no clip hides it at once.
                if (aniName != string.Empty)
                {
                    panel.Play(aniName);
                    while (!panel.GetCurrentAnimatorStateInfo(0).IsName(aniName))
                    {
                        yield return null;
                    }
                    while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
                    {
                        yield return null;
                    }
                }
                panel.gameObject.SetActive(false);
            }
        }
    }

    public static IEnumerator DisplaySessionScore(bool isActivating)
    {
        Animator panel = Camera.main.transform.Find("UI/Elements/Session").GetComponent<Animator>();
        
        if (isActivating)
        {
            panel.gameObject.SetActive(true);
            // Normalized time 0 restarts "In" even if the panel is already in that state; the
            // coroutine then waits for CountSessionCurrency to finish.
            panel.Play("In", 0, 0f);
            yield return ((MonoBehaviour)Instance).StartCoroutine(CountSessionCurrency());
        }
        else
        {
            panel.Play("Out", 0, 0f);
            // Waits for the "Out" state, then for one full pass of it, before hiding the panel.
            while (!panel.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                yield return null;
            }
            while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return null;
            }
            panel.gameObject.SetActive(false);
        }
    }

    public static IEnumerator DisplayResultText(bool isActivating)
    {
        Animator panel = Camera.main.transform.Find("UI/Elements/ResultText").GetComponent<Animator>();

        if (isActivating)
        {
            panel.gameObject.SetActive(true);
            panel.Play("In", 0, 0f);
            string flavor = string.Empty;
            // The comparison is strict, so a score equal to the high score takes the failure
            // branch.
            if (GameLoop.CurrentScore > StatsManager.instance.highScore)
            {
                // A new random line is picked only on arrival from Play. Other arrivals reuse the
                // stored static resultTextIndex, so the same line comes back. Random.Range with
                // ints excludes the upper bound, giving 0 to Length - 1.
                resultTextIndex = GameLoop.phasePrevious == GamePhase.Play ? UnityEngine.Random.Range(0, Instance.successText.Length) : resultTextIndex;
                flavor = Instance.successText[resultTextIndex];
            }
            else
            {
                resultTextIndex = GameLoop.phasePrevious == GamePhase.Play ? UnityEngine.Random.Range(0, Instance.failureText.Length) : resultTextIndex;
                flavor = Instance.failureText[resultTextIndex];
            }
            panel.transform.Find("Flavor").GetComponent<TextMeshProUGUI>().text = flavor;

            if (GameLoop.CurrentScore > StatsManager.instance.highScore)
            {
                // Stops the second soundtrack and sets the Success source as AudioManager's
                // soundtrack.
                AudioManager.Instance.soundTrackB.Stop();
                AudioManager.Instance.soundTrack = Camera.main.transform.Find("Soundtracks/Success").GetComponent<AudioSource>();
                
                // Confetti and its sounds play only right after a run, not when returning to the
                // results from another phase.
                if (GameLoop.phasePrevious == GamePhase.Play)
                {
                    panel.transform.Find("SuccessRight").gameObject.SetActive(true);
                    panel.transform.Find("SuccessLeft").gameObject.SetActive(true);

                    ParticleSystem rightParticles = panel.transform.Find("SuccessRight/FXConfettiTextured").GetComponent<ParticleSystem>();
                    ParticleSystem leftParticles = panel.transform.Find("SuccessLeft/FXConfettiTextured").GetComponent<ParticleSystem>();
                    AudioSource rightAudio = rightParticles.transform.parent.GetComponent<AudioSource>();
                    AudioSource leftAudio = leftParticles.transform.parent.GetComponent<AudioSource>();
                    
                    rightParticles.gameObject.SetActive(true);
                    leftParticles.gameObject.SetActive(true);
                    rightAudio.Play();
                    leftAudio.Play();
                        
                    // Because of &&, the wait ends once either confetti system has no live
                    // particles.
                    while (rightParticles.IsAlive() && leftParticles.IsAlive())
                    {
                        yield return null;
                    }
                    rightParticles.gameObject.SetActive(false);
                    leftParticles.gameObject.SetActive(false);
                }
            }
            else
            {
                AudioManager.Instance.soundTrackB.Stop();
                AudioManager.Instance.soundTrack = Camera.main.transform.Find("Soundtracks/Failure").GetComponent<AudioSource>();
                
                // The failure animations also play only right after a run.
                if (GameLoop.phasePrevious == GamePhase.Play)
                {
                    panel.transform.Find("FailRight").gameObject.SetActive(true);
                    panel.transform.Find("FailLeft").gameObject.SetActive(true);

                    Animator failRightAnimator = panel.transform.Find("FailRight").GetComponent<Animator>();
                    Animator failLeftAnimator = panel.transform.Find("FailLeft").GetComponent<Animator>();
                    AudioSource failRightAudioSource = failRightAnimator.GetComponent<AudioSource>();
                    AudioSource failLeftAudioSource = failLeftAnimator.GetComponent<AudioSource>();

                    failRightAnimator.Play("Play", 0, 0f);
                    failLeftAnimator.Play("Play", 0, 0f);
                    failRightAudioSource.Play();
                    failLeftAudioSource.Play();

                    // The wait ends when either animator passes the end of its clip or either
                    // audio source stops. The side objects stay active until the exit branch turns
                    // them off.
                    while (failRightAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1f &&
                        failLeftAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1f &&
                        failRightAudioSource.isPlaying && failLeftAudioSource.isPlaying)
                    {
                        yield return null;
                    }
                }
            }
        }
        else
        {
            // The panel is activated before playing "Out" so that its Animator updates and the
            // state loops can finish.
            panel.gameObject.SetActive(true);
            panel.Play("Out");
            while (!panel.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                yield return null;
            }
            while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return null;
            }
            // Turns off all four side effects so that the next activation starts with them hidden.
            panel.transform.Find("SuccessRight").gameObject.SetActive(false);
            panel.transform.Find("SuccessLeft").gameObject.SetActive(false);
            panel.transform.Find("FailRight").gameObject.SetActive(false);
            panel.transform.Find("FailLeft").gameObject.SetActive(false);
            panel.gameObject.SetActive(false);
        }
    }

    public static void SetScore()
    {
        // Minutes is the 0–59 minutes part of the span, and Milliseconds is the 0–999 part.
        TimeSpan ts = System.TimeSpan.FromSeconds(GameLoop.CurrentScore);
        Transform scoreTransform = Camera.main.transform.Find("UI/Elements/Score/Text/Score");
        // Under a minute the minutes and colon are blanked and seconds are unpadded. For example,
        // 7.25 s shows "7" and "25", while 65.5 s shows "1", ":", "05" and "50".
        if (ts.Minutes > 0)
        {
            scoreTransform.Find("Min").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", ts.Minutes);
            scoreTransform.Find("MinDelimiter").GetComponent<TextMeshProUGUI>().text = ":";
            scoreTransform.Find("Seconds").GetComponent<TextMeshProUGUI>().text = string.Format("{0:00}", ts.Seconds % 60);
        }
        else
        {
            scoreTransform.Find("Min").GetComponent<TextMeshProUGUI>().text = string.Empty;
            scoreTransform.Find("MinDelimiter").GetComponent<TextMeshProUGUI>().text = string.Empty;
            scoreTransform.Find("Seconds").GetComponent<TextMeshProUGUI>().text = string.Format("{0:0}", ts.Seconds % 60);
        }
        // Milliseconds / 10 gives hundredths, "00" to "99".
        scoreTransform.Find("Milliseconds").GetComponent<TextMeshProUGUI>().text = string.Format("{0:00}", ts.Milliseconds / 10);
    }

    /// <summary>
    /// Both branches set the same text. A positive span only adds a one-frame wait before the
    /// pulse.
    /// </summary>
    public static IEnumerator SetCurrencyUI(float span = 0f)
    {
        UnityEngine.UI.Text currencyText = Camera.main.transform.Find("UI/Currency/Amount").GetComponent<UnityEngine.UI.Text>();

        if (span > 0f)
        {
            // The "n0" format adds thousands separators for the current culture, such as "12,345",
            // with no decimals.
            currencyText.text = string.Format("{0:n0}", GoodsManager.GetCurrencyAmount());
            yield return null;
        }
        else
        {
            currencyText.text = string.Format("{0:n0}", GoodsManager.GetCurrencyAmount());
        }

        // The icon pulse runs only during Play and Results. It is started rather than yielded, so
        // this coroutine does not wait for it.
        switch(GameLoop.phase)
        {
            case GamePhase.Play:
            case GamePhase.Results:
                ((MonoBehaviour)UIManager.Instance).StartCoroutine(PulseCurrencyIcon());
                break;
            default:
                break;
        }
    }

    private static IEnumerator PulseCurrencyIcon()
    {
        AudioSource source = Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>();

        // A random pitch between 0.8 and 1.2 makes repeated ticks sound different.
        source.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
        source.Play();

        Transform iconTransform = Camera.main.transform.Find("UI/Currency/Icon");
        float startTime = Time.time;
        // The icon grows to 1.2 times its size over 0.075 s, then shrinks back over another 0.075
        // s. Time.time is scaled time, so the pulse stalls while timeScale is 0.
        float duration = 0.075f;

        while (Time.time <= (startTime + duration))
        {
            // Ramp goes from 0 to 1 while the loop runs; Lerp also clamps it.
            float ramp = (Time.time - startTime) / duration;
            iconTransform.localScale = Vector3.one * Mathf.Lerp(1f, 1.2f, ramp);
            yield return null;
        }

        // Snaps to the exact peak, because the last frame of the loop can end short of ramp 1.
        iconTransform.localScale = Vector3.one * 1.2f;

        startTime = Time.time;

        while (Time.time <= (startTime + duration))
        {
            float ramp = (Time.time - startTime) / duration;
            iconTransform.localScale = Vector3.one * Mathf.Lerp(1.2f, 1f, ramp);
            yield return null;
        }

        // Sets the scale exactly back to 1 for the same reason.
        iconTransform.localScale = Vector3.one;
    }

    public static void ActivatePowerup(GoodType powerup)
    {
        // For each owned invincibility or shield good, its button shows "Active" with the whoosh
        // layers if it is the chosen powerup. Otherwise the button shows "Inactive" with the
        // whoosh layers hidden. Goods of other types match no case and are skipped.
        foreach (Good good in GoodsManager.Inventory)
        {
            Button buttonUI = null;
            Animator bgAnimator = null;
            Animator fgAnimator = null;
            switch (good.Type)
            {
                case GoodType.INVINCIBILITY00:
                    buttonUI = Camera.main.transform.Find("UI/Powerups/Invincibility/Button").GetComponent<Button>();
                    bgAnimator = Camera.main.transform.Find("UI/Powerups/Invincibility/Button/WhooshBg").GetComponent<Animator>();
                    fgAnimator = Camera.main.transform.Find("UI/Powerups/Invincibility/Button/WhooshFg").GetComponent<Animator>();
                    break;
                case GoodType.SHIELD00:
                    buttonUI = Camera.main.transform.Find("UI/Powerups/Shield/Button").GetComponent<Button>();
                    bgAnimator = Camera.main.transform.Find("UI/Powerups/Shield/Button/WhooshBg").GetComponent<Animator>();
                    fgAnimator = Camera.main.transform.Find("UI/Powerups/Shield/Button/WhooshFg").GetComponent<Animator>();
                    break;
                default:
                    break;
            }

            // Uses Unity's null check on the Button; it stays null for goods of other types.
            if (buttonUI)
            {
                if (good.Type == powerup)
                {
                    bgAnimator.gameObject.SetActive(true);
                    fgAnimator.gameObject.SetActive(true);
                    bgAnimator.Play("Enabled");
                    fgAnimator.Play("Enabled");
                    // Layer -1 lets Unity find the layer that holds "Active", and time 0 restarts
                    // the clip every time a powerup fires.
                    buttonUI.gameObject.GetComponent<Animator>().Play("Active", -1, 0f);
                }
                else
                {
                    buttonUI.gameObject.GetComponent<Animator>().Play("Inactive");
                    bgAnimator.gameObject.SetActive(false);
                    fgAnimator.gameObject.SetActive(false);
                    bgAnimator.StopPlayback();
                    fgAnimator.StopPlayback();
                }
                // Clears any pending click trigger and the hover flag so that a stale press does
                // not replay when the button comes back. Both buttons are locked while any powerup
                // runs.
                buttonUI.GetComponent<Animator>().ResetTrigger("isClicked");
                buttonUI.GetComponent<Animator>().SetBool("isOnButton", false);
                buttonUI.interactable = false;
            }
        }
    }

    public static void DeactivatePowerup()
    {
        Button buttonUI = null;
        foreach (Good good in GoodsManager.Inventory)
        {
            switch (good.Type)
            {
                case GoodType.INVINCIBILITY00:
                    buttonUI = Camera.main.transform.Find("UI/Powerups/Invincibility/Button").GetComponent<Button>();
                    break;
                case GoodType.SHIELD00:
                    buttonUI = Camera.main.transform.Find("UI/Powerups/Shield/Button").GetComponent<Button>();
                    break;
                default:
                    break;
            }

            if (buttonUI)
            {
                // Returns the button to "Enabled" and makes it clickable, undoing ActivatePowerup.
                // Stock is not checked here.
                buttonUI.gameObject.GetComponent<Animator>().Play("Enabled");
                buttonUI.interactable = true;
            }
        }
    }
    public static void EnableInteractablePowerups()
    {
        foreach (Good good in GoodsManager.Inventory)
        {
            Button buttonUI = null;
            switch (good.Type)
            {
                case GoodType.INVINCIBILITY00:
                    buttonUI = Camera.main.transform.Find("UI/Powerups/Invincibility/Button").GetComponent<Button>();
                    break;
                case GoodType.SHIELD00:
                    buttonUI = Camera.main.transform.Find("UI/Powerups/Shield/Button").GetComponent<Button>();
                    break;
                default:
                    break;
            }

            if (buttonUI)
            {
                // A button still in "Active" keeps its animation, so a running powerup stays
                // visible while the button becomes clickable again.
                if (!buttonUI.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Active"))
                {
                    buttonUI.GetComponent<Animator>().Play("Enabled");
                }
                buttonUI.interactable = true;
            }
        }
    }

    public static void DisplayPausedTextUI(bool isActivating)
    {
        Camera.main.transform.Find("UI/Paused").gameObject.SetActive(isActivating);
    }

    public static bool IsUIPanelTransitioning(Animator panel)
    {
        bool isTransitioning = false;
        // GetNextAnimatorStateInfo describes the target of a transition in progress. The result is
        // true only while a blended transition into "In" or "Out" is running.
        if (panel.GetNextAnimatorStateInfo(0).IsName("In") ||
            panel.GetNextAnimatorStateInfo(0).IsName("Out"))
        {
            isTransitioning = true;
        }

        return isTransitioning;
    }

    public static IEnumerator DisplayWaveReward()
    {
        // The cue times below are n/150 of the NewWave clip. For example, 3/150 = 0.02 plays the
        // chime and 32/150 ≈ 0.21 starts the count.
        int totalFrames = 150;
        Animator panel = Camera.main.transform.Find("UI/Elements/Score").GetComponent<Animator>();
        panel.transform.Find("Text/Complete").GetComponent<TextMeshProUGUI>().text = "Complete!";
        panel.Play("NewWave", 0, 0f);

        // Also waits while normalizedTime is above 1, so a stale value from before the restart is
        // not read as progress.
        while (!panel.GetCurrentAnimatorStateInfo(0).IsName("NewWave") ||
            panel.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f)
        {
            yield return null;
        }

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < ((3f / totalFrames)* 1f))
        {
            yield return null;
        }
        
        panel.transform.Find("Sound/Chime").GetComponent<AudioSource>().Play();

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < ((32f / totalFrames) * 1f))
        {
            yield return null;
        }

        panel.transform.Find("Text/Complete").GetComponent<TextMeshProUGUI>().text = "Monies Nabbed";

        // The count takes about 0.5 s. If it runs past 83/150 of the clip, the next wait exits at
        // once.
        yield return ((MonoBehaviour)Instance).StartCoroutine(CountWaveCurrency());

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < ((83f / totalFrames) * 1f))
        {
            yield return null;
        }
        panel.transform.Find("Text/Complete").GetComponent<TextMeshProUGUI>().text = "BONUS!";

        // The bonus count runs to completion before the clip timing resumes.
        yield return ((MonoBehaviour)Instance).StartCoroutine(CountWaveReward());

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < ((134f / totalFrames) * 1f))
        {
            yield return null;
        }
        // The wave label changes at 134/150, just before the woosh and impact sounds.
        Camera.main.transform.Find("UI/Elements/Score/Text/Wave").GetComponent<TextMeshProUGUI>().text = string.Format("Wave {0}", XPManager.Instance.waveLevel);
        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < ((138f / totalFrames) * 1f))
        {
            yield return null;
        }

        panel.transform.Find("Sound/Woosh").GetComponent<AudioSource>().Play();

        while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < ((144f / totalFrames) * 1f))
        {
            yield return null;
        }

        panel.transform.Find("Sound/Impact").GetComponent<AudioSource>().Play();

        // The reward is currencyWave times the multiplier, truncated, with a floor of 8. With a
        // multiplier of 0.5, 40 collected gives 20, but 10 collected gives 5, which is raised to
        // 8.
        int reward = (int)(StatsManager.instance.currencyWave * LootManager.instance.waveOneTimeRewardMult);
        reward = Mathf.Max(8, reward);
        // The reward is added both to the run's currency stat and to the stored currency through
        // GoodsManager.
        StatsManager.instance.currencyCurrent += (uint)reward;
        EvmeLor.Logger.Log(string.Format("Collected: {0}\nReward: {1}", StatsManager.instance.currencyWave, reward));
        GoodsManager.ModifyCurrencyAmount(reward);
        // The wave total is zeroed after paying out, so the next wave starts counting from zero.
        // The wallet display is refreshed last.
        StatsManager.instance.currencyWave = 0u;
        UpdateWallet();
    }

    private static IEnumerator CountWaveCurrency()
    {
        // Over 0.5 s the label counts up in proportion to elapsed time, so 200 collected shows 100
        // at 0.25 s. A quiet ticker one-shot plays every frame and the shots overlap.
        float startTime = Time.time;
        while (Time.time <= (startTime + 0.5f))
        {
            float ramp = (Time.time - startTime) / 0.5f;
            Camera.main.transform.Find("UI/Elements/Score/Text/Nabbed/Amount").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", (int)(StatsManager.instance.currencyWave*ramp));
            Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>().PlayOneShot(Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>().clip, 0.2f);
            yield return null;
        }
        // The loop ends with ramp just under 1, so this sets the exact total and plays a final
        // tick.
        Camera.main.transform.Find("UI/Elements/Score/Text/Nabbed/Amount").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", (int)StatsManager.instance.currencyWave);
        Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>().PlayOneShot(Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>().clip, 0.2f);
    }
}
