/*
 * Collects the covers of matchable items that currently have a match available; still, it reports
 * no work, and its Process finishes without yielding anything.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class CoverBreak : MatchAction
{
		IEnumerable<ItemCover> coversToBreak {
				get {	
						return gridState.items.OfType<MatchableItem> ().Where (m => m.cover != null).Where (m => analyzer.IsMatchAvailable (m)).Select (i => i.cover);
				}
		}

		public override IEnumerator Process()
		{
				yield break;
		}

		public override bool processAvailable {
				get {
					return false;
				}
		}
}
