/*
 * Default swap controller. A tap selects a cell, and a second tap on a neighbour or a drag from a
 * cell swaps the two items when canSwipeCells allows it. A quick second tap on a selected
 * click-activatable boost activates the boost in place. SwipeItems hands Process to the grid loop.
 * Process swaps the items and fires a boost that takes part; if no boost fired and no match is
 * available, it swaps them back and sets cmdFailed. Turns drop once for a boost activation or for
 * a plain swap that stands.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class MoveController : GridController
{
	/// <summary>
	/// In seconds, compared against Time.time: two taps on the same selected boost count as a
	/// double tap only when the second comes within half a second of the first.
	/// </summary>
	const float DOUBLE_CLICK_TIMEOUT = 0.5f;
	CombinationAnalyzer combinationAnalyzer;
	TurnCounter turnCounter;
	SpriteRenderer selection;
	Cell src;
    Cell dst;
    bool pressed;
    float lastClickTime;
    
	public override void Awake()
	{
		base.Awake();
		selection = GetComponentInChildren<SpriteRenderer>();
		combinationAnalyzer = GlobalCacheFinder.FindObjectOfType<CombinationAnalyzer>();
        turnCounter = GlobalCacheFinder.FindObjectOfType<TurnCounter>();
	}

	
	void Start()
	{
		src = null;
		dst = null;
		selection.enabled = false;
		activateDefault();
	}

	/// <summary>
	/// A cell qualifies when it is empty or holds a MoveableItem that can move and is selectable. A
	/// null cell never qualifies.
	/// </summary>
	static bool isMoveableCell(Cell cell) 
	{
		return cell != null && (
			cell.item == null || (
				(cell.item as MoveableItem) != null && 
				(cell.item as MoveableItem).canMove &&
				(cell.item as MoveableItem).isSelectable
			)
		);
	}

	public static bool canSwipeCells(Cell src, Cell dst)
	{
        if (src == null || dst == null || src.Distance(dst) != 1) return false;

        // Each wall is stored on one cell of a pair. A move to row+1 or column+1 checks src, and
        // the reverse move checks dst, so one edge blocks both directions.
        if (src.row+1 == dst.row && src.hasDownWall) return false;
        if (src.row-1 == dst.row  && dst.hasDownWall) return false;
        if (src.column+1 == dst.column && src.hasRightWall) return false;
        if (src.column-1 == dst.column && dst.hasRightWall) return false;

        // The swap is allowed when src is movable and dst is empty. It is also allowed when both
        // cells are movable and within 1.1 world units, and either neither holds a boost or a
        // boost accepts the other item's type.
        return (src != null && isMoveableCell(src) && dst != null && dst.item == null) || 
                (isMoveableCell(src) && isMoveableCell(dst) && Vector3.Distance(src.transform.position, dst.transform.position) < 1.1f &&
                    (((src.item as BoostItem) == null && (dst.item as BoostItem) == null) || 
                    ((src.item as BoostItem) != null && dst.item != null && (src.item as BoostItem).IsAccept(dst.item.type)) ||
                    ((dst.item as BoostItem) != null && src.item != null && (dst.item as BoostItem).IsAccept(src.item.type)))
                );
	}
	
	public void SwipeItems(Cell s, Cell d)
	{
        src = s;
        dst = d;
		gridLoop.cmd = Process();
	}

	IEnumerator Process()
	{
		Broadcaster.Broadcast("PlayOneShot", "swap");
		yield return null;
		selection.enabled = false;
		pressed = false;
        // src equal to dst marks a double-tap activation. CellDown only sends it when src holds a
        // click-activatable boost.
        if (dst == src)
        {
            gridState.prevLastTouched = src;
            gridState.lastTouched = src;
            (src.item as BoostItem).Activate(false);
            turnCounter.turns--;
            yield return new WaitUntil(() => gridState.idle);  
            src = null;
            dst = null;
            yield break;
        }

        // The touch history is saved so a failed swap can restore it.
        var oldLastTouched = gridState.lastTouched;
        var oldprevLastTouched = gridState.prevLastTouched;
        gridState.lastTouched = dst;
        gridState.prevLastTouched = src;

		var srcItem = src.item;
		var dstItem = dst.item;
		src.item = dstItem;
		dst.item = srcItem;

        // When only dst's boost accepts src's item, both cells keep their original items.
        if((srcItem as BoostItem) != null && (dstItem as BoostItem) != null &&
            (dstItem as BoostItem).IsAccept(srcItem.type) && !(srcItem as BoostItem).IsAccept(dstItem.type)) 
        {
            src.item = srcItem;
		    dst.item = dstItem;
        }

        yield return new WaitUntil(() => gridState.idle);
		
		// The source item's boost is checked first. The destination boost fires only when the
		// source's does not.
		bool activetedBoostItem = false;
        if(srcItem as BoostItem != null && 
		(dstItem == null && (srcItem as BoostItem).canActivateByClick || 
		dstItem != null && (srcItem as BoostItem).IsAccept(dstItem.type))) {
			activetedBoostItem = true;
			turnCounter.turns--;
			(srcItem as BoostItem).Activate(true);
		}
		else if(dstItem as BoostItem != null && 
		(srcItem == null && (dstItem as BoostItem).canActivateByClick || 
		srcItem != null && (dstItem as BoostItem).IsAccept(srcItem.type))) {
			activetedBoostItem = true;
			turnCounter.turns--;
			(dstItem as BoostItem).Activate(true);
		}

		if(activetedBoostItem) {
			yield return new WaitUntil(() => gridState.idle);
		}

		// With no boost fired and no match, the items are swapped back, the swap sound plays again
		// and the loop is told the command failed.
		if(!combinationAnalyzer.IsMatchAvailable() && !activetedBoostItem)
		{
			src.item = srcItem;
			dst.item = dstItem;
			yield return new WaitUntil(() => gridState.idle);
			Broadcaster.Broadcast("PlayOneShot", "swap");
			gridLoop.cmdFailed = true;

            gridState.lastTouched = oldLastTouched;
            gridState.prevLastTouched = oldprevLastTouched;
		}
		else 
		{
			// This uses the UnityEngine.Object bool conversion, so a turn is spent here only when
			// neither item is a boost.
			if(!(srcItem as BoostItem) && !(dstItem as BoostItem)) {
		        turnCounter.turns--;
			}
			GlobalCacheFinder.FindObjectOfType<GameLog>().Move();
		}
		src = null;
		dst = null;
	}

	public override void OnPointerDown(PointerEventData data)
    {
		// A press both starts drag tracking and runs the tap selection.
		OnBeginDrag(data);
		CellDown(data);
	}
	
	public override void OnPointerUp(PointerEventData data)
    {
        OnEndDrag(data);
    }

	void CellDown(PointerEventData data)
	{
		// Taps are ignored while a command is pending or the loop is not waiting for one.
		if(gridLoop.cmd != null) return;
		if(gridLoop.state != GridLoop.LoopState.WAIT_CMD) return;

		dst = null;
		Cell cell = GetMouseCell(Camera.main.ScreenToWorldPoint(data.position));
		if(!isMoveableCell(cell)) {
			src = null;
			selection.enabled = false;
			return;
		}

		// Tapping the selected cell again toggles the selection, unless it is a quick second tap
		// on a click-activatable boost.
		if(cell == src) {
			bool clickable = selection.enabled && src != null && src.item != null &&
				(src.item as BoostItem) != null && (src.item as BoostItem).canActivateByClick;
			if(clickable && Time.time - lastClickTime < DOUBLE_CLICK_TIMEOUT)
				SwipeItems(src, src);
			else
				selection.enabled = !selection.enabled;
		}
		else if(selection.enabled && canSwipeCells(src, cell)) {
			selection.enabled = false;
			SwipeItems(src, cell);
		}
		else {
			selection.enabled = true;
		}

		// Each time the selection ends up enabled, the marker moves to the tapped cell and the
		// double-tap clock restarts.
		if(selection.enabled) {
			src = cell;
			selection.transform.localPosition = src.transform.localPosition;
			lastClickTime = Time.time;
		}
	}

	public override void OnBeginDrag(PointerEventData data)
	{
        pressed = true;
        CellDrag(data);
	}

	public override void OnDrag(PointerEventData data)
	{
        CellDrag(data);
	}

	void CellDrag(PointerEventData data)
	{
		if(gridLoop.cmd != null) return;
		if(gridLoop.state != GridLoop.LoopState.WAIT_CMD) return;
		if(!pressed) return;

		Vector3 pressPos = Camera.main.ScreenToWorldPoint(data.pressPosition);
		Vector3 curPos = Camera.main.ScreenToWorldPoint(data.position);
		// delta points from the pointer back to the press point. For example, a press at (2, 3)
		// with the pointer at (2, 2.4) gives (0, 0.6), which is mostly vertical and positive, so
		// row goes up by one.
		Vector2 delta = pressPos - curPos;
		// Drags shorter than 0.15 or at least 5 world units do nothing.
		if(delta.magnitude < 0.15f || delta.magnitude >= 5f) return;

		Cell from = GetMouseCell(pressPos);
		if(from == null) return;

		int row = from.row;
		int column = from.column;
		if(Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
			row += delta.y > 0 ? 1 : -1;
		else
			column += delta.x < 0 ? 1 : -1;

		Cell to = gridState[row, column];
		if(!canSwipeCells(from, to) || !isAllowedCell(to) || !isAllowedCell(from)) return;

		SwipeItems(from, to);
		selection.enabled = false;
		// Clearing pressed makes the rest of this drag ignore further movement.
		pressed = false;
	}

	public override void OnEndDrag(PointerEventData data)
	{
		CellDrag(data);
		pressed = false;
	}
}
