/*
 * Bird boost. While the loop waits for a command, a tap on a collectable item makes it the target,
 * and Use hands Process to the grid loop and logs the boost. Process sends a parrot from the
 * target and collects every item of the same cleaned type as the parrot passes left of it. It then
 * collects the rest, waits for the grid to go idle, switches back to the default controller and
 * spends one stored boost if any remain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Boosts;

public class BirdController : BoostController
{
	BoostPrefs prefs;
	[SerializeField] GameObject parrotPrefab;

	public override void Awake()
	{
		base.Awake();
		gridLoop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
		prefs = new BoostPrefs(BoostType.BIRD);
	}

	public override void OnPointerDown(PointerEventData data)
	{
		if(gridLoop.state != GridLoop.LoopState.WAIT_CMD) return;
		Cell cell = GetMouseCell(Camera.main.ScreenToWorldPoint(data.position));
		if(cell == null || cell.item == null) return;
		if(!CheckItem(cell.item)) return;
		target = cell;
		Broadcaster.SendEvent("SelectItem");
	}

	public static bool CheckItem(AbstractItem item)
	{
		return (item as CollectableItem) != null;
	}

	public override void Activate()
	{
		base.Activate();
		target = null;

		var confirmBoost = GlobalCacheFinder.FindObjectOfType<ConfirmBoost>();
		confirmBoost.Show(BoostType.BIRD);
	}

	public override void Use() 
	{
		gridLoop.cmd = Process();

		var gameLog = GlobalCacheFinder.FindObjectOfType<GameLog>();
		gameLog.BoostUsed(BoostType.BIRD);
	}

	public IEnumerator Process() 
	{
		Broadcaster.Broadcast("PlayOneShot", "parrot");
		var p = MkParrot();
		p.transform.position = target.transform.position;
        List<AbstractItem> collected = new List<AbstractItem>();
		ItemType tar = target.item.type;
		// The query is lazy and is re-evaluated on each pass, so the collected list keeps items
		// handled in earlier frames from being collected again.
		var toCollect = gridState.items
            .Where(i => i.type.CleanType() == tar.CleanType())
            .Where(i => !collected.Contains(i));
        
        yield return null;

		// The loop runs until the parrot is 5 units left of this controller. For example, with the
		// parrot at x = 1 and the controller at x = 7 the difference is -6, so the loop stops.
		while(p.curPos.x - transform.position.x > -5) 
        {
            foreach(AbstractItem ti in toCollect.Where(i => p.curPos.x < i.transform.position.x))
            {
                CollectItem(ti);
                collected.Add(ti);
            }

            yield return null;
		};
	
        // This sweeps every matching item the parrot never passed. CollectItem skips anything that
        // is not a CollectableItem.
        foreach(AbstractItem ti in toCollect) 
        {
            CollectItem(ti);
        }
        
        yield return new WaitUntil(() => gridState.idle);

		activateDefault();
        if(prefs.count > 0) prefs.DecCount();
	}

    private void CollectItem(AbstractItem item)
    {
        if(item as CollectableItem != null) {
            (item as CollectableItem).Collect();
        }
    }

	Parrot MkParrot() 
	{
		var pr = parrotPrefab.GetComponentCached<Parrot>().PoolGetOrCreate();

		pr.transform.parent = gridState.transform;
		pr.Init();
		return pr;
	}
}
