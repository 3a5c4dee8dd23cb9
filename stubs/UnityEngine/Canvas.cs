// Stand-in for the canvas side of the Unity engine: Canvas, CanvasGroup (alpha and input flags that the
// UI controls and EventSystem.CanReceive honour) and RectTransformUtility.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;

        /// <summary>Whether the groups on this object and its parents let it be hit or used.</summary>
        internal static bool Allows(GameObject go, bool needInteractable, bool needRaycasts)
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.isActiveAndEnabled && ((needInteractable && !g.interactable) || (needRaycasts && !g.blocksRaycasts))) return false;
            return true;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen point of a world point: through the camera when given, else world = screen (overlay canvas).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            var s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }
}
