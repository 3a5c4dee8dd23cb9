/*
 * Modal "waiting" window. It closes itself once a given yield instruction completes and reports
 * true, or reports false when the player cancels. The cancel button appears at once when
 * cancelDelay is 0 or less, or otherwise after that many real-time seconds.
 */
using System;
using System.Collections;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

public class Waiting : ShadeWindow {
  [SerializeField]
  private GameObject cancel;

  [SerializeField]
  private Text title;

  CustomYieldInstruction waitFor;
  Action<bool> callback;

  public void Show(string title, float cancelDelay, CustomYieldInstruction waitFor, Action<bool> callback = null) {
    this.title.text = LEManager.GetLocString(title);
    this.waitFor = waitFor;
    this.callback = callback;
    cancel.gameObject.SetActive(cancelDelay <= 0);
    base.Show();
    if (cancelDelay > 0) {
      StartCoroutine(ShowButton(cancelDelay));
    }
  }

  IEnumerator ShowButton(float delay) {
    // Real-time wait, so a zero timeScale does not delay the button.
    yield return new WaitForSecondsRealtime(delay);
    cancel.gameObject.SetActive(true);
  }

  protected override IEnumerator Showing() {
    yield return base.Showing();
    // Waiting starts only after the show animation, and then the callback gets true.
    yield return waitFor;
    callback?.Invoke(true);
    Close();
  }

  public void Cancel() {
    callback?.Invoke(false);
    // Stopping coroutines keeps Showing from also invoking the callback with true after a cancel.
    StopAllCoroutines();
    Close();
  }

  public override void Back() {
    // Back does nothing until the cancel button is visible.
    if (cancel.gameObject.activeSelf) {
      Cancel();
    }
  }
}
