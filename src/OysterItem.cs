/*
 * An item that can swap back to a prefab it came from and that sorts itself by row.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class OysterItem : KinderItem
{
	[ReadOnly]
	public bool changed;

	public GameObject prev;
	public int nextState;

	public int prevState;

	public void Revert()
	{
		if(prev != null)
		{
			var i = itemFactory.Create (prev);
			FadeReplaceItem (i);
		}
	}

	/// <summary>
	/// Marks a reused oyster as changed and uncollected.
	/// </summary>
	public override void Reused ()
	{
		base.Reused ();
		collected = false;
		changed = true;
	}

	protected override void CellChanged ()
	{
		base.CellChanged ();
		if(cell != null){
			var v = cell.row + gridState.curPage.scrolled;
			// Order is ±(row + scrolled): positive for odd state and negative for even. For
			// example, row 2 with scrolled 3 gives 5 or -5, and the shadow sits one lower.
			selfSprite.sortingOrder = ((state % 2 == 1) ? 1 : -1) * v;
			shadowSprite.sortingOrder = selfSprite.sortingOrder - 1;
		}
	}
}
