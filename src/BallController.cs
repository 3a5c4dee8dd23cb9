/*
 * Ball boost controller. While the grid loop waits for a command, a pointer press picks the target
 * cell. Use then gives the grid loop a coroutine that runs a red ball line from that cell, waits
 * for the grid to settle, restores the default state and spends one stored ball.
 */
using System.Collections;
using Boosts;
using UnityEngine;
using UnityEngine.EventSystems;

public class BallController : BoostController {
    private BoostPrefs prefs;
    private BallProcessor ballProcessor;
    
    public override void Awake() {
        base.Awake();
        prefs = new BoostPrefs(BoostType.BALL);
        ballProcessor = GlobalCacheFinder.FindObjectOfType<BallProcessor>();
    }
    
    public override void OnPointerDown(PointerEventData data) {
        // Presses are ignored unless the grid loop is in WAIT_CMD, and also when they fall outside
        // every cell.
        if (gridLoop.state != GridLoop.LoopState.WAIT_CMD) {
            return;
        }
        var cell = GetMouseCell(Camera.main.ScreenToWorldPoint(data.position));
        if (cell == null) {
            return;
        }
        target = cell;
        Broadcaster.SendEvent("SelectItem");
    }

    public override void Use() {
        Broadcaster.Broadcast("PlayOneShot", "clew");
        gridLoop.cmd = Process();
        GlobalCacheFinder.FindObjectOfType<GameLog>().BoostUsed(BoostType.BALL);
    }
    public override void Activate() {
        base.Activate();
        target = null;
        GlobalCacheFinder.FindObjectOfType<ConfirmBoost>().Show(BoostType.BALL);
    }
    
    /// <summary>
    /// Reads target, so Use must follow a pointer press that set it, because Activate clears target
    /// to null.
    /// </summary>
    public IEnumerator Process() {
        yield return null;
        yield return ballProcessor.ProcessLine(target.transform.position, BallBehavior.BallColor.RED, false, false);
        yield return new WaitUntil(() => gridState.idle);
        activateDefault(); 
        // The count is only decremented while positive, so it never goes below zero here.
        if (prefs.count > 0) {
            prefs.DecCount("IN_LVL", null);
        }
    }
}
