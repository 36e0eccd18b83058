/*
 * Unity view for tip clouds. Awake creates its controller and looks up the body text and the
 * transition components. Refresh has the controller fill and expand the cloud, and Hide starts the
 * shrink and returns a promise that settles when the object is disabled.
 */
using TMPro;
using RSG;
using UnityEngine;

public class TipCloud : MonoBehaviour, ITipView
{
    private TipsController _tipsController;

    private TextMeshProUGUI _tipTitleHint;
    private TextMeshProUGUI _tipTitleGoal;

    private TextMeshProUGUI _tipText;

    private ShrinkOut _shrink;
    private ExpandIn _expandIn;

    private Promise _hidePromise;

    private void Awake()
    {
        // Initialization
        _tipsController = new TipsController(this);

        // Components
        _tipText = transform.Find("Text/Body").GetComponent<TextMeshProUGUI>();

        _shrink = GetComponent<ShrinkOut>();
        _expandIn = GetComponent<ExpandIn>();
	}
    
    private void Start()
    {
        _tipsController.OnStart();
    }

    public void Refresh()
    {
        _tipsController.OnRefresh();
    }

    public IPromise Hide()
    {
        // Each call replaces the stored promise, so an earlier pending one is no longer resolved
        // by OnDisable.
        _hidePromise = new Promise();
        _tipsController.Hide();
        return _hidePromise;
    }

    public void TransitionOut()
    {
        _shrink.Run();
    }

    public void TransitionIn()
    {
        _expandIn.Run();
    }

    public void SetTipTitle(Tip tip)
    {
    }

    public void SetTipText(Tip tip)
    {
        _tipText.text = tip.BodyText;
    }

    private void OnDisable()
    {
        // Resolve is called only while pending, and the reference is then cleared for the next
        // Hide.
        if (_hidePromise != null && _hidePromise.CurState == PromiseState.Pending)
        {
            _hidePromise.Resolve();
        }
        _hidePromise = null;
    }
}
