/*
 * Sweeps a ball along one row or column and applies boost impacts to the grid items it passes.
 * ProcessLine spawns the ball through MkBall and decides whether the sweep spreads jam. On each
 * step it impacts nearby items, records the cell under the ball and breaks the walls around the
 * recorded cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;

public class BallProcessor : MonoBehaviour
{
	GridState gridState;
	[SerializeField]GameObject ballPrefab;
	void Awake()
	{
		gridState = GlobalCacheFinder.FindObjectOfType<GridState>();
	}
	public  IEnumerator ProcessLine(Vector3 pos, BallBehavior.BallColor color = BallBehavior.BallColor.RED, bool vert = false, bool needJam = false)
	{
		var ball = MkBall(pos, color, vert);
		var touched = new List<Cell>();
		// If the caller did not ask for jam, jam is used when any JAM-covered cell lies within 0.5
		// of the line: matched on x for a vertical ball, on y for a horizontal one.
		if(!needJam)
			needJam = gridState.Where ((Cell c) => (c.cover == CellCoverType.JAM) && (vert ? Mathf.Abs (c.transform.position.x - pos.x) : Mathf.Abs (c.transform.position.y - pos.y)) < 0.5f).Any ();
		while(vert ? ball.curPos.y > -3 : ball.curPos.x < 7)
		{
			var impactingItems = gridState.items
				.Where ((AbstractItem i) => i is MatchableItem || i is BoostItem || i is IHitableItem || i is KinderItemOLD)
				.Where ((AbstractItem i) => (i.transform.position - ball.curPos).magnitude < 0.5f)
				.Where ((AbstractItem i) => i.cell != null)
				.Where ((AbstractItem i) => !touched.Contains(i.cell));
			foreach(var i in impactingItems)
			{
				if(i is IBoostImpact)
					((IBoostImpact)i).BoostImpact (needJam);
			}
			var nTouched = gridState.Where ((Cell i) => ((i.transform.position) - ball.curPos).magnitude < 0.5f).FirstOrDefault ();
			if(nTouched != null && !touched.Contains(nTouched))
			{
				touched.Add (nTouched);
				Cell.BreakAffectedWalls (touched);
			}
			// Outside bot mode each step waits one frame. In bot mode the loop moves the ball 0.1
			// per step itself and never yields.
			if(!GridState.botMode)
				yield return null;
			else if(vert)
				ball.curPos -= new  Vector3(0, 0.1f, 0);
			else
				ball.curPos += new  Vector3(0.1f, 0, 0);
		}
	}
	BallBehavior MkBall(Vector3 pos, BallBehavior.BallColor color = BallBehavior.BallColor.RED, bool vert = false)
	{
		var b = ballPrefab.GetComponentCached<BallBehavior>().PoolGetOrCreate ();
		b.transform.parent = transform;
		// A vertical ball starts at y = 0 and keeps its x; a horizontal one starts at x = 0 and
		// keeps its y. For example, pos (3, 5) gives (3, 0) or (0, 5).
		if(vert)
			b.transform.position = pos - new Vector3(0, pos.y, 0);
		else
			b.transform.position = pos - new Vector3(pos.x, 0, 0);
		b.Init (color, vert);
		return b;
	}

}
