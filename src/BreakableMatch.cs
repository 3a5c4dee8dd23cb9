/*
 * Hits each hitable item for which the analyzer reports a match around it. The pass is single and
 * finishes without waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BreakableMatch : MatchAction
{
	IEnumerable<IHitableItem> itemsToHit { get { return gridState.items.OfType<IHitableItem>().Where ((i)=> analyzer.IsMatchAroundAvailable((AbstractItem)i)); } }

	public override IEnumerator Process (){
        foreach (var i in itemsToHit){
            i.Hit();
        }
		yield break;
	}

	public override bool processAvailable{ get{ return itemsToHit.Count () > 0; } }
}
