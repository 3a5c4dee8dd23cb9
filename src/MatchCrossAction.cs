/*
 * Finds and clears crosses: matchable items that lie on both a horizontal and a vertical match
 * line, as measured by FindMatchLineLength. For each centre found, it collects the items along all
 * four arms into one set and matches them. It then asks BonusProducer to place a bomb from that
 * centre and set. Finally it waits for the grid to go idle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Экшн по поиску и сбору кросов
/// </summary>
public class MatchCrossAction : MatchAction
{
	private const int BONUS = 3;
	private const ItemType bonusItem = ItemType.BOMB;


	public MatchCrossAction()
	{
	}

	IEnumerable<MatchableItem> matchableItems
	{
		get
		{
			return gridState.items.OfType<MatchableItem>();
		}
	}
	IEnumerable<CollectableItem> collectableItems
	{
		get
		{
			return gridState.items.OfType<CollectableItem>();
		}
	}

	IEnumerable<MatchableItem> crossItems
	{
		get
		{
			// Each axis needs its two arm lengths to sum to at least 4. Arms of 2 and 2 pass, 1
			// and 2 fail, and an item with a left length of 0 is excluded even with a right length
			// of 4.
			return matchableItems
				.Where(item => FindMatchLineLength(item, -1, 0, true) != 0)
				.Where(item => FindMatchLineLength(item, -1, 0, true) + FindMatchLineLength(item, 1, 0, true) >= 4)
				.Where(item => FindMatchLineLength(item, 0, -1, true) + FindMatchLineLength(item, 0, 1, true) >= 4);
		}
	}

	public override bool processAvailable
	{
		get
		{
			return crossItems.Count() > 0;
		}
	}

	public override IEnumerator Process()
	{
        Broadcaster.Broadcast("PlayOneShot", "matchTL");
		foreach(var currentItem in crossItems)
		{
			var leftLengh = FindMatchLineLength(currentItem, -1, 0, true);
			var rightLengh = FindMatchLineLength(currentItem, 1, 0, true);
			var bottomLengh = FindMatchLineLength(currentItem, 0, -1, true);
			var topLengh = FindMatchLineLength(currentItem, 0, 1, true);

			// The HashSet keeps one copy of each item, so the centre or any item reached by more
			// than one arm is matched once.
			var matched = new HashSet<MatchableItem>(FindForLineMatch(currentItem, -1, 0, leftLengh)
				.Concat(FindForLineMatch(currentItem, 1, 0, rightLengh))
				.Concat(FindForLineMatch(currentItem, 0, -1, bottomLengh))
				.Concat(FindForLineMatch(currentItem, 0, 1, topLengh))
			);
			MatchAll(matched);
			this.GetComponentCached<BonusProducer>().AddItem(bonusItem, currentItem, matched.ToArray());
		}

		if (!gridState.idle)
		{
			yield return new WaitUntil(() => gridState.idle);
		}
	}
}
