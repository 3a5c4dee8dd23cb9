/*
 * Collects marked items once the grid is idle. It waits for the collection to settle, then clears
 * every collect mark and turns each pending needJam flag into jam on its cell. The action also
 * runs when only matchable marks remain, so stale marks get cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CollectAction : GridAction
{
	IEnumerable<CollectableItem> itemsToCollect { get { return gridState.items.OfType<CollectableItem>().Where((i) => i.markedForCollect); } }
	IEnumerable<MatchableItem> itemsToUnmark { get { return gridState.items.OfType<MatchableItem>().Where((i) => i.markedForCollect); } }

	public override IEnumerator Process (){
		if(!gridState.idle)
			yield return new WaitUntil (() => gridState.idle);
        foreach (var i in itemsToCollect) {
            i.Collect(false);
        }
		if(!gridState.idle)
			yield return new WaitUntil (() => gridState.idle);
		foreach (var i in gridState.items.OfType<MatchableItem>()){
			i.markedForCollect = false;
			if(i.needJam)
				i.cell.GiveJam ();
			i.needJam = false;
		}
	}

	public override bool processAvailable{ get{ 
			return itemsToCollect.Any() || itemsToUnmark.Any(); 
		}}
}
