/*
 * Builds and holds one page of a match grid from a level descriptor: a rows × 10 array of Cell
 * slots filled with cells, preset items, portal links and generated items, ringed by empty border
 * cells. Load places the cells, links portals, then fills items in shuffled cell order, re-rolling
 * an item up to 10 times while the CombinationAnalyzer reports a match, and rebuilding the whole
 * page (Clean, then start over) up to 100 times. ScrollShift lowers every cell.row by the shift,
 * so rows become view-relative while the array and indexer keep page indices.
 * StartMoveDirectionCell chains moving cells and staggers their animations after Load and on each
 * enable. Awake looks up the factories, so Load must run after it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GridStatePage : MonoBehaviour, IEnumerable<Cell>
{
    /// <summary>
    /// Indexed by page row, not by view row; each row holds 10 slots, though Load only fills
    /// columns 0 to 8.
    /// </summary>
    public GridRow[] rows;

    [NonSerialized]
    private CellFactory cellFactory;

    [NonSerialized]
    private ItemFactory itemFactory;

    [NonSerialized]
    private ItemCoverFactory itemCoverFactory;

    [NonSerialized]
    private CombinationAnalyzer combinationAnalyzer;

    public LevelDescriptor.PageDescriptor pageDescriptor;

    /// <summary>
    /// Number of rows the view is shifted down the page; every cell.row has already been reduced by
    /// this amount.
    /// </summary>
    [ReadOnly]
    public int scrolled;

    /// <summary>
    /// Looks up the factories and the analyzer through GlobalCacheFinder; Load and Clean depend on
    /// these being set.
    /// </summary>
    void Awake()
    {
        this.cellFactory = GlobalCacheFinder.FindObjectOfType<CellFactory>();
        this.itemFactory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
        this.combinationAnalyzer = GlobalCacheFinder.FindObjectOfType<CombinationAnalyzer>();
        this.itemCoverFactory = GlobalCacheFinder.FindObjectOfType<ItemCoverFactory>();
    }

    /// <summary>
    /// Returns the empty cells, cells with their items, and loose items that are direct children of
    /// this transform to their pools, then clears every grid slot. Each release is wrapped so that
    /// one failure does not stop the others.
    /// </summary>
    public void Clean()
    {
        // ToArray takes a snapshot first, so releasing objects while looping does not change the
        // sequence being walked.
        foreach (var empty in this.transform.OfType<Transform>().Select(GlobalCacheFinder.GetComponentCached<CellEmpty.EmptyCell>).Where(i => i != null).ToArray())
        {
            try
            {
                empty.PoolRelease();
            }
            catch (Exception) { }
        }
        foreach (var cell in this.transform.OfType<Transform>().Select(GlobalCacheFinder.GetComponentCached<Cell>).Where(i => i != null).ToArray())
        {
            try
            {
                if (cell.item != null)
                {
                    cell.item.PoolRelease();
                    // The item is released before its cell and the reference is cleared, so the
                    // later AbstractItem pass does not reach it through the cell.
                    cell.item = null;
                }
                cell.PoolRelease();
            }
            catch (Exception) { }
        }
        foreach (var item in this.transform.OfType<Transform>().Select(GlobalCacheFinder.GetComponentCached<AbstractItem>).Where(i => i != null).ToArray())
        {
            try
            {
                item.PoolRelease();
            }
            catch (Exception) { }
        }

        // Slots are cleared by index over all 10 columns, which also resets slots whose cell
        // failed to release.
        for (int i = 0; i < rows.Length; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                this[i, j] = null;
            }
        }
    }

    /// <summary>
    /// The getter returns null for any index outside the array, so neighbour probes at row -1 or
    /// column 10 are allowed. The setter does no bounds check.
    /// </summary>
    public Cell this[int i, int j]
    {
        get
        {
            if (rows == null || i < 0 || i >= rows.Length || j < 0 || j >= 10)
            {
                return null;
            }
            return rows[i].cells[j];
        }
        set
        {
            rows[i].cells[j] = value;
        }
    }

    /// <summary>
    /// Adds scrolled to a view row to get the page row, e.g. view row 2 with scrolled 4 reads page
    /// row 6.
    /// </summary>
    public Cell GetScrolledCell(int i, int j)
    {
        return this[i + scrolled, j];
    }

    /// <summary>
    /// Yields the non-null slots row by row, left to right, by array position rather than by
    /// cell.row.
    /// </summary>
    public IEnumerator<Cell> GetEnumerator()
    {
        if (rows == null)
        {
            yield break;
        }
        for (int i = 0; i < rows.Length; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                if (this[i, j] != null)
                {
                    yield return this[i, j];
                }
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    /// <summary>
    /// The build runs in stages: cells, portals, a generated fill checked against the analyzer,
    /// border empty cells, removal of ZERO items, and finally the lane animations.
    /// </summary>
    public void Load(int pageNumber, LevelDescriptor descriptor)
    {
        this.pageDescriptor = descriptor.pages[pageNumber];
        // Offset that centres the occupied cells on the page origin; it reads pageDescriptor, so
        // it must come after the assignment above.
        var prefered = PreferLocalPosition;
        rows = new GridRow[descriptor.pages[pageNumber].rows.Length];
        for (int i = 0; i < descriptor.pages[pageNumber].rows.Length; i++)
        {
            rows[i] = new GridRow();
        }
        // Budget of whole-page rebuilds shared by every goto below; once it reaches 0 the current
        // layout is kept whatever the analyzer reports.
        var clean = 100;
        // A restart jumps here. It keeps the rows array, which Clean has already nulled, and
        // creates every cell again from the descriptor.
        try_again:
        scrolled = 0;
        for (int row = 0; row < descriptor.pages[pageNumber].rows.Length; row++)
        {
            for (int column = 0; column < 9; column++)
            {
                var cellDescriptor = descriptor[pageNumber, row, column];
                var cell = cellFactory.Create(cellDescriptor.cell);
                // When the factory returns no cell, the slot stays null and the position later
                // counts as a gap for the border pass.
                if (cell == null)
                {
                    continue;
                }
                cell.moveDirection = cellDescriptor.cellMoveDirection;
                cell.row = row;
                cell.column = column;
                this[row, column] = cell;
                cell.SetCover(cellDescriptor.cellCover, true);
                // Column 0 sits at x -4 and column 8 at x 4, and row 0 at y 4.5 going down one
                // unit per row, e.g. row 2, column 5 gives (1, 2.5) plus the offset.
                cell.transform.localPosition = prefered + new Vector3(-4 + column, 4.5f - row, 0);
                cell.Init(cellDescriptor);
                // Cells whose descriptor item is ANY get no item here; the shuffled pass below
                // creates one for them.
                if (cellDescriptor.item != ItemType.ANY)
                {
                    cell.item = itemFactory.Create(cellDescriptor.item, visible: true);
                    cell.item.transform.localPosition = cell.transform.localPosition;
                    // A stored state is applied only when the created item supports state and the
                    // descriptor gives one.
                    if (cell.item is ItemWithState && cellDescriptor.state != null)
                    {
                        (cell.item as ItemWithState).state = cellDescriptor.state.Value;
                    }
                    if (cellDescriptor.containerItem != ItemType.ANY)
                    {
                        // The container is created hidden and attached to the item through Setup.
                        var container = itemFactory.Create(cellDescriptor.containerItem, visible: false) as ContainerItem;
                        container.Setup(cell.item);
                    }
                }
            }
        }

        // Links portals once every cell exists, because an exit may point to any cell on the page.
        foreach (var cell in this)
        {
            var cellDescriptor = descriptor[pageNumber, cell.row, cell.column];
            if (cellDescriptor.portals.Length == 0)
            {
                cell.SetupPortals(null, null, null, false, false, false);
                continue;
            }
            Cell left = null, right = null, bottom = null;
            bool leftAvailable = false, rightAvailable = false, bottomAvalable = false;

            LevelDescriptor.PortalDescriptor pd;

            // An exit portal in a direction is paired with the cell whose descriptor has a
            // non-exit portal with the same direction and number; FirstOrDefault takes the first
            // such cell in row-major order.
            pd = cellDescriptor.portals.Where(k => k.direction == CellMoveDirection.LEFT && k.exit).FirstOrDefault();
            if (pd != null)
            {
                left = this.Where(c => descriptor[pageNumber, c.row, c.column].portals.Where(k => k.direction == CellMoveDirection.LEFT && !k.exit && k.number == pd.number).Any()).FirstOrDefault();
            }

            pd = cellDescriptor.portals.Where(k => k.direction == CellMoveDirection.RIGHT && k.exit).FirstOrDefault();
            if (pd != null)
            {
                right = this.Where(c => descriptor[pageNumber, c.row, c.column].portals.Where(k => k.direction == CellMoveDirection.RIGHT && !k.exit && k.number == pd.number).Any()).FirstOrDefault();
            }

            pd = cellDescriptor.portals.Where(k => k.direction == CellMoveDirection.DOWN && k.exit).FirstOrDefault();
            if (pd != null)
            {
                bottom = this.Where(c => descriptor[pageNumber, c.row, c.column].portals.Where(k => k.direction == CellMoveDirection.DOWN && !k.exit && k.number == pd.number).Any()).FirstOrDefault();
            }

            // The available flags only record whether this cell itself has a non-exit portal in
            // that direction.
            pd = cellDescriptor.portals.Where(k => k.direction == CellMoveDirection.LEFT && !k.exit).FirstOrDefault();
            leftAvailable = pd != null;
            pd = cellDescriptor.portals.Where(k => k.direction == CellMoveDirection.RIGHT && !k.exit).FirstOrDefault();
            rightAvailable = pd != null;

            pd = cellDescriptor.portals.Where(k => k.direction == CellMoveDirection.DOWN && !k.exit).FirstOrDefault();
            bottomAvalable = pd != null;

            cell.SetupPortals(left, right, bottom, leftAvailable, rightAvailable, bottomAvalable);
        }

        // Every cell, preset ones included, goes through the checks below in the order Shuffle
        // returns, and covers are attached only in this pass.
        var cells = this.Shuffle();
        foreach (var cell in cells)
        {
            var attempt = 10;
            // The descriptor is read by page row (cell.row + scrolled) before ScrollShift changes
            // cell.row.
            var cellDescriptor = descriptor[pageNumber, cell.row + this.scrolled, cell.column];
            // Shifts the view so this cell lands near view row 5, clamped to the scroll range,
            // e.g. row 12 with 4 rows available becomes row 8.
            this.ScrollShift(cell.row - 5);
            while (cell.item == null)
            {
                // The item is shown only when no cell lies above it in the same column.
                var visible = this.Where(i => i.row < cell.row && i.column == cell.column).Count() == 0;
                cell.item = this.itemFactory.Create(cellDescriptor.item, visible: visible, ice: cellDescriptor.itemCover == ItemCoverType.ICE);
                if (cell.item != null)
                {
                    cell.item.transform.localPosition = cell.transform.localPosition;
                    if (cellDescriptor.containerItem != ItemType.ANY)
                    {
                        var container = itemFactory.Create(cellDescriptor.containerItem, visible: false) as ContainerItem;
                        container.Setup(cell.item);
                    }
                }
                // Re-rolls while a match exists, but at most 10 times per cell and only while the
                // rebuild budget remains; after that the item is kept and the check below decides.
                if (this.combinationAnalyzer.IsMatchAvailable() && clean > 0 && attempt > 0)
                {
                    attempt--;
                    cell.item.PoolRelease();
                    cell.item = null;
                }
            }
            // A remaining match or a positive DropDownOnTargetCell throws away the whole page and
            // starts again, as long as the budget allows.
            if (this.combinationAnalyzer.IsMatchAvailable() || this.combinationAnalyzer.DropDownOnTargetCell())
            {
                if (clean > 0)
                {
                    this.Clean();
                    clean--;
                    goto try_again;
                }
            }
            if (cell.item is ItemWithCover)
            {
                (cell.item as ItemWithCover).cover = itemCoverFactory.Create(cellDescriptor.itemCover);
            }
        }
        // When the analyzer's Any reports false for the finished page, the page is also rebuilt
        // while the budget allows.
        if (!this.combinationAnalyzer.Any() && clean > 0)
        {
            this.Clean();
            clean--;
            goto try_again;
        }
        // Returns to scroll 0 so that cell.row matches the array row again.
        this.ScrollShift(-this.scrolled);

        // Scans one slot beyond the grid on every side. A missing slot gets an empty cell only if
        // some real cell lies in its 3×3 neighbourhood, e.g. a lone cell at (0,0) gets 8 empty
        // cells around it.
        for (int i = -1; i <= descriptor.pages[pageNumber].rows.Length; i++)
        {
            for (int j = -1; j < 11; j++)
            {
                if (this[i, j] == null)
                {
                    bool empty = false;
                    for (var i1 = i - 1; i1 <= i + 1; i1++)
                    {
                        for (var j1 = j - 1; j1 <= j + 1; j1++)
                        {
                            if (this[i1, j1] != null)
                            {
                                empty = true;
                                break;
                            }
                        }
                    }
                    if (!empty)
                    {
                        continue;
                    }
                    // The empty cell is placed with the same position formula as real cells, and
                    // its Angle children configure themselves afterwards.
                    var emptyCell = cellFactory.CreateEmptyCell(i, j);
                    emptyCell.transform.localPosition = prefered + new Vector3(-4 + j, 4.5f - i, 0);
                    foreach (var angle in emptyCell.transform.GetComponentsInChildren<CellEmpty.Angle>())
                    {
                        angle.Configure();
                    }
                }
            }
        }

        for (int i = 0; i < descriptor.pages[pageNumber].rows.Length; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                var cell = this[i, j];
                // ZERO items take part in generation and in the match checks, and are removed only
                // once the layout is final, leaving those cells without items.
                if (cell != null && cell.item != null && cell.item.type == ItemType.ZERO)
                {
                    cell.item.PoolRelease();
                    cell.item = null;
                }
            }
        }

        ScrollShift(-this.scrolled);

        this.StartMoveDirectionCell();
    }

    /// <summary>
    /// Runs the lane animations again each time the page is enabled, then broadcasts PageActivated
    /// with this page's GameObject.
    /// </summary>
    void OnEnable()
    {
        this.StartMoveDirectionCell();
        Broadcaster.Broadcast("PageActivated", null, this.gameObject);
    }

    /// <summary>
    /// Groups moving cells into chains ("lans"): each chain follows moveDirection forward from a
    /// cell, then extends backward. A cell belongs to at most one chain.
    /// </summary>
    void StartMoveDirectionCell()
    {
        List<List<Cell>> lans = new List<List<Cell>>();
        foreach (var cell in this)
        {
            if (cell.moveDirection == CellMoveDirection.NONE || lans.Any(p => p.Where(n => n == cell).Any()))
            {
                continue;
            }
            var lan = new List<Cell>();
            lan.Add(cell);
            bool complete = false;
            while (!complete)
            {
                Cell target = null;
                // Looks up cells by cell.row through the indexer, so this relies on scrolled being
                // 0; any direction other than the four cases ends the chain.
                switch (lan.Last().moveDirection)
                {
                    case CellMoveDirection.DOWN: target = this[lan.Last().row + 1, lan.Last().column]; break;
                    case CellMoveDirection.UP: target = this[lan.Last().row - 1, lan.Last().column]; break;
                    case CellMoveDirection.LEFT: target = this[lan.Last().row, lan.Last().column - 1]; break;
                    case CellMoveDirection.RIGHT: target = this[lan.Last().row, lan.Last().column + 1]; break;
                }
                if (target != null && target.moveDirection == CellMoveDirection.NONE)
                {
                    target = null;
                }
                // Stops at a cell already in any chain, which also ends loops where the directions
                // point in a circle.
                if (lans.Where(p => p.Where(n => n == target).Any()).Any() || lan.Where(n => n == target).Any())
                {
                    target = null;
                }
                if (target == null)
                {
                    complete = true;
                }
                else
                {
                    lan.Add(target);
                }
            }
            complete = false;
            while (!complete)
            {
                var first = lan.First();
                Cell srt = null;
                // Finds a neighbour pointing into the chain's first cell. When several do, the
                // later checks overwrite srt, so right, then left, then below, then above takes
                // precedence.
                if (this[first.row - 1, first.column] != null && this[first.row - 1, first.column].moveDirection == CellMoveDirection.DOWN)
                {
                    srt = this[first.row - 1, first.column];
                }
                if (this[first.row + 1, first.column] != null && this[first.row + 1, first.column].moveDirection == CellMoveDirection.UP)
                {
                    srt = this[first.row + 1, first.column];
                }
                if (this[first.row, first.column - 1] != null && this[first.row, first.column - 1].moveDirection == CellMoveDirection.RIGHT)
                {
                    srt = this[first.row, first.column - 1];
                }
                if (this[first.row, first.column + 1] != null && this[first.row, first.column + 1].moveDirection == CellMoveDirection.LEFT)
                {
                    srt = this[first.row, first.column + 1];
                }
                if (lans.Where(p => p.Where(n => n == srt).Any()).Any() || lan.Where(n => n == srt).Any())
                {
                    srt = null;
                }
                if (srt == null)
                {
                    complete = true;
                }
                else
                {
                    lan.Insert(0, srt);
                }
            }
            lans.Add(lan);
        }
        foreach (var lan in lans)
        {
            // The per-cell step is 2 seconds split across the chain, but never less than 0.3, e.g.
            // 4 cells step 0.5 (total 2.0) and 10 cells step 0.3 (total 3.0).
            var delay = Mathf.Max(0.3f, 2f / lan.Count);
            var current = 0;
            foreach (var cell in lan)
            {
                current += 1;
                cell.PlayAnim(current * delay, lan.Count * delay);
            }
        }
    }

    public bool canScroll
    {
        get
        {
            return this.scrollAvailable > 0;
        }
    }

    /// <summary>
    /// Rows still left to scroll: the highest current cell.row minus 9, never below 0, e.g. rows up
    /// to 13 at scroll 0 give 4. LINQ Max needs at least one cell here.
    /// </summary>
    public int scrollAvailable
    {
        get
        {
            return Mathf.Max(0, this.Select(i => i.row).Max() - 10 + 1);
        }
    }

    /// <summary>
    /// Clamps the shift to between -scrolled and scrollAvailable, so scrolled stays within 0 and
    /// the last row, e.g. asking for 10 with 4 available shifts by 4.
    /// </summary>
    public void ScrollShift(int rowCount)
    {
        rowCount = Mathf.Clamp(rowCount, -scrolled, scrollAvailable);
        this.scrolled += rowCount;
        foreach (var cell in this)
        {
            cell.row -= rowCount;
        }
    }

    /// <summary>
    /// The page moves up one unit per scrolled row, matching the one-unit row spacing, with a sine
    /// ease-out over 1 second plus a distance term. The final assignment snaps to the exact end,
    /// since the loop can stop short of t reaching duration.
    /// </summary>
    public IEnumerator Scroll(int rowCount, bool instant = false)
    {
        ScrollShift(rowCount);
        var finalPosition = Vector3.up * this.scrolled;
        if (!instant)
        {
            var startPosisiton = this.transform.localPosition;
            var duration = 1 + Mathf.Abs(startPosisiton.y - finalPosition.y) / AbstractItem.moveSpeed;
            for (float t = 0; t < duration; t += Time.deltaTime)
            {
                var eased = Mathf.Sin(t / duration * Mathf.PI / 2);
                this.transform.localPosition = Vector3.Lerp(startPosisiton, finalPosition, eased);
                yield return null;
            }
        }
        this.transform.localPosition = finalPosition;
    }
    public class GridRow
    {
        public Cell[] cells = new Cell[10];
    }

    /// <summary>
    /// Centre of the bounding box of non-NONE cells, negated, e.g. columns 1 to 7 and rows 0 to 5
    /// give (0, -2). With no such cells the result is zero. Pages with more than 10 rows are
    /// centred vertically at 0.
    /// </summary>
    private Vector3 PreferLocalPosition
    {
        get
        {
            float xl = 10, xr = -10, yt = 10, yb = -10, firstRowY = 4.5f, firstColumnX = -4;
            for (int i = 0; i < this.pageDescriptor.rows.Length; i++)
            {
                var y = firstRowY - i;
                for (int j = 0; j < this.pageDescriptor.rows[i].cells.Length; j++)
                {
                    if (this.pageDescriptor.rows[i].cells[j].cell != CellType.NONE)
                    {
                        var x = firstColumnX + j;
                        xl = Mathf.Min(xl, x);
                        yt = Mathf.Min(yt, y);
                        xr = Mathf.Max(xr, x);
                        yb = Mathf.Max(yb, y);
                    }
                }
            }
            if (this.pageDescriptor.rows.Length > 10)
            {
                yb = 5;
                yt = -5;
            }
            var lt = new Vector2(xl, yt);
            var rb = new Vector2(xr, yb);
            return -(rb + lt) / 2;
        }
    }
}
