/*
 * While enabled, keeps the object at its default local position. It switches to an aspect-matched
 * position whenever layer 0 of the Animator is in, or moving to, one of the listed states.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChangePosOnAnimState : MonoBehaviour {
    public string[] animStates;
    public Vector3? defPos;
    public ResPos[] positions;

    Animator animator;

    public IEnumerator FixPos() {
        // Captured only once, so re-enabling restores the first recorded position.
        if (defPos==null) {
            defPos = transform.localPosition;
        }
        animator = GlobalCacheFinder.GetComponentCached<Animator>(this);
        for (;;) {
            transform.localPosition = defPos.Value;
            yield return new WaitUntil(()=>AnimStateReached());
            // Picks the entry whose h/w ratio is closest to the screen's height/width. For a
            // 1920×1080 screen (ratio 0.5625), an entry with h 9 and w 16 beats one with h 3 and w
            // 4. An empty array makes First throw.
            transform.localPosition = positions.OrderBy(i =>
                Mathf.Abs((float)Screen.height/Screen.width - (float)i.h/i.w)).First().pos;
            yield return new WaitUntil(()=>!AnimStateReached());
        }
    }

    public bool AnimStateReached() {
        var cur = animator.GetCurrentAnimatorStateInfo(0);
        var next = animator.GetNextAnimatorStateInfo(0);
        // Counts a state as reached when the current or the next state on layer 0 matches any
        // listed name.
        return animStates.Where(i => cur.IsName(i) || next.IsName(i)).Any();
    }

    public void OnEnable() {
        StopAllCoroutines();
        StartCoroutine(FixPos());
    }

    [System.Serializable]
    public class ResPos {
        public int h;
        public int w;
        public Vector3 pos;
    }

}
