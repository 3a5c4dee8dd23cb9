/*
 * Makes this Image catch raycasts, blocking input beneath it, unless the grid loop is waiting for
 * a command and turns remain.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisabledUI : MonoBehaviour
{
    GridLoop gridLoop;
    Image img;
	TurnCounter turnCounter;

    void Awake()
    {
        gridLoop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
		turnCounter = GlobalCacheFinder.FindObjectOfType<TurnCounter>();
	    img = GetComponent<Image>();
    }
	void Update ()
	{
	    img.raycastTarget = gridLoop.state != GridLoop.LoopState.WAIT_CMD || turnCounter.turns == 0;
	}
}
