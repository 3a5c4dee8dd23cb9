/*
 * Finds and clears 2x2 squares of matchable items of one type. Each square is anchored at the item
 * with the smaller row and column, and the code checks the cells at column+1, row+1 and both.
 * processAvailable also counts squares whose items are already marked for collect. Process clears
 * only fully unmarked squares: each adds a FLAPPER bonus and matches its four items, then the
 * action waits for the grid to go idle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MatchSquare : MatchAction
{
    IEnumerable<MatchableItem> matchedSquares
    {
        get
        {
            // For each neighbour, the checks run in order: the indexer result, then its item, then
            // type, then markedForCollect. Off-grid or empty positions therefore fail before any
            // item field is read.
            return gridState
                .items
                .OfType<MatchableItem>()
                .Where(i => !i.markedForCollect
                    && gridState[i.cell.row, i.cell.column + 1] != null
                    && gridState[i.cell.row, i.cell.column + 1].item != null
                    && gridState[i.cell.row, i.cell.column + 1].item.type == i.type
                    && !(gridState[i.cell.row, i.cell.column + 1].item as MatchableItem).markedForCollect
                    && gridState[i.cell.row + 1, i.cell.column + 1] != null
                    && gridState[i.cell.row + 1, i.cell.column + 1].item != null
                    && gridState[i.cell.row + 1, i.cell.column + 1].item.type == i.type
                    && !(gridState[i.cell.row + 1, i.cell.column + 1].item as MatchableItem).markedForCollect
                    && gridState[i.cell.row + 1, i.cell.column] != null
                    && gridState[i.cell.row + 1, i.cell.column].item != null
                    && gridState[i.cell.row + 1, i.cell.column].item.type == i.type
                    && !(gridState[i.cell.row + 1, i.cell.column].item as MatchableItem).markedForCollect
                    );
        }
    }

    /// <summary>
    /// This version ignores markedForCollect, so a square whose items are already marked still
    /// makes processAvailable true even when matchedSquares is empty.
    /// </summary>
    IEnumerable<MatchableItem> matchedMarkedSquares
    {
        get
        {
            return gridState
                .items
                .OfType<MatchableItem>()
                .Where(i =>
                        gridState[i.cell.row, i.cell.column + 1] != null
                    && gridState[i.cell.row, i.cell.column + 1].item != null
                    && gridState[i.cell.row, i.cell.column + 1].item.type == i.type
                    && gridState[i.cell.row + 1, i.cell.column + 1] != null
                    && gridState[i.cell.row + 1, i.cell.column + 1].item != null
                    && gridState[i.cell.row + 1, i.cell.column + 1].item.type == i.type
                    && gridState[i.cell.row + 1, i.cell.column] != null
                    && gridState[i.cell.row + 1, i.cell.column].item != null
                    && gridState[i.cell.row + 1, i.cell.column].item.type == i.type
                    );
        }
    }

    public override bool processAvailable
    {
        get
        {
            return matchedSquares.Any()
                || matchedMarkedSquares.Any();
        }
    }

    public override IEnumerator Process()
    {
        foreach (var i in matchedSquares)
        {
            // Selects the MatchableItems in the two rows and two columns from the anchor; an
            // anchor at row 3, column 4 covers rows 3–4 and columns 4–5.
            var matched = gridState
                .items
                .OfType<MatchableItem>()
                .Where(j => (j.cell.row == i.cell.row || j.cell.row == i.cell.row + 1)
                    && (j.cell.column == i.cell.column || j.cell.column == i.cell.column + 1)
                );
            // Computed once per square and passed to every MatchOne call, so a single JAM cover
            // affects how all four items are matched.
            var hasJamed  = matched.Where(j => j.cell.cover == CellCoverType.JAM).Any();
            AddBonusBoost(matched, ItemType.FLAPPER);
            foreach (var j in matched)
            {
                MatchOne(j, hasJamed);
            }
        }

        if (!gridState.idle)
        {
            yield return new WaitUntil(() => gridState.idle);
        }
    }
}
