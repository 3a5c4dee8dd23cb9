/*
 * An item that advances through a chain of prefabs linked by next, each step replacing it with the
 * next prefab from the factory. When there is no next, it marks itself collected and leaves its
 * cell. Boosts, second boosts, hits and collection all advance one step, and a cover blocks hits.
 */
using System.Collections;
using UnityEngine;

/// <summary>Items with multiple states</summary>
public class KinderItem : ItemWithCover, ItemWithState, IHitableItem, IBoostSecondImpact {
	public GameObject next;

	/// <summary>
	/// Number of steps left in the chain: with next pointing to a prefab whose own next is null,
	/// state is 1; a non-KinderItem next also counts as 1.
	/// </summary>
	public virtual int state {
		get {
			if (next == null) return 0;
			var nextKinder = GlobalCacheFinder.GetComponentCached<KinderItem>(next);
			return nextKinder != null ? nextKinder.state + 1 : 1;
		}
		set {
			// Negative or unchanged values are ignored; otherwise it replaces itself with next and
			// passes the target value on down the chain.
			if (state == value || value < 0) return;
			var newItem = Replace(next);
			if (newItem is KinderItem) ((KinderItem) newItem).state = value;
		}
	}

	protected override void Awake() {
		base.Awake();
	}

	public virtual void NextState(int cnt = 1) {
		if (cnt == 0) return;
		if (next != null) {
			var newItem = itemFactory.Create(next);
			cnt--;
			// For more than one step, intermediate items replace this one directly and recurse;
			// only the last step is fade-replaced.
			if (cnt > 0 && newItem is KinderItem) {
				Replace(newItem);
				((KinderItem)newItem).NextState(cnt);
			} else {
				FadeReplaceItem(newItem);
			}
		} else {
			collected = true;
			cell = null;
		}
	}

	protected override IEnumerator Collecting() {
		// The cell's boost impact runs before the base collecting sequence.
		if (cell != null) cell.BoostImpact(false, true);
		return base.Collecting();
	}

	#region TheIItem implementation
	protected override void BoostImpactWithoutCover(bool needJam) {
		if (collected) {
			if (cell != null) cell.BoostImpact(needJam, true);
		} else {
			NextState();
		}
	}

	public void BoostSecondImpact() {
		NextState();
	}

	public void Hit() {
		if (blocked) return;
		NextState();
	}
	#endregion

	public override void CollectingAbstractItem() {
		Hit();
	}

	public override void Reused() {
		base.Reused();
		collected = false;
	}
}
