/*
 * A menu toggle for one boost type with four looks, chosen from BoostPrefs. Infinite applies while
 * the infinite timer runs. Checked requires the flag, the unlock and a count above 0. Default
 * applies when unlocked, and Inactive otherwise. Setting the state swaps backgrounds and info
 * children and also writes the activation flag, so the view and prefs stay in step. Clicks toggle
 * between Default and Checked, or open the buy menu when the count is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class MenuPlayBoost : MonoBehaviour {

    [SerializeField]
    private Boosts.BoostType boostType;

    [SerializeField]
    private GameObject backDefault;
    [SerializeField]
    private GameObject backChecked;
    [SerializeField]
    private GameObject backInactive;

    [SerializeField]
    private GameObject infoParent;
    [SerializeField]
    private GameObject infoDefault;
    [SerializeField]
    private Text infoDefaultCount;
    [SerializeField]
    private GameObject infoPlus;
    [SerializeField]
    private GameObject infoV;
    [SerializeField]
    private GameObject infoInfinite;
    [SerializeField]
    private Text infoInfiniteTimer;

    [SerializeField]
    private GameObject iconParent;

    enum State {
        Default,
        Checked,
        Inactive,
        Infinite
    }

    private BoostPrefs prefs;
    private bool active;

    void Awake() {
        var btn = gameObject.GetComponent<Button>();
        // The Button is optional. Without one, the object never reacts to clicks.
        if (btn != null) {
            btn.onClick.AddListener(OnClick);
        }
        prefs = new BoostPrefs(boostType);
        Broadcaster.Subscribe(gameObject, "ChangedCountBoost");
    }

    void OnEnable() {
        UpdateState();
    }

    /// <summary>
    /// Infinite takes precedence. With an infinite timer running and the flag on, the result is
    /// Infinite, and its setter clears the flag.
    /// </summary>
    void UpdateState() {
        State _state;
        if (prefs.isInfinite) {
            _state = State.Infinite;
        } else if (prefs.actived && prefs.unlocked && prefs.count > 0) {
            _state = State.Checked;
        } else {
            _state = prefs.unlocked ? State.Default: State.Inactive;
        }
        state = _state;
    }

    State _state;
    State state {
        get { return _state; }
        // Each assignment also writes prefs.actived. Checked is the only state that sets it true.
        set {
            _state = value;
            switch (value) {
                case State.Default:
                    iconParent.SetActive(true);
                    infoParent.SetActive(true);

                    backDefault.SetActive(true);
                    backChecked.SetActive(false);
                    backInactive.SetActive(false);
                    // Shows the count when there is stock, and the plus badge when there is none.
                    if (prefs.count > 0) {
                        infoDefault.SetActive(true);
                        infoPlus.SetActive(false);
                        infoDefaultCount.text = prefs.count.ToString();
                    } else {
                        infoDefault.SetActive(false);
                        infoPlus.SetActive(true);
                    }
                    infoV.SetActive(false);
                    infoInfinite.SetActive(false);
                    prefs.actived = false;
                    break;
                case State.Checked:
                    iconParent.SetActive(true);
                    infoParent.SetActive(true);

                    backDefault.SetActive(false);
                    backChecked.SetActive(true);
                    backInactive.SetActive(false);
                    infoDefault.SetActive(false);
                    infoPlus.SetActive(false);
                    infoV.SetActive(true);
                    infoInfinite.SetActive(false);
                    prefs.actived = true;
                    break;
                case State.Inactive:
                    iconParent.SetActive(false);
                    infoParent.SetActive(false);

                    backDefault.SetActive(false);
                    backChecked.SetActive(false);
                    backInactive.SetActive(true);
                    infoDefault.SetActive(false);
                    infoPlus.SetActive(false);
                    infoV.SetActive(false);
                    infoInfinite.SetActive(false);
                    prefs.actived = false;
                    break;
                case State.Infinite:
                    iconParent.SetActive(true);
                    infoParent.SetActive(true);

                    backDefault.SetActive(false);
                    backChecked.SetActive(true);
                    backInactive.SetActive(false);
                    infoDefault.SetActive(false);
                    infoPlus.SetActive(false);
                    infoV.SetActive(false);
                    infoInfinite.SetActive(true);
                    prefs.actived = false;
                    // Assigning Infinite starts a countdown. The countdown recomputes the state
                    // once the timer expires.
                    StartCoroutine(TimerUpdate());
                    break;
            }
        }
    }

    void ChangedCountBoost() {
        // Re-applies the current state to refresh counts and visuals. It does not re-decide the
        // state through UpdateState.
        state = state;
    }

    void OnClick() {
        // Clicks in the Inactive or Infinite state do nothing.
        switch (state) {
            case State.Default:
                if(prefs.count>0) {
                    state = State.Checked;
                } else {
                    var buyMenu = UIManager.UI<BuyBoost>();
                    buyMenu.Show(boostType, false);
                }
                break;
            case State.Checked:
                state = State.Default;
                break;
        }
    }

    IEnumerator TimerUpdate() {
        while (prefs.isInfinite) {
            // Remaining time is the stored expiry minus the local clock.
            TimeSpan time = prefs.infinite - System.DateTime.Now;
            // Hours are shown from one hour up: 1h 05m 03s displays as 1:05:03, 5m 03s as 05:03.
            infoInfiniteTimer.text = time.TotalHours >= 1
                ? string.Format("{0}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds)
                : string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
            yield return null;
        }
        // Once the timer expires, the state is recomputed from prefs.
        UpdateState();
    }
}
