/*
 * A coverable item collected as part of a group. Collect, boost impacts and SilentCollect can give
 * jam to its cell. moveToOnCollect redirects the collecting motion toward a world point.
 * onceOnCollect is invoked once at the start of collecting and then cleared.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>Item, which could be collected as part of group</summary>
public class MatchableItem : ItemWithCover {
	public bool markedForCollect;
	public bool needJam;

	public override void Reused() {
		// Per-use state is cleared so a pooled instance starts fresh.
		markedForCollect = false;
		needJam = false;
		cover = null;
		base.Reused();
		moveToOnCollect = null;
		onceOnCollect = null;
	}

	public void Collect(bool _ignoreCounting = false) {
		// Stored before the branch, so it also applies when only the cover is hit.
		ignoreCounting = _ignoreCounting;
		if (blocked) {
			cover.Hit();
			if (needJam) {
				cell.GiveJam();
			}
		} else {
			CollectingAbstractItem();
		}
	}

	/// <summary>
	/// When set, the collecting offset points from the current position to this world point.
	/// </summary>
	public Vector3? moveToOnCollect;
	protected override Vector3 collectingOffset {
		get { return moveToOnCollect != null ? moveToOnCollect.Value - transform.position : base.collectingOffset; }
	}
	#region TheIItem implementation
	protected override void BoostImpactWithoutCover(bool needJam) {
		// ORed, so a jam request from any earlier boost stays until Reused.
		this.needJam |= needJam;
		if (collected) {
			// An already collected item passes the boost on to its cell.
			cell.BoostImpact(needJam, true);
		} else {
			CollectingAbstractItem();
		}
	}

	public override void CollectingAbstractItem() {
		if (collected && cell != null) cell.BoostImpact(needJam, true);
		base.CollectingAbstractItem();
	}
	#endregion

	public Action onceOnCollect;
	protected override IEnumerator Collecting() {
		if (cell != null) cell.BoostImpact(needJam, true);
		if (onceOnCollect != null) {
			onceOnCollect();
			// Cleared after the call so it fires once per use.
			onceOnCollect = null;
		}
		yield return base.Collecting();
	}

	public override void SilentCollect(bool ignoreCnt = false, int multiplier = 1) {
		// Jam is still given when the item is removed without the collecting sequence.
		if (cell != null && needJam) cell.GiveJam();
		base.SilentCollect(ignoreCnt, multiplier);
	}
}
