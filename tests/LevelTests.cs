using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Boards;

namespace Tests
{
    public class LevelTests
    {
        /// <summary>A swap the board offers: one that lines up the goal's colour (①) or, if not goal, one that does not.</summary>
        static void Move(bool goal)
        {
            var move = Loop.GetComponent<CombinationAnalyzer>().Where(m => m.src != m.dst)
                .OrderBy(m => m.line.Any(i => i.type == ItemType.BASE1) == goal ? 0 : 1).First();
            Swipe(move.src, move.dst);
        }

        /// <summary>Fills the board with the colours ② to ⑥ so that no line or square exists.</summary>
        static void Pattern()
        {
            foreach (var cell in Grid.ToArray())
                Put(cell.row, cell.column, ItemType.BASE2 + (cell.row + 2 * cell.column) % 5);
            Settle();
        }

        [Fact]
        public void WinningLevelOneCreditsCoinsAndGoesBackToRoom()
        {
            Open(1);
            Assert.Equal(6, Turns.turns);
            var crystals = UserPrefs.crystals;
            // Three and more in a line of the goal's colour, as long as the board has them, until the goal is met.
            while (!Goals.completed)
            {
                // A short board gets more turns, as if they were bought.
                if (Turns.turns == 1) Turns.turns = 6;
                int turns = Turns.turns;
                uint left = Goals.children[0].target - Goals.children[0].collected;
                Move(true);
                Harness.RunUntil(() => Goals.completed || Settled);
                Assert.True(Goals.completed || Turns.turns == turns - 1);
                Assert.Equal(System.Math.Max(0, (int)(Goals.children[0].target - Goals.children[0].collected)).ToString(),
                    Goals.children[0].GetComponentInChildren<UnityEngine.UI.Text>().text);
            }
            var panel = GameObject.Find("Canvas/VictoryUI");
            Harness.RunUntil(() => panel.transform.Find("Panel").gameObject.activeSelf);
            var coins = Object.FindObjectOfType<CoinCollector>().CoinCount;
            Harness.RunUntil(() => UserPrefs.crystals == crystals + coins);
            Assert.Equal(0, Turns.turns);
            Assert.Equal(2u, UserPrefs.lastLevel);
            Tap("Canvas/VictoryUI/Panel/Tap");
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "room" && SceneManager.sceneCount == 1);
        }

        [Fact]
        public void LosingSpendsALifeAndOffersARetry()
        {
            Open(1);
            // No ① on the board, so that the one move cannot meet the goal with what falls after it; ③ over and under
            // (2,3) make that move.
            Pattern();
            Put(1, 3, Grid[2, 2].item.type);
            Put(3, 3, Grid[2, 2].item.type);
            Settle();
            var lives = HealthPrefs.count;
            Turns.turns = 1;
            Move(false);
            Harness.RunUntil(() => UIManager.Active<BuyTurns>());
            Assert.Equal(0, Turns.turns);
            Assert.False(Goals.completed);
            Tap("Canvas/BuyTurns(Clone)/Close");
            Harness.RunUntil(() => UIManager.Active<MenuRetry>());
            Assert.Equal(lives - 1, HealthPrefs.count);
            // Full again one recovery period after the first life is lost.
            Assert.InRange((LocalNotifier.Scheduled.Single(n => n.id == "health_full").at - System.DateTime.Now).TotalSeconds, 1790, 1800);
            Assert.Equal(1u, UserPrefs.lastLevel);
            Tap("Canvas/MenuRetry(Clone)/Retry");
            Harness.RunUntil(() => UIManager.Active<MenuPlay>() && !UIManager.Active<MenuRetry>());
        }

        [Fact]
        public void BorderTilesTurnTheirCornersToTheBoard()
        {
            Open(1);
            // Level 1 is 7 columns by 6 rows: column 7 runs beside the board, row 6 under it.
            string Shown(int row, int column, string angle) => string.Join(",", Object.FindObjectsOfType<CellEmpty.EmptyCell>()
                .Single(e => e.row == row && e.column == column).transform.Find(angle).Cast<Transform>()
                .Where(t => t.gameObject.activeSelf).Select(t => t.name));
            Assert.Equal("edgeHor", Shown(2, 7, "AngleTopLeft"));
            Assert.Equal("outer", Shown(6, 7, "AngleTopLeft"));
            Assert.Equal("", Shown(2, 7, "AngleTopRight"));
        }

        [Fact]
        public void SwapWithoutMatchIsUndoneAndCostsNoTurn()
        {
            Open(1);
            Pattern();
            int turns = Turns.turns;
            AbstractItem a = Grid[2, 2].item, b = Grid[2, 3].item;
            Swipe(Grid[2, 2], Grid[2, 3]);
            Settle();
            Assert.Same(a, Grid[2, 2].item);
            Assert.Same(b, Grid[2, 3].item);
            Assert.Equal(turns, Turns.turns);
            // A swap that makes a line costs one turn.
            Put(1, 3, a.type);
            Put(3, 3, a.type);
            Settle();
            Swipe(Grid[2, 2], Grid[2, 3]);
            Settle();
            Assert.Equal(turns - 1, Turns.turns);
        }

        /// <summary>Level 1's one goal hides the other counters; level 4's four goals, given next, show four again.</summary>
        [Fact]
        public void GoalCountersHiddenForFewerGoalsComeBackForMore()
        {
            Open(1);
            Goals.descriptor = LevelDescriptor.Get(4);
            Assert.Equal(4, Goals.children.Length);
            Assert.All(Goals.children, c => Assert.True(c.gameObject.activeInHierarchy));
        }

        /// <summary>The shapes a swap of (3,2) to the right can make, the pieces they take and the bonus they leave.</summary>
        [Theory]
        [InlineData("line3", 3, ItemType.ANY)]
        [InlineData("line4", 4, ItemType.CROSS)]
        [InlineData("line5", 5, ItemType.FLYER)]
        [InlineData("cross", 5, ItemType.BOMB)]
        [InlineData("square", 4, ItemType.FLAPPER)]
        public void MatchShapes(string shape, int taken, ItemType bonus)
        {
            Open(1);
            Pattern();
            var c = ItemType.BASE1;
            // The piece at (3,2) moves to (3,3); the others wait there for it.
            Put(3, 2, c);
            var others = new (int, int)[][]
            {
                new[] { (2, 3), (4, 3) },
                new[] { (1, 3), (2, 3), (4, 3) },
                new[] { (1, 3), (2, 3), (4, 3), (5, 3) },
                new[] { (3, 4), (3, 5), (4, 3), (5, 3) },
                new[] { (2, 3), (2, 4), (3, 4) },
            }[new[] { "line3", "line4", "line5", "cross", "square" }.ToList().IndexOf(shape)];
            foreach (var (r, col) in others) Put(r, col, c);
            Settle();
            Assert.False(Loop.GetComponent<CombinationAnalyzer>().IsMatchAvailable());
            uint before = Goals.children[0].collected;
            // Drop-down pieces refill the board: they never match, so nothing more is taken.
            Object.FindObjectOfType<ItemFactory>().itemsToSpawn.AddRange(Enumerable.Repeat(ItemType.DROPDOWN, 10));
            Swipe(Grid[3, 2], Grid[3, 3]);
            Settle();
            Assert.Equal(before + taken, Goals.children[0].collected);
            if (bonus != ItemType.ANY)
                Assert.Single(Grid.items.Where(i => i.type == bonus));
            Assert.Empty(Host.Errors);
        }

        /// <summary>Level texts as the server's patches bring them: a page before the goals, the goals ending in a blank
        /// line and the pieces at the text's end; and a level shipped with no update text, its page on the last line.</summary>
        [Fact]
        public void PatchedLevelsAreReadWhateverTheirOrderAndEnd()
        {
            Harness.Fresh();
            const string page = "#\n#,S,S,S,S,S,S,S\n#,,,,,,,\n#,,,,,,,";
            try
            {
                ExtPlayerPrefs.SetString("patch3.level.1", "2099-01-01turns,9\n" + page + "\ntarget\n,[2],8\n\nspawn\n,[1],,,10\n,[2],,,10\n");
                ExtPlayerPrefs.SetString("patch3.level.11", "2099-01-01turns,9\ntarget\n,[2],8\nspawn\n,[1],,,10\n,[2],,,10\n" + page);
                LevelDescriptor.CleanCache();
                foreach (var level in new[] { LevelDescriptor.Get(1), LevelDescriptor.Get(11) })
                {
                    Assert.Equal(9, level.turns);
                    Assert.Equal((ItemType.BASE2, 8u), (level.target.Single().itemType, level.target.Single().count));
                    Assert.Equal(new[] { ItemType.BASE1, ItemType.BASE2 }, level.spawn.Select(s => s.itemType));
                    Assert.Equal(CellType.SOURCE, level[0, 0, 0].cell);
                }
            }
            finally
            {
                CustomPrefs.RmAll();
                LevelDescriptor.CleanCache();
            }
        }

        /// <summary>A colour the level gives no weight never falls in, whatever order the draw takes the colours in.</summary>
        [Fact]
        public void AColourWithoutWeightNeverFallsIn()
        {
            Open(1);
            // The weights are the cached level's own: the cache is read anew afterwards.
            try
            {
                foreach (var s in Object.FindObjectOfType<ItemFactory>().spawn) s.weight = s.itemType == ItemType.BASE1 ? 0u : 1u;
                for (int k = 0; k < 3; k++)
                {
                    foreach (var item in Grid.items.ToArray()) item.SilentCollect(true);
                    Settle();
                    Assert.DoesNotContain(Grid.items, i => i.type == ItemType.BASE1);
                }
            }
            finally
            {
                LevelDescriptor.CleanCache();
            }
        }

        [Fact]
        public void PiecesFallIntoGapsThroughPortalsAndIntoHoles()
        {
            Open(3);
            Pattern();
            // A gap: the pieces above move down one, and the source refills the top: with the drop-down piece, as the
            // level wants one on the board.
            var above = Enumerable.Range(0, 2).Select(r => Grid[r, 1].item).ToArray();
            Grid[2, 1].item.SilentCollect(true);
            Settle();
            Assert.Equal(above, new[] { Grid[1, 1].item, Grid[2, 1].item });
            Assert.Equal(ItemType.DROPDOWN, Grid[0, 1].item.type);
            // The cell under the missing cell of column 4 fills through the portal from the cell over it.
            var type = Grid[3, 4].item.type;
            Grid[5, 4].item.SilentCollect(true);
            Settle();
            Assert.Equal(type, Grid[5, 4].item.type);
            // The drop-down piece falls to the holes of the bottom row and counts for its goal.
            for (int r = 1; r < 9; r++) Grid[r, 1].item.SilentCollect(true);
            Harness.RunUntil(() => Goals.children[0].collected == 1);
            Settle();
            Assert.Single(Grid.items.Where(i => i.type == ItemType.DROPDOWN));
            Assert.Empty(Host.Errors);
        }
    }
}
