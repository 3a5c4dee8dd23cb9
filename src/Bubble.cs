/*
 * Waits for the character's bubbleShow flag, clears it, and plays the bubble animation. It then
 * waits the clip length plus one second. A request made during playback stays set and triggers the
 * next play.
 */
using System.Collections;
using UnityEngine;

public class Bubble : MonoBehaviour {

    [SerializeField]
    CharacterInLevel characterInLevel;

    Animation anim;

    public bool bubbleShow { get; set; }

    void Awake() {
        anim = GetComponent<Animation>();
    }

    IEnumerator Start() {
        for (;;) {
            yield return new WaitUntil(()=>characterInLevel.bubbleShow);
            characterInLevel.bubbleShow = false;
            anim.Play();
            yield return new WaitForSeconds(anim.clip.length);
            yield return new WaitForSeconds(1f);
        }
    }
}
