/*
 * Shared base for straight-line matches. Line lengths are measured from an item stepping by a row
 * and column delta. FindForLineMatch collects the items of a run, and MatchAll marks them for
 * collection with one shared jam flag. AddBonusBoost places the reward at the run item nearest the
 * last touched item.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/*
	MatchAction - общая основа для поиска горизонтальных и вертикальных матчей.
	Измеряет длину линии одинаковых предметов,
	помечает предметы на коллект и создает бонусы.

	The End.
*/
public abstract class MatchAction : GridAction {
	protected CombinationAnalyzer analyzer;

	protected override void Awake() {
		base.Awake();
		analyzer = GetComponent<CombinationAnalyzer>();
	}

	/// <summary>
	/// Returns ANY for a missing cell, an empty cell and, when checkMarked is set, a matchable
	/// already marked for collection, so such cells end any run.
	/// </summary>
	protected virtual ItemType GetItemType(int i, int j, bool checkMarked = true) {
		var c = gridState[i, j];
		if (c == null || c.item == null || (c.item is MatchableItem && ((MatchableItem) c.item).markedForCollect && checkMarked))
			return ItemType.ANY;
		return c.item.type;
	}

	/// <summary>
	/// Counts same-type cells forward from the item itself, checking at most 11 positions. For
	/// example, with dr 1 and equal types at rows 2 to 5 but not row 6, an item at row 2 gives 4. A
	/// marked starting item gives 0 when checkMarked is set.
	/// </summary>
	protected uint FindMatchLineLength(MatchableItem first, int dr, int dc, bool checkMarked = true) {
		for (int l = 0; l <= 10; l++) {
			var type = GetItemType(first.cell.row + l * dr, first.cell.column + l * dc, checkMarked);
			if (type != first.type) {
				return (uint) l;
			}
		}
		return 0;
	}

	protected bool CheckMatchLine(MatchableItem first, int dr, int dc, int len, bool checkMarked = true) {
		return FindMatchLineLength(first, dr, dc, checkMarked) >= len;
	}

	protected void MatchOne(MatchableItem item, bool needJam = false) {
		item.markedForCollect = true;
		item.needJam = needJam || item.needJam;
	}

	protected void MatchLine(MatchableItem first, int dr, int dc, uint len) {
		MatchAll(FindForLineMatch(first, dr, dc, len));
	}

	/// <summary>
	/// If any item in the group needs jam or sits on a jam cover, every item in the group is given
	/// needJam.
	/// </summary>
	protected void MatchAll(IEnumerable<MatchableItem> matched) {
		bool needJam = matched.Any(i => i.needJam || i.cell.cover == CellCoverType.JAM);
		foreach (var m in matched) {
			MatchOne(m, needJam);
		}
	}

	/// <summary>
	/// Non-matchable and missing cells are skipped, so the result can be shorter than len.
	/// </summary>
	protected IEnumerable<MatchableItem> FindForLineMatch(MatchableItem first, int dr, int dc, uint len) {
		var matched = new List<MatchableItem>();
		for (int l = 0; l < len; l++) {
			var c = gridState[first.cell.row + dr * l, first.cell.column + dc * l];
			if (c == null || c.item == null || !(c.item is MatchableItem))
				continue;
			matched.Add((MatchableItem) c.item);
		}
		return matched;
	}

	/// <summary>
	/// The bonus goes to the item closest, in the XY plane, to the last touched item; the whole
	/// group and state are passed on to the BonusProducer.
	/// </summary>
	protected void AddBonusBoost(IEnumerable<MatchableItem> items, ItemType bonusItem, int state = -1) {
		var target =
			items.OrderBy(i => ((Vector2) (gridState.lastTouched.transform.position - i.transform.position)).magnitude)
				.First();
		var bonusProducer = this.GetComponentCached<BonusProducer>();
		bonusProducer.AddItem(bonusItem, target, items.ToArray(), state);
	}
}
