// Obstacles, special pieces and the board's other rules, through the levels 7 to 10 as LevelManager starts them.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Boards;

namespace Tests
{
    public class ObstacleTests
    {
        /// <summary>Recolours the plain pieces (not the iced ones) so that no line or square is on the board, nor in
        /// the rows a tall board scrolls to; leaves one move standing (⑤⑤, a gap and a ⑤, in the bottom row), as a board
        /// without a move is shuffled at random; and has drop-down pieces, which never match, refill it.</summary>
        static void Calm()
        {
            var analyzer = Loop.GetComponent<CombinationAnalyzer>();
            var cells = Grid.curPage.Where(c => c.item is CollectableItem i && i.cover == null).ToArray();
            foreach (var cell in cells) Put(cell.row, cell.column, ItemType.BASE1 + (cell.row + 2 * cell.column) % 4);
            // Then another colour only where the pattern makes a line with a piece left as it was (an iced one).
            foreach (var cell in cells)
                for (int k = 1; k < 4 && analyzer.IsMatchAvailable(cell.item); k++)
                    Put(cell.row, cell.column, ItemType.BASE1 + (cell.row + 2 * cell.column + k) % 4);
            foreach (var column in new[] { 2, 3, 5 }) Put(Grid.Max(c => c.row), column, ItemType.BASE5);
            Object.FindObjectOfType<ItemFactory>().itemsToSpawn.AddRange(Enumerable.Repeat(ItemType.DROPDOWN, 30));
        }

        static int Count(ItemType type) => Grid.items.Count(i => i.type == type);
        static uint Goal(ItemType type) => Goals.children.First(c => c.item == type).collected;

        /// <summary>Level 7, one swap: lines over cookies (beside a blocker and a box), down an iced piece and over
        /// jam. Cookies go and count, the blocker and the box lose a layer (the box's counts once), the ice breaks and
        /// leaves its piece, the jam spreads to the line's cells, and seven goals in a move earn praise.</summary>
        [Fact]
        public void CoversBlockersAndBoxesBreakUnderMatches()
        {
            Open(7);
            Calm();
            foreach (var (r, c) in new[] { (4, 0), (4, 1), (5, 2), (6, 0), (6, 1), (6, 2) }) Put(r, c, ItemType.BASE6);
            foreach (var (r, c) in new[] { (4, 4), (5, 4), (6, 4) }) Put(r, c, ItemType.BASE5);
            var iced = (MatchableItem)Grid[6, 6].item;
            Put(5, 6, ItemType.DROPDOWN);
            Put(6, 5, ItemType.DROPDOWN);
            Put(7, 6, iced.type);
            Put(8, 6, iced.type);
            Settle();
            Assert.NotNull(iced.cover);
            Swipe(Grid[5, 2], Grid[4, 2]);
            Settle();
            Assert.Equal(6u, Goal(ItemType.COOKIE));
            Assert.DoesNotContain(Grid, c => c.cover == CellCoverType.COOKIE);
            Assert.Equal(1u, Goal(ItemType.CONTAINER2));
            Assert.Equal(0, Count(ItemType.STATIC_BLOCKER2));
            Assert.True(iced.isActiveAndEnabled && iced.cell != null && iced.cover == null);
            Assert.Equal(CellCoverType.JAM, Grid[4, 4].cover);
            Assert.Equal(CellCoverType.JAM, Grid[6, 4].cover);
            Harness.RunUntil(() => Object.FindObjectOfType<WOWSystem>().GetComponent<UnityEngine.UI.Text>().text?.EndsWith("!") == true);
            Assert.Empty(Host.Errors);
        }

        /// <summary>A double cookie takes two hits and counts once; the last layer of a box and the piñata let out what
        /// they hold.</summary>
        [Fact]
        public void DoubleCookieBoxAndPinataGiveWayStepByStep()
        {
            Open(7);
            var cell = Grid[4, 6];
            cell.BoostImpact(false, true);
            Assert.Equal(CellCoverType.DOUBLE_COOKIE_BROKEN, cell.cover);
            Assert.Equal(0u, Goal(ItemType.DOUBLE_COOKIE));
            cell.BoostImpact(false, true);
            Assert.Equal(CellCoverType.NONE, cell.cover);
            Assert.Equal(1u, Goal(ItemType.DOUBLE_COOKIE));
            ((IHitableItem)Grid[5, 8].item).Hit();
            ((IHitableItem)Grid[2, 4].item).Hit();
            Harness.RunUntil(() => Grid[5, 8].item?.type == ItemType.BASE2 && Grid[2, 4].item?.type == ItemType.FLAPPER);
            Assert.Equal(0, Count(ItemType.CONTAINER1) + Count(ItemType.PIGNATA));
            // The other box's last layer, taken from the pool, lets out its own piece and leaves the first one be.
            var released = Grid[5, 8].item;
            Settle();
            ((IHitableItem)Grid[5, 0].item).Hit();
            Harness.RunUntil(() => Grid[5, 0].item?.type == ItemType.CONTAINER1);
            ((IHitableItem)Grid[5, 0].item).Hit();
            Harness.RunUntil(() => Grid[5, 0].item?.type == ItemType.BASE1);
            Settle();
            Assert.Same(released, Grid[5, 8].item);
            Assert.Empty(Host.Errors);
        }

        /// <summary>A cookie that breaks while the loop is stopped (as once a level is won) goes at once, and its
        /// sprite with it.</summary>
        [Fact]
        public void CoverBrokenWhileTheLoopIsStoppedLeavesNoSprite()
        {
            Open(7);
            var cell = Grid.First(c => c.cover == CellCoverType.COOKIE);
            Loop.Stop();
            cell.BoostImpact(false, true);
            for (int i = 0; i < 10; i++) Host.Frame();
            Assert.Equal(CellCoverType.NONE, cell.cover);
            Assert.Null(cell.cellCover.oldCoverBase.sprite);
        }

        /// <summary>Level 8: jelly left alone for a turn eats a piece beside it, a plain one before the boosters nearer
        /// to it, and its goal grows by one; a hit clears a jelly and counts it.</summary>
        [Fact]
        public void JellySpreadsWhenLeftAloneAndCountsWhenHit()
        {
            Open(8);
            Calm();
            Assert.Equal(2, Count(ItemType.JELLY));
            // The two cells beside a jelly nearest to both jellies.
            Put(7, 1, ItemType.FLAPPER);
            Put(8, 7, ItemType.FLAPPER);
            Put(0, 0, ItemType.BASE6);
            Put(0, 1, ItemType.BASE6);
            Put(1, 2, ItemType.BASE6);
            Settle();
            Swipe(Grid[1, 2], Grid[0, 2]);
            Settle();
            Assert.Equal(3, Count(ItemType.JELLY));
            Assert.All(new[] { Grid[7, 1], Grid[8, 7] }, c => Assert.Equal(ItemType.FLAPPER, c.item?.type));
            Assert.Equal(3u, Goals.children.First(c => c.item == ItemType.JELLY).target);
            ((IHitableItem)Grid.items.First(i => i.type == ItemType.JELLY)).Hit();
            Harness.RunUntil(() => Goal(ItemType.JELLY) == 1);
            Assert.Equal(2, Count(ItemType.JELLY));
            Assert.Empty(Host.Errors);
        }

        /// <summary>Level 8's stage pieces, hit until they are gone: each hit steps one down its chain, and the last
        /// stage (a toy, a chick, the blocker's last layer) counts for its goal; the old kinder egg leaves a toy.</summary>
        [Theory]
        [InlineData(ItemType.KINDER_WHOLE_1, ItemType.KINDER_TOY_1, 2, 1)]
        [InlineData(ItemType.EGG, ItemType.CHICK, 2, 1)]
        [InlineData(ItemType.MOVEABLE_BLOCKER2, ItemType.MOVEABLE_BLOCKER1, 3, 2)]
        [InlineData(ItemType.KINDER_OLD, ItemType.ANY, 2, 0)]
        public void StagePiecesStepDownTheirChains(ItemType first, ItemType goal, int hits, int counted)
        {
            Open(8);
            var chain = first.ThisWithNext().ToArray();
            for (int k = 0; k < hits; k++)
            {
                ((IHitableItem)Grid.items.First(i => chain.Contains(i.type) && !i.collected)).Hit();
                if (k < hits - 1) Settle();
            }
            if (goal == ItemType.ANY)
                Harness.RunUntil(() => Grid.items.Any(i => i is AutoCollectItem && chain.Contains(i.type)));
            Settle();
            Assert.DoesNotContain(Grid.items, i => chain.Contains(i.type));
            if (goal != ItemType.ANY) Assert.Equal((uint)counted, Goal(goal));
            Assert.Empty(Host.Errors);
        }

        /// <summary>Level 9: after a move the arrows carry row 6 one cell right, and the piece at the row's end goes
        /// through the portal to its start.</summary>
        [Fact]
        public void ArrowsCarryARowAndThePortalWrapsIt()
        {
            Open(9);
            Calm();
            // ⑤ and ⑥ by turns: carried one cell, the row makes no line.
            for (int c = 0; c < 9; c++) Put(6, c, ItemType.BASE5 + c % 2);
            Put(0, 3, ItemType.BASE6);
            Put(0, 4, ItemType.BASE6);
            Put(1, 5, ItemType.BASE6);
            Settle();
            var row = Enumerable.Range(0, 9).Select(c => Grid[6, c].item.type).ToArray();
            Swipe(Grid[1, 5], Grid[0, 5]);
            Settle();
            Assert.Equal(row.Skip(8).Concat(row.Take(8)), Enumerable.Range(0, 9).Select(c => Grid[6, c].item.type));
            Assert.Empty(Host.Errors);
        }

        /// <summary>Level 9's row set to carry its pieces left, through a portal at its start: the piece that comes out
        /// at the row's end slides in from the portal's side.</summary>
        [Fact]
        public void ArrowsToTheLeftSlideThePieceOutOfThePortal()
        {
            Open(9);
            Calm();
            for (int c = 0; c < 9; c++) { Put(6, c, ItemType.BASE5 + c % 2); Grid[6, c].moveDirection = CellMoveDirection.LEFT; }
            Grid[6, 0].SetupPortals(Grid[6, 8], null, null, false, false, false);
            Put(0, 3, ItemType.BASE6);
            Put(0, 4, ItemType.BASE6);
            Put(1, 5, ItemType.BASE6);
            Settle();
            var row = Enumerable.Range(0, 9).Select(c => Grid[6, c].item.type).ToArray();
            float end = Grid[6, 8].transform.position.x;
            var seen = new System.Collections.Generic.List<float>();
            Swipe(Grid[1, 5], Grid[0, 5]);
            Harness.RunUntil(() => { seen.Add(Grid[6, 8].item?.transform.position.x ?? end); return Settled; });
            Assert.Equal(row.Skip(1).Concat(row.Take(1)), Enumerable.Range(0, 9).Select(c => Grid[6, c].item.type));
            Assert.Contains(seen, x => x > end + 0.01f && x < end + 0.99f);
            Assert.Empty(Host.Errors);
        }

        /// <summary>Level 9's rules: an oyster opened and left alone for a turn closes again, one opened twice gives a
        /// pearl; the popcorn machine, hit four times, makes four pieces in the next move; and once the top rows hold
        /// nothing the goals want, the tall board scrolls down to the rest.</summary>
        [Fact]
        public void OystersCloseTheMachineProducesAndTheBoardScrolls()
        {
            Open(9);
            Calm();
            void HitAll(ItemType t) { foreach (var i in Grid.items.Where(i => i.type == t).ToArray()) ((IHitableItem)i).Hit(); }
            // A swipe counts only while the loop waits for one, so the board settles first.
            void AnyMove() { Settle(); var m = Loop.GetComponent<CombinationAnalyzer>().First(m => m.src != m.dst); Swipe(m.src, m.dst); Settle(); }
            HitAll(ItemType.OYSTER);
            ((IHitableItem)Grid.items.First(i => i.type == ItemType.OYSTER_OPEN)).Hit();
            Harness.RunUntil(() => Goal(ItemType.PEARL) == 1);
            var oysters = Loop.GetComponent<OysterProcessor>();
            for (int k = 0; k < 2; k++) for (var p = oysters.Process(); p.MoveNext();) ;
            Harness.RunUntil(() => Count(ItemType.OYSTER) == 1);
            var machine = (IHitableItem)Grid.items.First(i => i.type == ItemType.POP_CORN);
            for (int k = 0; k < 4; k++) machine.Hit();
            Settle();
            // Four pieces of ⑥ (a colour the board had no more of): those still there and those a cascade took.
            var taken = new GameObject("taken").AddComponent<Taken>();
            Broadcaster.Subscribe(taken.gameObject, "ItemCollected");
            AnyMove();
            Assert.Equal(4, Count(ItemType.BASE6) + taken.sixes);
            HitAll(ItemType.OYSTER);
            HitAll(ItemType.OYSTER_OPEN);
            while (Grid.items.FirstOrDefault(i => i.type.ToString().StartsWith("AL_")) is IHitableItem egg) egg.Hit();
            Harness.RunUntil(() => Goal(ItemType.PEARL) == 2 && Goal(ItemType.ALLIGATOR) == 1);
            Assert.Equal(4, Grid.curPage.scrollAvailable);
            AnyMove();
            Assert.Equal(4, Grid.curPage.scrolled);
            Assert.Empty(Host.Errors);
        }

        class Taken : MonoBehaviour
        {
            public int sixes;
            void ItemCollected(ItemType type) { if (type == ItemType.BASE6) sixes++; }
        }

        /// <summary>Level 9's board is 14 rows tall: when the level starts again, the page it leaves keeps none of its
        /// cells, which go back to the pool for the new page.</summary>
        [Fact]
        public void RestartedTallBoardLeavesNoCellsInItsOldPage()
        {
            Open(9);
            var old = Grid.curPage;
            Broadcaster.Broadcast("StartLevel");
            Settle();
            Assert.NotSame(old, Grid.curPage);
            Assert.Empty(old);
            Assert.Empty(Host.Errors);
        }

        /// <summary>Level 10: the hidden object under the cookies is found once its cookies are gone; with nothing left
        /// to take on the first page the board turns to the second, a single row, where a move that leaves no other
        /// move makes the board shuffle, under its notice, into one with a move and no line.</summary>
        [Fact]
        public void HiddenObjectIsFoundThePageTurnsAndTheRowShuffles()
        {
            Open(10);
            Calm();
            // A move of ⑥ in the top rows, away from the cookies, so that the one Calm leaves stays.
            void Move() { Put(0, 0, ItemType.BASE6); Put(0, 1, ItemType.BASE6); Put(1, 2, ItemType.BASE6); Settle(); Swipe(Grid[1, 2], Grid[0, 2]); }
            var hidden = Object.FindObjectOfType<HiddenSystem>().objects.Single();
            foreach (var cell in hidden.affectedCells) cell.BoostImpact(false, true);
            Move();
            Settle();
            Assert.Equal(1u, Goal(ItemType.HIDDEN1));
            foreach (var cell in Grid.Where(c => c.cover == CellCoverType.COOKIE)) cell.BoostImpact(false, true);
            Move();
            Harness.RunUntil(() => Grid.page == 1 && Settled);
            // One move: ①①②① lines up three, and the pieces that come in leave no two alike side by side.
            var row = new[] { 0, 0, 1, 0, 2, 3, 2, 3, 2 };
            for (int c = 0; c < 9; c++) Put(0, c, ItemType.BASE1 + row[c]);
            var spawn = Object.FindObjectOfType<ItemFactory>().itemsToSpawn;
            spawn.Clear();
            spawn.AddRange(new[] { ItemType.BASE4, ItemType.BASE2, ItemType.BASE3 });
            Settle();
            Swipe(Grid[0, 2], Grid[0, 3]);
            var notice = GameObject.Find("Canvas/ShuffleMessage").transform.Find("Notice").gameObject;
            Harness.RunUntil(() => notice.activeSelf);
            Settle();
            Assert.False(notice.activeSelf);
            Assert.False(Loop.GetComponent<CombinationAnalyzer>().IsMatchAvailable());
            Assert.NotEmpty(Loop.GetComponent<CombinationAnalyzer>());
            Assert.Equal(11u, Goal(ItemType.COOKIE));
            Assert.Empty(Host.Errors);
        }
    }
}
