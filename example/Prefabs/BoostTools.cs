// The boosts' part: in the level, the parrot, ball and cat-paw controllers beside the board's MoveController, the
// bar of tool buttons (BoostSlot) and the confirm panel (ConfirmBoost); the parrot, ball and paw prefabs they play;
// the BuyBoost window; in MenuPlay, the start boosters' toggles (MenuPlayBoost) and their info window.
using System.Linq;
using Boosts;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class BoostTools
    {
        static readonly BoostType[] StartBoosters =
            { BoostType.PLUS5, BoostType.BOMB, BoostType.BALL3, BoostType.BOMB_FLAPPER, BoostType.COLOR, BoostType.KITE2 };

        public static void RegisterAssets()
        {
            // The parrot flies across from the right of the tapped cell, past the board's left edge.
            Make.Prefab("level/boosts/parrot", () =>
            {
                var go = Make.Obj("Parrots");
                Make.Obj("Parrot", go.transform, typeof(SpriteRenderer), typeof(TrailRenderer));
                Make.Animator(go, new AnimatorController().State("fly", 2f).Moves("Parrot", new Vector3(12, 0, 0), new Vector3(-16, 0, 0)));
                go.AddComponent<Parrot>();
                return go;
            });
            // The ball rolls along its row from the board's left to past its right edge.
            Make.Prefab("level/boosts/ball", () =>
            {
                var go = Make.Obj("Ball");
                var root = Make.Obj("root", go.transform);
                var ball = Make.Obj("ball", root.transform);
                foreach (var colour in new[] { "red", "green", "blue" }) Make.Obj(colour, ball.transform, typeof(SpriteRenderer));
                Make.Obj("trail", root.transform, typeof(ParticleSystem));
                Make.Animator(root, new AnimatorController().State("idle", 0.1f).State("hor", 1.2f, "hor").Moves("", new Vector3(-6, 0, 0), new Vector3(8, 0, 0)));
                go.AddComponent<BallBehavior>();
                return go;
            });
            Make.Prefab("level/boosts/paw", () =>
            {
                var go = Make.Obj("Paw", null, typeof(SpriteRenderer));
                Make.Animator(go, new AnimatorController().State("strike", 0.6f));
                return go;
            });
            Make.Prefab("windows/BuyBoost", () =>
            {
                var go = Make.Obj("BuyBoost", null, typeof(RectTransform));
                go.SetActive(false);
                Make.Animator(go, Make.WindowAnimator());
                var w = go.AddComponent<BuyBoost>();
                var buy = Make.Button("Buy", go.transform, w, "Buy");
                Make.Button("Close", go.transform, w, "Close");
                Make.Set(w, ("icon", Make.Image("Icon", go.transform)), ("caption", Make.Text("Title", go.transform)),
                    ("description", Make.Text("Description", go.transform)), ("amount", Make.Text("Amount", go.transform)),
                    ("price", Make.Text("Price", buy.transform)));
                return go;
            });
        }

        /// <summary>The level: the tools as direct children of GridState (active, so they wake up before the
        /// MoveController switches them off), the ball's processor, the tool bar and the confirm panel.</summary>
        public static void BuildLevelPart(Transform canvas)
        {
            var grid = canvas.gameObject.scene.GetRootGameObjects().First(g => g.GetComponent<GridState>() != null).transform;
            Make.Add<BallProcessor>("BallProcessor", null, ("ballPrefab", Resources.Load<GameObject>("level/boosts/ball")));
            var bar = Make.Obj("BoostBar", canvas, typeof(RectTransform)).transform;
            Slot(bar, BoostType.BIRD, Tool<BirdController>(grid, ("parrotPrefab", Resources.Load<GameObject>("level/boosts/parrot"))));
            Slot(bar, BoostType.BALL, Tool<BallController>(grid));
            Slot(bar, BoostType.CAT_PAW, Tool<PawController>(grid, ("pawPrefab", Resources.Load<GameObject>("level/boosts/paw"))));

            var go = Make.Obj("ConfirmBoost", canvas, typeof(RectTransform));
            Make.Animator(go, new AnimatorController().State("Hidden", 0.1f, "!show").State("Shown", 0.3f, "show").Shows("BoostPanel"));
            var confirm = go.AddComponent<ConfirmBoost>();
            var panel = Make.Obj("BoostPanel", go.transform, typeof(RectTransform));
            panel.tag = "window";
            panel.SetActive(false);
            var ok = Make.Button("Ok", panel.transform, confirm, "Ok");
            ok.gameObject.AddComponent<CanvasGroup>();
            Make.Set(confirm, ("boostImage", Make.Image("Icon", panel.transform)), ("text", Make.Text("Text", panel.transform)),
                ("ok", ok), ("cancel", Make.Button("Cancel", panel.transform, confirm, "Cancel")));
        }

        static T Tool<T>(Transform grid, params (string, object)[] fields) where T : BoostController
        {
            var tool = Make.Add<T>(typeof(T).Name, grid, fields);
            tool.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(9, 10);
            Make.Obj("cursor", tool.transform, typeof(SpriteRenderer), typeof(BoostCursor));
            return tool;
        }

        /// <summary>A slot of the bar and the button it makes for its boost once unlocked: icon, count, the "+" shown
        /// when none is left and the cover over an empty one.</summary>
        static void Slot(Transform bar, BoostType type, GridController controller)
        {
            var button = Host.BuildAsset(() =>
            {
                var b = Make.Button(type.ToString(), null);
                Make.Text("plus", b.transform, "+");
                Make.Image("blind", b.transform);
                Make.Set(b.gameObject.AddComponent<ControllerButton>(), ("_type", type), ("icon", Make.Image("icon", b.transform)),
                    ("countTextGameObject", Make.Text("count", b.transform).gameObject));
                return b.gameObject;
            });
            Make.Add<BoostSlot>(type.ToString(), bar, ("type", type), ("prefab", button), ("controller", controller));
        }

        /// <summary>MenuPlay's start boosters: a toggle each (its looks: back, checked back, locked; its count, "+"
        /// when none is left, the tick when chosen, the timer when unlimited) and the Info button opening the list of
        /// them (BoosterInfoWindow, inside MenuPlay).</summary>
        public static void MenuPlayPart(Transform menu)
        {
            var boosts = Make.Obj("Boosts", menu, typeof(RectTransform)).transform;
            foreach (var type in StartBoosters)
            {
                var b = Make.Button(type.ToString(), boosts).transform;
                var info = Make.Obj("info", b, typeof(RectTransform)).transform;
                Make.Set(b.gameObject.AddComponent<MenuPlayBoost>(), ("boostType", type), ("iconParent", Make.Image("icon", b).gameObject),
                    ("backDefault", Make.Image("back", b).gameObject), ("backChecked", Make.Image("backChecked", b).gameObject),
                    ("backInactive", Make.Text("locked", b, "Locked").gameObject), ("infoParent", info.gameObject),
                    ("infoDefault", Make.Obj("count", info, typeof(RectTransform))), ("infoPlus", Make.Text("plus", info, "+").gameObject),
                    ("infoV", Make.Text("chosen", info, "✓").gameObject), ("infoInfinite", Make.Obj("infinite", info, typeof(RectTransform))));
                Make.Set(b.GetComponent<MenuPlayBoost>(), ("infoDefaultCount", Make.Text("Text", info.Find("count"))),
                    ("infoInfiniteTimer", Make.Text("Timer", info.Find("infinite"))));
            }

            var go = Make.Obj("BoosterInfoWindow", menu, typeof(RectTransform));
            go.SetActive(false);
            Make.Animator(go, Make.WindowAnimator());
            var window = go.AddComponent<BoosterInfoWindow>();
            window.body = Make.Obj("Body", go.transform, typeof(RectTransform)).AddComponent<VerticalLayoutGroup>();
            for (int i = 0; i < StartBoosters.Length; i++)
            {
                if (i > 0) Make.Image("Separator" + i, window.body.transform);
                var item = Make.Add<BoosterInfoItem>("Item" + i, window.body.transform);
                Make.Set(item, ("ico", Make.Image("Icon", item.transform)), ("title", Make.Text("Title", item.transform)),
                    ("description", Make.Text("Description", item.transform)));
            }
            Make.Button("CloseInfo", go.transform, window, "Close");
            Make.Button("Info", boosts, window, "Show");
        }
    }
}
