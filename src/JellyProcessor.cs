/*
 * Spreads jelly. On each run of Process where the jelly count has not dropped since the previous
 * run, one ordinary or boost item next to a jelly is replaced by a new jelly piece that eats it,
 * and the jelly collection goal is raised by one. lastCount holds the count from the previous run
 * and is reset to zero by the LevelStarted broadcast, so the first run of a level never eats.
 * JellyProcessor2 applies the same scheme to two-stage jelly, where first-stage pieces count 1 and
 * second-stage pieces count 2.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/*
	JellyProcessor занимается тем, что если в поле присутствует желе
	то оно ест случайным предмет рядом с ним.
	processAvailable true, когда есть желе на поле 

	The End.
*/
public class JellyProcessor : GridAction {
	/// <summary>
	/// Jelly count saved at the end of the previous Process run; zero means no run has happened yet
	/// this level.
	/// </summary>
	int lastCount = 0;
	ItemFactory factory;

	/// <summary>
	/// Candidates are matchable or boost items within 1.1 units of any jelly. Shuffling before the
	/// stable OrderBy makes ties random. Non-boost items come first, then those with the smallest
	/// sum of squared distances to all jellies, so jellies at distances 1 and 3 give 1 + 9 = 10.
	/// </summary>
	Cell target {
		get {
			return gridState
				.Where(i => i.item != null)
				.Where(i => i.item is MatchableItem || i.item is BoostItem)
				.Where(i => !((ItemWithCover)i.item).blocked)
				.Where(c => gridState.items.Any(i => i.type == ItemType.JELLY &&
				                                     (i.transform.position - c.transform.position).magnitude < 1.1f))
				.Shuffle()
				.OrderBy(c => c.item is BoostItem ? 1 : 0)
				.ThenBy(c => gridState.items.Where(i => i.type == ItemType.JELLY)
					.Select(i => (i.transform.position - c.transform.position).sqrMagnitude)
					.Sum()
				).FirstOrDefault();
		}
	}

	protected override void Awake() {
		base.Awake();
		Broadcaster.Subscribe(gameObject, "LevelStarted");
		factory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
	}

	void LevelStarted() {
		lastCount = 0;
	}

	public override bool processAvailable {
		get { return gridState.items.Where(i => i.type == ItemType.JELLY).Any(); }
	}

	/// <summary>
	/// Puts the new foam piece on the spreading jelly and gives it the item to eat. It adds one to
	/// the target of each collector entry that tracks jelly, then waits until the foam's eatTarget
	/// is cleared.
	/// </summary>
	public static IEnumerator JellyEating(AbstractItem sourceItem, FoamItem replaceItem, Cell cellTarget) {
		replaceItem.transform.position = sourceItem.transform.position;
		replaceItem.eatTarget = cellTarget.item;

		Collector collector = GlobalCacheFinder.FindObjectOfType<Collector>();

		foreach (var child in collector.children) {
			if (child.item == ItemType.JELLY) {
				child.target++;
			}
		}
		
		yield return new WaitUntil(() => replaceItem.eatTarget == null);
	}

	public override IEnumerator Process() {
		// Eating only happens when no jelly was cleared since the previous run: with lastCount 3,
		// a count of 3 eats, while a count of 2 skips and stores 2.
		if (lastCount > 0 && lastCount == gridState.items.Where(i => i.type == ItemType.JELLY).Count()) {
			var t = target;
			if (t != null) {
				// First always finds a jelly here, because the target was filtered to lie within
				// 1.1 units of at least one jelly; the shuffle makes the chosen neighbour random.
				var s = gridState.items.Shuffle().Where(i => i.type == ItemType.JELLY)
					.Where(i => (i.transform.position - t.transform.position).magnitude < 1.1f).First();
				
				yield return JellyEating(s, (FoamItem)factory.Create(ItemType.JELLY, true), t);
			}
		}

		lastCount = gridState.items.Where(i => i.type == ItemType.JELLY).Count();
	}
}

public class JellyProcessor2 : GridAction {
	int lastAmount = 0;
	ItemFactory factory;

	/// <summary>
	/// Same ranking as JellyProcessor's target, except that second-stage pieces weigh double in the
	/// distance sum.
	/// </summary>
	Cell eatingTarget {
		get {
			return gridState
				.Where(i => i.item != null)
				.Where(i => i.item is MatchableItem || i.item is BoostItem)
				.Where(i => !((ItemWithCover)i.item).blocked)
				.Where(c => gridState.items.Any(i => (i.type == ItemType.JELLY2_1 || i.type == ItemType.JELLY2_2) &&
				                                     (i.transform.position - c.transform.position).magnitude < 1.1f))
				.Shuffle()
				.OrderBy(c => c.item is BoostItem ? 1 : 0)
				.ThenBy(c => gridState.items.Where(i => i.type == ItemType.JELLY2_1 || i.type == ItemType.JELLY2_2)
					.Select(i => (i.transform.position - c.transform.position).sqrMagnitude
					             * (i.type == ItemType.JELLY2_1 ? 1 : 2)
					)
					.Sum()
				).FirstOrDefault();
		}
	}

	/// <summary>
	/// Chooses the first-stage jelly whose weighted sum of squared distances to all jellies is
	/// smallest, breaking ties at random.
	/// </summary>
	Cell nextStateTarget {
		get {
			return gridState
				.Shuffle()
				.Where(i => i.item != null)
				.Where(i => i.item.type == ItemType.JELLY2_1)
				.OrderBy(c => gridState.items.Where(i => i.type == ItemType.JELLY2_1 || i.type == ItemType.JELLY2_2)
					.Select(i => (i.transform.position - c.transform.position).sqrMagnitude
					             * (i.type == ItemType.JELLY2_1 ? 1 : 2)
					)
					.Sum()
				).FirstOrDefault();
		}
	}

	protected override void Awake() {
		base.Awake();
		Broadcaster.Subscribe(gameObject, "LevelStarted");
		factory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
	}

	void LevelStarted() {
		lastAmount = 0;
	}

	public override bool processAvailable {
		get { return gridState.items.Where(i => i.type == ItemType.JELLY2_1 || i.type == ItemType.JELLY2_2).Any(); }
	}

	/// <summary>
	/// Weighted total, for example two first-stage pieces and one second-stage piece give 1 + 1 + 2
	/// = 4; promoting a first-stage piece raises it by one.
	/// </summary>
	int jellyAmount => gridState.items
		.Where(i => i.type == ItemType.JELLY2_1 || i.type == ItemType.JELLY2_2)
		.Sum(i => i.type == ItemType.JELLY2_1 ? 1 : 2);

	public override IEnumerator Process() {
		// Nothing changes unless the weighted amount is the same as in the previous run.
		if (lastAmount > 0 && lastAmount == jellyAmount) {
			var nstateTarget = nextStateTarget;
			if (nstateTarget != null) {
				nstateTarget.item.FadeReplaceItem(factory.Create(ItemType.JELLY2_2, true));
			}

			var t = eatingTarget;
			if (t != null) {
				var s = gridState.items.Shuffle().Where(i => i.type == ItemType.JELLY2_1 || i.type == ItemType.JELLY2_2)
					.Where(i => (i.transform.position - t.transform.position).magnitude < 1.1f).First();
				throw new System.Exception("Jelly2 broken for now");
			}
		}

		lastAmount = jellyAmount;
		yield break;
	}
}
