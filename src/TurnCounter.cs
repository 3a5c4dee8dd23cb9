/*
 * Shows the remaining turn count in a Text. The count is refreshed on each change and again when
 * "LevelStarted" is broadcast.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class TurnCounter : MonoBehaviour {

  public Vector3 turnsTextPosition {
    get { return turnsText.transform.position; }
  }

  public int turns {
    get { return _turns; }
    set {
      // The text is touched only when the value changes and a Text is assigned.
      if (_turns != value) {
        _turns = value;
        if (turnsText != null) {
          turnsText.text = _turns.ToString();
        }
      }
    }
  }

  [SerializeField]
  private Text turnsText = null;

  [SerializeField]
  private int _turns = 0;

  void Awake() {
    Broadcaster.Subscribe(gameObject, nameof(LevelStarted));
  }

  public void LevelStarted() {
    // Forces a refresh, because a serialized starting value never passes through the setter.
    turnsText.text = turns.ToString();
  }
}
