// The room's own UI on its window canvas: UIControllerMap (the windows open under it) with a map button that replays
// level 1, TopPanel (crystals, lives, the life countdown), the Play and Settings buttons, the side panel with its
// navigation and the bottom panel (the mailbox and its badge are the mailbox part).
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds the room's own UI on the window canvas.
    /// </summary>
    public static class RoomUI
    {
        public static void BuildRoomPart(Transform canvas)
        {
            // The canvas itself switches between ui and uiHidden on hideUI, and it also carries
            // UIControllerMap.
            Make.Animator(canvas.gameObject, new AnimatorController().State("ui", 0.2f, "!hideUI").State("uiHidden", 0.2f, "hideUI"));
            var map = canvas.gameObject.AddComponent<UIControllerMap>();
            // The trailing 1 is the argument passed to PlayLevel, so this button always plays
            // level 1.
            Make.Button("Level1", canvas, map, "PlayLevel", 1);

            var top = Make.Obj("TopPanel", canvas, typeof(RectTransform));
            // TopPanel's visibility follows the isShow parameter.
            Make.Animator(top, new AnimatorController().State("hidden", 0.2f, "!isShow").State("shown", 0.2f, "isShow"));
            var panel = top.AddComponent<TopPanel>();
            // Public fields are set directly here, while defaultStateShow is set through Make.Set
            // by name.
            panel.LabelHealth = Make.Text("Lives", top.transform).gameObject;
            panel.infinite = Make.Image("Infinite", top.transform);
            panel.TimeHealthLabel = Make.Text("LifeTimer", top.transform).gameObject;
            // The AddLives button calls AddHealth, and its object is kept as healthPlusButton.
            panel.healthPlusButton = Make.Button("AddLives", top.transform, panel, "AddHealth").gameObject;
            panel.LabelCrystals = Make.Text("Crystals", top.transform).gameObject;
            Make.Button("AddCrystals", top.transform, panel, "AddCrystals");
            Make.Set(panel, ("defaultStateShow", true));

            // Play and Settings get their components only after the buttons exist, then each
            // button is wired to its component's Click by name.
            var play = Make.Button("PlayButton", canvas);
            var playButton = play.gameObject.AddComponent<PlayButton>();
            play.onClick.AddPersistentListener(playButton, "Click");
            playButton.levelTxt = Make.Text("Level", play.transform);
            var settings = Make.Button("SettingsButton", canvas);
            settings.onClick.AddPersistentListener(settings.gameObject.AddComponent<SettingsButton>(), "Click");

            var side = Make.Obj("SidePanel", canvas, typeof(RectTransform));
            Make.Animator(side, new AnimatorController().State("Closed", 0.2f, "!open").State("Opened", 0.2f, "open"));
            var sidePanel = side.AddComponent<SidePanel>();
            // The Events button gets an Image and a NavButton whose prefab is the events panel
            // template built below.
            var nav = Make.Button("Events", side.transform);
            nav.gameObject.AddComponent<Image>();
            var navButton = nav.gameObject.AddComponent<NavButton>();
            navButton.prefab = EventsPanel();
            var close = Make.Button("CloseEvents", side.transform, sidePanel, "Close");
            close.gameObject.AddComponent<Image>();
            Make.Button("SideSettings", side.transform, sidePanel, "OpenSettings");
            // Single-entry arrays hold one navigation button and one close button, and panelRoot
            // is the empty Panels rect.
            sidePanel.navigationButtons = new[] { navButton };
            sidePanel.closeButtons = new[] { close };
            sidePanel.panelRoot = Make.Obj("Panels", side.transform, typeof(RectTransform)).GetComponent<RectTransform>();

            var bottom = Make.Obj("BottomPanel", canvas, typeof(RectTransform));
            Make.Animator(bottom, new AnimatorController().State("hidden", 0.2f, "!show").State("shown", 0.2f, "show"));
            bottom.AddComponent<BottomPanelContent>();
        }

        /// <summary>The panel the Events button opens: a list of side panel items.</summary>
        static GameObject EventsPanel() => Host.BuildAsset(() =>
        {
            // The panel holds two side panel items, DailyBonus and Wheel, each an Image carrying a
            // SidePanelItem.
            var go = Make.Obj("EventsPanel", null, typeof(RectTransform));
            foreach (var name in new[] { "DailyBonus", "Wheel" })
                Make.Image(name, go.transform).gameObject.AddComponent<SidePanelItem>();
            return go;
        });
    }
}
