/*
 * Shows the unread message count on a badge and keeps the whole badge hidden until a count above
 * zero arrives. It refreshes when a message is deleted.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MessageCount : MonoBehaviour {
	private Text txt;

	// Use this for initialization
	void Awake () {
		txt = GetComponent<Text>();
		UpdateLabel();
		Broadcaster.Subscribe(gameObject, "MessageDeleted");
		// Hides every graphic under the parent, including this label, until the first count
		// arrives.
		foreach(var g in transform.parent.GetComponentsInChildren<Graphic>()) {
			g.enabled = false;
		}
	}

	private void UpdateLabel() {
		// Stops any earlier request so only the latest count updates the label.
		StopAllCoroutines();
		StartCoroutine(LabelUpdating());
	}

	private IEnumerator LabelUpdating () {
		yield return MessageService.GetCount(cnt => {
			// Counts above 99 show as "99+"; zero hides the badge.
			txt.text = cnt > 99 ? "99+" : string.Empty + cnt;
			foreach(var g in transform.parent.GetComponentsInChildren<Graphic>()) {
				g.enabled = cnt > 0;
			}
		});
	}

	void MessageDeleted() {
		UpdateLabel();
	}
}
