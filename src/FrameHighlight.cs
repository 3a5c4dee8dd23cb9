/*
 * Keeps a per-page cache of the sprite renderers that form the grid frame, and offers two calls
 * that each restart a coroutine on this component.
 */
using UnityEngine;
using System.Linq;

#pragma warning disable 0649
public class FrameHighLight : MonoBehaviour {

	public Color actColor = new Color(0.8f, 0.8f, 0.8f, 1f);
	public Color idleColor = Color.white;

	private GridStatePage lastPage;
	private SpriteRenderer[] renderers;
	public void BlockField() {
		// Stopping every coroutine first means a blocking and an unblocking coroutine never
		// overlap, so the last call wins.
		StopAllCoroutines();
		StartCoroutine(FieldBlocking());
	}

	public void UnBlockField() {
		StopAllCoroutines();
		StartCoroutine(FieldUnBlocking());
	}

	System.Collections.IEnumerator FieldBlocking() {
		yield break;
	}
	System.Collections.IEnumerator FieldUnBlocking() {
		yield break;
	}

	/// <summary>
	/// The cache is keyed only by the page reference. While GridState.curPage is the same object,
	/// the stored array is returned. A page change rebuilds it from the renderers under that page's
	/// children named EmptyCell, plus one cached SpriteRenderer lookup per element of the page.
	/// </summary>
	private SpriteRenderer[] angles {
		get {
			var state = GlobalCacheFinder.FindObjectOfType<GridState>();
			if (state.curPage == lastPage) {
				return renderers;
			} 
			lastPage = state.curPage;
			renderers = ((Component)lastPage).transform.OfType<Transform>()
				.Where(i => i.name.StartsWith("EmptyCell"))
				.SelectMany(i => i.GetComponentsInChildren<SpriteRenderer>())
				.Concat(lastPage.Select(GlobalCacheFinder.GetComponentCached<SpriteRenderer>))
				.ToArray();
			return renderers;
		}
	}
}
