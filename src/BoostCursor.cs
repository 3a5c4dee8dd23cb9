/*
 * Turns this arrow by its local position against a third of the parent collider's width: 90
 * degrees past that band on the left, 180 below it, 0 otherwise. It is re-aimed on enable and on
 * each SelectItem broadcast.
 */
using UnityEngine;

public class BoostCursor : MonoBehaviour {
    float parrentSize;

    void Awake() {
        Broadcaster.Subscribe(gameObject, "SelectItem");
    }

    void Start() {
        BoxCollider2D parrentCollider = this.transform.parent.GetComponent<BoxCollider2D>();
        parrentSize = parrentCollider.size.x / 3;
    }

    void OnEnable() {
        SetPositionArrow();
    }

    void SelectItem() {
        SetPositionArrow();
    }

    void SetPositionArrow() {
        if(this.transform.localPosition.x < -parrentSize) {
            this.transform.localEulerAngles = new Vector3(0, 0, 90);
        }
        else if(this.transform.localPosition.y < -parrentSize) {
            this.transform.localEulerAngles = new Vector3(0, 0, 180);
        }
        else {
            this.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
    }
}
