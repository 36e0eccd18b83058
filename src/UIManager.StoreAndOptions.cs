/*
 * Coroutines and helpers for the store, powerup bar, options, video-offer and purchase-inspection
 * screens, plus count-up animations for the wave and session rewards. Each Display method takes an
 * isActivating flag and is used as a show/hide pair. Showing activates the panel, clears a
 * button's listeners before binding new ones, and waits for the "In" animation to finish. Hiding
 * unbinds the buttons, waits until the animator has entered "Out" and played it through, then
 * deactivates the object. Elements are found by fixed transform paths, and game state comes from
 * the static managers (GameLoop, GoodsManager, StatsManager, AdManager, XPManager).
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvmeLor;

/// <summary>
/// This class handles calls to the user interface classes, and initiates IEnumerators that handles
/// continuous and transitional events.
/// </summary>
public partial class UIManager : MonoBehaviour, IEventSource, IPurchaseVirtualGood, IVisitStore
{
    /// <summary>
    /// Counts the wave reward up from zero over half a second of scaled time, ticking a sound every
    /// frame. The reward is currencyWave times waveOneTimeRewardMult, truncated to int and raised
    /// to at least 8. For example, 20 × 0.3 gives 6, which becomes 8; a quarter second in, ramp is
    /// 0.5 and the label shows 4.
    /// </summary>
    static IEnumerator CountWaveReward()
    {
        var reward = (int)(StatsManager.instance.currencyWave * LootManager.instance.waveOneTimeRewardMult);
        reward = Mathf.Max(8, reward);

        float start = Time.time;
        while (Time.time < start + 0.5f)
        {
            float ramp = (Time.time - start) / 0.5f;

            Camera.main.transform.Find("UI/Elements/Score/Text/Nabbed/Amount").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", (int)(reward * ramp));
            Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>().PlayOneShot(Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>().clip, 0.4f);
            yield return 0;
        }
        // The loop ends before ramp reaches 1, so the exact reward is written once more with a
        // final tick.
        Camera.main.transform.Find("UI/Elements/Score/Text/Nabbed/Amount").GetComponent<TextMeshProUGUI>().text = string.Format("{0}", reward);
        Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>().PlayOneShot(Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>().clip, 0.4f);
    }


    // UI ROUTINES

	public static IEnumerator DisplayPowerups(bool isActivating)
    {
        // The Animator sits on the panel root, so the same object also supplies the AudioSource
        // and the child buttons.
        var panel = Camera.main.transform.Find("UI/Elements/Powerups").GetComponent<Animator>();
        if (isActivating)
        {
            panel.gameObject.SetActive(true);
            // A pitch of 1.0 when opening and 0.8 when closing lets one clip serve as both the
            // open and the close sound.
            panel.GetComponent<AudioSource>().pitch = 1.0f;
            panel.GetComponent<AudioSource>().Play();

            Button button;
            button = panel.transform.Find("Invincible").GetComponent<Button>();
            // Listeners are cleared before binding, so calling this again does not stack duplicate
            // click handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => OnInvincibleClicked());

            button = panel.transform.Find("Shield").GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => OnShieldClicked());

            // Powerup counts are refreshed in parallel and are not awaited before the panel
            // animates.
            StartCoroutine(SetGoods());

            // "In" is started only when the panel is not already in that state, so a repeat call
            // does not restart the animation.
            if (!panel.GetCurrentAnimatorStateInfo(0).IsName("In"))
            {
                panel.Play("In");
            }
                
  
			// Waits until one full pass of the current state has played (normalizedTime reaches
			// 1).
			while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
			{
                yield return 0;
            }
        }
        else
        {
            panel.GetComponent<AudioSource>().pitch = 0.8f;
            panel.GetComponent<AudioSource>().Play();

            // The buttons are unbound first, so they cannot fire while the panel is animating out.
            panel.transform.Find("Invincible").GetComponent<Button>().onClick.RemoveAllListeners();
            panel.transform.Find("Shield").GetComponent<Button>().onClick.RemoveAllListeners();

            if (!panel.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                panel.Play("Out", 0, 0.0f);
            }

			// Right after Play, the state info can still report the previous state until the
			// animator updates; without this wait, the normalizedTime check below could read the
			// old state and finish at once.
			while (!panel.GetCurrentAnimatorStateInfo(0).IsName("Out"))
			{
                yield return 0;
            }

			while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
			{
                yield return 0;
            }

            // The panel is deactivated only after the out animation completes, so the animation
            // stays visible.
            panel.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Shows hint arrows over both powerup buttons until the score passes the end of the current
    /// wave by two, or the player dies, then animates them out.
    /// </summary>
    public static IEnumerator DisplayPowerupHint()
    {
        // These arrows are found under their buttons by an absolute scene path under the overlay
        // camera, not under Camera.main as elsewhere in this class; an arrow is inactive until
        // shown, so GameObject.Find alone would miss it.
        var animatorInvinc = GameObject.Find("UI Camera (Overlay)/Canvas/Powerups/Invincible").transform.Find("HintArrow").GetComponent<Animator>();
        var animatorShield = GameObject.Find("UI Camera (Overlay)/Canvas/Powerups/Shield").transform.Find("HintArrow").GetComponent<Animator>();

        // The arrows are activated before the isActiveAndEnabled checks below, which would
        // otherwise skip Play on an inactive arrow.
        animatorInvinc.gameObject.SetActive(true);
        animatorShield.gameObject.SetActive(true);

        if (animatorInvinc != null && animatorInvinc.isActiveAndEnabled == true)
            animatorInvinc.Play("In", 0, 0.0f);
        if (animatorShield != null && animatorShield.isActiveAndEnabled == true)
            animatorShield.Play("In", 0, 0.0f);

        // For example, with waveStart 10 and waveLength 5, the arrows stay until CurrentScore
        // reaches 17.
        while (GameLoop.CurrentScore < (XPManager.Instance.waveStart + XPManager.Instance.waveLength) + 2 && GameLoop.player.isAlive == true)
        {
            yield return 0;
        }

        if (animatorInvinc != null && animatorInvinc.isActiveAndEnabled == true)
            animatorInvinc.Play("Out");
        if (animatorShield != null && animatorShield.isActiveAndEnabled == true)
            animatorShield.Play("Out");

        // Only the Invincible arrow's animator is polled; both arrows share the same timing and
        // are deactivated together once it finishes.
        while (animatorInvinc.isActiveAndEnabled == true && !animatorInvinc.GetCurrentAnimatorStateInfo(0).IsName("Out"))
        {
            yield return 0;
        }
            
        while (animatorInvinc.isActiveAndEnabled == true && animatorInvinc.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return 0;
        }
            
        animatorInvinc.gameObject.SetActive(false);
        animatorShield.gameObject.SetActive(false);
    }


    /// <summary>
    /// Shows or hides the buy arrows on both powerup buttons. Showing returns without waiting;
    /// hiding waits for the Invincible arrow's "Out" animation to finish before deactivating both.
    /// </summary>
    public static IEnumerator DisplayBuyHint(bool isActivating)
    {
        var animatorInvinc = Camera.main.transform.Find("UI/Elements/Powerups/Invincible/BuyArrow").GetComponent<Animator>();
        var animatorShield = Camera.main.transform.Find("UI/Elements/Powerups/Shield/BuyArrow").GetComponent<Animator>();

        if (isActivating == true)
        {
            animatorInvinc.gameObject.SetActive(true);
            animatorShield.gameObject.SetActive(true);
            // Play with layer 0 and time 0.0 restarts "In" from its first frame, even if the arrow
            // was already in that state.
            animatorInvinc.Play("In", 0, 0.0f);
            animatorShield.Play("In", 0, 0.0f);
        }
        else
        {
            EvmeLor.Logger.Log("Hide");
            animatorInvinc.Play("Out", 0, 0.0f);
            animatorShield.Play("Out", 0, 0.0f);

            // As in the other hide paths, this waits for the state switch to be visible before
            // timing the animation.
            while (!animatorInvinc.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                yield return 0;
            }
            while (animatorInvinc.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
            {
                yield return 0;
            }
            animatorInvinc.gameObject.SetActive(false);
            animatorShield.gameObject.SetActive(false);
        }
    }

    


	/// <summary>
	/// Shows or hides the options panel and starts DisplaySettings with the same flag. With animate
	/// false, the panel switches at once with no animation.
	/// </summary>
	public static IEnumerator DisplayOptions(bool isActivating, bool animate=false)
	{
        var panel = Camera.main.transform.Find("UI/Elements/Options");
        var cloud = panel.Find("Cloud");
        var bell = panel.Find("Notifications");
        var hidePoint = new Vector3(10, 10, 10);
        // The cloud child is moved to a fixed off-screen point on every call, whether showing or
        // hiding.
        cloud.position = hidePoint;

        if (isActivating)
        {
            panel.gameObject.SetActive(true);
            // Settings are shown in a separate coroutine and are not awaited, so they appear while
            // the panel is still animating in.
            StartCoroutine(DisplaySettings(true));

            if (animate == true)
            {
                panel.GetComponent<Animator>().Play("In");
                while (panel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                {
                    yield return 0;
                }
            }
        }
        else
        {
            if (animate == true)
            {
                panel.GetComponent<Animator>().Play("Out");
                // Waits until the state really is "Out", then until one pass of it has played.
                while (!panel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Out"))
                {
                    yield return 0;
                }
                while (panel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                {
                    yield return 0;
                }
            }

            // Settings are hidden only after the out animation, just before the panel itself is
            // deactivated.
            StartCoroutine(DisplaySettings(false));
            panel.gameObject.SetActive(false);
        }

        // A final one-frame yield, so the coroutine always yields at least once, even when no
        // animation ran.
        yield return 0;
    }


    /// <summary>
    /// Shows or hides the video-offer panel. It fills the button's reward glyph and amount from the
    /// results ad placement, if one exists.
    /// </summary>
    static IEnumerator DisplayVideoOp(bool isActivating)
    {
        var panel = Camera.main.transform.Find("UI/Elements/VideoOp").GetComponent<Animator>();
        if (isActivating)
        {
            panel.gameObject.SetActive(true);
            panel.GetComponent<AudioSource>().pitch = 1.0f;
            panel.GetComponent<AudioSource>().Play();

            Button button;
            button = panel.transform.Find("Button").GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => OnVideoOpClicked());

            if (AdManager.instance.resultsPlacement != null)
            {
                // The glyph sprite is loaded by the reward name from Resources under "Glyphs/", so
                // that name must match a sprite asset there.
                button.transform.Find("Reward/Glyph").GetComponent<Image>().sprite = 
                    Resources.Load<Sprite>(string.Format("Glyphs/{0}", AdManager.instance.resultsPlacement.getRewardName()));
                button.transform.Find("Reward/Amount").GetComponent<TextMeshProUGUI>().text =
                    string.Format("+{0}", AdManager.instance.resultsPlacement.getRewardAmount());
            }
            else
            {
                // With no placement, the glyph is hidden and a generic "rewards!" label is shown
                // instead of an amount.
                button.transform.Find("Reward/Glyph").gameObject.SetActive(false);
                button.transform.Find("Reward/Amount").GetComponent<TextMeshProUGUI>().text = "rewards!";
            }

            // The button throbs only when the offer appears on the results screen.
            if (GameLoop.phase == GamePhase.Results)
            {
                button.GetComponent<Animator>().Play("Throb");
            }


            // Play with time 0.0 starts "In" from its beginning, unless the panel is already in
            // that state.
            if (!panel.GetCurrentAnimatorStateInfo(0).IsName("In"))
            {
                panel.Play("In", 0, 0.0f);
            }

            while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                yield return 0;
            }
        }

        else
        {
            // A lower pitch on the same clip marks the closing sound.
            panel.GetComponent<AudioSource>().pitch = 0.8f;
            panel.GetComponent<AudioSource>().Play();

            panel.transform.Find("Button").GetComponent<AudioSource>().GetComponent<Button>().onClick.RemoveAllListeners();

            if (!panel.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                panel.Play("Out");
            }

            if (!panel.GetCurrentAnimatorStateInfo(0).IsName("Out"))
            {
                yield return 0;
            }

            while (panel.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                yield return 0;
            }

            panel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Writes the counts of the invincibility and shield goods into their powerup labels, waiting
    /// until the inventory has been created. A positive span spreads the updates over frames, one
    /// good per frame.
    /// </summary>
    public static IEnumerator SetGoods(float span=0.0f)
    {
        TextMeshProUGUI text = null;

        // The inventory may still be loading, so this polls every frame until it is non-null.
        while (GoodsManager.Inventory == null)
        {
            yield return 0;
        }

        foreach (Good good in GoodsManager.Inventory)
        {
            switch (good.Type)
            {
                case GoodType.INVINCIBILITY00:
                    text = GameObject.Find("UI Camera (Overlay)/Canvas/Powerups/Invincible/Text").GetComponent<TextMeshProUGUI>();
                    break;
                
                case GoodType.SHIELD00:
                    text = GameObject.Find("UI Camera (Overlay)/Canvas/Powerups/Shield/Text").GetComponent<TextMeshProUGUI>();
                    break;

                // Goods of any other type are skipped; continue here moves on to the next good, so
                // the text assignment below never uses a label from an earlier good.
                default:
                    continue;
            }

            // The amount is cast to int and formatted by FormatGoodAmount on the singleton
            // instance.
            text.text = Instance.FormatGoodAmount((int)good.Amount);
            if (span > 0.0f)
            {
                yield return 0;
            }
        }
    }

    /// <summary>
    /// Moves the camera into or out of the store. It shows the shelf stock and swaps the soundtrack
    /// once the camera animator reaches its "Store" state.
    /// </summary>
    public static IEnumerator DisplayStore(bool isActivating)
    {
        EvmeLor.Logger.Log("DisplayStore isActivating GETTING CALLED?");
        // The score display is set to the opposite of the store's visibility, except when coming
        // from the Upsell phase, where it is left alone.
        if (GameLoop.phasePrevious != GamePhase.Upsell)
        {
            StartCoroutine(DisplayScore(!isActivating));
        }

        if (isActivating == true)
        {
            // The shelf is filled and bound before the camera starts moving, so it is ready when
            // the camera arrives.
            DisplayStock(true);

            Animator animator = Camera.main.GetComponent<Animator>();
            animator.SetBool("toStore", true);

            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Store"))
            {
                yield return 0;
            }  

            // The soundtrack switches only after the camera animator has entered "Store".
            AudioManager.Instance.soundTrack = Camera.main.transform.Find("Soundtracks/Store").GetComponent<AudioSource>();
        }
        else
        {
            // Leaving sets the animator flag and hides the shelf at once, without waiting for the
            // camera to move back.
            Animator animator = Camera.main.GetComponent<Animator>();
            animator.SetBool("toStore", false);
            DisplayStock(false);
        }
    }

    /// <summary>
    /// Activates the store shelf and binds each shelf button to OnShelfItemClicked with an item
    /// number chosen by the button's name. It also fills the description texts from the good
    /// durations and the store ad placement.
    /// </summary>
    public static void DisplayStock(bool isActivating)
    {
        if (isActivating == true)
        {
            var shelf = GameObject.Find("WorldUI").transform.Find("Shelf").gameObject;
            shelf.SetActive(true);
            // GetComponentsInChildren without includeInactive returns only active buttons, so this
            // runs after the shelf has been activated.
            var items = shelf.GetComponentsInChildren<Button>();
            for (int i = 0; i < items.Length; i++)
            {
                items[i].onClick.RemoveAllListeners();

                // Declared inside the loop, so each click lambda captures its own value; a button
                // with an unknown name keeps -1.
                int itemNum = -1;
                switch (items[i].name)
                {
                    case "Monies":
                        itemNum = 0;
                        break;

                    case "Star Candy":
                        // Durations index 1 fills the Star Candy text, and index 2 fills the
                        // umbrella text below.
                        items[i].transform.Find("Icon/Description").GetComponent<TextMeshProUGUI>().text 
                            = string.Format("Protects for {0} seconds!\nTastes like cosmic radiation!", GoodsManager.Durations[1]);
                        itemNum = 1;
                        break;

                    case "Sturdy Umbrella":
                        // The noun is singular only when the truncated duration is exactly 1. For
                        // example, 3 gives "Protects from 3 hazards!".
                        items[i].transform.Find("Icon/Description").GetComponent<TextMeshProUGUI>().text
                            = string.Format("Protects from {0} {1}!\nVery fashionable!", GoodsManager.Durations[2], (int)GoodsManager.Durations[2] == 1 ? "hazard" : "hazards");
                        itemNum = 2;
                        break;
                    
                    case "PayOVision":
                        var tooltip = string.Empty;

                        if (AdManager.instance.storePlacement != null)
                        {
                            items[i].transform.Find("Icon/Description").GetComponent<TextMeshProUGUI>().text =
                                string.Format("Get {0} for watching vids!\n  <color=white>+{1}</color>" + tooltip, AdManager.instance.storePlacement.getRewardName(), AdManager.instance.storePlacement.getRewardAmount());
                            items[i].transform.Find("Icon/Glyph").GetComponent<Image>().sprite =
                                   Resources.Load<Sprite>(string.Format("Glyphs/{0}", AdManager.instance.storePlacement.getRewardName()));
                            items[i].transform.Find("Icon/Glyph").gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].transform.Find("Icon/Description").GetComponent<TextMeshProUGUI>().text =
                                string.Format("Get rewards for watching vids!");

                            items[i].transform.Find("Icon/Glyph").gameObject.SetActive(false);
                        }
                        // The video item uses 100 instead of a shelf index, and the click handler
                        // receives that number.
                        itemNum = 100;
                        break;
                }

                items[i].onClick.AddListener(() => OnShelfItemClicked(itemNum));
            }
        }
        else
        {
            GameObject.Find("WorldUI").transform.Find("Shelf").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the purchase-inspection screen for the good at StoreStock[itemID] and binds Cancel and
    /// Confirm. Hiding waits until both buttons' animators are in their "Enabled" state, then
    /// deactivates the screen; that branch does not read itemID.
    /// </summary>
    public static IEnumerator DisplayInspectionUI(bool isActivating, int itemID = 0)
    {
        if (isActivating == true)
        {
            Camera.main.transform.Find("UI/Inspection").gameObject.SetActive(true);
            var sprites = Resources.LoadAll<Sprite>("Store");
            // The sprite is matched by file name. For example, an ImagePath of
            // "Store/Umbrella.png" ends in "Umbrella.png", which matches a sprite named
            // "Umbrella". If no sprite matches, both icons keep their previous sprites.
            var path = GoodsManager.StoreStock[itemID].ImagePath.Split('/');
            foreach (var sprite in sprites)
            {
                if (sprite.name + ".png" == path[path.Length-1])
                {
                    Camera.main.transform.Find("UI/Inspection/Icon").GetComponent<Image>().sprite =
                        sprite;
                    
                    Camera.main.transform.Find("UI/Inspection/Quantity/Icon").GetComponent<Image>().sprite = sprite;

                    break;
                }
            }

            Camera.main.transform.Find("UI/Inspection/ItemName").GetComponent<Text>().text =
                string.Format("Buy\n{0}", GoodsManager.StoreStock[itemID].Name);

            Camera.main.transform.Find("UI/Inspection/Quantity/)").GetComponent<Text>().text =
                    string.Format("x{0:n0})", GoodsManager.StoreStock[itemID].Amount);

            // The cost text is written only for virtual purchases; on the other branch, the cost
            // icon is enabled and the amount text keeps its previous contents.
            if (GoodsManager.StoreStock[itemID].IsVirtualPurchase == true)
            {
                Camera.main.transform.Find("UI/Inspection/Cost/Amount").GetComponent<Text>().text =
                    string.Format("for {0}", GoodsManager.StoreStock[itemID].Cost);

                Camera.main.transform.Find("UI/Inspection/Cost/Icon").gameObject.SetActive(true);
            }
            else
            {
                string iapComparison = null;
                switch (GoodsManager.StoreStock[itemID].Type)
                {
                    case GoodType.COINPKG00:
                        iapComparison = "COINPKG00";
                        break;

                    case GoodType.COINPKG01:
                        iapComparison = "COINPKG01";
                        break;

                    case GoodType.COINPKG02:
                        iapComparison = "COINPKG02";
                        break;
                }
                
                Camera.main.transform.Find("UI/Inspection/Cost/Icon").gameObject.SetActive(true);
            }


            Camera.main.transform.Find("UI/Inspection/Description").GetComponent<Text>().text =
                string.Format("({0})", GoodsManager.StoreStock[itemID].Description);

            var cancel = Camera.main.transform.Find("UI/Inspection/Cancel").GetComponent<Button>();
            cancel.onClick.RemoveAllListeners();
            cancel.onClick.AddListener(() => OnCancelPurchase());

            var confirm = Camera.main.transform.Find("UI/Inspection/Confirm").GetComponent<Button>();
            confirm.onClick.RemoveAllListeners();
            // The handler captures itemID, so Confirm buys the item that was inspected.
            confirm.onClick.AddListener(() => OnConfirmPurchase(itemID));
        }
        else
        {
            while (!Camera.main.transform.Find("UI/Inspection/Confirm").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Enabled") ||
                       !Camera.main.transform.Find("UI/Inspection/Cancel").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Enabled"))
            {
                yield return 0;
            }
            Camera.main.transform.Find("UI/Inspection").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces the inspection screen with a funnel offering the smallest coin package whose amount
    /// is greater than difference. It shows how many coins are needed beside how many the player
    /// has.
    /// </summary>
    static IEnumerator DisplayIAPFunnel(bool isActivating, uint difference = 0)
    {
        if (isActivating == true)
        {
            // Waits for the inspection screen to finish closing before the funnel opens; -1 is
            // passed only because the hide branch takes no item.
            yield return StartCoroutine(DisplayInspectionUI(false, -1));
            Good funnelItem = null;
            foreach (Good good in GoodsManager.StoreStock)
            {
                // For example, with packages of 100, 500 and 1200 and a difference of 300, only
                // 500 and 1200 pass the strict check, and the smaller, 500, is chosen. A 300 pack
                // would not qualify.
                if (good.Type == GoodType.COINPKG00 || good.Type == GoodType.COINPKG01 || good.Type == GoodType.COINPKG02)
                {
                    if (good.Amount > difference)
                    {
                        if (funnelItem == null || funnelItem.Amount > good.Amount)
                        {
                            funnelItem = good;
                        }
                    }
                }
            }
            Camera.main.transform.Find("UI/InspectionFunnel").gameObject.SetActive(true);
            var sprites = Resources.LoadAll<Sprite>("Store");
            var path = funnelItem.ImagePath.Split('/');
            foreach (var sprite in sprites)
            {
                if (sprite.name + ".png" == path[path.Length - 1])
                {
                    Camera.main.transform.Find("UI/InspectionFunnel/Icon").GetComponent<Image>().sprite =
                        sprite;

                    Camera.main.transform.Find("UI/InspectionFunnel/Quantity/Icon").GetComponent<Image>().sprite = sprite;

                    break;
                }
            }

            // The first line shows the total needed as current currency plus difference. For
            // example, holding 200 and short by 300 shows "x500 but", then "x200".
            Camera.main.transform.Find("UI/InspectionFunnel/Warning/B/B").GetComponent<Text>().text =
                string.Format("x{0} but", GoodsManager.GetCurrencyAmount() + difference);
            Camera.main.transform.Find("UI/InspectionFunnel/Warning/C/B").GetComponent<Text>().text =
                string.Format("x{0}", GoodsManager.GetCurrencyAmount());

            Camera.main.transform.Find("UI/InspectionFunnel/ItemName").GetComponent<Text>().text =
                string.Format("Buy\n{0}", funnelItem.Name);

            Camera.main.transform.Find("UI/InspectionFunnel/Quantity/)").GetComponent<Text>().text =
                    string.Format("x{0:n0})", funnelItem.Amount);

            Camera.main.transform.Find("UI/InspectionFunnel/Description").GetComponent<Text>().text =
                string.Format("({0})", funnelItem.Description);

            var cancel = Camera.main.transform.Find("UI/InspectionFunnel/Cancel").GetComponent<Button>();
            cancel.onClick.RemoveAllListeners();
            cancel.onClick.AddListener(() => OnCancelPurchase());

            var confirm = Camera.main.transform.Find("UI/InspectionFunnel/Confirm").GetComponent<Button>();
            confirm.onClick.RemoveAllListeners();
            // Confirm is bound to the chosen Good object itself, not to a stock index.
            confirm.onClick.AddListener(() => OnConfirmPurchase(funnelItem));
        }
        else
        {
            while (!Camera.main.transform.Find("UI/InspectionFunnel/Confirm").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Enabled") ||
                       !Camera.main.transform.Find("UI/InspectionFunnel/Cancel").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Enabled"))
            {
                yield return 0;
            }
            Camera.main.transform.Find("UI/InspectionFunnel").gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Counts the session's currency up over one second on the session label, ticking the sound
    /// each time the shown value changes. The animation plays only when the previous phase was
    /// Play; otherwise the final value is written at once.
    /// </summary>
    static IEnumerator CountSessionCurrency()
    {
        var source = Camera.main.transform.Find("UI/Sounds/CurrencyTicker").GetComponent<AudioSource>();
        var sessionCount = Camera.main.transform.Find("UI/Elements/Session/Count").GetComponent<TextMeshProUGUI>();
        if (GameLoop.phasePrevious == GamePhase.Play)
        {
            sessionCount.text = "+0";
            // realtimeSinceStartup is not affected by Time.timeScale, so the count still advances
            // if game time is paused.
            float startTime = Time.realtimeSinceStartup;
            uint prevCount = 0;
            while (Time.realtimeSinceStartup <= startTime + 1.0f)
            {
                float ramp = (Time.realtimeSinceStartup - startTime) / 1.0f;
                // For example, with currencyCurrent 50, half a second in, ramp is 0.5 and the
                // label shows "+25".
                var count = (uint)(StatsManager.instance.currencyCurrent * ramp);

                if (count != prevCount)
                {
                    source.PlayOneShot(source.clip);
                }
                prevCount = count;
                sessionCount.text = string.Format("+{0:n0}", count);
                yield return 0;
            }


            // A last, higher-pitched tick plays only when something was earned; the pitch stays at
            // 1.2 for later plays from this source.
            if (StatsManager.instance.currencyCurrent > 0)
            {
                source.pitch = 1.2f;
                source.PlayOneShot(source.clip);
            }
        }
        // The final value is always written, because the loop can stop with the shown count just
        // below the total.
        sessionCount.text = string.Format("+{0:n0}", StatsManager.instance.currencyCurrent);
    }
}
