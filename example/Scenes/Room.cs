// The room scene: the furniture and cats, the room's panels and its windows.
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
        }
    }
}
