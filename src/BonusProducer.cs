/*
 * Queues bonus boosters from matches and creates them when Process runs. GiveBoost picks a target
 * cell and sends the matched items flying toward it. The booster is created when the first
 * uncollected item is collected, or at once if there is none. New boosters stay inactive until
 * ReactivateBoosters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BonusProducer : MonoBehaviour
{
	ItemFactory itemFactory;
	GridState state;
	CharacterInLevel character;

	List<BonusItem> bonusList = new List<BonusItem>();

	List<BonusItem> waitingForCreation  = new List<BonusItem>();

	public bool processAvailable { get {return bonusList.Count > 0; } }

	void Awake()
	{
		itemFactory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
		character = GlobalCacheFinder.FindObjectOfType<CharacterInLevel>();
		state = GlobalCacheFinder.FindObjectOfType<GridState>();
		// The LevelStarted broadcast clears queued bonuses.
		Broadcaster.Subscribe(gameObject, "LevelStarted");
	}

	public void AddItem(ItemType typ, MatchableItem p, MatchableItem[] affected, int state = -1)
	{
		// Only cells are stored. The state parameter (default -1) is copied to the booster if it
		// holds state.
		bonusList.Add(new BonusItem{type = typ, preffered = p.cell, state = state, affected = affected.Select ((MatchableItem i) => i.cell).ToArray ()});
	}

	void LevelStarted()
	{
		bonusList.Clear ();
	}

	public void Process()
	{
		foreach(var i in bonusList)
		{
			GiveBoost(i);
		}
		bonusList.Clear ();
	}

	void GiveBoost(BonusItem b)
	{
		// Keeps cells that are empty or hold an unblocked item.
		var affected = b.affected.Where ((Cell i) => i.item == null || !((MatchableItem)i.item).blocked).ToList();
		// A missing or blocked preferred cell is replaced by the affected cell nearest the last
		// touched cell, or a random one if nothing was touched. If no cell remains, no booster is
		// made.
		if(b.preffered == null || b.preffered.item != null && ((MatchableItem)b.preffered.item).blocked)
			b.preffered = affected.OrderBy((Cell i) => state.lastTouched == null ? UnityEngine.Random.value : ((i.transform.position) - state.lastTouched.transform.position).magnitude).FirstOrDefault();
		if(b.preffered == null)
			return;
		var mult = 1f;
		var calcZ = 0;
		var boosterDeferred = false;

		// Items closer to the target get a higher sorting order and speed. Orders run 0, -2, -4
		// with each shadow one lower, and speed factors run 1.0, 0.9, 0.8.
		foreach(var i in affected.OrderBy((Cell i) =>((i.transform.position) - b.preffered.transform.position).magnitude))
		{
			var itm = i.item as MatchableItem;
			if(itm == null)
				continue;
			if(!boosterDeferred && !itm.collected)
			{
				// Only the first uncollected item carries the creation callback, so one booster
				// appears per bonus.
				itm.onceOnCollect += () => MkBooster(b);
				boosterDeferred = true;
			}
			itm.selfSprite.sortingLayerName = "MovingItem";
			itm.selfSprite.sortingOrder = calcZ;
			itm.shadowSprite.sortingOrder = calcZ - 1;
			calcZ -= 2;
			itm.shadowSprite.sortingLayerName = itm.selfSprite.sortingLayerName;
			if(itm.cell != null && itm.needJam)
				itm.cell.GiveJam();
			itm.targetSpeedFactor = mult;
			mult -= 0.1f;
			itm.moveToOnCollect = b.preffered.transform.position;
		}
		if(!boosterDeferred)
			MkBooster(b);
    }

	void MkBooster(BonusItem b)
	{
		var nItem = (BoostItem)itemFactory.Create(b.type, true);
		nItem.cell = b.preffered;
		if(nItem is ItemWithState)
			((ItemWithState)nItem).state = b.state;
		nItem.transform.position = nItem.cell.transform.position;
		// Blocked from activating until ReactivateBoosters clears the flag on every boost item in
		// the grid.
		nItem.activationDenied = true;
		nItem.Appear ();
	}

	public void ReactivateBoosters()
	{
		foreach(var i in state.items.OfType<BoostItem>())
			i.activationDenied = false;
	}

	class BonusItem
	{
		public ItemType type;
		public Cell preffered;
		public Cell[] affected;
		public int state;
	}
}
