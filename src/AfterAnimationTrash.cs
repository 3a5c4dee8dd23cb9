/*
 * Plays the attached animation whenever the object is enabled, then returns the object to the pool
 * once the animation stops.
 */
using System.Collections;
using UnityEngine;

public class AfterAnimationTrash : MonoBehaviour
{
   public Animation animation;

   private void OnEnable()
   {
      StartCoroutine(RunWaitRelease());
   }

   IEnumerator RunWaitRelease()
   {
      animation.Play();
      yield return new WaitWhile(() => animation.isPlaying);
      gameObject.PoolRelease();
   }
}
