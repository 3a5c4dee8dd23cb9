/*
 * Fires user-triggered boosters: it marks each one collected, then waits until no boost item under
 * the grid is still collected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BoostActivator : GridAction
{
	IEnumerable<BoostItem> needCoollect { get {return gridState.items.OfType<BoostItem>().Where ((i) => i.byUser && !i.collected);}}

	public override IEnumerator Process ()
	{
		foreach(var i in needCoollect)
			i.collected = true;
		yield return new WaitUntil (() => 
			!
				(from v in gridState.transform.OfType<Transform>().Select((arg) => arg.GetComponentCached<BoostItem>())
					where v != null && v.collected 
					select v).Any ());
	}

	public override bool processAvailable
	{
		get {return needCoollect.Any ();}
	}
}
