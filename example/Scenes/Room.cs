// The room scene: the furniture and cats, the room's panels and its windows. Each area adds its part under the
// window canvas (see Parts).
using UnityEngine;

namespace Example
{
    public static class RoomScene
    {
        public static void Build()
        {
            var camera = Make.Obj("Main Camera", null, typeof(Camera));
            camera.tag = "MainCamera";
            Make.Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
            var canvas = Make.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas));
            Parts.Build("Room", canvas.transform);
        }
    }
}
