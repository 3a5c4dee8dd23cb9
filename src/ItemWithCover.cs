/*
 * A moveable item that can carry a cover. While covered it cannot move, and a boost impact hits
 * the cover, giving jam first if asked, instead of reaching the subclass.
 */
using UnityEngine;

public abstract class ItemWithCover : MoveableItem, IBoostImpact {
	[SerializeField] private ItemCover _cover;

	protected abstract void BoostImpactWithoutCover(bool needJam);

	/// <summary>
	/// A broken cover keeps the item non-idle until the cover is cleared.
	/// </summary>
	public override bool idle { get { return base.idle && (cover == null || !cover.broken); } }
	public override bool canMove { get { return base.canMove && cover == null; } }

	#region cover

	public ItemCover cover {
		get { return _cover; }
		set {
			// The setter keeps both sides linked; the old cover is detached only if it still
			// points back to this item.
			if (cover == value) return;

			var p = cover;
			_cover = value;
			if (p != null && p.item == this) p.item = null;
			if (cover != null) cover.item = this;
		}
	}

	public bool blocked {
		get { return cover != null; }
	}
	#endregion


	public override void Reused() {
		cover = null;
		base.Reused();
	}

	public void BoostImpact(bool needJam) {
		if (blocked) {
			if (needJam) cell.GiveJam();
			cover.Hit();
		} else {
			BoostImpactWithoutCover(needJam);
		}
	}

}
