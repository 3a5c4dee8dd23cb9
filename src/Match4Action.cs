using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/*
	Match4Action занимается поиском горизонтальных и вертикальных матчей из 4 предметов.
	processAvailable true, когда есть как минимум 4 предмета в линию.
	По запуску он
	произведет отметки на предметах на коллект и создаст бонус.

	The End.
*/
public class Match4Action : MatchAction {
	/// <summary>
	/// The line must be at least four long; longer runs are measured in full before marking.
	/// </summary>
	const int LENGTH = 4;
	const ItemType bonusItem = ItemType.CROSS;

	IEnumerable<MatchableItem> matchableItems {
		get { return gridState.items.OfType<MatchableItem>(); }
	}

	IEnumerable<MatchableItem> matchVertLines {
		get { return matchableItems.Where(i => CheckMatchLine(i, 1, 0, LENGTH)); }
	}

	IEnumerable<MatchableItem> matchHorLines {
		get { return matchableItems.Where(i => CheckMatchLine(i, 0, 1, LENGTH)); }
	}

	override public bool processAvailable {
		get { return matchHorLines.Count() + matchVertLines.Count() > 0; }
	}

	/// <summary>
	/// Vertical lines are marked before horizontal ones; marked pieces read as ANY, so a piece
	/// already taken cannot start a second line.
	/// </summary>
	public override IEnumerator Process() {
		var matched = new List<MatchableItem>();
		foreach (var itm in matchVertLines) {
			Broadcaster.Broadcast("PlayOneShot", "match_4inRaw");
			var l = FindMatchLineLength(itm, 1, 0);
			var vtMatch = FindForLineMatch(itm, 1, 0, l);
			matched.AddRange(vtMatch);
			MatchLine(itm, 1, 0, l);
			AddBonusBoost(vtMatch, bonusItem, 1);
		}

		foreach (var itm in matchHorLines) {
			Broadcaster.Broadcast("PlayOneShot", "match_4inRaw");
			var l = FindMatchLineLength(itm, 0, 1);
			var hzMatch = FindForLineMatch(itm, 0, 1, l);
			matched.AddRange(hzMatch);
			MatchLine(itm, 0, 1, l);
			AddBonusBoost(hzMatch, bonusItem, 0);
		}

		// Waits until the board settles so the next action sees collected pieces and new bonuses.
		if (!gridState.idle) {
			yield return new WaitUntil(() => gridState.idle);
		}
	}
}
