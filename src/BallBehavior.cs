/*
 * Pooled ball effect. Init shows only the child sprite matching the colour, restarts the animator
 * and places it six units above or below with a vertical or horizontal trigger. The ball then
 * returns itself to the pool two seconds later.
 */
using System.Collections;
using UnityEngine;

public class BallBehavior : MonoBehaviour
{
	GridState state;
	Transform ball;

	void Awake() 
	{
		var r = GetComponentInChildren<ParticleSystem>().GetComponent<Renderer>();
		r.sortingLayerName = "MovingItem";
		state = GlobalCacheFinder.FindObjectOfType<GridState>();
		ball = transform.Find("root").Find("ball");
	}

	public Vector3 curPos 
	{
		get 
		{
			return ball.position;
		}
		set 
		{
			ball.position = value;
		}
	}

	public enum BallColor
	{
		RED, GREEN, BLUE
	}

	public void Init(BallColor color = BallColor.RED, bool vert = false) 
	{
		// For example, BallColor.GREEN gives "green", so only a child named exactly "green" keeps
		// its renderer enabled.
		var sprName = color.ToString("G").ToLower();
		for(int i = 0; i < ball.childCount; ++i) 
		{
			var o = ball.GetChild(i);
			o.GetComponent<SpriteRenderer>().enabled = sprName.Equals(o.name);
		}
		var ani = GetComponentInChildren<Animator>();
		ani.Rebind();

		if(vert) {
			ani.transform.localPosition = new Vector3(0, 6, 0);
			ani.SetTrigger("vert");
		} else {
			ani.transform.localPosition = new Vector3(0, -6, 0);
			ani.SetTrigger("hor");
		}
		// Stopping earlier coroutines keeps an older two-second timer from releasing a ball that
		// has just been re-initialised.
		StopAllCoroutines();
		StartCoroutine(WaitAndDie());
	}
	
	public IEnumerator WaitAndDie() 
	{
		yield return new WaitForSeconds(2f);
		PoolExt.PoolRelease(this);
	}
}
