/*
 * Drives a radial fill showing how much of the current costume tier's wait has elapsed, refreshing
 * it from a CostumeTimer every fifteenth frame. BoostTimerProgress pauses that refresh and shows
 * the boosted value on the "Next" child at once. It then tweens the "Current" child up to that
 * value, and OnBoostComplete resumes polling.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;


public class CostumeRadialController : MonoBehaviour
{
    [SerializeField]
    private EvmeLor.CostumeTimer _costumeTimer;

    [SerializeField]
    public Image _currentProgress;

    private GameObject _nextProgress;

    /// <summary>
    /// Cleared during a boost so the periodic refresh doesn't overwrite the running tween.
    /// </summary>
    private bool _shouldUpdate = true;

    void Start() {
        // Replaces any serialized timer with one built from the scene's shared managers.
        _costumeTimer = new EvmeLor.CostumeTimer();
        _currentProgress = transform.Find("Current").GetComponent<Image>();
        _nextProgress = transform.Find("Next").gameObject;
    }

    void Update() {
        if (_shouldUpdate && Time.frameCount % 15 == 0) {
            UpdateProgress();
        }
    }

    private void UpdateProgress() {
        if (_currentProgress != null) {
            _currentProgress.fillAmount = CalculateProgress();
        }
    }

    private float CalculateProgress() {
        float tierTicks = _costumeTimer.CurrentTier.rewardDelay.Ticks;
        float remainingTicks = _costumeTimer.RemainingTime.Ticks;
        // Example: a 60-minute tier with 15 minutes left gives 1 - 0.25 = 0.75; the clamp covers
        // times past the award and waits longer than the tier.
        float ratioElapsed = (1 - (remainingTicks/tierTicks));
        return Mathf.Clamp(ratioElapsed, 0, 1);
    }

    void OnEnable() {
        UpdateProgress();
    }

    void OnDisable() {
        UpdateProgress();
    }

    public void BoostTimerProgress() {
        _shouldUpdate = false;
        var initialValue = CalculateProgress();

        GetComponent<Animator>().Play("Throb", 0, 0);
        _nextProgress.SetActive(true);
        // The caller has already moved the timer, so this is the boosted fill: the "Next" image
        // shows it at once and the current fill follows after half a second.
        _nextProgress.GetComponent<Image>().fillAmount = initialValue;
        _currentProgress.DOFillAmount(initialValue, 0.25f).SetDelay(0.5f).OnComplete(OnBoostComplete);
    }

    private void OnBoostComplete() {
        _shouldUpdate = true;
        _nextProgress.GetComponent<Image>().fillAmount = 0;
    }
}
