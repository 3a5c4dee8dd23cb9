/*
 * Each frame, turns container on only while this RectTransform's world-space box overlaps that of
 * the nearest parent ScrollRect, hiding entries scrolled out of view. Both rects are looked up
 * lazily and retried each frame until found.
 */
using UnityEngine;

public class ScrollHideGroup : MonoBehaviour
{

	RectTransform rect;
	RectTransform frame;
	public GameObject container;

	Vector3[] rectCorners = new Vector3[4];
	Vector3[] frameCorners = new Vector3[4];

	Bounds rectBounds = new Bounds();
	Bounds frameBounds = new Bounds();



    void Update()
    {
		if(rect == null) {
			rect = GetComponent<RectTransform>();
		}
		if(frame == null) {
			UnityEngine.UI.ScrollRect scroll = GetComponentInParent<UnityEngine.UI.ScrollRect>();
			frame = scroll == null ? null : scroll.GetComponent<RectTransform>();
		}

		if(rect == null || frame == null) {
			return;
		}

		rect.GetWorldCorners(rectCorners);
		frame.GetWorldCorners(frameCorners);

		// Corners 0 and 2 are opposite corners (bottom-left and top-right), so their midpoint is
		// the center and their difference is the size.
		rectBounds.center = (rectCorners[0] + rectCorners[2])/2;
		rectBounds.size = rectCorners[2] - rectCorners[0];

		frameBounds.center = (frameCorners[0] + frameCorners[2])/2;
		frameBounds.size = frameCorners[2] - frameCorners[0];

		container.SetActive(frameBounds.Intersects(rectBounds));
    }
}
