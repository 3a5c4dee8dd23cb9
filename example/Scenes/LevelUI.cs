// The level's menu button: it opens the pause menu (MainMenu) through the window canvas's UIControllerLevel.
using UnityEngine;

namespace Example
{
    public static class LevelUI
    {
        public static void BuildLevelPart(Transform canvas)
        {
            Make.Button("MenuButton", canvas, canvas.GetComponent<UIControllerLevel>(), "OpenMainMenu");
        }
    }
}
