/*
 * Finds and resolves basic matches: vertical and horizontal lines of LENGTH items, and 2x2 squares
 * of one type. Process matches the squares first and then the lines, and repeats the whole pass
 * while the number of jam-related items keeps rising. It then waits for the grid to go idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BasicMatchAction : MatchAction
{
	const int LENGTH = 3;
	const int BONUS = 1;

	IEnumerable<MatchableItem> matchableItems { get {return gridState.items.OfType<MatchableItem>(); }}

    /// <summary>
    /// Both line queries call CheckMatchLine with step (1, 0) or (0, 1) and length 3.
    /// </summary>
    IEnumerable<MatchableItem> matchVertLines { get { return matchableItems.Where((i) => CheckMatchLine(i, 1, 0, LENGTH, false)); }}
    IEnumerable<MatchableItem> matchHorLines { get { return matchableItems.Where((i) => CheckMatchLine(i, 0, 1, LENGTH, false)); }}
    IEnumerable<MatchableItem> matchedMarkedSquares { get {
			// Yields each item that is the lowest-row, lowest-column corner of a 2x2 block whose
			// other three cells exist, hold items, and share its type.
			return (from i in matchableItems
				where		gridState[i.cell.row, i.cell.column + 1] != null 
					&&	gridState[i.cell.row, i.cell.column + 1].item != null
					&&	gridState[i.cell.row, i.cell.column + 1].item.type == i.type
					&&	gridState[i.cell.row + 1, i.cell.column + 1] != null 
					&&	gridState[i.cell.row + 1, i.cell.column + 1].item != null
					&&	gridState[i.cell.row + 1, i.cell.column + 1].item.type == i.type
					&&	gridState[i.cell.row + 1, i.cell.column] != null 
					&&	gridState[i.cell.row + 1, i.cell.column].item != null
					&&	gridState[i.cell.row + 1, i.cell.column].item.type == i.type
				select i);}}

	/// <summary>
	/// Counts matchable items that are flagged needJam or stand on a JAM-covered cell. Process
	/// compares this count between passes.
	/// </summary>
	int jammedCount { get {return matchableItems.Where ((i) => i.needJam || i.cell.cover == CellCoverType.JAM).Count (); } }

    public override bool processAvailable
    {
        get
        {
			return matchHorLines.Any () || matchVertLines.Any () || matchedMarkedSquares.Any();
        }
    }

	public override IEnumerator Process ()
	{
		int oldJammed = 0;
		int newJammed = jammedCount;

		do{
			oldJammed = newJammed;
			// These are deferred LINQ queries, so each foreach below re-reads the grid after the
			// earlier matches in the same pass have run.
			var mvl = matchVertLines;
			var mhl = matchHorLines;
			var mms = matchedMarkedSquares;
				foreach(var i in mms)
				{
					var mms_c =	from j in gridState.items.OfType<MatchableItem>()
						where 
							(j.cell.row == i.cell.row || j.cell.row == i.cell.row + 1)
							&&	(j.cell.column == i.cell.column || j.cell.column == i.cell.column + 1)
						select j;
					// A square spreads jam to all four of its items if any one of them already
					// carries jam. mms_c is evaluated twice: once here and once in the loop below.
					var b = mms_c
						.Where ((j) => j.needJam || j.cell.cover == CellCoverType.JAM)
						.Any ();
					foreach(var j in mms_c)
					{
						MatchOne(j, b);
					}
				}
				foreach(var i in mvl)
				{
					Broadcaster.Broadcast("PlayOneShot", "match_3inRaw");
					MatchLine(i, 1, 0, LENGTH);
				}
				foreach(var i in mhl)
				{
					Broadcaster.Broadcast("PlayOneShot", "match_3inRaw");
					MatchLine(i, 0, 1, LENGTH);
				}
				newJammed = jammedCount;
		}while(oldJammed < newJammed);
		if(!gridState.idle)
			yield return new WaitUntil (() => gridState.idle);
	}
}
