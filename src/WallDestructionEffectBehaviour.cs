/*
 * Plays a pooled wall-break effect. Run rebinds the Animator, fires the right-wall or bottom-wall
 * trigger and sets the random float parameter from a shared generator in [0,1). A coroutine then
 * returns the object to its pool once layer 0 reaches the state named Finish.
 */
using UnityEngine;

#pragma warning disable 0649

public class WallDestructionEffectBehaviour : MonoBehaviour {

	public enum Type {
		Right,
		Down
	}

	static readonly int hashRightWall = Animator.StringToHash("rightWall");
	static readonly int hashDownWall = Animator.StringToHash("downWall");
	static readonly int hashRandom = Animator.StringToHash("random");

	static System.Random randomGen = new System.Random();

	Animator animator;

	void Awake() {
		animator = gameObject.GetComponent<Animator>();
	}

	public void Run(Type type) {
		// Stopping first keeps a reused instance's earlier wait from releasing it partway through
		// the new animation.
		StopAllCoroutines();
		// Rebinding resets the Animator so a pooled instance starts from its default state.
		animator.Rebind();
		switch (type) {
			case Type.Right:
				animator.SetTrigger(hashRightWall);
				break;
			case Type.Down:
				animator.SetTrigger(hashDownWall);
				break;
		}
		animator.SetFloat(hashRandom, (float)randomGen.NextDouble());
		StartCoroutine(WaitForFinish());
	}

	System.Collections.IEnumerator WaitForFinish() {
		yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("Finish"));
		gameObject.PoolRelease();
	}

}
