/*
 * Drives the banner that counts down to the next free costume, with left and right hint cards, a
 * fast-forward control and a flip transition when the costume becomes ready. Awake caches children
 * by name and caches scene objects by absolute path. Start creates the timer, puts the
 * fast-forward control inside the right hint and hides the banner until Show. Each frame, Update
 * compares the timer's state with _prevState and checks the claim button, overlay and reward
 * video. When all of them allow it, the StartTransition coroutine flips the hints, rebuilds them
 * with UpdateTimerUI and records the new state.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using RSG;
using EvmeLor;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EvmeLor.UI.Animation;

public class CostumeTimerController : MonoBehaviour 
{
	/// <summary>
	/// Public, but Start always replaces it with a new timer.
	/// </summary>
	public CostumeTimer costumeTimer;
	private TextMeshProUGUI _timerText;
	private TextMeshProUGUI _timerLabel;
	/// <summary>
	/// State the banner last displayed; a difference from the timer's current state is what
	/// triggers a transition.
	/// </summary>
	private CostumeTimer.TimerState _prevState;
	private GameObject _notificationButton;
	private GameObject _hintLeft;
	private GameObject _hintRight;
	private TextMeshProUGUI _rightText;
	private TextMeshProUGUI _leftText;
	private GameObject _goatsieEgg;
	private GameObject _timerRadial;
	private GameObject _costumeReady;
	private GameObject _fastForward;
	private Animator _transitionFlare;
	private Button _claimButton;
	private GameObject _backgroundModal;
	/// <summary>
	/// True from the start of StartTransition until the hints have been rebuilt.
	/// </summary>
	private bool _isTransitioning;
	private AudioSource _flareSound;
	private CostumeTimer.TimerState prevState;
	/// <summary>
	/// Set when a transition starts and cleared only by Reset, so each Show allows at most one
	/// transition.
	/// </summary>
	private bool _transitionWaiting;
	private CostumeNotificationController _notificationController;

	void Awake()
	{
		_hintLeft = transform.Find("HintLeft").gameObject;
		_hintRight = transform.Find("HintRight").gameObject;
		_notificationController = _hintLeft.transform.Find("Notifications").GetComponent<CostumeNotificationController>();
		_notificationButton = _hintLeft.transform.Find("Notifications").gameObject;
		var labels = GetComponentsInChildren<TextMeshProUGUI>();
		// First throws if no label with that name exists, so all four labels must be present in
		// the hierarchy.
		_timerLabel = labels.First(t => t.name == "TimerLabel");
		_timerText = labels.First(t => t.name == "TimerText");
		_rightText = labels.First(t => t.name == "RightText");
		_leftText = labels.First(t => t.name == "LeftText");
		_goatsieEgg = transform.Find("GoatsieEgg").gameObject;
		_timerRadial = transform.Find("Radial").gameObject;
		_costumeReady = transform.Find("CostumeReady").gameObject;
		_transitionFlare = transform.Find("TransitionFlare").GetComponent<Animator>();
		// The prefab is created at the scene root; Start moves it under the right hint.
		_fastForward = Instantiate(Resources.Load("Prefabs/Costumes/FastForwardTimer")) as GameObject;
		_claimButton =  GameObject.Find("UI Camera (Overlay)/Canvas/Upsell/Claim").GetComponent<Button>();
		_backgroundModal =  GameObject.Find("UI Camera (Overlay)/ExternalWaitScreen/OverlayBackground");
		_flareSound = GameObject.Find("Sounds/UI/Upsell/Chime").GetComponent<AudioSource>();
		
	}

	void Start()
	{
		costumeTimer = new CostumeTimer();
		costumeTimer.OnGameStart();
		_prevState = costumeTimer.GetState();
		// Passing false keeps the prefab's local values, so the position set next is relative to
		// the right hint.
		_fastForward.transform.SetParent(_hintRight.transform, false);
		_fastForward.transform.localPosition = new Vector3(-5.6f, 0, 0);
		Deactivate();
		_fastForward.GetComponent<FastForwardController>().FastForwardUnavailable += OnFastForwardUnavailable;
	}

	void Update()
	{
		if (costumeTimer.IsCostumeReady && ReadyToTransition())
		{
			StartCoroutine(StartTransition());
			// Set at once so the next frame's check fails and a second coroutine is not started.
			_transitionWaiting = true;
		}
	}

	void OnFastForwardUnavailable()
	{
		StartFastForwardTransition();
	}

	public IPromise ExpandLeftText()
	{
		ShowLeftText("Feed the\nGoatsie");
		return _leftText.GetComponent<ExpandIn>().RunWithPromise();
	}

	public IPromise HideNotifyMeButton()
	{
		return _notificationButton.GetComponent<ShrinkOut>().RunWithPromise();
	}

	/// <summary>
	/// The timer state must have changed, the claim button must be interactable, and no overlay,
	/// reward video or earlier transition may be active or pending.
	/// </summary>
	private bool ReadyToTransition()
	{
		return StateChangedOnUpsell() && IsClaimButtonActive() && !AnyModalActive() && !IsAdPlaying() && !_isTransitioning && !_transitionWaiting;
	}

	private bool StateChangedOnUpsell()
	{
		return costumeTimer.GetState() != _prevState;
	}

	public bool IsClaimButtonActive()
	{
		return _claimButton != null && _claimButton.interactable;
	}

	public bool AnyModalActive()
	{
		return _backgroundModal != null && _backgroundModal.activeInHierarchy;
	}

	public bool IsAdPlaying()
	{
		return AdManager.instance.IsRewardVideoStillPlaying();
	}

	/// <summary>
	/// The displayed state is recorded before rebuilding, so change detection starts from what the
	/// banner shows. The banner then slides to y 0 over about a third of a second, overshooting
	/// slightly.
	/// </summary>
	public void Show()
	{
		_prevState = costumeTimer.GetState();
		Reset();
		UpdateTimerUI();
		GetComponent<RectTransform>().DOAnchorPosY(0, 0.3333f, false).SetEase(Ease.OutBack);
	}

	/// <summary>
	/// Timer labels are both deactivated and disabled, and only the SHOW_TIMER branch of
	/// UpdateTimerUI enables them again.
	/// </summary>
	public void Reset()
	{
		_transitionWaiting = false;
		gameObject.SetActive(true);
		_timerText.gameObject.SetActive(false);
		_timerLabel.gameObject.SetActive(false);
		_hintLeft.gameObject.SetActive(true);
		_hintRight.gameObject.SetActive(true);
		_rightText.gameObject.SetActive(false);
		_leftText.gameObject.SetActive(false);
		_goatsieEgg.gameObject.SetActive(false);
		_timerRadial.gameObject.SetActive(false);
		_costumeReady.gameObject.SetActive(false);
		_transitionFlare.gameObject.SetActive(false);
		_fastForward.gameObject.SetActive(false);
		_timerText.enabled = false;
		_timerLabel.enabled = false;
	}

	/// <summary>
	/// Starts from defaults, with the left text shown and the notification button and fast-forward
	/// hidden. A state not listed in the switch keeps only these defaults.
	/// </summary>
	private void UpdateTimerUI()
	{
		ShowLeftText("Feed the\nGoatsie");
		_notificationButton.SetActive(false);
		_fastForward.gameObject.SetActive(false);
		switch (costumeTimer.GetState())
		{
			case CostumeTimer.TimerState.COSTUME_READY:
				ShowLeftText("Feed the\nGoatsie");
				ShowRightText("Claim your\nCostume");
				_costumeReady.gameObject.SetActive(true);
				HideTimer();
				ShowFlareRotations();
				break;
			case CostumeTimer.TimerState.ALL_UNLOCKED:
				ShowLeftText("Feed the\nGoatsie");
				ShowRightText("Get the\nMonies");
				_goatsieEgg.gameObject.SetActive(true);
				break;
			case CostumeTimer.TimerState.SHOW_TIMER:
				ShowLeftText("Feed the\nGoatsie");
				ShowRightText("Peaches help\nfinish faster");
				// The fast-forward control takes the place of the right text only while
				// fast-forward is possible and not already running.
				if (costumeTimer.CanFastForward && !costumeTimer.IsFastForwarding)
				{
					HideRightText();
					_fastForward.gameObject.SetActive(true);
				}
				ShowTimer();
				_timerText.enabled = true;
				_timerLabel.enabled = true;
				break;
		}
	}

	private void ShowTimer()
	{
		_timerText.gameObject.SetActive(true);
		_timerLabel.gameObject.SetActive(true);
		_timerRadial.gameObject.SetActive(true);
	}

	private void HideTimer()
	{
		_timerText.gameObject.SetActive(false);
		_timerLabel.gameObject.SetActive(false);
		_timerRadial.gameObject.SetActive(false);
	}

	private void ShowFlareRotations()
	{
		var flare1Animator = _costumeReady.transform.Find("NowFlare1").GetComponent<Animator>();
		var flare2Animator = _costumeReady.transform.Find("NowFlare2").GetComponent<Animator>();
		flare1Animator.Play("Rotate");
		flare2Animator.Play("Rotate2");
	}

	private void ShowLeftText(string text)
	{
		_leftText.gameObject.SetActive(true);
		_leftText.text = text;
	}

	private void HideLeftText()
	{
		_leftText.text = string.Empty;
		_leftText.gameObject.SetActive(false);
	}

	private void ShowRightText(string text)
	{
		_rightText.gameObject.SetActive(true);
		_rightText.text = text;
	}

	private void HideRightText()
	{
		_rightText.text = string.Empty;
		_rightText.gameObject.SetActive(false);
	}

	public void Hide()
	{
		// Slides the banner up to y 180 and deactivates it once the tween completes.
		GetComponent<RectTransform>().DOAnchorPosY(180, 0.3333f, false).SetEase(Ease.InBack).OnComplete(Deactivate);
	}

	private IEnumerator StartTransition()
	{
		_isTransitioning = true;
		var hintLeftAnim = _hintLeft.gameObject.GetComponent<Animator>();
		var hintRightAnim = _hintRight.gameObject.GetComponent<Animator>();
		// A visible fast-forward control means the timer was skipped, so the radial is boosted and
		// given a quarter second before the flip.
		if (_fastForward.activeInHierarchy)
		{
			_timerRadial.GetComponent<CostumeRadialController>().BoostTimerProgress();
			yield return new WaitForSeconds(.25f);
		}
		if (hintLeftAnim.isActiveAndEnabled)
		{
			hintLeftAnim.SetFloat("Direction", 1.0f);
			hintLeftAnim.Play("Flip", 0, 0f);
		}
	
		if (hintRightAnim.isActiveAndEnabled)
		{
			hintRightAnim.SetFloat("Direction", 1.0f);
			hintRightAnim.Play("Flip", 0, 0f);
		}

		// First waits until the left animator has entered Flip, then until one full pass has
		// played.
		while (!hintLeftAnim.GetCurrentAnimatorStateInfo(0).IsName("Flip")) { yield return 0;}
		while (hintLeftAnim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) { yield return 0; }
		
		_transitionFlare.gameObject.SetActive(true);
		_transitionFlare.Play("In");
		_flareSound.Play();
		// The content is rebuilt while the hints are turned away, and the flare and chime cover
		// the swap.
		UpdateTimerUI();
		// The control is still visible only if the rebuilt state again offered fast-forward; it is
		// hidden here and the right hint is kept shown.
		if (_fastForward.activeInHierarchy)
		{
			_fastForward.SetActive(false);
			_hintRight.gameObject.SetActive(true);
		}
		hintLeftAnim.SetFloat("Direction", -1.0f);
		hintRightAnim.SetFloat("Direction", -1.0f);
		// Direction -1 with a start time of 1 plays Flip backwards from its end, turning the hints
		// back to show the new content.
		hintLeftAnim.Play("Flip", 0, 1.0f);
		hintRightAnim.Play("Flip", 0, 1.0f);
		_isTransitioning = false;
		// Recording the new state makes StateChangedOnUpsell false again until the timer changes.
		_prevState = costumeTimer.GetState();

		while (!_transitionFlare.GetCurrentAnimatorStateInfo(0).IsName("In") && _transitionFlare.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) { yield return 0; }
	}

	/// <summary>
	/// Flips only the right hint out, rebuilds the UI once the promise resolves, then plays the
	/// flip backwards from its end to reveal the result.
	/// </summary>
	private void StartFastForwardTransition()
	{
		var hintRightAnim = _hintRight.gameObject.GetComponent<Animator>();

		hintRightAnim.SetFloat("Direction", 1.0f);
		AnimationHelper.RunAnimation(hintRightAnim, "Flip", new AnimationHelper.AnimationOptions(){normalizedStartTime = 0, layer = 0}).Then(() =>
		{
			UpdateTimerUI();
			hintRightAnim.SetFloat("Direction", -1.0f);
			AnimationHelper.RunAnimation(hintRightAnim, "Flip", new AnimationHelper.AnimationOptions(){normalizedStartTime = 1, layer = 0});

		});
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public void PeachFed()
	{
		costumeTimer.ReduceTimer();
		// The radial is boosted only while it is shown, for example not in the COSTUME_READY
		// state, where HideTimer deactivates it.
		if (_timerRadial != null && _timerRadial.activeInHierarchy)
		{
			_timerRadial.GetComponent<CostumeRadialController>().BoostTimerProgress();
		}
	}
}
