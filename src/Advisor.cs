/*
 * Hints a move after five seconds of idle play. The coroutine waits until the grid loop is in
 * WAIT_CMD and the BaseUIInit object reports completed, then counts down frame time. If the state
 * holds, it weighs the analyzer's combinations, takes the heaviest and highlights its items. Awake
 * must fetch the sibling components before Start builds the coroutine and LateUpdate steps it.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Dammi, in 5s, il movimento migliore.
/// </summary>
public class Advisor : MonoBehaviour {
    private const float delay = 5;
    private float currentDelay;
    [SerializeField]
    private CombinationAnalyzer.MoveCombination combination;
    CombinationAnalyzer analyzer;
    GridLoop gridLoop;
    IEnumerator[] coroutines;

    private void Awake() {
        analyzer = GetComponent<CombinationAnalyzer>();
        gridLoop = GetComponent<GridLoop>();
    }

    private void Start() {
        coroutines = new[] {
            HighLightMove()
        };
    }

    /// <summary>
    /// The coroutine is stepped by hand once per LateUpdate, not through StartCoroutine, so it waits
    /// by looping on plain yields.
    /// </summary>
    private void LateUpdate() {
        for (int i = 0; i < coroutines.Length; i++) {
            coroutines[i].MoveNext();
        }
    }

    private IEnumerator HighLightMove() {
        BaseUIInit bui = GlobalCacheFinder.FindObjectOfType<BaseUIInit>();
        while(enabled) {
            while(gridLoop.state != GridLoop.LoopState.WAIT_CMD || !bui.completed) yield return null;
            currentDelay = delay;
            // Any state change during the countdown ends it early, and the check after the loop
            // sends control back to the outer wait.
            while(currentDelay > 0 && gridLoop.state == GridLoop.LoopState.WAIT_CMD) {
                yield return null;
                currentDelay -= Time.deltaTime;
            }
            if(gridLoop.state != GridLoop.LoopState.WAIT_CMD) {
                continue;
            }
            // Ordering by the negated weight puts the heaviest first, and the random second key
            // breaks ties between equal weights at random. FirstOrDefault gives null when the
            // analyzer yields no combination.
            combination = analyzer
                .Select(CombinationWeigher.CalcWeight)
                .OrderBy(i => -i.weight)
                .ThenBy((CombinationAnalyzer.MoveCombination i) => UnityEngine.Random.value)
                .FirstOrDefault();

            if(combination == null) {
                continue;
            }
            foreach(AbstractItem item in combination.line) {
                if(item != null) {
                    item.Highlight();
                }
            }
            // If the player stays idle, the state remains WAIT_CMD, so the next pass restarts the
            // countdown and the hint repeats every five seconds.
            yield return null;
        }
    }
}
