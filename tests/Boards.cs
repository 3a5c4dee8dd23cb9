// Test helpers for the level scene: the board's objects, a level opened as the player opens it, and moves.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    public static class Boards
    {
        public static GridState Grid => Object.FindObjectOfType<GridState>();
        public static GridLoop Loop => Object.FindObjectOfType<GridLoop>();
        public static TurnCounter Turns => Object.FindObjectOfType<TurnCounter>();
        public static Collector Goals => Object.FindObjectOfType<Collector>();

        /// <summary>A player whose current level is the one given, waiting for a move once the level has opened.</summary>
        public static void Open(uint level)
        {
            Harness.Fresh();
            UserPrefs.currentLevel = level;
            Example.Game.Setup();
            Harness.RunUntil(() => SceneManager.GetActiveScene().name == "level" && Object.FindObjectOfType<BaseUIInit>().completed);
            Settle();
        }

        /// <summary>The board at rest and the loop waiting for a move.</summary>
        public static bool Settled => Loop.state == GridLoop.LoopState.WAIT_CMD && Loop.cmd == null && Grid.idle
            && !Grid.collecting && !Loop.GetComponent<ItemFall>().processAvailable;
        public static void Settle() => Harness.RunUntil(() => Settled);

        public static void Swipe(int row, int column, string dir) => new Example.Commands(TextWriter.Null).Run($"swipe {row} {column} {dir}");
        public static void Swipe(Cell from, Cell to) =>
            Swipe(from.row, from.column, to.row > from.row ? "down" : to.row < from.row ? "up" : to.column > from.column ? "right" : "left");

        /// <summary>Puts a new piece of the type into the cell (one in the rows under the view too), in place of the one
        /// there.</summary>
        public static void Put(int row, int column, ItemType type)
        {
            var cell = Grid.curPage.GetScrolledCell(row, column);
            cell.item.SilentCollect(true);
            var item = Object.FindObjectOfType<ItemFactory>().Create(type);
            item.transform.position = cell.transform.position;
            item.cell = cell;
        }

        /// <summary>Taps a button as soon as its window takes input.</summary>
        public static void Tap(string path) => Harness.RunUntil(() => GameObject.Find(path) is GameObject go && UnityEngine.EventSystems.Pointer.Tap(go));
    }
}
