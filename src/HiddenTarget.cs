/*
 * Animates a collected hidden object. It takes on the initiator's transform and fades in its image
 * with a brief highlight pulse. It then releases the initiator and runs the base collecting step.
 */
using System.Collections;
using UnityEngine;

public class HiddenTarget : AbstractItem
{
	public SpriteRenderer targetImage;
	public SpriteRenderer highlight;
	const float fadeInTime = 0.3f;
	const float highlightTime = 0.5f;
	public HiddenObject initiator;

	protected override IEnumerator MainProgram()
	{
		yield return null;
		// Collect assigns initiator only after Create returns, and Reused clears it, so the
		// program waits until it is set.
		yield return new WaitWhile(() => initiator == null);
		var iScale = initiator.transform.localScale;
		var scale = targetImage.transform.localScale;
		// Divides out targetImage's own scale so the image ends up the initiator's size.
		transform.localScale = new Vector3(iScale.x/scale.x, iScale.y/scale.y, iScale.z/scale.z);
		transform.rotation = initiator.transform.rotation;
		transform.position = initiator.transform.position;
		StartCoroutine(Highlight());
		targetImage.enabled = true;
		for (float t = 0; t < fadeInTime; t += Time.deltaTime)
		{
			var phase = t/fadeInTime;
			targetImage.color = new Color(1,1,1,phase);
			yield return null;
		}
		targetImage.color = Color.white;
		initiator.PoolRelease();
		yield return Collecting();
	}

	IEnumerator Highlight()
	{
		highlight.enabled = true;
		for (float t = 0; t < highlightTime; t += Time.deltaTime)
		{
			var phase = t / highlightTime;
			// Alpha rises from 0 to 0.7 at 0.25 s and falls back to 0.
			highlight.color = new Color(1,1,1, 0.7f*Mathf.Sin(Mathf.PI*phase));
			yield return null;
		}
		highlight.enabled = false;
	}

	public override void Reused()
	{
		base.Reused();
		selfSprite.enabled = false;
		shadowSprite.enabled = false;
		targetImage.enabled = false;
		initiator = null;
		collected = true;
		highlight.enabled = false;
	}
}
