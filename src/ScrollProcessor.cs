/*
 * Scrolls the current page when the page can scroll and no target cell lies at row 5 or above.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class ScrollProcessor : GridAction
{
    public ScrollProcessor()
    {
    }

    public override bool processAvailable
    {
        get
        {
            return needScroll && gridState.curPage.canScroll;
        }
    }

    bool needScroll
    {
        get
        {
            var collector = GlobalCacheFinder.FindObjectOfType<Collector>();
            // A target at row 7, with none at rows 0–5, makes needScroll true.
            return !gridState
                    .Where(i=>i.row <= 5)
                    .Where(i => i.IsTarget)
                    .Any();
        }
    }

    public override IEnumerator Process()
    {
        //Дожидаемся выпадения всех предметов со смещением, так как иначе цель может остаться недостижимой на этой странице
        var collector = GlobalCacheFinder.FindObjectOfType<Collector>();
        int scrollDist = 0;
        try
        {
            // Scrolls so the highest target lands at row 1; e.g. a top target at row 8 gives 7.
            // Min throws on a page with no target cell, and the catch then scrolls by 1.
            scrollDist = gridState.curPage.Where(i => i.IsTarget).Select(i=>i.row).Min() - 1;
        }
        catch
        {
            scrollDist = 1;
        }
        if (!gridState.idle)
        {
            yield return new WaitUntil(() => gridState.idle);
        }
        yield return gridState.curPage.Scroll(scrollDist, false);
    }
}
