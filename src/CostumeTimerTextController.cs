/*
 * Shows the costume timer's remaining-time text in a TextMeshPro label, rebuilt every frame.
 */
using UnityEngine;
using TMPro;


public class CostumeTimerTextController : MonoBehaviour {

  [SerializeField]
  private EvmeLor.CostumeTimer _costumeTimer;

  private TextMeshProUGUI _text;

  void Start() {
    _costumeTimer = new EvmeLor.CostumeTimer();
    _text = GetComponent<TextMeshProUGUI>();
  }

  void Update() {
    _text.text = _costumeTimer.TimerText();
  }
}
