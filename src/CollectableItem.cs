/*
 * A matchable item that stops its coroutines and cleans its type whenever it is reused.
 */
using UnityEngine;

public class CollectableItem : MatchableItem
{
  public override bool idle
  {
    get { return base.idle; }
  }

  public override void Reused ()
  {
    StopAllCoroutines ();
    _type = type.CleanType();
    base.Reused ();
  }
}
