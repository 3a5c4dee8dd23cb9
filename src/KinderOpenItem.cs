/*
 * A KinderItem that collects with an opening animation. When it has a next prefab, it swaps its
 * sprite for two halves and spawns next into its cell. It then moves the halves apart, skipped in
 * bot mode, and closes them during the collecting animation. Without next, it collects normally.
 */
using System.Collections;
using UnityEngine;

public class KinderOpenItem : KinderItem {
	[SerializeField] private SpriteRenderer left;
	[SerializeField] private SpriteRenderer right;

	private SpriteRenderer sprite;

	protected override void Awake() {
		base.Awake();
		sprite = GetComponent<SpriteRenderer>();
	}

	protected override IEnumerator Collecting() {
		PlaySound(collectedSound);
		if (next) {
			// Only the halves are shown while opening; Reused restores the whole sprite.
			sprite.enabled = false;
			left.enabled = true;
			right.enabled = true;
			var i = 0f;
			var c = cell;
			cell = null;
			var item = itemFactory.Create(next);
			// The new item keeps its own position when this item had no cell.
			if (c != null) item.transform.position = c.transform.position;
			item.cell = c;
			// i grows by 3 × deltaTime, so the loop lasts about a third of a second, moving each
			// half 0.05 units per frame.
			while (i < 1f && !botMode) {
				i += Time.deltaTime * 3f;
				left.transform.localPosition -= new Vector3(0.05f, 0.05f);
				right.transform.localPosition += new Vector3(0.05f, 0.05f);
				yield return null;
			}
			// Closing runs alongside the collecting animation, not before it.
			StartCoroutine(Close());
			yield return CollectingAnimation();
			// Ends with a silent collect, because the base Collecting sequence is not used on this
			// path.
			base.SilentCollect();
		} else {
			yield return base.Collecting();
		}
	}

	private IEnumerator Close() {
		var i = 0f;
		var leftPos = left.transform.localPosition;
		var rightPos = right.transform.localPosition;
		while (i < 1f) {
			i += Time.deltaTime * 3f;
			left.transform.localPosition = Vector3.Lerp(leftPos, Vector3.zero, i);
			right.transform.localPosition = Vector3.Lerp(rightPos, Vector3.zero, i);
			yield return null;
		}
	}

	public override void Reused() {
		base.Reused();
		sprite.enabled = true;
		left.enabled = false;
		right.enabled = false;
		left.transform.localPosition = Vector3.zero;
		right.transform.localPosition = Vector3.zero;
	}
}
