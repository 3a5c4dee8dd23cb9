/*
 * An item with three animated states (0 to 2), driven through an Animator integer "state".
 * Reaching state 2 marks it collected. Collecting then forces the final state and spawns a random
 * KINDER_TOY item into its cell. It waits for the animator's "broken" state unless in bot mode,
 * then runs the base collection.
 */
using System.Collections;
using UnityEngine;

public class KinderItemOLD : MoveableItem, IBoostImpact, ItemWithState, IHitableItem, IBoostSecondImpact {
	private const int MAX_STATE = 2;
	[SerializeField] private int _state = 0;
	private Animator anim;
	private ItemType[] itemTypeCreate = {ItemType.KINDER_TOY_1, ItemType.KINDER_TOY_2, ItemType.KINDER_TOY_3};
	private bool collectedItem = false;

	/// <summary>
	/// Shared by every instance and reset from Random.seed on each Awake; RandomElement advances it
	/// by reference.
	/// </summary>
	private static int seed;

	public int state {
		get { return _state; }
		set {
			// Clamped to 0..2, so extra hits past 2 leave it at 2 and collected.
			_state = Mathf.Clamp(value, 0, MAX_STATE);
			anim.SetInteger("state", _state);
			collected = _state >= MAX_STATE;
		}
	}

	protected override void Awake() {
		base.Awake();
		anim = GetComponent<Animator>();
		seed = Random.seed;
	}

	protected override IEnumerator Collecting() {
		state = MAX_STATE;
		var typeCreate = itemTypeCreate.RandomElement(ref seed);
		// The cell is detached before the toy is created, then handed to the toy at the same
		// position.
		var c = cell;
		cell = null;
		var item = itemFactory.Create(typeCreate);
		item.transform.position = c.transform.position;
		item.cell = c;
		if (!botMode) yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).IsName("broken"));
		yield return base.Collecting();
	}

	public void NextState() {
		state++;
		// The sound played depends on collectedSound combined with the new state value.
		PlaySound(collectedSound + state);
	}

	#region TheIItem implementation

	public void BoostImpact(bool needJam) {
		NextState();
	}

	public void BoostSecondImpact() {
		Hit();
	}

	#endregion

	public override IEnumerator fadeIn(float waitDelay = 0f, float t = 0.1f) {
		// The animator is switched off for the whole base fade and back on after it.
		anim.enabled = false;
		yield return base.fadeIn(waitDelay, t);
		anim.enabled = true;
	}

	public override IEnumerator fadeOut(float waitDelay = 0f, float t = 0.1f) {
		anim.enabled = false;
		yield return base.fadeOut(waitDelay, t);
		anim.enabled = true;
	}

	#region Implementation of IHitableItem

	public void Hit() {
		NextState();
	}

	#endregion

	public override void Reused() {
		base.Reused();
		collected = false;
		collectedItem = false;
		// Going through the setter also resets the animator parameter and recomputes collected.
		state = 0;
	}
}
