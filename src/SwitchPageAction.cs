/*Ёкшн, который поворачивает страницу, когда не осталось что собирать*/

using System.Collections;

using System.Linq;
using UnityEngine;

/// <summary>
/// Available only when a further page exists and no grid cell is a target; Process waits for the
/// grid to settle before turning the page.
/// </summary>
public class SwitchPageAction : GridAction
{
    public SwitchPageAction()
    {

    }

    public override bool processAvailable
    {
        get
        {
            // Pages are indexed from 0, so with three pages no switch is offered once the page
            // index reaches 2.
            if (gridState.page >= gridState.descriptor.pages.Length - 1)
            {
                //последняя страница
                return false;
            }
            var collector = GlobalCacheFinder.FindObjectOfType<Collector>();
            if (gridState.Where(i => i.IsTarget).Any())
            {
                //есть что собирать
                return false;
            }
			return true;
		}
    }

    public override IEnumerator Process()
    {
		if (!gridState.idle)
		{
			yield return new WaitUntil(() => gridState.idle);
		}
		// The callback passed to NextPage starts the new page's tutorial when one exists.
		yield return gridState.NextPage(() =>
		{
			TutorialService.StartTutorialIfExist();
		});
	}
}
