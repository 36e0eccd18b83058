/*
 * Drives a scrolling costume picker. Each frame it turns the scroll position into a costume index,
 * beeps when the centered item changes, and refreshes the name text and use/purchase button when
 * the selected index changes. It also pulses the button's scale between items. Show resets the
 * tracked index and wires the use, back and restore buttons. Those handlers either equip an
 * unlocked costume, start an in-app purchase behind a transparent BackgroundSpinnerScreen, or
 * request a restore. The purchase path switches the overlay canvas to world space and clamps
 * scrolling, and ResetRenderMode later undoes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CsvHelper;
using CsvHelper.Configuration;
using RSG;
using EvmeLor;
using EvmeLor.State;
using EvmeLor.Store;
using EvmeLor.UI;
using EvmeLor.UI.Animation;
using UnityEngine;
using UnityEngine.UI;

public class CostumeUIManager : MonoBehaviour
{
    public Material locked;
    /// <summary>
    /// Replaced in Awake by a copy of locked with saturation, tint and contrast set to 1, so any
    /// value assigned before Awake is discarded.
    /// </summary>
    public Material unlocked;
    
    public Sprite purchaseButtonImage;
    public Sprite useButtonImage;
    
    /// <summary>
    /// Also replaced in Awake by a new IAPManager.
    /// </summary>
    public IAPManager iapManager;
    
    /// <summary>
    /// Drives the button-press animations; it advances only because Update feeds it Time.deltaTime
    /// each frame.
    /// </summary>
    private PromiseTimer _promiseTimer;
    /// <summary>
    /// Costume whose Index matches the current scroll index, or null when none matches; set in
    /// Update and read by the use and purchase paths.
    /// </summary>
    private Costume _currentCostume;
    private ScrollRect _scrollRect;

    /// <summary>
    /// Found lazily under this object's "Scroll View" child and cached; the boolean check reruns
    /// the lookup if the cached component was destroyed.
    /// </summary>
    private ScrollRect scrollRect
    {
        get
        {
            if (!_scrollRect)
            {
                _scrollRect = transform.Find("Scroll View").GetComponent<ScrollRect>();
            }
            return _scrollRect;
        }
    }

    /// <summary>
    /// Normalized position along whichever axis scrolls, with horizontal taking precedence, clamped
    /// to 0..1.
    /// </summary>
    private float scrollValue
    {
        get
        {
            var scrollPosition = scrollRect.horizontal ? scrollRect.horizontalNormalizedPosition : scrollRect.verticalNormalizedPosition;
            return Mathf.Clamp01(scrollPosition);
        }
    }
    
    /// <summary>
    /// The horizontal case shifts the position back by half of 1/childCount before clamping, so the
    /// centered index flips at a different point than index. With 5 children the shift is 0.5/5 =
    /// 0.1. The vertical case applies no shift.
    /// </summary>
    private float scrollValueOffset
    {
        get
        {
            var scrollPosition = scrollRect.horizontal ? scrollRect.horizontalNormalizedPosition - 0.5f / (scrollRect.content.childCount) : scrollRect.verticalNormalizedPosition;
            return Mathf.Clamp01(scrollPosition);
        }
    }
    
    /// <summary>
    /// Position measured in items: with 5 children and scrollValue 0.6 this is 0.6 * 4 = 2.4.
    /// </summary>
    private float floatIndex
    {
        get
        {
            return scrollValue * (scrollRect.content.childCount - 1);
        }
    }
    
    /// <summary>
    /// Nearest item to the scroll position: with 5 children the step is 1/4 = 0.25, so scrollValue
    /// 0.6 gives round(2.4) = 2.
    /// </summary>
    private int index
    {
        get
        {
            var normalized = 1.0f / (scrollRect.content.childCount - 1);
            return Mathf.RoundToInt(scrollValue / normalized);
        }
    }
    
    /// <summary>
    /// Same rounding as index but on the shifted value: with 5 children, horizontal position 0.6
    /// gives (0.6 - 0.1) / 0.25 = 2.
    /// </summary>
    private int centeredIndex
    {
        get
        {
            var normalized = 1.0f / (scrollRect.content.childCount - 1);
            return Mathf.RoundToInt(scrollValueOffset / normalized);
        }
    }
    
    /// <summary>
    /// Last index handled by Update; -1 forces the next Update in the Costumes phase to refresh the
    /// name and button, since index is never negative.
    /// </summary>
    private int indexPrevious { get; set; }
    private int centeredIndexPrevious { get; set; }
    
    public void Update()
    {
        // The timer is ticked every frame, but selection is tracked only while the game is in the
        // Costumes phase.
        _promiseTimer.Update(Time.deltaTime);

        if (GameLoop.phase == GamePhase.Costumes)
        {
            // The beep fires once per change of the centered item, not on every frame of
            // scrolling.
            if (centeredIndex != centeredIndexPrevious)
            {
                GameObject.Find("Sounds/UI/Costumes/Beep").GetComponent<AudioSource>().Play();
                centeredIndexPrevious = centeredIndex;
            }
            
            if (index != indexPrevious)
            {
                // The lookup can yield null, in which case UpdateCostumeName leaves the previous
                // text in place.
                _currentCostume = EvmeLor.Store.CostumeDataManager.Costumes.FirstOrDefault(c => c.Index == index);
                UpdateCostumeName();
                UpdateUseButton(99);
                indexPrevious = index;
            }

            // Pulses the button between items: with fraction f of floatIndex the scale is |1 - 2f|
            // to the power 0.25. That gives 1 on an item, 0 exactly halfway, and about 0.84 at f =
            // 0.25; the small exponent keeps the button near full size for most of the travel.
            transform.Find("Button").localScale = Vector3.one * Mathf.Pow(Mathf.Abs(1 - 2 * Mathf.Abs(floatIndex % 1.0f)), 0.25f);
        }
        else
        {
            // Leaving the phase resets the tracker, so returning to the picker refreshes the name
            // and button even if the scroll position is unchanged.
            if (indexPrevious >= 0)
            {
                indexPrevious = -1;
            }
        }
    }

    /// <summary>
    /// Properties set here apply to the new copy, so the locked material keeps its own values.
    /// </summary>
    public void Awake()
    {
        _promiseTimer = new PromiseTimer();
        iapManager = new IAPManager();
        unlocked = Instantiate(locked);
        unlocked.SetFloat("_Saturation", 1f);
        unlocked.SetFloat("_Tint", 1f);
        unlocked.SetFloat("_Contrast", 1f);
    }

    /// <summary>
    /// Order matters: the reset makes the next Update refresh the selection. The scroll view is
    /// activated before UnlockCostumes searches for controllers, which GetComponentsInChildren
    /// would skip while inactive.
    /// </summary>
    public void Show()
    {
        indexPrevious = -1;
        transform.Find("Scroll View").gameObject.SetActive(true);
        UnlockCostumes();
        RegisterEventListener();
    }

    /// <summary>
    /// Subscribing while enabled and unsubscribing in OnDisable keeps the static event from calling
    /// into a disabled or destroyed manager.
    /// </summary>
    public void OnEnable()
    {
        IAPManager.RestoreTransactionsFinished += IAPManager_RestoreTransactionsFinished;
    }

    public void OnDisable()
    {
        IAPManager.RestoreTransactionsFinished -= IAPManager_RestoreTransactionsFinished;
    }

    /// <summary>
    /// Reports the restore outcome in a modal and re-enables the restore button only once the
    /// modal's promise resolves, pairing with the disable in OnRestoreButtonClicked.
    /// </summary>
    private void IAPManager_RestoreTransactionsFinished(bool succeeded)
    {
        var heading = succeeded ? "Restore Complete!" : "Oops!";
        var body = succeeded ? "If you had purchases, they should be restored." : "There was an error trying to restore your purchases";
                
        var modal = new GenericModal(heading, body, GameObject.Find("UI Camera (Overlay)"), false);
        modal.Open().Then(() => {
            SetRestoreButtonInteractable(true);
            return;
        });
    }

    public void Hide()
    {
        transform.Find("Scroll View").gameObject.SetActive(false);
    }

    /// <summary>
    /// Matches each CostumeController to the costume whose Type equals its CostumeName and sets its
    /// unlocked look; controllers with no match are left as they are.
    /// </summary>
    private void UnlockCostumes()
    {
        var costumeControllers = GetComponentsInChildren<CostumeController>();

        foreach (var controller in costumeControllers)
        {
            var costume = EvmeLor.Store.CostumeDataManager.Costumes.FirstOrDefault(c => c.Type == controller.CostumeName);

            if (costume != null)
            {
                controller.SetUnlocked(IsCostumeUnlocked(costume));
            }
        }
    }

    /// <summary>
    /// Looks the costume up by Index rather than using _currentCostume. An unmatched index returns
    /// a rejected promise, which PurchaseCostume's Catch turns into the failure modal.
    /// </summary>
    public IPromise MakeIAPPurchase(int index)
    {
        var costume = EvmeLor.Store.CostumeDataManager.Costumes.FirstOrDefault(c => c.Index == index);

        if (costume != null)
        {
            EvmeLor.Logger.Log("Buying costume {0}", costume.Type);
            return iapManager.BuyProductID(costume.ProductID);
        }

        EvmeLor.Logger.Log("UTTER FAILURE!!!");
        
        return Promise.Rejected(new Exception("Costume not found! for index: " + index));
    }

    private void UpdateCostumeName()
    {
        var topText = transform.Find("Name/Top").GetComponent<TMPro.TextMeshProUGUI>();
        var bottomText = transform.Find("Name/Bottom").GetComponent<TMPro.TextMeshProUGUI>();
        
        var costume = _currentCostume;

        if (costume != null)
        {
            topText.text = costume.TopText;
            bottomText.text = costume.BottomText;
        }
    }

    /// <summary>
    /// Every call in this class passes 99 as the price.
    /// </summary>
    private void UpdateUseButton(int price)
    {
        var purchaseButton = GetComponentInChildren<CostumePurchaseButtonController>();

        if (purchaseButton != null)
        {
            purchaseButton.UpdateButtonState(IsCostumeUnlocked(_currentCostume), price);
        }
    }

    private bool IsCostumeUnlocked(Costume costume)
    {
        return GoodsManager.IsCostumeUnlocked(costume);
    }

    private void OnUseButtonClicked()
    {
        if (IsCostumeUnlocked(_currentCostume))
        {
            // Listeners are removed first so further taps cannot rerun this during the hide
            // animation; restoring the previous phase also stops Update from tracking the
            // carousel.
            UnregisterEventListeners();
            GameLoop.phase = GameLoop.phasePrevious;
            
            var eventParams = new Dictionary<string, object>();
            eventParams["costume_selected"] = _currentCostume.Type;
            
            AnalyticsLogger.LogEvent("Choose Costume", parameters: eventParams);

            GameLoop.player.ChangeCostume(_currentCostume);
           
            // ThenAll runs the button animation and sound together, and HideCostumes starts only
            // after both resolve.
            Promise.Resolved().ThenAll(() =>
            {
                var animationPromise = AnimateUseButtonPress();
                
                var soundPromise = Promise.Resolved().Then(()=>
                {
                    var audio = GameObject.Find("Sounds/UI/Pop").GetComponent<AudioSource>();
                    audio.Play();
                }); 
                
                return new [] { animationPromise, soundPromise};
            }).Then(() =>
                                       {
                                        
                                           return UIManager.Instance.HideCostumes();
                                       });

        }
        else
        {
            // Transparent mode gives the overlay zero alpha and no animator, so Show resolves
            // immediately; the spinner stays hidden until PurchaseCostume turns it on.
            var background = new BackgroundSpinnerScreen(GameObject.Find("UI Camera (Overlay)"),true);
            background.IsSpinnerVisible = false;

            background.Show().ThenAll(() =>
            {
                var animationPromise = AnimateUseButtonPress();
                
                var soundPromise = Promise.Resolved().Then(()=>
                {
                    var audio = GameObject.Find("Sounds/UI/Purchase/Success").GetComponent<AudioSource>();
                    audio.Play();
                });
                
                return new [] { animationPromise, soundPromise};
            }).Then(() =>
            {
                return PurchaseCostume(background);
            }).Done();
        }
    }

    private void OnBackButtonClicked()
    {
        // Returns to the previous phase and shows the player again with the Spawn object's Poof
        // animation restarted from its first frame. The picker is hidden after the back button
        // animation.
        AnalyticsLogger.LogEvent("Costume Click Back");
        GameLoop.phase = GameLoop.phasePrevious;
        UnregisterEventListeners();
        
        GameLoop.player.gameObject.SetActive(true);
        
        var flash = GameObject.Find("/Spawn");
        
        flash.GetComponent<Animator>().Play("Poof", 0, 0f);
        
        Promise.Resolved().Then(() =>
                                {
                                    return AnimateBackButtonPress();
                                }).Then(() =>
                                        {
                                            return UIManager.Instance.HideCostumes();
                                        });
    }

    private void OnRestoreButtonClicked()
    {
        // Stays disabled until IAPManager_RestoreTransactionsFinished re-enables it after its
        // modal.
        SetRestoreButtonInteractable(false);
        
        // The press animation runs on its own chain; RestorePurchases is called without waiting
        // for it.
        Promise.Resolved().Then(() =>
                                {
                                    return AnimateRestoreButtonPress();
                                });
        

        iapManager.RestorePurchases();
    }


    private void SetRestoreButtonInteractable(bool isInteractable)
    {
        var overlayRestoreButton = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect/Restore/Button");
        var button = overlayRestoreButton.GetComponent<Button>();
        button.interactable = isInteractable;
    }

    /// <summary>
    /// Plays ClickOn at the given path on _promiseTimer, so it advances only as Update ticks that
    /// timer.
    /// </summary>
    private IPromise AnimateButtonPress(string path)
    {
        var options = new AnimationHelper.AnimationOptions()
        {
            timer = _promiseTimer
        };
        
        return AnimationHelper.RunAnimation(path, "ClickOn", options);
    }

    private IPromise AnimateUseButtonPress()
    {
        return AnimateButtonPress("UI Camera (Overlay)/Canvas/CostumeSelect/Button/Button");
    }

    private IPromise AnimateBackButtonPress()
    {
        return AnimateButtonPress("UI Camera (Overlay)/Canvas/CostumeSelect/Back/Button");
    }
    
    private IPromise AnimateRestoreButtonPress()
    {
        return AnimateButtonPress("UI Camera (Overlay)/Canvas/CostumeSelect/Restore/Button");
    }

    /// <summary>
    /// Prepares the overlay and runs the purchase for the current scroll index. On success it shows
    /// a celebration modal and unlocks the costume; on any rejection in the chain it shows a
    /// failure modal.
    /// </summary>
    private IPromise PurchaseCostume(BackgroundSpinnerScreen background)
    {
        var camera = GameObject.Find("UI Camera (Overlay)");
        
        var canvas = GameObject.Find("UI Camera (Overlay)/Canvas").GetComponent<Canvas>();
        // Local z 4 under the camera puts the canvas one unit farther along z than the wait
        // screen, which BackgroundSpinnerScreen places at local z 3 under the same camera. The
        // world-space switch below makes that depth apply.
        canvas.transform.localPosition = new Vector3(canvas.transform.localPosition.x, canvas.transform.localPosition.y, 4f);

        background.IsSpinnerVisible = true;
        
        var spinner = background.SpinnerScreenPrefab.transform.Find("OverlayBackground/Spinner").gameObject;
        spinner.SetActive(true);

        // Stays clamped until ResetMovementType restores Elastic after the render mode is reset.
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        canvas.renderMode = RenderMode.WorldSpace;

        // Each step runs only after the previous one resolves, so the unlock is recorded only
        // after the success modal's promise resolves.
        return MakeIAPPurchase(index).Then(() =>
        {
                var audio = GameObject.Find("Sounds/UI/Purchase/Success").GetComponent<AudioSource>();
                audio.Play();
                var modal = new GenericModal("\nPurchase Succeeded!", "Giblet has a brand new look,\nsame great taste.", camera, false);

                modal.SplatterColor = new Color(0.6f, 0.87f, 0.2f);
                modal.ShowSplatter = true;
                modal.ShouldExplode = true;

                return modal.Open();
        }).Then(() =>
        {
               ResetRenderMode(canvas);
        }).Then(() =>
        {
            GoodsManager.UnlockCostume (_currentCostume);
        }).Then(() =>
        {
            UnlockCostumes();
        }).Then(() =>
        {
            UpdateUseButton(99);
        }).Catch(exception =>
        {
            var audio = GameObject.Find("Sounds/UI/Purchase/Failure").GetComponent<AudioSource>();
            audio.Play();
            var modal = new GenericModal("\nPurchase Failed!", "Oops! Your In App Purchase transaction died!", camera, false);

            modal.SplatterColor = new Color(0.53f, 0.33f, 0.2f);
            modal.ShowSplatter = true;
            
            modal.Open().Then(() =>
            {
                ResetRenderMode(canvas);
            });
        });
    }

    /// <summary>
    /// RemoveAllListeners before each AddListener keeps repeated Show calls from stacking handlers.
    /// It clears only listeners added from code, not persistent ones set in the editor.
    /// </summary>
    private void RegisterEventListener()
    {
        var useButton = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect/Button").GetComponent<Button>();
        useButton.onClick.RemoveAllListeners();
        useButton.onClick.AddListener(() => {
            OnUseButtonClicked();
            return;
        });
        
        var backButton = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect/Back/Button").GetComponent<Button>();
        backButton .onClick.RemoveAllListeners();
        backButton .onClick.AddListener(() => {
            OnBackButtonClicked();
            return;
        });
        
        var restoreButton = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect/Restore/Button").GetComponent<Button>();
        restoreButton.onClick.RemoveAllListeners();
        restoreButton .onClick.AddListener(() => {
            OnRestoreButtonClicked();
            return;
        });
    }
    
    public void UnregisterEventListeners()
    {
        var useButton = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect/Button").GetComponent<Button>();
        useButton.onClick.RemoveAllListeners();
        
        var backButton = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect/Back/Button").GetComponent<Button>();
        backButton .onClick.RemoveAllListeners();
        
        var restoreButton = GameObject.Find("UI Camera (Overlay)/Canvas/CostumeSelect/Restore/Button").GetComponent<Button>();
        restoreButton .onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Returns the canvas to camera space and restores elastic scrolling 0.2 seconds later. Invoke
    /// finds ResetMovementType by its name string, so renaming that method breaks the call.
    /// </summary>
    private void ResetRenderMode(Canvas canvas)
    {
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        Invoke("ResetMovementType", 0.2f);
    }
    
    void ResetMovementType()
    {
        // The scroll view may have been hidden during the delay; in that case the movement type is
        // left clamped.
        if (scrollRect != null && scrollRect.isActiveAndEnabled)
        {
            scrollRect.movementType = ScrollRect.MovementType.Elastic;
        }
    }
}
