// The board as `show` prints it: one glyph per cell (the level files' glyphs), the turns and the goals.
using System.Linq;
using System.Text;
using UnityEngine;

namespace Example
{
    public static class Board
    {
        public static void Append(StringBuilder sb)
        {
            var grid = Object.FindObjectOfType<GridState>();
            if (grid == null || grid.pages == null || grid.pages.Count == 0) return;
            var turns = Object.FindObjectOfType<TurnCounter>();
            if (turns != null) sb.AppendLine("turns: " + turns.turns);
            var collector = Object.FindObjectOfType<Collector>();
            if (collector != null)
                sb.AppendLine("goals: " + string.Join(", ", collector.children.Where(c => c.isActiveAndEnabled)
                    .Select(c => (char)c.item + " " + c.collected + "/" + c.target)));
            sb.AppendLine("board (page " + grid.page + "):");
            for (int r = 0; r < 10; r++)
            {
                var row = new StringBuilder("  ");
                for (int c = 0; c < 9; c++)
                {
                    var cell = grid[r, c];
                    row.Append(cell == null ? ' ' : cell.item == null ? '.' : (char)cell.item.type);
                }
                if (row.ToString().Trim().Length > 0) sb.AppendLine(row.ToString().TrimEnd());
            }
        }
    }
}
