/*
 * Animates one reward coin from its parent's position to a target point. The coin drifts along a
 * random velocity while an eased lerp pulls it in, then it hides by scaling to zero.
 */
using UnityEngine;

namespace EndLevelUI
{
	public class Coin : MonoBehaviour
	{
		Vector3 velocity;
		Vector3 target;
		bool anim;
		float curTime;
		float targetTime = .7f;
		Vector3 virPos;
		public void StartFlight(Vector3 target)
		{
			transform.position = transform.parent.position;
			virPos = transform.position;
			velocity = Random.onUnitSphere * Random.Range(2f, 5f);
			targetTime = Random.Range(.5f, 1f);
			this.target = target;
			anim = true;
			curTime = 0;
		}
		void Update()
		{
			if (anim)
			{
				float rat = curTime / targetTime;
				virPos += velocity * Time.deltaTime;
				// The size shrinks from 210 at the start to 70 at the end, since |1.5 - rat| falls
				// from 1.5 to 0.5 and is multiplied by 140.
				transform.localScale = Vector3.one * Mathf.Abs(1.5f - rat) * 140;
				transform.position = Vector3.Lerp(virPos, target, rat * rat);
				curTime += Time.deltaTime;
				anim = curTime < targetTime;
				if(!anim)
				{
					transform.localScale = Vector3.zero;
				}
			}
		}
	}
}
