/*
 * Each pass reverts every oyster not marked changed since the previous pass, then clears all
 * flags, so an oyster must change again to stay.
 */
using System.Collections;
using System.Linq;

public class OysterProcessor : GridAction
{
	public override bool processAvailable
	{
		get
		{
			return gridState.items.OfType<OysterItem>().Any();
		}
	}
	public override IEnumerator Process()
	{
		foreach(var oyster in gridState.items.OfType<OysterItem>())
		{
			if (!oyster.changed)
			{
				oyster.Revert();
			}
			oyster.changed = false;
		}
		yield break;
	}
}
