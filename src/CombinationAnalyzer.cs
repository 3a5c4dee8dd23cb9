/*
 * Finds moves on a 10 by 10 grid. Awake fills one list of 28 move generators for matchable items
 * and one of 5 for boost items. The enumerator runs each generator over each such item and lazily
 * yields every MoveCombination that no wall splits, and FindRandomMoveCombination picks one of
 * them. Separate predicates only ask whether a line of three or a 2x2 block of one clean type
 * already lies on the board.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CombinationAnalyzer : MonoBehaviour, IEnumerable<CombinationAnalyzer.MoveCombination> {
    private GridState gridState;
    private List<MatchableCombinator> matchableMoveCombinators;
    private List<BoostCombinator> boostMoveCombinators;

    /// <summary>
    /// Stops at the first of the four orthogonal neighbours that already stands in a ready match
    /// with no wall between it and the item; diagonals are skipped because their offsets sum to 2.
    /// </summary>
    public bool IsMatchAroundAvailable(AbstractItem item) {
        var matchAroundRes = false;
        for (var rowOffs = - 1; rowOffs <= 1; rowOffs++) {
            for (var colOffs = - 1; colOffs <= 1; colOffs++) {
                if (Mathf.Abs(rowOffs) + Mathf.Abs(colOffs) != 1) {
                    continue;
                }
                matchAroundRes = IsMatchAvailable(item.cell.row + rowOffs, item.cell.column + colOffs)
                                 && !Cell.HasWallBetween(item.cell, gridState[item.cell.row + rowOffs, item.cell.column + colOffs]);
                if (matchAroundRes) {
                    break;
                }
            }
            if (matchAroundRes) {
                break;
            }
        }
        return matchAroundRes;
    }

    /// <summary>
    /// Any exception raised while picking, including one thrown from the lazy enumeration, turns
    /// into a null result.
    /// </summary>
    public MoveCombination FindRandomMoveCombination() {
        try {
            return CollectionsHelper.RandomElement(this);
        } catch {
            return null;
        }
    }

    /// <summary>
    /// Generators run only as the caller pulls results, so each pass reflects the grid as it is
    /// during that pass.
    /// </summary>
    public IEnumerator<MoveCombination> GetEnumerator() {
        var items = gridState.items.Where(i => i is MatchableItem || i is BoostItem);
        foreach (var item in items) {
            if (item is MatchableItem) {
                foreach (var comb in matchableMoveCombinators) {
                    var res = comb((MatchableItem) item);
                    if (res == null || Cell.HasWallBetween(res.src, res.dst)) {
                        continue;
                    }
                    yield return res;
                }
            } else {
                foreach (var comb in boostMoveCombinators) {
                    var res = comb((BoostItem) item);
                    if (res == null) {
                        continue;
                    }
                    // A boost move is kept when it is a click in place (dst equals src) or when no
                    // wall separates the two cells.
                    if (res.dst == res.src || !Cell.HasWallBetween(res.src, res.dst)) {
                        yield return res;
                    }
                }
            }
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }
    
    private void Awake() {
        gridState = GetComponent<GridState>();
        matchableMoveCombinators = new List<MatchableCombinator>();
        // Knight-shaped patterns: an outside piece two steps along one axis and one step sideways
        // slides into the gap. For example, (2, 1) from (3, 3) moves (5, 4) into (5, 3), after (4,
        // 3).
        matchableMoveCombinators.Add(i => Match3Combinator(i, 2, 1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 1, 2));
        matchableMoveCombinators.Add(i => Match3Combinator(i, -1, 2));
        matchableMoveCombinators.Add(i => Match3Combinator(i, -2, 1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, -2, -1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, -1, -2));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 1, -2));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 2, -1));
        // Straight patterns: the outside piece is three steps away and slides one step into the
        // gap, e.g. (3, 0) from (3, 3) moves (6, 3) into (5, 3).
        matchableMoveCombinators.Add(i => Match3Combinator(i, 3, 0));
        matchableMoveCombinators.Add(i => Match3Combinator(i, -3, 0));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 0, 3));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 0, -3));
        // Middle-gap patterns: the extra offsets place the piece that slides between the first and
        // the outside item, e.g. (2, 0, 1, 1) from (3, 3) moves (4, 4) into (4, 3).
        matchableMoveCombinators.Add(i => Match3Combinator(i, 2, 0, 1, 1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 2, 0, 1, -1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, -2, 0, -1, 1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, -2, 0, -1, -1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 0, 2, 1, 1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 0, 2, -1, 1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 0, -2, 1, -1));
        matchableMoveCombinators.Add(i => Match3Combinator(i, 0, -2, -1, -1));
        // 2x2 patterns: the first item itself moves one step and completes a square around its
        // destination.
        matchableMoveCombinators.Add(i => MatchSquareCombinator(i, 1, 0, 1, 1));
        matchableMoveCombinators.Add(i => MatchSquareCombinator(i, 1, 0, 1, -1));
        matchableMoveCombinators.Add(i => MatchSquareCombinator(i, -1, 0, -1, 1));
        matchableMoveCombinators.Add(i => MatchSquareCombinator(i, -1, 0, -1, -1));
        matchableMoveCombinators.Add(i => MatchSquareCombinator(i, 0, 1, 1, 1));
        matchableMoveCombinators.Add(i => MatchSquareCombinator(i, 0, 1, -1, 1));
        matchableMoveCombinators.Add(i => MatchSquareCombinator(i, 0, -1, 1, -1));
        matchableMoveCombinators.Add(i => MatchSquareCombinator(i, 0, -1, -1, -1));
        boostMoveCombinators = new List<BoostCombinator>();
        boostMoveCombinators.Add(i => BoostUseCombinator(i, 0, 1));
        boostMoveCombinators.Add(i => BoostUseCombinator(i, 0, -1));
        boostMoveCombinators.Add(i => BoostUseCombinator(i, 1, 0));
        boostMoveCombinators.Add(i => BoostUseCombinator(i, -1, 0));
        // Offset (0, 0) stands for activating the boost in place by a click.
        boostMoveCombinators.Add(i => BoostUseCombinator(i, 0, 0));
    }

    /// <summary>
    /// Returns null for a blocked boost. A neighbour may be empty only if the boost can be
    /// activated by click. Otherwise it must hold a movable MoveableItem of a type the boost
    /// accepts, so the returned line can hold a null second entry.
    /// </summary>
    public MoveCombination BoostUseCombinator(BoostItem first, int dr, int dc) {
        if (first.blocked) {
            return null;
        }
        // The four neighbour offsets sum to 1 or -1, so only (0, 0) reaches the click branch
        // below.
        if (dc + dr != 0) {
            var cell = gridState[first.cell.row + dr, first.cell.column + dc];
            if (cell == null || cell.item == null && !first.canActivateByClick 
                       || cell.item != null && (!(cell.item is MoveableItem) || !cell.item.canMove || !first.IsAccept(cell.item.type))
            ) {
                return null;
            }
            return new MoveCombination(new AbstractItem[] {first, cell.item}, first.cell, cell);
        }
        if (first.canActivateByClick) {
            return new MoveCombination(new AbstractItem[] {first, first}, first.cell, first.cell);
        }
        return null;
    }

    /// <summary>
    /// The target one step away must be empty or hold a movable, selectable item. The cells at (dr,
    /// dc), (dr, 0) and (0, dc) from it must share the first item's clean type. E.g. first (3, 3)
    /// with (1, 0, 1, 1) targets (4, 3) and checks (5, 4), (5, 3) and (4, 4). The result runs from
    /// the first item's cell to the target.
    /// </summary>
    public MoveCombination MatchSquareCombinator(MatchableItem firstItem, int rowOffset, int columnOffset, int dr, int dc) {
        if (!firstItem || !firstItem.canMove || !firstItem.isSelectable) {
            return null;
        }
        var cell = firstItem.cell;
        var row = cell.row + rowOffset;
        var col = cell.column + columnOffset;
        if (!IsValid(row) || !IsValid(col)) {
            return null;
        }
        var targetCell = gridState[row, col];
        if (targetCell == null || targetCell.item != null && (!(targetCell.item is MoveableItem) || !targetCell.item.canMove || !targetCell.item.isSelectable)) {
            return null;
        }
        row = targetCell.row + dr;
        col = targetCell.column + dc;
        if (!IsValid(row) || !IsValid(col)) {
            return null;
        }
        var thirdCell = gridState[row, col];
        if (thirdCell == null || thirdCell.item == null || thirdCell.item.type.CleanType() != firstItem.type.CleanType()) {
            return null;
        }
        row = targetCell.row + dr;
        col = targetCell.column;
        if (!IsValid(row) || !IsValid(col)) {
            return null;
        }
        var additionalCell = gridState[row, col];
        if (additionalCell == null || additionalCell.item == null || additionalCell.item.type.CleanType() != firstItem.type.CleanType()) {
            return null;
        }
        row = targetCell.row;
        col = targetCell.column + dc;
        if (!IsValid(row) || !IsValid(col)) {
            return null;
        }
        var cell2 = gridState[row, col];
        if (cell2 == null || cell2.item == null || cell2.item.type.CleanType() != firstItem.type.CleanType()) {
            return null;
        }
        if (!MoveController.canSwipeCells(firstItem.cell, targetCell)) {
            return null;
        }
        return new MoveCombination(new AbstractItem[] {
            firstItem, thirdCell.item, additionalCell.item, cell2.item
        }, firstItem.cell, targetCell);
    }

    /// <summary>
    /// Builds a line of three in which the first item stays put. 'inside' is the gap to fill,
    /// 'outside' the far item and 'additional' the item next to the first. The outside item moves
    /// unless second offsets are given, in which case the item there moves into the gap. Unlike
    /// MatchSquareCombinator, src is the gap and dst the moving item's cell.
    /// </summary>
    public MoveCombination Match3Combinator(MatchableItem firstItem, int thirdRowOffset, int thirdColumnOffset, int secondRowOffset = 0, int secondColumnOffset = 0) {
        var first = firstItem.cell;
        var row = first.row + thirdRowOffset;
        var col = first.column + thirdColumnOffset;
        if (!IsValid(row) || !IsValid(col)) {
            return null;
        }
        int row2, col2, row3, col3;
        if (secondRowOffset == 0 && secondColumnOffset == 0) {
            // The axis with the larger offset carries the line; for (2, 1) the neighbour and the
            // gap stay in the first item's column at rows +1 and +2.
            if (Mathf.Abs(thirdRowOffset) > Mathf.Abs(thirdColumnOffset)) {
                var sign = Math.Sign(thirdRowOffset);
                col3 = first.column;
                row3 = first.row + sign;
                col2 = first.column;
                row2 = first.row + sign * 2;
            } else {
                var sign = Math.Sign(thirdColumnOffset);
                col3 = first.column + sign;
                row3 = first.row;
                col2 = first.column + sign * 2;
                row2 = first.row;
            }
        } else {
            col3 = first.column + secondColumnOffset;
            row3 = first.row + secondRowOffset;
            if (!IsValid(col3) || !IsValid(row3)) {
                return null;
            }
            col2 = first.column + Math.Sign(thirdColumnOffset);
            row2 = first.row + Math.Sign(thirdRowOffset);
        }
        // If the gap holds an item, it must differ in clean type from the first item and be a
        // movable, selectable MoveableItem. A boost there must also accept the first item's type.
        var insideCell = gridState[row2, col2];
        if (insideCell == null) {
            return null;
        }
        if (insideCell.item != null) {
            if (insideCell.item.type.CleanType() == first.item.type.CleanType()) {
                return null;
            }
            if (!(insideCell.item is MoveableItem) || !insideCell.item.canMove || !insideCell.item.isSelectable) {
                return null;
            }
            if (insideCell.item is BoostItem && !((BoostItem) insideCell.item).IsAccept(first.item.type)) {
                return null;
            }
        }
        var outsideCell = gridState[row, col];
        if (outsideCell == null || outsideCell.item == null || outsideCell.item.type.CleanType() != first.item.type.CleanType()) {
            return null;
        }
        var additionalCell = gridState[row3, col3];
        if (additionalCell == null || additionalCell.item == null || additionalCell.item.type.CleanType() != first.item.type.CleanType()) {
            return null;
        }
        AbstractItem moveableItem = null;
        if (secondRowOffset == 0 && secondColumnOffset == 0) {
            if (!((MoveableItem) outsideCell.item).canMove) {
                return null;
            }
            moveableItem = outsideCell.item;
        } else {
            if (!((MoveableItem) additionalCell.item).canMove) {
                return null;
            }
            moveableItem = additionalCell.item;
        }
        if (!MoveController.canSwipeCells(moveableItem.cell, insideCell)) {
            return null;
        }
        return new MoveCombination(new [] {
            first.item, additionalCell.item, outsideCell.item
        }, insideCell, moveableItem.cell);
    }

    
    /// <summary>
    /// Checks each matchable item as a line centre and as a block corner toward (+1, +1). Every
    /// line of three has a centre and every block has exactly one such corner, so one direction
    /// each covers all ready matches.
    /// </summary>
    public bool IsMatchAvailable() {
        foreach (var item in gridState.items) {
            if (!(item is MatchableItem)) {
                continue;
            }

            if (IsMatch3Center(item)) {
                return true;
            }

            if (IsMatch4Available(item, 1, 1)) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// True when any item of type DROPDOWN stands in a cell of type HOLE.
    /// </summary>
    public bool DropDownOnTargetCell() {
        foreach (var item in gridState.items) {
            if (item.type != ItemType.DROPDOWN) {
                continue;
            }
            if (item.cell.type != CellType.HOLE) {
                continue;
            }
            return true;
        }
        return false;
    }

    public bool IsMatchAvailable(int row, int column) {
        if (!IsValid(row) || !IsValid(column)) {
            return false;
        }
        var cell = gridState[row, column];
        if (cell == null || cell.item == null) {
            return false;
        }
        return IsMatchAvailable(cell.item);
    }

    /// <summary>
    /// True when the item is a line centre or an end of a line, in which case its orthogonal
    /// neighbour is checked as centre along that axis. It is also true when the item is a corner of
    /// a 2x2 block in any of the four diagonal directions.
    /// </summary>
    public bool IsMatchAvailable(AbstractItem item) =>
        item is MatchableItem && (IsMatch3Center(item)
        || IsMatch3Available(item.cell.row + 1, item.cell.column, 1, 0) || IsMatch3Available(item.cell.row - 1, item.cell.column, 1, 0)
        || IsMatch3Available(item.cell.row, item.cell.column + 1, 0, 1) || IsMatch3Available(item.cell.row, item.cell.column - 1, 0, 1)
        || IsMatch4Available(item, 1, 1) || IsMatch4Available(item, 1, -1) || IsMatch4Available(item, -1, -1) || IsMatch4Available(item, -1, 1));

    public bool IsMatch3Center(int row, int column) {
        if (!IsValid(row) || !IsValid(column)) {
            return false;
        }
        var cell = gridState[row, column];
        if (cell == null || cell.item == null) {
            return false;
        }
        return IsMatch3Center(cell.item);
    }

    private bool IsMatch3Center(AbstractItem item) =>
        IsMatch3Available(item, 0, 1) || IsMatch3Available(item, 1, 0);

    private bool IsMatch3Available(int y, int x, int dy, int dx) {
        if (!IsValid(y) || !IsValid(x)) {
            return false;
        }
        var cell = gridState[y, x];
        if (cell == null || cell.item == null) {
            return false;
        }
        return IsMatch3Available(cell.item, dy, dx);
    }

    /// <summary>
    /// Both cells at minus and plus (dy, dx) must be on the grid, non-empty and of the item's clean
    /// type.
    /// </summary>
    private bool IsMatch3Available(AbstractItem item, int dy, int dx) {
        var row1 = item.cell.row - dy;
        var col1 = item.cell.column - dx;
        if (!IsValid(row1) || !IsValid(col1)) {
            return false;
        }
        var row2 = item.cell.row + dy;
        var col2 = item.cell.column + dx;
        if (!IsValid(row2) || !IsValid(col2)) {
            return false;
        }
        var item1 = gridState[row1, col1];
        if (ItemIsEmpty(item1) || item1.item.type.CleanType() != item.type.CleanType()) {
            return false;
        }
        var item2 = gridState[row2, col2];
        if (ItemIsEmpty(item2) || item2.item.type.CleanType() != item.type.CleanType()) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The other three corners of the block, at (dy, 0), (dy, dx) and (0, dx), must share the
    /// item's clean type.
    /// </summary>
    private bool IsMatch4Available(AbstractItem item, int dy, int dx) {
        var row = item.cell.row + dy;
        var col = item.cell.column;
        if (!IsValid(row) || !IsValid(col)) {
            return false;
        }
        var cell = gridState[row, col];
        if (ItemIsEmpty(cell) || cell.item.type.CleanType() != item.type.CleanType()) {
            return false;
        }
        row = item.cell.row + dy;
        col = item.cell.column + dx;
        if (!IsValid(row) || !IsValid(col)) {
            return false;
        }
        cell = gridState[row, col];
        if (ItemIsEmpty(cell) || cell.item.type.CleanType() != item.type.CleanType()) {
            return false;
        }
        row = item.cell.row;
        col = item.cell.column + dx;
        if (!IsValid(row) || !IsValid(col)) {
            return false;
        }
        cell = gridState[row, col];
        if (ItemIsEmpty(cell) || cell.item.type.CleanType() != item.type.CleanType()) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Both axes are bounded to 0..9, so every check here assumes a 10 by 10 grid.
    /// </summary>
    public static bool IsValid(int index) =>
        10 > index && 0 <= index;

    public static bool ItemIsEmpty(Cell cell) {
        return cell == null || cell.item == null;
    }

    private delegate MoveCombination MatchableCombinator(MatchableItem item);
    private delegate MoveCombination BoostCombinator(BoostItem item);
    
    /// <summary>
    /// One candidate move: the items that would line up, the two cells involved, and a weight that
    /// stays 0 until CalcWeight sets it.
    /// </summary>
    [Serializable]
    public class MoveCombination {
        public AbstractItem[] line;
        public Cell src;
        public Cell dst;
        public int weight;
        public MoveCombination(AbstractItem[] line, Cell src, Cell dst) {
            this.line = line;
            this.src = src;
            this.dst = dst;
        }
    }
}
