/*
 * Sets the attached Animator's "show" flag from the bool passed to toogleShuffleMessage.
 */
using UnityEngine;

public class ShuffleMessage : MonoBehaviour {

	private Animator anim;

	void Awake () {
		anim = GetComponent<Animator>();
		Broadcaster.Subscribe(gameObject, "toogleShuffleMessage");
	}

	void toogleShuffleMessage(bool state){
		anim.SetBool("show", state);
	}

}
