/*
 * In Awake, applies the set sorting layer and order to every Renderer on this GameObject, not on
 * its children.
 */
using UnityEngine;

public class Ordering : MonoBehaviour
{
    public int sortingOrder;
    public string sortingLayerName;

    // Use this for initialization
    void Awake ()
	{
		Renderer[] renderers = GetComponents<Renderer>();
		foreach (Renderer renderer in renderers) {
			renderer.sortingLayerName = sortingLayerName;
			renderer.sortingOrder = sortingOrder;
		}
	}
}
