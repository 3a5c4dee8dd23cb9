using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Boards;

namespace Tests
{
    /// <summary>Boosters on levels 4-6: the ones the level file places and the ones matches make, fired by a swap, a
    /// double tap, another booster's blast, or paired with a second booster.</summary>
    public class BoosterTests
    {
        /// <summary>The level as the player opens it, its boosters kept, every other cell set to a pattern of ② to ⑥
        /// with no line or square, and drop-down pieces (which never match) as the refill.</summary>
        static void Open(uint level)
        {
            Boards.Open(level);
            foreach (var cell in Grid.ToArray().Where(c => !(c.item is BoostItem)))
                Put(cell.row, cell.column, ItemType.BASE2 + (cell.row + 2 * cell.column) % 5);
            UnityEngine.Object.FindObjectOfType<ItemFactory>().itemsToSpawn.AddRange(Enumerable.Repeat(ItemType.DROPDOWN, 100));
            Settle();
        }

        /// <summary>Makes the move and checks that it took exactly the pieces of the cells the rule names (as the
        /// board stood before the move), and that the move cost one turn.</summary>
        static void Fire(Action move, Func<int, int, bool> hit)
        {
            var before = Grid.ToArray().ToDictionary(c => c, c => c.item);
            int turns = Turns.turns;
            move();
            Settle();
            var left = Grid.items.ToList();
            foreach (var pair in before)
                Assert.True(hit(pair.Key.row, pair.Key.column) != left.Contains(pair.Value), $"{pair.Value.type} at {pair.Key.row},{pair.Key.column}");
            Assert.Equal(turns - 1, Turns.turns);
            Assert.Empty(Host.Errors);
        }

        static float Distance2(int row, int column, int r, int c) => (row - r) * (row - r) + (column - c) * (column - c);

        [Fact]
        public void LineOfFourMakesALineBoosterThatClearsItsColumnWhenSwapped()
        {
            Open(4);
            foreach (var (r, c) in new[] { (1, 0), (1, 1), (1, 3), (2, 2) }) Put(r, c, ItemType.BASE1);
            Settle();
            Swipe(2, 2, "up");
            Settle();
            var line = Assert.IsType<FlapperItem>(Grid[1, 2].item);
            Assert.Equal(0, line.state);
            Fire(() => Swipe(1, 2, "down"), (r, c) => c == 2);
        }

        [Fact]
        public void BombBlastsItsRadiusAndFiresTheLineBoosterInIt()
        {
            Open(4);
            // The bomb moves up to (7,4); the line booster at (8,5), in reach, clears its column.
            Fire(() => Swipe(8, 4, "up"), (r, c) => Distance2(r, c, 7, 4) < 2.4f * 2.4f || c == 5);
        }

        [Fact]
        public void BombWithLineBoosterClearsThreeRowsAndThreeColumns()
        {
            Open(4);
            // The bomb goes to (8,5): line boosters for columns 4-6 and rows 7-9; the one at (7,1) then clears row 7.
            Fire(() => Swipe(8, 4, "right"), (r, c) => r >= 7 || c >= 4 && c <= 6);
        }

        [Fact]
        public void BirdSwappedWithAPieceTakesEveryPieceOfItsColour()
        {
            Open(5);
            var colour = Grid[7, 3].item.type;
            var taken = Grid.ToArray().Where(c => c.item.type == colour || c.item is BirdBoostItem).Select(c => (c.row, c.column)).ToList();
            Fire(() => Swipe(8, 3, "up"), (r, c) => taken.Contains((r, c)));
        }

        [Fact]
        public void AMoveGatheringSevenOrMoreGoalPiecesIsPraised()
        {
            Open(5);
            Put(7, 3, ItemType.BASE2);
            Settle();
            Swipe(8, 3, "up");
            Settle();
            // The bird takes every ② (a goal colour): 7-8 pieces "Super!", 9-11 "Amazing!", 12-16 "Fantastic!", more "Awesome!".
            var gathered = Goals.children.Sum(g => g.collected);
            Assert.True(gathered >= 7);
            var praise = gathered >= 17 ? "Awesome" : gathered >= 12 ? "Fantastic" : gathered >= 9 ? "Amazing" : "Super";
            var text = UnityEngine.Object.FindObjectOfType<WOWSystem>().GetComponent<UnityEngine.UI.Text>();
            Harness.RunUntil(() => text.text != "", 1);
            Assert.Equal(LocalizationEditor.LEManager.Get("WOWSystem/" + praise), text.text);
        }

        [Fact]
        public void BirdWithLineBoosterFiresALineBoosterAtAFifthOfThePieces()
        {
            Open(5);
            int pieces = Grid.items.OfType<CollectableItem>().Count(i => i.canMove);
            int fired = 0;
            BoostItem.onCollect += b => fired += b is FlapperItem ? 1 : 0;
            try
            {
                Swipe(8, 3, "right");
                Settle();
            }
            finally { BoostItem.onCollect = null; }
            // The pair and one new line booster per bubble.
            Assert.Equal(1 + Mathf.RoundToInt(pieces / 5f), fired);
            Assert.DoesNotContain(Grid.items, i => i is BirdBoostItem);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void SquareMakesARocketBoosterThatADoubleTapFires()
        {
            Open(6);
            foreach (var (r, c) in new[] { (1, 1), (1, 2), (2, 1), (2, 3) }) Put(r, c, ItemType.BASE1);
            Settle();
            Swipe(2, 3, "left");
            Settle();
            Assert.IsType<MissleItem>(Grid[2, 2].item);
            // The pattern again, and five pieces of the goal's colour (①) in one column: a rocket lands on its piece even
            // when one below it went first.
            foreach (var cell in Grid.ToArray().Where(c => !(c.item is BoostItem)))
                Put(cell.row, cell.column, ItemType.BASE2 + (cell.row + 2 * cell.column) % 5);
            foreach (var (r, c) in new[] { (0, 4), (2, 4), (4, 4), (6, 4), (8, 4) }) Put(r, c, ItemType.BASE1);
            Settle();
            var goal = UnityEngine.Object.FindObjectOfType<Collector>().children[0];
            uint taken = goal.collected;
            var others = Grid.items.Where(i => i.type != ItemType.BASE1 && !(i is MissleItem)).ToList();
            int turns = Turns.turns;
            var events = UnityEngine.Object.FindObjectOfType<GridEvents>().gameObject;
            var at = Camera.main.WorldToScreenPoint(Grid[2, 2].transform.position);
            // A second tap seconds after the first only takes the selection off.
            UnityEngine.EventSystems.Pointer.Tap(events, at);
            Host.Run(3);
            UnityEngine.EventSystems.Pointer.Tap(events, at);
            Host.Run(1);
            Assert.IsType<MissleItem>(Grid[2, 2].item);
            Assert.Equal(turns, Turns.turns);
            // Two quick taps on the booster's cell.
            for (int i = 0; i < 2; i++) UnityEngine.EventSystems.Pointer.Tap(events, at);
            Harness.RunUntil(() => Loop.cmd != null);
            Settle();
            // Five rockets, each on a piece the goal still wants.
            Assert.Equal(taken + 5, goal.collected);
            Assert.All(others, i => Assert.Contains(i, Grid.items));
            Assert.DoesNotContain(Grid.items, i => i is MissleItem);
            Assert.Equal(turns - 1, Turns.turns);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void TwoLineBoostersClearARowAndAColumn()
        {
            Open(6);
            Fire(() => Swipe(7, 1, "right"), (r, c) => r == 7 || c == 2);
        }

        [Fact]
        public void TwoBombsBlastAWiderRadius()
        {
            Open(6);
            Fire(() => Swipe(8, 6, "right"), (r, c) => Distance2(r, c, 8, 7) < 3.7f * 3.7f);
        }

        [Fact]
        public void TwoBirdsTakeEveryPiece()
        {
            Open(6);
            Fire(() => Swipe(8, 0, "right"), (r, c) => true);
        }

        [Fact]
        public void BombSwappedOntoARocketBoosterGoesWithItAndTheRocketsFire()
        {
            Open(6);
            Put(8, 5, ItemType.FLAPPER);
            Settle();
            var bomb = Grid[8, 6].item;
            Swipe(8, 6, "left");
            Settle();
            // A bomb does not take a rocket booster as its pair, but the rocket booster takes the bomb: both leave.
            Assert.DoesNotContain(bomb, Grid.items);
            Assert.DoesNotContain(Grid.items, i => i is MissleItem);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void TwoRocketBoostersLeaveTogetherAndFireElevenRockets()
        {
            Open(6);
            Put(4, 4, ItemType.FLAPPER);
            Put(4, 5, ItemType.FLAPPER);
            Settle();
            var sounds = new GameObject("sounds").AddComponent<Sounds>();
            Broadcaster.Subscribe(sounds.gameObject, "PlayOneShot", "PlayOneShotWithoutSkip");
            var kites = new[] { Grid[4, 4].item, Grid[4, 5].item };
            Swipe(4, 4, "right");
            Settle();
            Assert.Contains("kiteXkite", sounds.played);
            Assert.Equal(11, sounds.played.Count(s => s == "rocket_bang"));
            Assert.All(kites, k => Assert.DoesNotContain(k, Grid.items));
            Assert.Empty(Host.Errors);
        }

        class Sounds : MonoBehaviour
        {
            public System.Collections.Generic.List<string> played = new System.Collections.Generic.List<string>();
            void PlayOneShot(string name) => played.Add(name);
            void PlayOneShotWithoutSkip(string name) => played.Add(name);
        }
    }
}
