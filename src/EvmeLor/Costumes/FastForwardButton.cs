/*
 * Wires a button to the costume fast-forward. Each click disables the button and plays the
 * "ClickOn" animation. Once the animation's promise resolves, it calls FastForward and then
 * re-enables the button.
 */
using UnityEngine;
using RSG;
using EvmeLor.UI.Animation;
using EvmeLor;

namespace EvmeLor.Costumes {
  public class FastForwardButton : MonoBehaviour {
    private CostumeTimer _costumeTimer;
    private GameObject _camera;
    private PromiseTimer _promiseTimer;
    private Animator _animator;

    // Use this for initialization
    void Start() {
      _costumeTimer = new CostumeTimer();
      _promiseTimer = new PromiseTimer();
      _animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update() {
      // The animation promise can only resolve as this timer is advanced each frame.
      _promiseTimer.Update(Time.deltaTime);
    }

    void OnEnable() {
      RegisterListener();
    }

    void OnDisable() {
      UnregisterListener();
    }

    private void RegisterListener() {
      GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnClicked);
    }

    private void UnregisterListener() {
      // Removes every runtime listener on the button, not only OnClicked.
      GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
    }

    private void OnClicked() {
      var button = GetComponent<UnityEngine.UI.Button>();
      // Stays disabled until the promise chain finishes, so repeated clicks can't start several
      // fast-forwards.
      button.enabled = false;
      _animator.Play("ClickOn", -1, 0f);

      var animationOptions = new AnimationHelper.AnimationOptions {
        timer = _promiseTimer
      };

      AnimationHelper.RunAnimation(_animator, "ClickOn", animationOptions).Then(() => {
        DoFastForward();
      }).Then(() => {
        button.enabled = true;
      });

      Debug.Log("OnClicked");
    }

    private void DoFastForward() {
      _costumeTimer.FastForward();
    }
  }
}
