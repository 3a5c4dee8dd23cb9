/*
 * Marks a rectangle that DynamicMaskTexture cuts out of its dark overlay. Start turns the image
 * into a plain quad, invisible at runtime and faint white in the editor, and a blue gizmo outlines
 * its world corners.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DynamicMaskHole : MonoBehaviour
{
    void Awake()
    {
        enabled = true;
    }

    void Start()
    {
        var img = GetComponent<UnityEngine.UI.Image>();
        // At 0.3 alpha the hole stays visible for layout in edit mode. In play mode it is fully
        // transparent, so only the mask shows the hole.
        img.color = new Color(1, 1, 1, Application.isPlaying ? 0f : 0.3f);
        img.sprite = null;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;

        var corners = new Vector3[4];
        GetComponent<RectTransform>().GetWorldCorners(corners);
        Gizmos.DrawLine(corners[0], corners[1]);
        Gizmos.DrawLine(corners[1], corners[2]);
        Gizmos.DrawLine(corners[2], corners[3]);
        Gizmos.DrawLine(corners[3], corners[0]);
    }
}
