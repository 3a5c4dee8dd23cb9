using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
	Match5Action занимается поиском горизонтальных и вертикальных матчей из 5 предметов.
	processAvailable true, когда есть как минимум 5 предметов в линию.
	По запуску он
	1. анализирует самый длинный матч в одном из направлений
	2. создает бонус и помечает все предметы матча на коллект.

	The End.
*/
public class Match5Action : MatchAction {
	const float matchScale = 1.15f;
	const float scaleTime = 0.3f;
	const int LENGTH = 5;
	private ItemType bonusItem = ItemType.FLYER;

	/// <summary>
	/// Random order decides which overlapping five-line gets the bonus; pieces marked earlier in
	/// the loop stop later lines from counting.
	/// </summary>
	IEnumerable<MatchableItem> match5items => gridState.items
		.OfType<MatchableItem>()
		.OrderBy(i => UnityEngine.Random.value)
		.Where(i => CheckMatchLine(i, 1, 0, LENGTH) || CheckMatchLine(i, 0, 1, LENGTH));

	public override bool processAvailable {
		get { return match5items.Count() > 0; }
	}

	public override IEnumerator Process() {
		foreach (var itm in match5items) {
			var lh = FindMatchLineLength(itm, 1, 0);
			var lv = FindMatchLineLength(itm, 0, 1);

			IEnumerable<MatchableItem> matched;
			// The longer direction wins; equal lengths are chosen by coin flip.
			if (lh > lv || (lh == lv && UnityEngine.Random.value < 0.5f)) {
				matched = FindForLineMatch(itm, 1, 0, lh);
			}
			else {
				matched = FindForLineMatch(itm, 0, 1, lv);
			}

			AddBonusBoost(matched, bonusItem);
			Broadcaster.Broadcast("PlayOneShot", "match_5inRaw");
			MatchAll(matched);
		}

		// Holds the action until the grid is idle before the next one runs.
		if (!gridState.idle) {
			yield return new WaitUntil(() => gridState.idle);
		}
	}
}
