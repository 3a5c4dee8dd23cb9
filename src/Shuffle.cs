/*
 * Reshuffles movable items when the analyzer yields no combination, no page switch is pending and
 * the level target is not reached. It shows a shuffle message, held for titleFadeInTime outside
 * bot mode. It then reassigns cells along random permutations for up to 100 tries. If the tries
 * run out while processAvailable still holds, it broadcasts FinishLevel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Shuffle : GridAction
{
	private const int shuffleLimit = 100;
    private CombinationAnalyzer analyzer;

    public float titleFadeInTime = 1.5f;

    protected override void Awake()
    {
        base.Awake();
        analyzer = GlobalCacheFinder.FindObjectOfType<CombinationAnalyzer>();
    }

    public override bool processAvailable
    {
        get
        {
            // An analyzer enumerator with no first element counts as no combination available.
            return !analyzer.GetEnumerator().MoveNext() && 
                !GlobalCacheFinder.FindObjectOfType<SwitchPageAction>().processAvailable && 
                !GlobalCacheFinder.FindObjectOfType<LevelManager>().targetReached;
        }
    }

	public override IEnumerator Process()
	{
        Broadcaster.SendEvent("toogleShuffleMessage", true);
		if (!GridState.botMode)
		{
			yield return new WaitForSeconds(titleFadeInTime);
		}
		yield return PerformShuffle();
        Broadcaster.SendEvent("toogleShuffleMessage", false);
	}

	public IEnumerator PerformShuffle()
	{
		var items = gridState
			.items
			.OfType<MoveableItem>()
			.Where(item => item.canMove)
			.Where(item => !(item is DropdownItem)) //котенка на крышке не перемешиваем
			.ToList();

		var limit = shuffleLimit;
		do
		{
			var shuffled = items.Shuffle().ToArray();
			// Each item swaps cells with the item at the same index of the permutation; the swaps
			// run one after another.
			for (var i = 0; i < items.Count; i++)
			{
				AbstractItem j = items[i];
				AbstractItem k = shuffled[i];

				var tmp = j.cell;
				j.cell = k.cell;
				k.cell = tmp;
			}
			limit--;
			if (!analyzer.IsMatchAvailable() && !this.processAvailable)
			{
				break;
			}
		} while(limit > 0);

		// The limit reaches 0 only after all 100 passes have run.
		if (limit == 0 && this.processAvailable)
			Broadcaster.Broadcast("FinishLevel");

		yield return new WaitUntil(() => gridState.idle);
	}
}
