/*
 * Runs the store's modal flow. A shelf click opens a denomination modal filled from
 * GoodsManager.StoreStock, and a listing click goes through OnPurchaseClicked, either to the IAP
 * manager for coin packages or to a balance check for other goods. DisplayGoodPurchase then shows
 * a success or failure result modal, applies the inventory change, saves and reports the purchase.
 * All UI is reached through GameObject.Find paths under /WorldUI or Camera.main, so each object
 * must be active when it is searched. Every open and close plays an In or Out animator state and
 * waits for it to end before adding or after clearing button listeners, and the WorldUI canvas
 * sits at sorting order 11 while a shelf is shown and goes back to 9 when it closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;


using Logger = EvmeLor.Logger;

#pragma warning disable 414


public partial class UIManager : MonoBehaviour, IEventSource, IPurchaseVirtualGood, IVisitStore {

    private static IEnumerator DisplayShelfItemClick(int id) {

        // Waits 0.05 seconds before any analytics or UI change.
        yield return new WaitForSeconds(0.05f);

        Logger.Log("DisplayShelfItemClick");

        string eventType = string.Empty;

        // Ids 0, 1 and 2 pick the coin, candy and umbrella shelf events; any other id leaves
        // eventType empty and still passes it to LogEvent.
        switch (id) {
            case 0: eventType = "Store Coin Shelf Clicked"; break;
            case 1: eventType = "Store Candy Shelf Clicked"; break;
            case 2: eventType = "Store Umbrella Shelf Clicked"; break;
        }

        AnalyticsLogger.LogEvent(eventType);

        // Raises the world canvas above its resting order of 9; DisplayCloseModal sets it back.
        GameObject.Find("/WorldUI").GetComponent<Canvas>().sortingOrder = 11;

        // StoreScreen0 is the backdrop behind every shelf modal; it is enabled before Play because
        // an inactive Animator does not play.
        Animator storeBackgroundAnimator = GameObject.Find("/WorldUI").transform.Find("StoreScreen0").GetComponent<Animator>();
        storeBackgroundAnimator.gameObject.SetActive(true);
        storeBackgroundAnimator.Play("In");

        // The path is built from id, so id 1 opens DenominationModals/Modal1; an id with no such
        // child makes Find return null and GetComponent throw.
        Animator modalAnimator = GameObject.Find("/WorldUI").transform.Find("DenominationModals/Modal" + id).GetComponent<Animator>();
        modalAnimator.gameObject.SetActive(true);

        // Listings are filled once the modal is active, since GameObject.Find skips inactive
        // objects, and before the In animation starts.
        PopulateShelfModal(id);
        modalAnimator.Play("In");

        while (!modalAnimator.GetCurrentAnimatorStateInfo(0).IsName("In")) yield return 0;
        while (modalAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) yield return 0;

        // Cancel is wired only once the In state has reached normalizedTime 1, so clicks during
        // the slide-in do nothing; clearing first keeps a reopened modal from stacking handlers.
        modalAnimator.transform.Find("Heading/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
        modalAnimator.transform.Find("Heading/Cancel").GetComponent<Button>().onClick.AddListener(delegate {
            // Closing the shelf also dismisses any result modal still shown over it.
            CloseAllResultModals();
            CloseModal(id);
        });

    }

    /// <summary>
    /// FindGameObjectsWithTag returns only active objects, so only result modals currently shown
    /// are closed; each gets its own coroutine and they animate out together.
    /// </summary>
    private static void CloseAllResultModals() {
        GameObject[] resultModals = GameObject.FindGameObjectsWithTag("ResultModal");

        foreach (var item in resultModals) {
            StartCoroutine(CloseResultModal(item));
        }
               
    }

    /// <summary>
    /// Clears Cancel before Out so the modal cannot be closed twice, and deactivates it only after
    /// the Out state has entered and run to its end.
    /// </summary>
    private static IEnumerator CloseResultModal(GameObject modal)
    {
        Animator animator = modal.GetComponent<Animator>();
        animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
        animator.Play("Out");

        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Out")) yield return 0;
        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) yield return 0;

        animator.gameObject.SetActive(false);

    }

    /// <summary>
    /// DisplayBack(true) runs at once, without waiting for the close animation the coroutine
    /// starts.
    /// </summary>
    private static void CloseModal(int id) {

        StartCoroutine(DisplayCloseModal(id));
        Instance.DisplayBack(true);

    }

    /// <summary>
    /// This overload has no yield, so it is not an iterator: the Find runs when it is called, while
    /// the modal is still active, and the inner iterator is handed back to run.
    /// </summary>
    private static IEnumerator DisplayCloseModal(int id) {
        GameObject modal = GameObject.Find(string.Format("/WorldUI/DenominationModals/Modal{0}", id));
        return DisplayCloseModal(modal);
    }

    /// <summary>
    /// Backdrop and modal play Out together, but only the modal's state is waited on; both are
    /// deactivated once that state ends.
    /// </summary>
    private static IEnumerator DisplayCloseModal(GameObject modal) {

        Animator screenAnimator = GameObject.Find("/WorldUI").transform.Find("StoreScreen0").GetComponent<Animator>();

        screenAnimator.Play("Out");



        Animator animator = modal.GetComponent<Animator>();

        // Listeners are cleared before Out so Cancel cannot start a second close.
        animator.transform.Find("Heading/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();

        animator.Play("Out");



        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Out")) yield return 0;

        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)  yield return 0;



        animator.gameObject.SetActive(false);
        screenAnimator.gameObject.SetActive(false);


        // Restores order 9 after both objects are hidden, undoing the 11 set when the shelf
        // opened.
        GameObject.Find("/WorldUI").GetComponent<Canvas>().sortingOrder = 9;

    }

    private static void PopulateShelfModal(int id) {

        switch (id) {

            // The coin shelf's listings are not rebuilt here; they keep what they already show.
            case 0:
                break;

            // Durations[1] is printed as given, e.g. 10 shows "Protects for 10 seconds!".
            case 1: GameObject.Find("/WorldUI/DenominationModals").transform.Find("Modal1/Heading/Icon/Description").GetComponent<TextMeshProUGUI>().text = string.Format("Protects for {0} seconds!\nTastes like cosmic radiation!", GoodsManager.Durations[1]);
                PopulateInvincibilityModal();
                break;

            // Durations[2] is cast to int only to pick the noun: 1 gives "hazard", 3 gives
            // "Protects from 3 hazards!".
            case 2: GameObject.Find("/WorldUI/DenominationModals").transform.Find("Modal2/Heading/Icon/Description").GetComponent<TextMeshProUGUI>().text = string.Format("Protects from {0} {1}!\nVery fashionable!", 
                    GoodsManager.Durations[2], (int)GoodsManager.Durations[2] == 1 ? "hazard" : "hazards");
                PopulateShieldModal();
                break;

        }
    }

    private static void PopulateInvincibilityModal() {
        // Listing0 inside Modal1 is the prototype cloned for extra rows; it must exist and be
        // active, since GameObject.Find skips inactive objects.
        GameObject template_listing = GameObject.Find(string.Format("/WorldUI/DenominationModals/Modal{0}/Scroll View/Viewport/Content/Listing{1}", 1, 0));

        List<Good> invincibilityList = new List<Good>();

        // Goods are picked when their type name contains INVINCIBILITY and stay in StoreStock
        // order, which decides the Listing index each good fills.
        for (int i = 0; i < GoodsManager.StoreStock.Count; i++)
        {
            if(GoodsManager.StoreStock[i].Type.ToString().Contains("INVINCIBILITY")) invincibilityList.Add(GoodsManager.StoreStock[i]);
        }

        for (int i = 0; i < invincibilityList.Count; i++) {

            // A per-iteration copy for the click closure; the for loop's i is one shared variable,
            // so capturing it would make every handler read its final value, one past the end of
            // the list.
            int goodIndex = i;

            // Reuses Listing{i} when present, e.g. with three goods and rows Listing0 and Listing1
            // the third good gets a new Listing2 clone; rows beyond the good count are left
            // untouched.
            GameObject listing = GameObject.Find(string.Format("/WorldUI/DenominationModals/Modal{0}/Scroll View/Viewport/Content/Listing{1}", 1, i));

            if (listing != null) {
                listing.transform.Find("Icon/Quantity").GetComponent<TextMeshProUGUI>().text = invincibilityList[i].Amount.ToString("N0");
                listing.transform.Find("Icon/Item").GetComponent<TextMeshProUGUI>().text = invincibilityList[i].Name;
                // N0 adds group separators, so a cost of 1500 shows as x1,500 under an English
                // culture.
                listing.transform.Find("Icon/Price").GetComponent<TextMeshProUGUI>().text = "x" + invincibilityList[i].Cost.ToString("N0");

                listing.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                // The handler passes the good's type name, which OnPurchaseClicked upper-cases and
                // compares against each StoreStock type.
                listing.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnPurchaseClicked(invincibilityList[goodIndex].Type.ToString()); });
            }
            else {
                listing = GameObject.Instantiate(template_listing);
                // Named to fit the Listing{i} pattern so the next populate finds and reuses it
                // instead of cloning again.
                listing.name = string.Format("Listing{0}", i);
                listing.transform.SetParent(template_listing.transform.parent);
                // SetParent keeps world position by default, which can change local scale under a
                // scaled canvas, so the scale is reset to one.
                listing.transform.localScale = Vector3.one;

                listing.transform.Find("Icon/Quantity").GetComponent<TextMeshProUGUI>().text = invincibilityList[i].Amount.ToString("N0");
                listing.transform.Find("Icon/Item").GetComponent<TextMeshProUGUI>().text = invincibilityList[i].Name;
                listing.transform.Find("Icon/Price").GetComponent<TextMeshProUGUI>().text = "x" + invincibilityList[i].Cost.ToString("N0");

                listing.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                listing.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnPurchaseClicked(invincibilityList[goodIndex].Type.ToString()); });
            }

        }
    }
     
    /// <summary>
    /// Same fill-or-clone row logic as PopulateInvincibilityModal, for types whose name contains
    /// SHIELD, under Modal2.
    /// </summary>
    private static void PopulateShieldModal() {
        GameObject template_listing = GameObject.Find(string.Format("/WorldUI/DenominationModals/Modal{0}/Scroll View/Viewport/Content/Listing{1}", 2, 0));

        List<Good> shieldList = new List<Good>();

        for (int i = 0; i < GoodsManager.StoreStock.Count; i++)
        {
            if (GoodsManager.StoreStock[i].Type.ToString().Contains("SHIELD")) shieldList.Add(GoodsManager.StoreStock[i]);
        }

        for (int i = 0; i < shieldList.Count; i++)
        {

            // Copied per iteration for the same closure reason as in PopulateInvincibilityModal.
            int goodIndex = i;

            GameObject listing = GameObject.Find(string.Format("/WorldUI/DenominationModals/Modal{0}/Scroll View/Viewport/Content/Listing{1}", 2, i));

            if (listing != null)
            {
                listing.transform.Find("Icon/Quantity").GetComponent<TextMeshProUGUI>().text = shieldList[i].Amount.ToString("N0");
                listing.transform.Find("Icon/Item").GetComponent<TextMeshProUGUI>().text = shieldList[i].Name;
                listing.transform.Find("Icon/Price").GetComponent<TextMeshProUGUI>().text = "x" + shieldList[i].Cost.ToString("N0");

                listing.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                listing.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnPurchaseClicked(shieldList[goodIndex].Type.ToString()); });
            }
            else
            {
                listing = GameObject.Instantiate(template_listing);
                listing.name = string.Format("Listing{0}", i);
                listing.transform.SetParent(template_listing.transform.parent);
                listing.transform.localScale = Vector3.one;

                listing.transform.Find("Icon/Quantity").GetComponent<TextMeshProUGUI>().text = shieldList[i].Amount.ToString("N0");
                listing.transform.Find("Icon/Item").GetComponent<TextMeshProUGUI>().text = shieldList[i].Name;
                listing.transform.Find("Icon/Price").GetComponent<TextMeshProUGUI>().text = "x" + shieldList[i].Cost.ToString("N0");

                listing.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
                listing.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { OnPurchaseClicked(shieldList[goodIndex].Type.ToString()); });
            }

        }
    }

    public static void OnPurchaseClicked(string id)
    {
        Logger.Log("OnPurchaseClicked: " + id);

        // Repositions and raises the world UI before any branch, so even an id matching no stock
        // item leaves it moved to x 0.
        GameObject.Find("/WorldUI").transform.localPosition = new Vector3(0f, 1f, -7f);
        GameObject.Find("/WorldUI").GetComponent<Canvas>().sortingOrder = 11;

        // NoInternet builds a throwaway Good with that name and runs the failure path; the UI
        // moves to x -19 unless the game is in the Store phase.
        if (id == "NoInternet")
        {
            if (GameLoop.phase != GamePhase.Store)
            {
                GameObject.Find("/WorldUI").transform.localPosition = new Vector3(-19f, 1f, -7f);
            }

            StartCoroutine(DisplayGoodPurchase(false, new Good("NoInternet", GoodType.None, 0, 0, true, string.Empty, "enter description")));
            return;
        }

        foreach (Good item in GoodsManager.StoreStock)
        {
            // The id is upper-cased and must equal the type name exactly; the break means the
            // first match wins.
            if (id.ToUpper() == item.Type.ToString())
            {

                if (id.ToUpper().Contains("COINPKG"))
                {
                    // Coin packages go to the IAP manager with the lower-cased id as product id;
                    // the promise's Then or Catch decides which result modal shows.
                    new EvmeLor.Store.IAPManager().BuyProductID(id.ToLower())
                        .Then(() => StartCoroutine(DisplayGoodPurchase(true, item)))
                        .Catch(e => StartCoroutine(DisplayGoodPurchase(false, item)));
                }
                else
                {
                    // Other goods succeed when Cost is at most the first inventory entry's Amount,
                    // e.g. cost 300 passes against 300 and fails against 299; nothing is deducted
                    // here, DisplayGoodPurchase does that.
                    StartCoroutine(DisplayGoodPurchase((item.Cost <= GoodsManager.Inventory[0].Amount ? true : false), item));
                }

                break;
            }
        }
    }

    /// <summary>
    /// Predicate handed to the spinner so it can poll whether the simulated purchase is still
    /// running.
    /// </summary>
    static bool IsSimulatingPurchase() {
        return isSimulatingPurchase;
    }

    /// <summary>
    /// Shows the spinner for one second, then runs the success path for good without going through
    /// the IAP manager; the flag is cleared before success so the spinner's predicate turns false.
    /// </summary>
    public static IEnumerator SimulatePurchaseClick(Good good) {
        isSimulatingPurchase = true;
        StartCoroutine(ShowSpinnerScreen(IsSimulatingPurchase));
        yield return new WaitForSeconds(1f);
        isSimulatingPurchase = false;
        StartCoroutine(DisplayGoodPurchase(true, good));
    }

    public static IEnumerator DisplayGoodPurchase(bool success, Good item)
    {
        Logger.Log("MONIES!!! - DisplayGoodPurchase");

        if (success)
        {
            StartCoroutine(CloseSpinnerScreen());

            // Success always uses ResultModals/Modal1; Modal2 appears only for failures of goods
            // paid in Monies.
            Animator animator = GameObject.Find("/WorldUI").transform.Find("ResultModals/Modal1").GetComponent<Animator>();
            animator.gameObject.SetActive(true);

            // Texts are chosen by type name; a type matching neither branch keeps the modal's
            // previous texts.
            if (item.Type.ToString().Contains("COINPKG"))
            {
                animator.transform.Find("Scroll View/Viewport/Content/Heading").GetComponent<TextMeshProUGUI>().text = "\nOooh, Shiney!";
                animator.transform.Find("Scroll View/Viewport/Content/Amount").GetComponent<TextMeshProUGUI>().text = string.Format("{0:N0} Monies\nwere added to your supply!", item.Amount);
                animator.transform.Find("Scroll View/Viewport/Content/Flavor").GetComponent<TextMeshProUGUI>().text = "Don't spend them all in one...\n...nevermind!";
            }
            else if(item.Type.ToString().Contains("INVINCIBILITY") || item.Type.ToString().Contains("SHIELD"))
            {
                animator.transform.Find("Scroll View/Viewport/Content/Heading").GetComponent<TextMeshProUGUI>().text = "\nRight On!";
                // Amount picks the verb: 1 gives "was", 3 gives "were".
                animator.transform.Find("Scroll View/Viewport/Content/Amount").GetComponent<TextMeshProUGUI>().text = string.Format("{0:N0} {1}\n{2} added to your supply!", item.Amount, item.Name, item.Amount > 1 ? "were" : "was");
                animator.transform.Find("Scroll View/Viewport/Content/Flavor").GetComponent<TextMeshProUGUI>().text = "Maybe they will help you\nlose less badly?";
            }

            animator.Play("In");

            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("In")) yield return 0;
            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) yield return 0;

            animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
            animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.AddListener(delegate {
                OnCancelPurchaseDialogueClicked(1);
            });

            // Inventory changes are applied only after the In animation ends. Each branch reads
            // the old amount first so the counter animation can start from it.
            if(item.Type.ToString().Contains("COINPKG"))
            {
                int currentAmount = (int)GoodsManager.GetCurrencyAmount();
                GoodsManager.ModifyCurrencyAmount((int)item.Amount);

                StartCoroutine(AnimateUpdateToMonies((int)item.Amount, currentAmount));
            }
            else if (item.Type.ToString().Contains("INVINCIBILITY"))
            {
                int currentAmount = (int)GoodsManager.GetInvincibilityAmount();
                GoodsManager.ModifyInvincibilityAmount((int)item.Amount);
                // Power-ups are paid from currency here with no balance check, e.g. 1,000 Monies
                // and a cost of 400 leaves 600.
                GoodsManager.ModifyCurrencyAmount(-((int)item.Cost));

                StartCoroutine(AnimateUpdateToCandies((int)item.Amount, currentAmount));
            }
            else if (item.Type.ToString().Contains("SHIELD"))
            {
                int currentAmount = (int)GoodsManager.GetShieldAmount();
                GoodsManager.ModifyShieldAmount((int)item.Amount);
                GoodsManager.ModifyCurrencyAmount(-((int)item.Cost));

                StartCoroutine(AnimateUpdateToUmbrellas((int)item.Amount, currentAmount));
            }

            // Wallet display refresh and save happen once, after whichever branch ran.
            UpdateWallet();
            GoodsManager.SaveInventory();

            // Reports the purchase to analytics and, for virtual goods, to PurchaseVirtualGood
            // subscribers.
            OnPurchaseSuccess(item);
        }
        else
        {
            // Failure uses Modal1 for coin packages and NoInternet and Modal2 for goods bought
            // with Monies, which offers to buy more.
            Animator animator = GameObject.Find("/WorldUI").transform.Find(string.Format("ResultModals/Modal{0}", (item.Type.ToString().Contains("COINPKG") || item.Name == "NoInternet") ? 1 : 2)).GetComponent<Animator>();
            animator.gameObject.SetActive(true);

            if (item.Type.ToString().Contains("COINPKG"))
            {
                StartCoroutine(CloseSpinnerScreen());
                animator.transform.Find("Scroll View/Viewport/Content/Heading").GetComponent<TextMeshProUGUI>().text = "\nPurchase Failed!";
                animator.transform.Find("Scroll View/Viewport/Content/Amount").GetComponent<TextMeshProUGUI>().text = "\nOops!\n\nYour In App Purchase\ntransaction died!";
                animator.transform.Find("Scroll View/Viewport/Content/Flavor").GetComponent<TextMeshProUGUI>().text = string.Empty;
            }
            else if(item.Name == "NoInternet")
            {
                // NoInternet hides the result modal again and shows a generic modal, with a
                // spinner whose predicate always returns true.
                animator.gameObject.SetActive(false);
                StartCoroutine(ShowSpinnerScreen(() => { return true; }));
                StartCoroutine(ShowGenericModal("No Internet Connection", "The action you are attempting \nrequires an active internet \nconnection. Please check your \ndevice settings and try again.\nThank you.", false));
            }
            else
            {
                StartCoroutine(CloseSpinnerScreen());

                // Shortfall is Cost minus the current amount, e.g. cost 500 with 320 held shows
                // "You need 180 more Monies".
                animator.transform.Find("Scroll View/Viewport/Content/Amount").GetComponent<TextMeshProUGUI>().text = string.Format("You need <color=white>{0:N0} more Monies</color>.\nWould you like to buy them?", item.Cost - GoodsManager.Inventory[0].Amount);
            }

            // The failure sound plays on every failure branch.
            GameObject.Find("/WorldUI/Sounds/Cant").GetComponent<AudioSource>().Play();

            animator.Play("In");

            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("In")) yield return 0;
            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) yield return 0;

            // Coin and NoInternet failures need only Cancel to close Modal1; the Monies shortfall
            // modal wires three buttons.
            if (item.Type.ToString().Contains("COINPKG") || item.Name == "NoInternet")
            {
                animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
                animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.AddListener(delegate {
                    OnCancelPurchaseDialogueClicked(1);
                });
            }
            else
            {
                animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
                animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.AddListener(delegate {
                    OnCancelPurchaseDialogueClicked(2);
                });

                animator.transform.Find("Scroll View/Viewport/Content/Buttons/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
                animator.transform.Find("Scroll View/Viewport/Content/Buttons/Cancel").GetComponent<Button>().onClick.AddListener(delegate {
                    OnCancelPurchaseDialogueClicked(2);
                });

                animator.transform.Find("Scroll View/Viewport/Content/Buttons/Confirm").GetComponent<Button>().onClick.RemoveAllListeners();
                // Records which shelf modal is open, 1 for invincibility and 2 otherwise, so
                // Confirm can close it before opening the coin shelf.
                int modal = item.Type.ToString().Contains("INVINCIBILITY") ? 1 : 2;
                animator.transform.Find("Scroll View/Viewport/Content/Buttons/Confirm").GetComponent<Button>().onClick.AddListener(delegate {                    
                    OnFunnelPurchaseDialogueClicked(modal);
                });
            }

        }



    }

    public static void OnPurchaseSuccess(Good item)
    {       

        if(item.IsVirtualPurchase)
        {
            // Cost is sent as a float, both as the event value and in its parameters.
            float cost = (float)item.Cost;

            Dictionary<string, object> eventParams = new Dictionary<string, object>
            {
                {"purchased_virtual_good", item.Name},
                {"quantity", item.Amount},
                {"cost", cost}
            };

            AnalyticsLogger.LogEvent("fb_mobile_spent_credits", cost, eventParams);

            // A C# event with no subscribers is null, and invoking it would throw.
            if(Instance.PurchaseVirtualGood != null)
            {
                Instance.PurchaseVirtualGood(item.Type, (int)item.Amount);
            }
        }
        else
        {
            // Real-money goods are logged as a purchase with the currency and cost set here.
            string currency = "USD";
            float cost = 0f;

            Dictionary<string, object> eventParams = new Dictionary<string, object>
            {
                {"purchased_real_money", item.Name},
                {"quantity", item.Amount},
                {"cost", cost}
            };

            AnalyticsLogger.LogPurchase(cost, currency, eventParams);
        }       
    }

    /// <summary>
    /// Plays one pop at once and, when amount is above 1, amount-1 more spread evenly so the last
    /// lands 0.75 s after the first; e.g. 5 gives a span of 0.1875 s and pops at 0, 0.1875, 0.375,
    /// 0.5625 and 0.75 s. An amount of 1 or less gives a single pop.
    /// </summary>
    public static IEnumerator DisplayPowerupInventoryModificationSound(int amount)
    {
        var source = GameObject.Find("/WorldUI/Sounds/Pop").GetComponent<AudioSource>();
        source.PlayOneShot(source.clip);

        if (amount > 1)
        {
            var totalTime = 0.75f;
            var span = totalTime / (amount - 1);

            // All pop times are measured from one start, so a slow frame delays a pop without
            // pushing back the later ones.
            var t = Time.time;
            for (int i = 1; i < amount; ++i)
            {
                while (Time.time < t + (span * i))
                    yield return 0;

                source.PlayOneShot(source.clip);
            }
        }
    }

    /// <summary>
    /// Closes the spinner and result modal id together; id must be 1 or 2 to name an existing
    /// ResultModals child.
    /// </summary>
    static void OnCancelPurchaseDialogueClicked(int id)
    {
        Logger.Log("OnCancelPurchaseDialogueClicked");

        StartCoroutine(CloseSpinnerScreen());
        StartCoroutine(DisplayCancelPurchaseDialogue(id));
    }

    static IEnumerator DisplayCancelPurchaseDialogue(int id)
    {
        Logger.Log("DisplayCancelPurchaseDialogue");

        Animator animator = GameObject.Find("/WorldUI").transform.Find(string.Format("ResultModals/Modal{0}", id)).GetComponent<Animator>();
        animator.transform.Find("Scroll View/Cancel").GetComponent<Button>().onClick.RemoveAllListeners();
        animator.Play("Out");

        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Out")) yield return 0;
        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) yield return 0;

        animator.gameObject.SetActive(false);


        // Back on the results screen, re-enables the video, power-up and back controls and
        // restarts the Throb state from its start.
        if(GameLoop.phase == GamePhase.Results)
        {
            StartCoroutine(EnableVideoOp(true));
            StartCoroutine(EnablePowerups(true));
            StartCoroutine(EnableBack(true));
            Camera.main.transform.Find("UI/Elements/VideoOp/Button").GetComponent<Animator>().Play("Throb", 0, 0);
        }

    }

    static void OnFunnelPurchaseDialogueClicked(int modal)
    {
        Logger.Log("OnFunnelPurchaseDialogueClicked");
        StartCoroutine(DisplayFunnelPurchaseDialogue(modal));
    }

    /// <summary>
    /// Yielding each StartCoroutine runs the steps strictly in order: the shortfall modal closes
    /// fully, then the shelf modal and backdrop, then the coin shelf opens.
    /// </summary>
    static IEnumerator DisplayFunnelPurchaseDialogue(int modal)
    {
        Logger.Log("DisplayFunnelPurchaseDialogue");
        yield return StartCoroutine(DisplayCancelPurchaseDialogue(2));
        yield return StartCoroutine(DisplayCloseModal(modal));
        yield return StartCoroutine(DisplayShelfItemClick(0));
    }

    /// <summary>
    /// Closes whichever inspection panels are active; both can close in one call.
    /// </summary>
    static void OnCancelPurchase()
    {
        Logger.Log("OnCancelPurchase");

        if (Camera.main.transform.Find("UI/Inspection").gameObject.activeSelf)
        {
            StartCoroutine(DisplayInspectionUI(false, 0));
        }

        if(Camera.main.transform.Find("UI/InspectionFunnel").gameObject.activeSelf)
        {
            StartCoroutine(DisplayIAPFunnel(false, 0));
        }

    }

    static void OnConfirmPurchase(int itemID)
    {
        Logger.Log("OnConfirmPurchase(int)");

        // itemID indexes StoreStock; an out-of-range value makes the List indexer throw
        // ArgumentOutOfRangeException.
        OnConfirmPurchase(GoodsManager.StoreStock[itemID]);
    }

    static void OnConfirmPurchase(Good item)
    {
        Logger.Log("OnConfirmPurchase(Good)");

        StartCoroutine(CloseSpinnerScreen());

        // Only virtual purchases are handled; for a real-money good only the spinner closes.
        if (item.IsVirtualPurchase)
        {
            // Checks GetCurrencyAmount and deducts before granting, e.g. 250 held against a cost
            // of 250 succeeds and leaves 0.
            if(GoodsManager.GetCurrencyAmount() >= item.Cost)
            {
                GoodsManager.ModifyCurrencyAmount(-((int)item.Cost));
                ReceiveGood(item, true);
            }
            else
            {
                ReceiveGood(item, false);
            }
        }
    }

    public static void ReceiveGood(Good item, bool success)
    {
        if(success)
        {
            Logger.Log("Good Type: " + item.Type.ToString() + ", Amount: " + item.Amount);
            // Adds Amount to the slot for the good's type and saves before the UI refresh
            // coroutines run.
            GoodsManager.ModifyInventoryAmount(item.Type, (int)item.Amount);
            StartCoroutine(PlayPurchaseSuccessFX());
            GoodsManager.SaveInventory();
            StartCoroutine(SetCurrencyUI(0f));
            StartCoroutine(SetGoods(0f));

            if (Camera.main.transform.Find("UI/Inspection").gameObject.activeSelf)
            {
                StartCoroutine(DisplayInspectionUI(false, 0));
            }

            if (Camera.main.transform.Find("UI/InspectionFunnel").gameObject.activeSelf)
            {
                StartCoroutine(DisplayIAPFunnel(false, 0));
            }
        }
        else
        {
            // Failure only plays the fail sound; inspection panels stay open.
            AudioSource source = Camera.main.transform.Find("UI/Sounds/Purchase/Fail").GetComponent<AudioSource>();
            source.Play();
        }
    }

    /// <summary>
    /// Plays two named clips in turn: finds the first source whose clip has the first name, plays
    /// it and waits until it stops, then does the same for the second name; a name with no matching
    /// source is skipped.
    /// </summary>
    private static IEnumerator PlayPurchaseSuccessFX()
    {
        AudioSource[] sources = Camera.main.transform.Find("UI/Sounds/Purchase/Succeed").GetComponents<AudioSource>();

        for (int i = 0; i < sources.Length; i++)
        {
            if (sources[i].clip.name == "whip-whoosh-heavy_f1fle2EO")
            {
                sources[i].Play();

                while (sources[i].isPlaying)
                {
                    yield return 0;
                }

                break;
            }           
        }

        for (int i = 0; i < sources.Length; i++)
        {
            if (sources[i].clip.name == "impact-sand-throw-impact-scatter_zyLuIw4O")
            {
                sources[i].Play();

                while (sources[i].isPlaying)
                {
                    yield return 0;
                }

                break;
            }                    
        }
    }
       

}
