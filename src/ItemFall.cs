/*
 * Moves pieces into cells that have emptied. processAvailable reports whether any piece can still
 * drop or any source cell is empty. Process then runs the moves one pass per frame until a pass
 * changes nothing. The find* helpers choose each destination by walking the current page through
 * GetScrolledCell and reading walls, vacancy and whether items can move. FallDownToCellBlocked
 * decides whether a diagonal slide is allowed by looking up the target column. Only cells whose
 * row is under 10 plus the page's scroll offset take part.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

/*
	ItemFall занимается тем, что "роняет" предметы, освободившие ячейки.
	processAvailable true, когда есть куда падать.

	The End.
*/
public class ItemFall : GridAction {
	/// <summary>
	/// Resolved once in Awake.
	/// </summary>
	ItemFactory itemFactory;

	protected override void Awake() {
		base.Awake();
		itemFactory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
	}

	/// <summary>
	/// True as soon as one counted cell is an empty source, or holds a movable piece that could
	/// drop straight or slide diagonally; the straight test runs with checkIntersect false, like
	/// every other call here outside the first pass.
	/// </summary>
	override public bool processAvailable {
		get {
			return gridState.Any(c =>
					c.row < 10 + gridState.curPage.scrolled && // последние 10 ячеек - предтечи
					((c.source && c.item == null) ||
					(ReadyForFall(c, false, false) && (findFallDownCell(c, false) != c || findFallSideCell(c) != c)))
			);
		}
	}

	/// <summary>
	/// One step a frame, lowest rows first: a piece drops straight down as far as it can, or out of
	/// the portal below its cell, or else diagonally into a cell that nothing above will fill; an
	/// empty source gets a new piece from the factory, dropping in from above. Ends when a step
	/// moves nothing.
	/// </summary>
	override public IEnumerator Process() {
		bool moved;
		do {
			moved = false;
			// The list is sorted deepest row first, so a lower piece vacates its cell before the
			// piece above it is tested. For example, pieces at rows 3 and 4 over empty rows 5 to 9
			// end at rows 9 and 8 in one pass.
			var cells = gridState.Where(c => c.row < 10 + gridState.curPage.scrolled).OrderByDescending(c => c.row).ToList();
			foreach (var c in cells) {
				if (!ReadyForFall(c, false, false)) continue;
				var dst = findFallDownCell(c, true);
				if (dst != c) {
					// A move is made by pointing the piece at its destination cell; the piece is
					// not placed directly.
					c.item.cell = dst;
					moved = true;
				}
				else if (c.toDownPortalLink != null && ProcessPortal(c)) {
					moved = true;
				}
			}
			// The second loop only looks at pieces that still cannot drop straight after the first
			// loop, so a straight drop always wins over a diagonal slide.
			foreach (var c in cells) {
				if (!ReadyForFall(c, false, false) || findFallDownCell(c, false) != c) continue;
				var side = findFallSideCell(c);
				// A diagonal slide is taken only when nothing in the target's own column would
				// fall into that cell.
				if (side != c && FallDownToCellBlocked(side.row, side.column)) {
					c.item.cell = side;
					moved = true;
				}
			}
			// The Where is evaluated here, after the moves above, so source cells emptied during
			// this pass are refilled in the same pass; each new piece starts one unit above its
			// cell.
			foreach (var c in cells.Where(c => c.source && c.item == null)) {
				var item = itemFactory.Create(ItemType.ANY);
				item.transform.position = c.transform.position + Vector3.up;
				item.cell = c;
				moved = true;
			}
			// The loop waits a frame only after a pass that changed something, and stops on the
			// first pass that moved nothing.
			if (moved) yield return null;
		} while (moved);
	}

	/// <summary>
	/// If the portal below hands back an item, that item is dropped from its arrival cell as far as
	/// it can fall, and the method reports a move.
	/// </summary>
	bool ProcessPortal(Cell dst) {
		var portalOut = dst.ActivatePortal(CellMoveDirection.DOWN);
		if (portalOut != null) {
			portalOut.cell = findFallDownCell(portalOut.cell, true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Walks up the column from the cell above row. It returns false when the cell at row is a
	/// source. It returns true when the cell above is off the page or holds a piece that won't drop
	/// straight. It climbs further through empty cells. For example, target at row 5, row 4 empty,
	/// and row 3 holding a fixed piece gives true.
	/// </summary>
	bool FallDownToCellBlocked(int row, int column) {
		var dst = gridState.curPage[row, column];
		var check = gridState.curPage[row - 1, column];
		if (dst.source) return false; // источник всегда бросит элемент
		if (check == null || check.item != null && (!ReadyForFall(check, false, false) || findFallDownCell(check, false) == check)) {
			return true;
		}

		if (check != null && check.item == null) {
			return FallDownToCellBlocked(row - 1, column);
		}

		return false;
	}

	Cell findFallSideCell(Cell src) {
		Cell dst;
		// A coin flip picks which side is tried first; the other side is the fallback, and src
		// comes back when neither works.
		if (UnityEngine.Random.Range(-1f, 1f) > 0) {
			dst = findFallRightCell(src);
			if (dst == src) dst = findFallLeftCell(src);
		}
		else {
			dst = findFallLeftCell(src);
			if (dst == src) dst = findFallRightCell(src);
		}

		return dst;
	}

	/// <summary>
	/// Recursively follows empty cells downward and stops at a wall under the cell, at row 9 or
	/// deeper, or before a missing or occupied cell. For example, starting at row 2 with rows 3 and
	/// 4 empty and row 5 occupied, it returns the row 4 cell.
	/// </summary>
	Cell findFallDownCell(Cell src, bool checkIntersect) {
		if (src.hasDownWall) return src; //под нами стена - дальше не бежим
		if (src.row >= 9) return src;
		var dst = gridState.curPage.GetScrolledCell(src.row + 1, src.column);
		if (!Vacant(dst) || (checkIntersect && intersectsWithFallDown(src, dst))) return src;

		return findFallDownCell(dst, checkIntersect);
	}

	Cell findFallRightCell(Cell src) {
		var sideCell = gridState.curPage.GetScrolledCell(src.row, src.column + 1);
		var downCell = gridState.curPage.GetScrolledCell(src.row + 1, src.column);
		var cross = gridState.curPage.GetScrolledCell(src.row + 1, src.column + 1);

		// The diagonal cell must be vacant and reachable by at least one L-shaped path: across
		// into the side cell and then down, or down into the lower cell and then across. Each path
		// needs passable cells and no wall on either step.
		if (!Vacant(cross) || intersectsWithFallDown(src, cross) || ((!TransientCell(sideCell) || src.hasRightWall || sideCell.hasDownWall) &&
		    (!TransientCell(downCell) || src.hasDownWall || downCell.hasRightWall))) {
			return src;
		}

		return cross;
	}

	Cell findFallLeftCell(Cell src) {
		var sideCell = gridState.curPage.GetScrolledCell(src.row, src.column - 1);
		var downCell = gridState.curPage.GetScrolledCell(src.row + 1, src.column);
		var cross = gridState.curPage.GetScrolledCell(src.row + 1, src.column - 1);

		// This mirrors the right-hand test. Here the wall between src and its left neighbour is
		// the side cell's right wall, and the wall between the lower cell and the diagonal cell is
		// the diagonal cell's right wall.
		if (!Vacant(cross) || intersectsWithFallDown(src, cross) || ((!TransientCell(sideCell) || sideCell.hasRightWall || sideCell.hasDownWall) &&
		    (!TransientCell(downCell) || src.hasDownWall || cross.hasRightWall))) {
			return src;
		}

		return cross;
	}

	/// <summary>
	/// Every call in this class passes false for both flags, so only item presence, type and
	/// canMove are checked.
	/// </summary>
	bool ReadyForFall(Cell cell, bool checkX = true, bool checkY = true) {
		return cell && cell.item != null && cell.item is MoveableItem && cell.item.canMove &&
		       (!checkX || Mathf.Abs(cell.transform.position.x - cell.item.transform.position.x) < 0.5f) &&
		       (!checkY || Mathf.Abs(cell.transform.position.y - cell.item.transform.position.y) < 0.5f);
	}

	bool MovingCell(Cell cell) {
		return cell && cell.item != null && (cell.transform.localPosition - cell.item.transform.localPosition).magnitude > 0.01f;
	}

	bool Vacant(Cell dst) {
		return dst != null && dst.item == null;
	}

	/// <summary>
	/// A cell can be passed through when it exists and is either empty or holds a movable item; a
	/// missing cell blocks the path.
	/// </summary>
	bool TransientCell(Cell c) {
		return c != null && (c.item == null || c.item.canMove);
	}

	bool intersectsWithFallDown(Cell src, Cell dst) {
		return false;
	}
}
