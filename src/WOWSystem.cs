/*
 * Shows a praise label when a single move collects enough items. Start loops once per move,
 * detected as GridLoop leaving and then returning to WAIT_CMD. Each pass sums collected across the
 * Collector's children and passes the increase to Show unless the level target is reached. Show
 * maps the increase to one of four tiers, sets the text and outline color, and restarts the
 * animation.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using LocalizationEditor;

public class WOWSystem : MonoBehaviour
{
    public Color colorSuper;
    public Color colorAmazing;
    public Color colorFantastic;
    public Color colorAwesome;

    Outline outline;
    Text text;

    public void Show(long n)
    {
        // Tiers: 7 to 8 Super, 9 to 11 Amazing, 12 to 16 Fantastic, 17 and up Awesome. For
        // example, 10 items gives Amazing, and below 7 nothing is shown.
        if (n < 7)
        {
            return;
        }

        if (n >= 17)
        {
            outline.effectColor = colorAwesome;
            text.text = LEManager.GetLocString("WOWSystem/Awesome");
        }
        else if (n >= 12)
        {
            outline.effectColor = colorFantastic;
            text.text = LEManager.GetLocString("WOWSystem/Fantastic");
        }
        else if (n >= 9)
        {
            outline.effectColor = colorAmazing;
            text.text = LEManager.GetLocString("WOWSystem/Amazing");
        }
        else if (n >= 7)
        {
            outline.effectColor = colorSuper;
            text.text = LEManager.GetLocString("WOWSystem/Super");
        }

        GetComponent<Animator>().enabled = true;
        GetComponent<Animator>().Rebind();
    }

    private IEnumerator Start()
    {
        // outline and text are only set here, so Show depends on Start having run first.
        outline = GetComponent<Outline>();
        text = GetComponent<Text>();

        Collector collector = GlobalCacheFinder.FindObjectOfType<Collector>();
        GridLoop loop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
        LevelManager man = GlobalCacheFinder.FindObjectOfType<LevelManager>();
        long lstCount = 0;

        while (true)
        {
            var totalCount = collector.children.Sum(i => i.collected);

            // The increase is the count collected since the last pass; lstCount is updated even
            // once the target is reached, so those items never count toward a later pass.
            if (totalCount > lstCount && !man.targetReached)
            {
                Show(totalCount - lstCount);
            }

            lstCount = totalCount;

            // Waits for the loop to leave WAIT_CMD and then return to it, so the sum is checked
            // once per completed move.
            yield return new WaitUntil(() => !(loop.state == GridLoop.LoopState.WAIT_CMD));
            yield return new WaitUntil(() => loop.state == GridLoop.LoopState.WAIT_CMD);
        }
    }
}
