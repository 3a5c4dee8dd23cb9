// The board as `show` prints it: one glyph per cell (the level files' glyphs), the covers under it, the turns, the
// goals, the boost charges and the hint.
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
            // With no board or no pages nothing is written, so "show" outside a level has no
            // turns, goals or board section.
            if (grid == null || grid.pages == null || grid.pages.Count == 0) return;
            var turns = Object.FindObjectOfType<TurnCounter>();
            if (turns != null) sb.AppendLine("turns: " + turns.turns);
            var collector = Object.FindObjectOfType<Collector>();
            if (collector != null)
                sb.AppendLine("goals: " + string.Join(", ", collector.children.Where(c => c.isActiveAndEnabled)
                    .Select(c => (char)c.item + " " + c.collected + "/" + c.target)));
            var tools = Object.FindObjectsOfType<Boosts.ButtonsBehaviour>();
            if (tools.Length > 0)
                sb.AppendLine("boosts: " + string.Join(", ", tools.Select(b => b._type + " " + string.Join(" ", b.GetComponentsInChildren<UnityEngine.UI.Text>()
                    .Where(t => t.enabled && t.text != "").Select(t => t.text)))));
            // The hint is the set of pieces on cells that have an enabled child renderer named
            // "highlight", printed as row,column pairs.
            var hint = grid.items.Where(i => i.cell != null && i.GetComponentsInChildren<SpriteRenderer>().Any(r => r.name == "highlight" && r.enabled)).ToArray();
            if (hint.Length > 0) sb.AppendLine("hint: " + string.Join(" ", hint.Select(i => i.cell.row + "," + i.cell.column)));
            sb.AppendLine("board (page " + grid.page + "):");
            // '.' is a cell with no piece; a space is a place where the grid has no cell.
            Grid(sb, grid, cell => cell.item == null ? '.' : (char)cell.item.type);
            // Under it, the cell covers (cookie, jam...) and the ice on pieces, where there are any.
            System.Func<Cell, char> cover = cell => cell.item is ItemWithCover w && w.cover != null && !w.cover.broken ? (char)ItemCoverType.ICE
                : cell.cover != CellCoverType.NONE ? (char)cell.cover : '.';
            // Ice on a piece wins over the cell's own cover. The covers grid is printed only when
            // some cell has a cover or ice.
            if (grid.Any(cell => cover(cell) != '.'))
            {
                sb.AppendLine("covers:");
                Grid(sb, grid, cover);
            }
        }

        static void Grid(StringBuilder sb, GridState grid, System.Func<Cell, char> glyph)
        {
            // Only rows 0 to 9 and columns 0 to 8 are read.
            for (int r = 0; r < 10; r++)
            {
                var row = new StringBuilder("  ");
                for (int c = 0; c < 9; c++)
                    row.Append(grid[r, c] == null ? ' ' : glyph(grid[r, c]));
                // A row with no cells at all is left out, and trailing spaces are trimmed.
                if (row.ToString().Trim().Length > 0) sb.AppendLine(row.ToString().TrimEnd());
            }
        }
    }
}
