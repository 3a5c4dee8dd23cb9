/*
 * Pooled parrot for the bird boost. Init puts the parrot child 12 units right of the root,
 * restarts the animator and returns the object to the pool after 2.5 seconds. curPos gives the
 * child's world position.
 */
using System.Collections;
using UnityEngine;

public class Parrot : MonoBehaviour
{

	[ReadOnly]
	public Transform parrot;
	GridState state;
	Animator animator;

	void Awake() 
	{
		var r = GetComponentInChildren<TrailRenderer>();
		r.sortingLayerName = "TargetItem";
		r.sortingOrder = 4;
		parrot = transform.Find("Parrot");
		state = GlobalCacheFinder.FindObjectOfType<GridState>();
		animator = GetComponent<Animator>();
	}

	public Vector3 curPos {
		get 
		{
			return parrot.transform.position;
		}
	}

	public void Init()
	{
		parrot.localPosition = new Vector3(12, 0, 0);
		animator.Rebind();
		StopAllCoroutines();
		StartCoroutine(WaitAndDie());
	}
	
	IEnumerator WaitAndDie() 
	{
		yield return new WaitForSeconds(2.5f);
		this.PoolRelease();
	}
}
