/*
 * A pooled projectile that flies to cell c at 10 units per second, then plays a sound and
 * particles. It then either spawns the bonus item there and activates it, or impacts the cell and
 * gives a second impact to unwalled orthogonal neighbours. The public fields must be set before
 * Launch; cb runs once at the end and the object is then released to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BubbleBehavior : MonoBehaviour
{
  public Cell c;

  public Action cb;

  public ItemType bonusType;

  public String collectedSound;

  public bool needJam;

  public Color color;

  public HashSet<Cell> impacted;

  ParticleSystem partSys;

  TrailRenderer trail;

  Gradient g;

  void Awake ()
  {
    partSys = GetComponentInChildren<ParticleSystem>();
    trail = GetComponentInChildren<TrailRenderer>();
    g = new Gradient();
  }

  public void Launch ()
  {
    StartCoroutine(MainProgram());
  }

  public IEnumerator MainProgram ()
  {
    // Single-key gradients colour the whole trail with one colour.
    g.alphaKeys = new [] { new GradientAlphaKey(color.a, 0), };
    g.colorKeys = new [] { new GradientColorKey(this.color, 0), };
    trail.colorGradient = g;
    partSys.startColor = color;

    trail.Clear();
    float l = (c.transform.position - transform.position).magnitude;
    // Flight time grows with distance: 3 units take 0.3 s.
    float duration = l / 10F;
    var start = transform.position;
    {
      float delta = 0F;
      while (delta < duration) {
        delta += Time.deltaTime;
        transform.position = Vector3.Lerp (start, c.transform.position, delta / duration);
        yield return null;
        delta += Time.deltaTime;
      }
    }
    // Snaps to the exact cell position once the loop ends.
    transform.position = c.transform.position;

    Broadcaster.Broadcast ("PlayOneShotWithoutSkip", collectedSound);
    partSys.Play();
    yield return new WaitForSeconds(0.2F);
    AbstractItem replacement = null;

    if (bonusType != ItemType.ANY) {
      // The bonus item is drawn on the MovingItem layer and parented to the grid at the target.
      replacement = GlobalCacheFinder.FindObjectOfType<ItemFactory>().Create(bonusType, true, false);
      replacement.selfSprite.sortingLayerName = "MovingItem";
      replacement.shadowSprite.sortingLayerName = replacement.selfSprite.sortingLayerName;
      replacement.transform.parent = GlobalCacheFinder.FindObjectOfType<GridState>().transform;
      replacement.transform.position = c.transform.position;
      replacement.transform.localScale = Vector3.one;
    }

    if (replacement == null) {
      // The neighbour splash happens only when the target is empty or holds an unblocked matchable
      // or boost.
      if (c.item == null || (c.item is MatchableItem || c.item is BoostItem) && !((ItemWithCover)c.item).blocked) {
        // Neighbours at distance 1 with no wall between; each is added to the shared set so other
        // bubbles skip it.
        foreach (var im in GlobalCacheFinder.FindObjectOfType<GridState>().Where(i => i.Distance(c) == 1).Where(i => !Cell.HasWallBetween(c, i)).Where(i => !impacted.Contains(i)))
        {
          impacted.Add(im);
          if (im.item != null && im.item is IBoostSecondImpact) ((IBoostSecondImpact)im.item).BoostSecondImpact();
        }
      }
      c.BoostImpact (needJam, ignoreItem: false);
    }
    yield return new WaitForSeconds(0.2F);

    // The spawned bonus is activated 0.2 s after it appears.
    if (replacement != null) {
      ((BoostItem)replacement).BoostImpact (needJam);
    }

    if (cb != null) {
      cb();
      // Cleared after the call, so it runs only once for each launch.
      cb = null;
    }

    PoolExt.PoolRelease (gameObject);
  }
}
