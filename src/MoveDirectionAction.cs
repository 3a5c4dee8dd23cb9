/*
 * Shifts each item on a cell with a move direction one cell that way on the current page. All
 * moves are recorded from the page before any destination is written, so items along a chain of
 * moving cells advance together instead of overwriting each other. An item with no target cell is
 * offered to the source cell's portal in that direction, and is collected when the portal returns
 * null.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;



public class MoveDirectionAction : GridAction
{
	public override bool processAvailable
	{
		get
		{
			return gridState.curPage.Where(cell => cell.moveDirection != CellMoveDirection.NONE).Count() > 0;
		}
	}

	public class Displace{
		public Cell src;
		public Cell dst;
		public AbstractItem item;
	}
	private class Node {
		public Cell src;
		public Cell dst;
	}

	/// <summary>
	/// Reused between runs and cleared at the start of each Process.
	/// </summary>
	private List<Displace> displacement = new List<Displace>();

	public override IEnumerator Process()
	{
		displacement.Clear();

		foreach(var cell in gridState.curPage){
			if(cell.moveDirection != CellMoveDirection.NONE) {
				var neighborCell = getTargetCell(cell);
				// A directed cell with no item records nothing, so its target keeps its own item
				// unless another move writes there.
				if (cell.item != null)
				{
					Displace dis = new Displace();
					dis.src = cell;
					dis.dst = neighborCell;
					dis.item = cell.item;
					displacement.Add(dis);
				}
			}
		}
		foreach (var dis in displacement)
		{
			if (dis.dst != null)
			{
				dis.dst.item = dis.item;
			}
		}
		foreach (var dis in displacement)
		{
			if (dis.dst == null)
			{
				if (dis.src.ActivatePortal(dis.src.moveDirection, dis.item) == null)
					dis.item.CollectingAbstractItem();
			}
		}


		// Yields one frame so the action completes as a coroutine.
		yield return null;
	}

	private Cell getTargetCell(Cell src)
	{
        Cell target = null;
        // UP lowers the row and DOWN raises it; e.g. UP from row 4, column 2 asks for (3, 2). NONE
        // leaves the target null.
        switch(src.moveDirection)
        {
            case CellMoveDirection.UP:
                target = gridState.curPage.GetScrolledCell(src.row - 1, src.column);
                break;
            case CellMoveDirection.DOWN:
                target = gridState.curPage.GetScrolledCell(src.row + 1, src.column);
                break;
            case CellMoveDirection.LEFT:
                target = gridState.curPage.GetScrolledCell(src.row, src.column - 1);
                break;
            case CellMoveDirection.RIGHT:
                target = gridState.curPage.GetScrolledCell(src.row, src.column + 1);
                break;
        }
        return target;
	}
}
