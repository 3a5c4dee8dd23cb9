/*
 * Cat paw boost. While the loop waits for a command, a tap on any item type accepted by CheckItem
 * makes it the target. Use plays the paw sound, hands Process to the grid loop and logs the boost.
 * Process restarts the paw animator at the target, waits 0.6 seconds and applies the item's
 * effect. It then waits for the grid to go idle, returns to the default controller, spends one
 * stored boost if any remain and disables the animator.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class PawController : Boosts.BoostController 
{
	[SerializeField] GameObject pawPrefab;
	BoostPrefs prefs;
	GameObject paw;

	public override void Awake()
	{
		base.Awake();
		prefs = new BoostPrefs(Boosts.BoostType.CAT_PAW);
		gridLoop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
	}

	public override void Activate()
	{
		base.Activate();
		target = null;

		var confirmBoost = GlobalCacheFinder.FindObjectOfType<Boosts.ConfirmBoost>();
		confirmBoost.Show(Boosts.BoostType.CAT_PAW);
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

	public override void Use() 
	{
		Broadcaster.Broadcast("PlayOneShot", "paw");
		gridLoop.cmd = Process();

		var gameLog = GlobalCacheFinder.FindObjectOfType<GameLog>();
		gameLog.BoostUsed(Boosts.BoostType.CAT_PAW);
	}

	public static bool CheckItem(AbstractItem item) 
	{
		return 
			item as MatchableItem != null || 
			item as CollectableItem != null || 
			item as HitableItem != null ||
			item as BoostItem != null ||
            item as KinderItemOLD != null ||
            item as KinderItem != null ||
			item as IHitableItem != null;
	}

	public IEnumerator Process() 
	{
		// The paw is instantiated on first use and reused on every later use.
		if(paw == null) {
			paw = Instantiate(pawPrefab);
		}
		paw.GetComponentCached<Animator>().enabled = true;
		paw.GetComponentCached<Animator>().Rebind();
		paw.transform.position = target.transform.position;
        yield return new WaitForSeconds(0.6f);
		// The item is read after the delay, so whatever occupies the target cell at that moment is
		// affected.
		var item = target.item;
		// The checks run in order and stop at the first match. An item that is both matchable
		// and hitable is only collected.
		if(item as MatchableItem != null) {
			(item as MatchableItem).Collect();
		} else if(item as IHitableItem != null) {
            (item as IHitableItem).Hit();
        } else if(item as BoostItem != null) {
            (item as BoostItem).Activate(false);
        }  else if(item as KinderItemOLD != null) {
            (item as KinderItemOLD).NextState();
        }

        yield return new WaitUntil(() => gridState.idle);

		activateDefault();
        if(prefs.count > 0) prefs.DecCount();
		paw.GetComponentCached<Animator>().enabled = false;
	}
}
