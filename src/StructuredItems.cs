/*
 * Defines a producer that advances a stage on each hit and, once past its last stage, flies new
 * items into random plain cells. It also defines a line boost whose direction comes from the last
 * two touched cells. Collecting either runs production for each full stage cycle or fades to the
 * new stage sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProducerItem : HitableItem, ItemWithState, IProducerItem
{
	[SerializeField]Sprite[] stages;
	[SerializeField]uint stage;
	SpriteRenderer spriteRenderer;
	CombinationAnalyzer analyzer;
	SpriteRenderer front;
	bool producing;
	public ItemType productType = ItemType.BASE6;
	public int productCount = 4;
	float minScale = 0.3f;
	float maxScale = 1.5f;

	/// <summary>
	/// Shared by all producers. Cells claimed by a production in flight are kept out of other
	/// producers' candidates until that production finishes.
	/// </summary>
	static readonly List<Cell> affected = new List<Cell>();

	static float flyTime { get { return AbstractItem.botMode ? 0f : 0.5f; } }

	/// <summary>
	/// True once hits reach stages.Length. Hits keep raising stage past that point.
	/// </summary>
	public bool canProduce { get { return stage >= stages.Length; } }

	public void StartProduction()
	{
		producing = true;
		collected = true;
	}

	public int state {
		get { return (int)stage; }
		set {
			// The value must index stages, or the sprite lookup fails.
			stage = (uint)value;
			spriteRenderer.sprite = stages[stage];
		}
	}

	protected override void Awake ()
	{
		base.Awake ();
		spriteRenderer = GetComponent<SpriteRenderer>();
		gridState = GlobalCacheFinder.FindObjectOfType<GridState>();
		analyzer = GlobalCacheFinder.FindObjectOfType<CombinationAnalyzer>();
		front = transform.Find ("Front").GetComponent<SpriteRenderer>();
		front.enabled = false;
	}

	public override void Hit ()
	{
		base.Hit ();
		stage++;
	}

	protected override IEnumerator Collecting ()
	{
		if(canProduce && producing)
		{
			// Produces once per full cycle. For example, with 4 stages, stage 9 produces twice (9,
			// then 5, then 1) and ends at 1.
			while(canProduce)
			{
				stage -= (uint)stages.Length;
				yield return Producing ();
			}
			producing = false;
			collected = false;
		}else{
			collected = false;
			yield return StageChanged ();
		}
	}

	bool isSimpleType(ItemType type)
	{
		switch(type)
		{
		case ItemType.BASE1:
		case ItemType.BASE2:
		case ItemType.BASE3:
		case ItemType.BASE4:
		case ItemType.BASE5:
		case ItemType.DIRTY_BASE1:
		case ItemType.DIRTY_BASE2:
		case ItemType.DIRTY_BASE3:
		case ItemType.DIRTY_BASE4:
		case ItemType.DIRTY_BASE5:
			return true;
		default:
			return false;
		}
	}

	IEnumerator Producing ()
	{
		// Candidates are empty cells, or cells holding a simple, unblocked item that has no
		// available match.
		var candidates = gridState
			.Where ((Cell c) => c.item == null || isSimpleType (c.item.type) && !analyzer.IsMatchAvailable (c.item) && (c.item is MatchableItem ? !((MatchableItem)c.item).blocked : true))
			.Where ((Cell i) => !affected.Contains (i));
		var replaceable = CollectionsHelper.Shuffle (candidates).Take (productCount).ToArray ();
		affected.AddRange (replaceable);
		var produced = replaceable.Select ((Cell item) => {
			var h = itemFactory.Create (productType, true, false);
			h.transform.parent = transform.parent;
			h.GetComponentCached<SpriteRenderer>().sortingLayerName = "MovingItem";
			return h;
		}).ToArray ();
		Broadcaster.Broadcast ("PlayOneShot", "icecream");
		spriteRenderer.sprite = stages[Mathf.Min ((int)stage, stages.Length - 1)];
		for(float t = 0f; t < flyTime; t += Time.deltaTime)
		{
			for(int n = 0; n < replaceable.Length; n++)
			{
				var p = produced[n];
				var target = replaceable[n];
				// Scales up from 0.3 to 1.5 in the first half and back to 1 in the second. With
				// flyTime 0.5, t 0.125 gives 0.9 and t 0.375 gives 1.25. In bot mode flyTime is 0,
				// so items land at once.
				p.transform.localScale = (t < flyTime / 2f ? Mathf.Lerp (minScale, maxScale, t * 2f / flyTime) : Mathf.Lerp (maxScale, 1f, t * 2f / flyTime - 1f)) * Vector3.one;
				p.transform.localPosition = Vector3.Lerp (transform.localPosition, target.transform.localPosition, t / flyTime);
			}
			yield return null;
		}
		for(int n = 0; n < replaceable.Length; n++)
		{
			var p = produced[n];
			var target = replaceable[n];
			p.transform.localScale = Vector3.one;
			p.transform.localPosition = target.transform.localPosition;
			p.GetComponentCached<SpriteRenderer>().sortingLayerName = "Items";
			if(target.item != null)
			{
				try{
					var r = target.item.GetComponentInChildren<SpriteRenderer>();
					// Drops the item already in the target cell one sorting step below the
					// arriving product. Failures here are ignored.
					r.sortingOrder = r.sortingOrder - 1;
				}catch{
				}
			}
			p.cell = target;
		}
		// Releases this production's cells for other producers.
		affected.RemoveAll ((Cell i) => replaceable.Contains (i));
	}

	IEnumerator StageChanged (float? duration = null)
	{
		if(!duration.HasValue)
			duration = 0.3f;
		// The front renderer holds the old sprite over the new one and fades from alpha 1 to 0
		// over the duration, which defaults to 0.3 s.
		front.sprite = spriteRenderer.sprite;
		var c = front.color;
		c.a = 1f;
		front.color = c;
		front.enabled = true;
		spriteRenderer.sprite = stages[Mathf.Min ((int)stage, stages.Length - 1)];
		for(float t = duration.Value; t > 0f; t -= Time.deltaTime)
		{
			c.a = t / duration.Value;
			front.color = c;
			yield return null;
		}
		front.enabled = false;
	}

	public override void Reused ()
	{
		stage = 0;
		spriteRenderer.sprite = stages[stage];
		front.enabled = false;
		producing = false;
		base.Reused ();
	}
}

public class VerticalBoostItem : BoostItem
{
	public new bool vertical {
		get {
			if(_vertical != null)
				return _vertical.Value;
			// Direction is fixed on the first read and cached. It is random unless the last two
			// touched cells differ and one of them is this item's cell. In that case the boost is
			// vertical when both cells share a column.
			if(gridState.lastTouched == null || gridState.prevLastTouched == null || gridState.lastTouched == gridState.prevLastTouched || (gridState.lastTouched != this.cell && gridState.prevLastTouched != this.cell))
			{
				_vertical = UnityEngine.Random.value > 0.5f;
			}else{
				_vertical = (gridState.lastTouched.column == gridState.prevLastTouched.column);
			}
			return _vertical.Value; 
		}
		// The setter only takes effect before the direction is fixed.
		set{ if(_vertical == null) _vertical = value; }
	}
	private bool? _vertical = null;
	public override void Reused ()
	{
		base.Reused ();
		_vertical = null;
	}
}
