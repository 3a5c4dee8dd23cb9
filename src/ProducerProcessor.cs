/*
 * Starts production on each grid item that implements IProducerItem and reports canProduce, then
 * waits for the grid to go idle.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class ProducerProcessor : GridAction
{
	public ProducerProcessor()
	{

	}

	public override bool processAvailable
	{
		get
		{
			return gridState.items
				.OfType<IProducerItem>()
				.Where(i => i.canProduce)
				.Any();
		}
	}

	public override IEnumerator Process()
	{
		foreach(var producer in gridState.items
			.OfType<IProducerItem>()
			.Where(i => i.canProduce)
		)
		{
			producer.StartProduction();
		}

		yield return new WaitUntil(() => gridState.idle);
	}
}
