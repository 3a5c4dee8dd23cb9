// Boosts: the parrot, ball and cat paw aimed and used on the board, start boosters chosen in MenuPlay, BuyBoost,
// the hint; the rules of unlock levels, infinite boosts and charge counting.
using System;
using System.Linq;
using Boosts;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Boards;
using Pointer = UnityEngine.EventSystems.Pointer;

namespace Tests
{
    /// <summary>
    /// Each test starts from Harness.Fresh, either through Launch or directly, and drives the game
    /// frame by frame with Harness.RunUntil, so every assertion follows a wait for the state it
    /// checks.
    /// </summary>
    public class BoostTests
    {
        /// <summary>
        /// Use reads this sum before and after a boost, so the difference is what the boost and any
        /// falls after it collected.
        /// </summary>
        static int Collected => Goals.children.Where(c => c.isActiveAndEnabled).Sum(c => (int)c.collected);
        /// <summary>
        /// The tests aim only at pieces that some active goal wants, so anything they remove shows
        /// up in Collected.
        /// </summary>
        static bool IsGoal(AbstractItem i) => i != null && Goals.children.Any(c => c.isActiveAndEnabled && c.item == i.type);

        /// <summary>A player offline (the saved prefs stay as set) in the room, the prefs granted as the game does.</summary>
        static void Launch(uint lastLevel, Action prefs = null)
        {
            Harness.Fresh();
            WWW.ServerOverride = "http://127.0.0.1:9";
            UserPrefs.lastLevel = lastLevel;
            UserPrefs.lastMainGiftLvl = (int)lastLevel;
            // The grants run after the level fields are set and before Setup, so the unlock rules
            // already see lastLevel; ToolsUnlockAfterTheirLevelWithAFreeCharge relies on this when
            // its BALL charges read as none at level 3.
            prefs?.Invoke();
            Example.Game.Setup();
            // The check on sceneCount waits until the room is the only scene loaded, and not
            // merely the active one.
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "room" && SceneManager.sceneCount == 1);
        }

        /// <summary>Play from the room, with the start boosters named chosen in MenuPlay, until the board waits.</summary>
        static void Play(params string[] boosters)
        {
            Tap("PlayButton");
            // Until the menu's CanvasGroup is interactable, Tap keeps retrying, because a tap on a
            // window that takes no input does not count.
            Harness.RunUntil(() => UIManager.Active<MenuPlay>() && UIManager.UI<MenuPlay>().GetComponent<CanvasGroup>().interactable);
            foreach (var b in boosters) Tap(b);
            Tap("Play");
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "level" && UnityEngine.Object.FindObjectOfType<BaseUIInit>().completed);
            Settle();
        }

        /// <summary>A touch on the board over the cell.</summary>
        static void Aim(Cell cell)
        {
            // The cell's world position goes through the main camera to a screen point, and the
            // touch is sent to the board's GridEvents object; the frame that follows lets the game
            // handle it.
            Pointer.Tap(UnityEngine.Object.FindObjectOfType<GridEvents>().gameObject, Camera.main.WorldToScreenPoint(cell.transform.position));
            Host.Frame();
        }

        /// <summary>
        /// The expected gain is computed before anything is tapped, while the target pieces are
        /// still on the board, and the boost button is the instantiated prefab named after the type
        /// with "(Clone)".
        /// </summary>
        static void Use(BoostType type, Cell target, Func<int> hit)
        {
            var before = Collected;
            var expected = hit();
            Tap(type + "(Clone)");
            Harness.RunUntil(() => GameObject.Find("Canvas/ConfirmBoost/BoostPanel") != null);
            Assert.Equal(LocalizationEditor.LEManager.Get("BoostPopup/" + type + "_desc"), GameObject.Find("Canvas/ConfirmBoost/BoostPanel/Text").GetComponent<UnityEngine.UI.Text>().text);
            // Before any aim, Ok must be disabled; CancelLeavesTheChargeAndGivesTheBoardBack
            // checks that aiming enables it.
            Assert.False(GameObject.Find("Canvas/ConfirmBoost/BoostPanel/Ok").GetComponent<UnityEngine.UI.Button>().interactable);
            Aim(target);
            Tap("Canvas/ConfirmBoost/BoostPanel/Ok");
            // The wait ends at a count of zero, so each caller must have granted exactly one
            // charge of the type.
            Harness.RunUntil(() => new BoostPrefs(type).count == 0);
            Settle();
            // The check uses at-least rather than equality, because pieces falling in after the
            // boost may complete more goals.
            Assert.True(Collected >= before + expected, type + ": " + (Collected - before) + " collected, " + expected + " expected");
            // Once the boost is done, the board must be back in normal move mode.
            Assert.IsType<MoveController>(UnityEngine.Object.FindObjectOfType<GridController>());
        }

        [Fact]
        public void ParrotBallAndPawAreAimedUsedOnTheBoardAndSpendACharge()
        {
            // One charge of each tool is granted, which matches the single charge that Use waits
            // to see spent.
            Launch(5, () => { foreach (var t in new[] { BoostType.BIRD, BoostType.BALL, BoostType.CAT_PAW }) new BoostPrefs(t).IncCount("TEST"); });
            Play();
            var piece = Grid.items.First(IsGoal);
            // The parrot takes every piece of the tapped kind.
            Use(BoostType.BIRD, piece.cell, () => Grid.items.Count(i => i.type == piece.type));
            // The ball hits every piece of the tapped cell's row.
            var row = Grid.First(c => Grid.Count(o => o.row == c.row && IsGoal(o.item)) > 2);
            // The row is chosen where more than two goal pieces share it, and it is picked after
            // the parrot has already taken its kind.
            Use(BoostType.BALL, row, () => Grid.Count(c => c.row == row.row && IsGoal(c.item)));
            // The paw's target is picked only now, since the parrot and the ball may have removed
            // earlier goal pieces.
            Use(BoostType.CAT_PAW, Grid.items.First(IsGoal).cell, () => 1);
            // Each of the three board buttons shows its remaining charge count in a child named
            // "count".
            Assert.Equal(new[] { "0", "0", "0" }, UnityEngine.Object.FindObjectsOfType<ButtonsBehaviour>()
                .Select(b => b.transform.Find("count").GetComponent<UnityEngine.UI.Text>().text));
        }

        [Fact]
        public void CancelLeavesTheChargeAndGivesTheBoardBack()
        {
            Launch(5, () => new BoostPrefs(BoostType.CAT_PAW).IncCount("TEST"));
            Play();
            var piece = Grid.items.First(IsGoal);
            Tap("CAT_PAW(Clone)");
            Harness.RunUntil(() => GameObject.Find("Canvas/ConfirmBoost/BoostPanel") != null);
            Aim(piece.cell);
            Assert.True(GameObject.Find("Canvas/ConfirmBoost/BoostPanel/Ok").GetComponent<UnityEngine.UI.Button>().interactable);
            Tap("Canvas/ConfirmBoost/BoostPanel/Cancel");
            // The host keeps running for a while after the cancel, so any delayed use would
            // surface before the checks.
            Host.Run(1);
            Assert.Equal(1u, new BoostPrefs(BoostType.CAT_PAW).count);
            // The very same piece still sits in the aimed cell.
            Assert.Same(piece, piece.cell.item);
            Assert.IsType<MoveController>(UnityEngine.Object.FindObjectOfType<GridController>());
        }

        [Fact]
        public void StartBoostersChosenInMenuPlayAreOnTheBoard()
        {
            Launch(5, () => { foreach (var b in new[] { BoostType.PLUS5, BoostType.BOMB, BoostType.BALL3 }) new BoostPrefs(b).IncCount("TEST"); });
            Play("PLUS5", "BOMB", "BALL3");
            // The level starts with its descriptor's turns plus five.
            Assert.Equal(UnityEngine.Object.FindObjectOfType<LevelManager>().descriptor.turns + 5, UnityEngine.Object.FindObjectOfType<TurnCounter>().turns);
            Assert.True(Grid.items.Count(i => i.type == ItemType.BOMB) >= 2);
            // The chosen start boosters are spent: PLUS5 has no charge left, and BOMB is no longer
            // marked as chosen.
            Assert.Equal(0u, new BoostPrefs(BoostType.PLUS5).count);
            Assert.False(new BoostPrefs(BoostType.BOMB).actived);
            // The three-ball fires on a double tap: its balls roll through its row and the rows beside it.
            var ball = Grid.items.Single(i => i.type == ItemType.THREE_BALL).cell;
            var before = Collected;
            Aim(ball);
            // Two taps on the same cell make the double tap that fires the three-ball.
            Aim(ball);
            Harness.RunUntil(() => !Grid.items.Any(i => i.type == ItemType.THREE_BALL));
            Settle();
            Assert.True(Collected > before);
        }

        [Fact]
        public void InfiniteStartBoosterAppliesUnchosenAndSpendsNothing()
        {
            Launch(5, () => new BoostPrefs(BoostType.PLUS5).IncInfinite("TEST", 1, null, 0, 0));
            Play();
            Assert.Equal(UnityEngine.Object.FindObjectOfType<LevelManager>().descriptor.turns + 5, UnityEngine.Object.FindObjectOfType<TurnCounter>().turns);
            // While the infinite time lasts, the count reads 1, although PLUS5 was neither chosen
            // nor given a charge.
            Assert.Equal(1u, new BoostPrefs(BoostType.PLUS5).count);
            // A charge granted meanwhile is kept for after the infinite time.
            var plus5 = new BoostPrefs(BoostType.PLUS5);
            plus5.IncCount("WHEEL");
            // Moving the end of the infinite time into the past exposes the charge added
            // meanwhile, which is the only one counted.
            plus5.infinite = DateTime.Now.AddSeconds(-1);
            Assert.Equal(1u, plus5.count);
        }

        [Fact]
        public void WithNoChargeBuyBoostRefusesWhenShortThenSellsOne()
        {
            // Five crystals are taken as less than the BIRD price, so the first Buy falls short.
            Launch(5, () => UserPrefs.IncCrystals(5, "TEST"));
            Play();
            Tap("BIRD(Clone)");
            Harness.RunUntil(() => UIManager.Active<BuyBoost>() && UIManager.UI<BuyBoost>().GetComponent<CanvasGroup>().interactable);
            var price = PricingConnector.GetInGamePricing("BIRD").entries[0].cost;
            Assert.Equal(price.ToString(), GameObject.Find("Canvas/BuyBoost(Clone)/Buy/Price").GetComponent<UnityEngine.UI.Text>().text);
            Tap("Canvas/BuyBoost(Clone)/Buy");
            // The shop opens; offline it first waits for the store.
            Harness.RunUntil(() => UIManager.Active<Waiting>());
            // Being short leaves both the charge count and the crystals untouched.
            Assert.Equal(0u, new BoostPrefs(BoostType.BIRD).count);
            Assert.Equal(5u, UserPrefs.crystals);

            // Exactly the price is added, so after the purchase the crystals are back at five.
            UserPrefs.IncCrystals((uint)price, "TEST");
            Tap("Canvas/BuyBoost(Clone)/Buy");
            Harness.RunUntil(() => !UIManager.Active<BuyBoost>());
            Assert.Equal(1u, new BoostPrefs(BoostType.BIRD).count);
            Assert.Equal(5u, UserPrefs.crystals);
        }

        [Fact]
        public void HintHighlightsTheBestMoveAfterFiveIdleSeconds()
        {
            // There is no Launch here: a fresh player goes straight into the level scene, with no
            // boosts granted.
            Harness.Fresh();
            WWW.ServerOverride = "http://127.0.0.1:9";
            Example.Game.Setup();
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "level" && UnityEngine.Object.FindObjectOfType<BaseUIInit>().completed);
            // An item counts as lit when one of its child SpriteRenderers named "highlight" is
            // enabled.
            Func<AbstractItem[]> lit = () => Grid.items.Where(i => i.GetComponentsInChildren<SpriteRenderer>().Any(r => r.name == "highlight" && r.enabled)).ToArray();
            Host.Run(4.5f);
            // Half a second before the five-second mark nothing is lit, and one second later the
            // hint shows.
            Assert.Empty(lit());
            Host.Run(1f);
            // The advisor's chosen move lies in its private field combination, which is read
            // through reflection.
            var move = (CombinationAnalyzer.MoveCombination)typeof(Advisor).GetField("combination", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Grid.GetComponent<Advisor>());
            // Both sides are sorted by instance ID, so only the set of lit pieces matters and not
            // their order; empty slots in the line are dropped.
            Assert.Equal(move.line.Where(i => i != null).OrderBy(i => i.GetInstanceID()), lit().OrderBy(i => i.GetInstanceID()));
            // The hinted move must carry the highest weight among all the combinations the
            // analyzer finds, as weighed by CalcWeight.
            Assert.Equal(move.weight, Grid.GetComponent<CombinationAnalyzer>().Select(CombinationWeigher.CalcWeight).Max(m => m.weight));
        }

        [Fact]
        public void ToolsUnlockAfterTheirLevelWithAFreeCharge()
        {
            Launch(3, () => new BoostPrefs(BoostType.BALL).IncCount("TEST", 2));
            // This charge is granted after Launch, while BALL is still locked at level 3.
            new BoostPrefs(BoostType.BALL).IncCount("DAILY_BONUS");
            // BIRD opens after level 2, BALL after level 3: a stored charge of a locked tool reads as none, and one
            // granted meanwhile adds to it.
            Assert.True(new BoostPrefs(BoostType.BIRD).unlocked);
            Assert.Equal(0u, new BoostPrefs(BoostType.BALL).count);
            Play();
            // At level 3 only the parrot's button is on the board.
            Assert.Equal(new[] { BoostType.BIRD }, UnityEngine.Object.FindObjectsOfType<ButtonsBehaviour>().Select(b => b._type));
            UserPrefs.lastLevel = 4;
            // Raising lastLevel alone is not enough; LastLevelChanged makes BoostPrefs apply the
            // new level.
            BoostPrefs.LastLevelChanged();
            // The count of three is the two charges stored while locked plus the one granted
            // meanwhile.
            Assert.Equal(3u, new BoostPrefs(BoostType.BALL).count);
            // BALL3 now holds one charge, although the test never granted it one.
            Assert.Equal(1u, new BoostPrefs(BoostType.BALL3).count);
        }
    }
}
