// The level scene: the board, its factories and rules, the goals and turns, and the level's UI. Each area adds its
// part under the window canvas (see Parts).
using UnityEngine;

namespace Example
{
    public static class LevelScene
    {
        public static void Build()
        {
            var camera = Make.Obj("Main Camera", null, typeof(Camera));
            camera.tag = "MainCamera";
            // The board is 9 cells wide; the view is 16 units high and 9 wide.
            camera.GetComponent<Camera>().orthographicSize = 8;
            Make.Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
            Board();
            var canvas = Make.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(UIControllerLevel));
            BaseUI();
            Make.Image("DisabledUI", canvas.transform).gameObject.AddComponent<DisabledUI>();
            Victory(canvas.transform);
            Parts.Build("Level", canvas.transform);
        }

        /// <summary>The board: state, loop and rules on one object, its input controllers as children, the pointer
        /// area over it, the factories, the level manager and the cat beside it.</summary>
        static void Board()
        {
            var grid = Make.Obj("GridState", null, typeof(GridState), typeof(GridLoop), typeof(HeroMode), typeof(Shuffle),
                typeof(CombinationAnalyzer), typeof(HiddenSystem), typeof(Advisor));
            Make.Set(grid.GetComponent<HeroMode>(), ("coinPrefab", Resources.Load<GameObject>("level/coin")));
            var move = Make.Add<MoveController>("MoveController", grid.transform);
            Make.Obj("selection", move.transform).AddComponent<SpriteRenderer>();
            Make.Add<BoxCollider2D>("GridEvents", null, ("size", new Vector2(9, 10))).gameObject.AddComponent<GridEvents>();

            var factories = Make.Obj("Factories");
            Make.Set(factories.AddComponent<CellFactory>(), ("prefabCell", Resources.Load<GameObject>("level/cell")),
                ("prefabEmptyCell", Resources.Load<GameObject>("level/emptyCell")));
            factories.AddComponent<ItemFactory>().spawn = new LevelDescriptor.SpawnDescriptor[0];
            factories.AddComponent<ItemCoverFactory>().prefabs = Obstacles.Covers();
            Make.Obj("LevelManager", null, typeof(LevelManager), typeof(FrameHighLight));
            var cat = Make.Obj("Character");
            Make.Set(cat.AddComponent<CharacterInLevel>(), ("pillow", Make.Obj("pillow", cat.transform)));
        }

        /// <summary>The level's panel (a root named BaseUI, whose animator the level drives): turns, goal counters
        /// with their icons, the coins of the level's end.</summary>
        static void BaseUI()
        {
            var ui = Make.Obj("BaseUI", null, typeof(RectTransform), typeof(Canvas), typeof(BaseUIInit));
            Make.Animator(ui, new AnimatorController().State("hidden", 0.1f).State("shown", 0.5f, "show"));
            var turns = Make.Add<TurnCounter>("Turns", ui.transform);
            Make.Set(turns, ("turnsText", Make.Text("Count", turns.transform)));
            var goals = Make.Add<Collector>("Goals", ui.transform);
            for (int i = 0; i < 4; i++)
            {
                var goal = Make.Add<CollectorItem>("Goal" + i, goals.transform);
                Make.Set(goal, ("img", Make.Image("img", goal.transform)), ("shadow", Make.Image("shadow", goal.transform)),
                    ("txt", Make.Text("count", goal.transform)));
            }
            var coins = Make.Add<CoinCollector>("Coins", ui.transform);
            Make.Set(coins, ("txt", Make.Text("Count", coins.transform)));
        }

        /// <summary>The win screen: hidden until the level is won, it blocks taps while it comes in; a tap on it
        /// leaves for the room.</summary>
        static void Victory(Transform canvas)
        {
            var go = Make.Obj("VictoryUI", canvas, typeof(RectTransform));
            go.AddComponent<NonDrawingGraphic>().enabled = false;
            Make.Animator(go, new AnimatorController().State("Hidden", 0.1f)
                .State("Show", 0.5f, "show").Then("Victory").Shows("Panel").State("Victory", 0.1f).Shows("Panel"));
            var victory = go.AddComponent<VictoryUI>();
            var panel = Make.Obj("Panel", go.transform, typeof(RectTransform));
            panel.tag = "window";
            panel.SetActive(false);
            Make.Text("Title", panel.transform, "Level complete!");
            Make.Set(victory, ("coinCount", Make.Text("Coins", panel.transform)));
            Make.Button("Tap", panel.transform, victory, "Tapped");
        }
    }
}
