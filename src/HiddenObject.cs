/*
 * Handles a hidden object that spans several grid cells under cookie covers. Its shape is a list
 * of row/column offsets from an anchor cell, rotated by a placement. HiddenSystem tests spots with
 * CanPlace, then calls Setup to anchor it. Setup must run before affectedCells or open are read,
 * since both use the stored row, column and placement. Collect spawns a HiddenTarget and hands it
 * this object as its initiator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class HiddenObject : MonoBehaviour
{
	[Serializable]
	public class CellOffset
	{
		public int dRow;
		public int dColumn;
	}

	public CellOffset[] cellOffsets;
	public Vector2 cellOffset = Vector2.zero;
	public float scale = 1;
	public ItemType itemType = ItemType.ANY;
	private GridState state;

	[FlagsAttribute]
	public enum PlacementType
	{
		DEFAULT = 0,
		ROTATE90 = 1,
		ROTATE270 = 3
	}

	public int row { get; private set; }
	public int column { get; private set; }
	public PlacementType placement = PlacementType.DEFAULT;

	public IEnumerable<Cell> affectedCells
	{
		get
		{
			return CellOffestsWithPlacement(placement)
				.Select(i => state.curPage[row + i.dRow, column + i.dColumn])
				.Where(i => i != null);
		}
	}

	Quaternion fromPlacement(PlacementType p)
	{
		// The Euler angle is the enum value times 90, so DEFAULT gives 0°, ROTATE90 gives 90° and
		// ROTATE270 gives 270°.
		return Quaternion.Euler(new Vector3(0, 0, (int)p % 4 * 90));
	}

	IEnumerable<CellOffset> CellOffestsWithPlacement(PlacementType p)
	{
		var rotation = fromPlacement(p);
		return cellOffsets.Select(off => {
			// Each offset becomes an x/y point with rows pointing down and is rotated about
			// cellOffset. It is then rounded back to whole cells. Example: with cellOffset zero,
			// offset (dRow 0, dColumn 1) under ROTATE90 becomes (0,1), which gives dColumn 0 and
			// dRow -1, one row up.
			var raw = rotation * ((Vector3)cellOffset + new Vector3(off.dColumn, -off.dRow)) - rotation * (Vector3)cellOffset;
			int dColumn = Mathf.RoundToInt(raw.x);
			int dRow = Mathf.RoundToInt(raw.y);
			return new CellOffset { dColumn = dColumn, dRow = -dRow };
		});
	}

	SpriteRenderer sr;
	public void Awake()
	{
		sr = GetComponent<SpriteRenderer>();
		state = GlobalCacheFinder.FindObjectOfType<GridState>();
	}

	public bool CanPlace(int row, int column, PlacementType type = PlacementType.DEFAULT)
	{
		var system = GlobalCacheFinder.FindObjectOfType<HiddenSystem>();
		foreach (var off in CellOffestsWithPlacement(type))
		{
			// Every shape cell must pass three checks in turn: the level allows hidden objects
			// there, the visible cell has a cookie cover, and no placed object already covers it.
			// The first failure returns false.
			var descr = state.descriptor[state.page, row + off.dRow, column + off.dColumn];
			if (descr == null || !descr.canPlaceHidden)
				return false;
			var cell = state.curPage.GetScrolledCell(row + off.dRow, column + off.dColumn);
			if (cell == null || (cell.cover != CellCoverType.COOKIE && cell.cover != CellCoverType.DOUBLE_COOKIE && cell.cover != CellCoverType.DOUBLE_COOKIE_BROKEN))
				return false;
			if (system.objects.Where(h => 
				h.affectedCells.Contains(cell)
				).Any())
				return false;
		}
		return true;
	}
		
	public void Setup(int row, int column, PlacementType type = PlacementType.DEFAULT)
	{
		this.row = row;
		this.column = column;
		placement = type;
		transform.parent = state.transform;
		transform.localScale = Vector3.one*scale;
		transform.rotation = fromPlacement(type);
		// Moves the sprite back by the rotated pivot so that cellOffset lands exactly on the
		// anchor cell.
		transform.position = state[row, column].transform.position - transform.rotation * (Vector3)cellOffset;
		sr.sortingOrder = 3;
		sr.sortingLayerName = "Cells";
	}

	public bool open {
		// True once none of the covered cells has a cover. Null page entries are skipped, so an
		// object whose cells are all missing counts as open.
		get { return !affectedCells.Where(l => l.cover != CellCoverType.NONE).Any();
		}
	}

	public void Collect()
	{
		var target = (HiddenTarget)GlobalCacheFinder.FindObjectOfType<ItemFactory>().Create(itemType);
		target.initiator = this;
	}

	void OnDestroy()
	{
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		// scaling removes the object's own scale factor. Yellow boxes show the rounded rotated
		// offsets, red boxes the cells actually found, and green boxes the unrounded offsets.
		var scaling = transform.localScale.x/scale;
		foreach (var off in CellOffestsWithPlacement(placement))
		{
			Gizmos.DrawWireCube(transform.position + (transform.rotation*(Vector3) cellOffset + new Vector3(off.dColumn, -off.dRow))*scaling, Vector3.one * scaling);
		}
		Gizmos.color = Color.red;
		foreach (var x in affectedCells)
		{
			Gizmos.DrawWireCube(x.transform.position, Vector3.one * 0.5f);
		}
		Gizmos.color = Color.green;
		foreach (var off in cellOffsets)
		{
			Gizmos.DrawWireCube(transform.position + transform.rotation * ((Vector3)cellOffset + new Vector3(off.dColumn, -off.dRow)) * scaling, Vector3.one * 0.1f);
		}
		Gizmos.DrawSphere(transform.position + transform.rotation * (Vector3)cellOffset * scaling, 0.2f);
	}
}
