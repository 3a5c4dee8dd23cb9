// The level scene: the board, its factories and rules, the goals and turns, and the level's UI.
using UnityEngine;

namespace Example
{
    public static class LevelScene
    {
        public static void Build()
        {
            var camera = Make.Obj("Main Camera", null, typeof(Camera));
            camera.tag = "MainCamera";
            Make.Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
        }
    }
}
