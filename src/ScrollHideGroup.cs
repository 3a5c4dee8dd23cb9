using UnityEngine;

public class ScrollHideGroup : MonoBehaviour
{

	RectTransform rect;
	RectTransform frame;
	public GameObject container;

	Vector3[] rectAngles = new Vector3[4];
	Vector3[] frameAngles = new Vector3[4];

	Bounds rectBounds = new Bounds();
	Bounds frameBounds = new Bounds();



    /// <summary>
    /// Shows the container only while this rect's world bounds overlap the enclosing ScrollRect, so
    /// off-screen rows stay inactive.
    /// </summary>
    void Update()
    {
		if(rect == null) {
			rect = GetComponent<RectTransform>();
		}
		// Looked up lazily each frame until found, since the item may be parented into a scroll
		// view after Awake.
		if(frame == null) {
			UnityEngine.UI.ScrollRect scroll = GetComponentInParent<UnityEngine.UI.ScrollRect>();
			frame = scroll == null ? null : scroll.GetComponent<RectTransform>();
		}

		if(rect == null || frame == null) {
			return;
		}

		rect.GetWorldCorners(rectAngles);
		frame.GetWorldCorners(frameAngles);

		// Corners 0 and 2 are bottom-left and top-right, giving centre and size of the box.
		rectBounds.center = (rectAngles[0] + rectAngles[2])/2;
		rectBounds.size = rectAngles[2] - rectAngles[0];

		frameBounds.center = (frameAngles[0] + frameAngles[2])/2;
		frameBounds.size = frameAngles[2] - frameAngles[0];

		container.SetActive(frameBounds.Intersects(rectBounds));
    }
}
