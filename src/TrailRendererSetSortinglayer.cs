/*
 * On Awake, copies the configured sorting layer name and order onto this object's TrailRenderer.
 */
using UnityEngine;

public class TrailRendererSetSortinglayer : MonoBehaviour {
    [SerializeField]
    string sortingLayerName;
    [SerializeField]
    int sortingOrder;

    void Awake() {
        var t = GetComponent<TrailRenderer>();
        t.sortingLayerName = sortingLayerName;
        t.sortingOrder = sortingOrder;
    }
}
