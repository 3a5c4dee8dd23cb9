/*
 * Runs the bird boost's collection sequence: it hides itself, optionally takes in a paired item,
 * chooses target cells, then launches pooled BubbleBehavior projectiles at them over about 0.83 s.
 * A collectable pair fixes the target type; a boost pair becomes the bonus that bubbles carry;
 * with no pair the nearest collectable's type is used. Each bubble decrements a shared counter
 * through its callback, and the item is collected only after that counter reaches zero.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class BirdBoostItem : BoostItem
{
  public BubbleBehavior bublePrefab;

  public Color[] colours;

  ItemType bonusType;

  ItemType targetType;

  /// <summary>
  /// Accepted pair types are the active types plus any type whose prefab is a boost.
  /// </summary>
  public override bool IsAccept (ItemType type)
  {
    AbstractItem item = GlobalCacheFinder.GetComponentCached<AbstractItem>(factory.GetPrefab(type));
    return IsActiveType(type) || item is BoostItem;
  }

  /// <summary>
  /// The type is judged by the AbstractItem component on the factory's prefab for that type, not by
  /// the type value itself.
  /// </summary>
  public override bool IsActiveType (ItemType type)
  {
    AbstractItem item = GlobalCacheFinder.GetComponentCached<AbstractItem>(factory.GetPrefab(type));
    return item is MatchableItem || item is KinderItemOLD || item is KinderItem;
  }

  protected override IEnumerator Collecting ()
  {
    yield return base.Collecting();
    AbstractItem pair = curPair;
    // A pair that is neither collectable nor a boost leaves both types at ANY.
    if (pair != null)
    {
      if (pair is CollectableItem) {
        targetType = pair.type;
      } else
      if (pair is BoostItem)
      {
        bonusType = pair.type;
      }
    }

    selfSprite.enabled = false;
    shadowSprite.enabled = false;
    var go = collectingEffectPrefab.PoolGetOrCreate();
    go.transform.position = transform.position;

    // Only a boost pair is consumed here; clearing its cell removes it from the grid before it
    // slides in.
    if (bonusType != ItemType.ANY && pair != null)
    {
      pair.cell = null;
      Broadcaster.SendEvent("ComboCollected", new [] { this, pair }, new GameObject[0]);
      StartCoroutine(consumePair());
    }

    // Waits 0.5 × 5/3 ≈ 0.83 s, the same length as the launch spread below.
    yield return new WaitForSeconds(0.5F * 5F / 3F);

    // Nearest collectable wins, with distance doubled and rounded into half-unit buckets: 1.1 and
    // 1.2 units both give 2, so a random value breaks the tie. If none exist, targetType stays
    // ANY.
    if (targetType == ItemType.ANY && bonusType == ItemType.ANY)
    {
      var it = gridState.items
        .OfType<CollectableItem>()
        .OrderBy(i => Mathf.RoundToInt(((i.transform.position - transform.position).magnitude) * 2))
        .ThenBy(i => UnityEngine.Random.value)
        .FirstOrDefault();

      targetType = it != null ? it.type : ItemType.ANY;
    }

    Cell[] cells;

    // A flyer bonus targets the cell of every item that takes boost impacts, except this bird,
    // nearest first.
    if (bonusType == ItemType.FLYER)
    {
      cells = gridState
        .items.OfType<AbstractItem>()
        .OfType<IBoostImpact>()
        .OfType<AbstractItem>()
        .Where(i => i != this)
        .Select(i => i.cell)
        .OrderBy(i => (i.transform.position - transform.position).magnitude)
        .ToArray();
    }
    else if (bonusType != ItemType.ANY)
    {
      cells = gridState.items.OfType<CollectableItem>()
        .Where(j => j.canMove)
        .Select(i => i.cell)
        .ToArray();

      // A random fifth of the movable collectables, rounded: 23 cells give RoundToInt(4.6) = 5,
      // then sorted so nearer cells are launched first.
      cells = cells
        .OrderBy(i => UnityEngine.Random.value).Take(Mathf.RoundToInt(cells.Length / 5F))
        .OrderBy(i => (i.transform.position - transform.position).magnitude)
        .ToArray();
    }
    else
    {
      cells = gridState.items.OfType<CollectableItem>()
        .Where(i => i.type == targetType)
        .Select(i => i.cell)
        .OrderBy(i => (i.transform.position - transform.position).magnitude)
        .ToArray();
    }

    // The flyer bonus is dropped here, so those bubbles impact their cells instead of spawning
    // items.
    if (bonusType == ItemType.FLYER) {
      bonusType = ItemType.ANY;
    }

    int cnt = cells.Length;

    needJam = jammed;
    float t = 0F, duration = 5F / 3F * 0.5F;

    // Shared by every bubble so that a neighbour gets only one second impact; it starts with the
    // targets themselves.
    var impacted = new System.Collections.Generic.HashSet<Cell>(cells);
    do
    {
      // Launches are spread evenly over the duration by index: with 10 cells and duration 0.83, a
      // frame from t = 0.25 to 0.35 launches indices 3 to 3 (start 3, finish RoundToInt(4.2) = 4).
      // Once t reaches the duration, finish equals the length, so every cell gets a bubble.
      int start = Mathf.Min(cells.Length, Mathf.RoundToInt(t / duration * cells.Length));
      t += Time.deltaTime;
      int finish = Mathf.Min(cells.Length, Mathf.RoundToInt(t / duration * cells.Length));

      for (int c = start; c < finish; ++c)
      {
        var bube = MkChildBubble();
        bube.StopAllCoroutines();
        bube.c = cells[c];
        // Each finished bubble lowers cnt; the wait further down depends on this.
        bube.cb = () => cnt--;
        bube.bonusType = bonusType;
        bube.collectedSound = collectedSound;
        bube.needJam = jammed;
        // Colours cycle by index, so the array must not be empty.
        bube.color = colours[c % colours.Length];
        bube.impacted = impacted;
        bube.Launch();
      }
      yield return null;
    }
    while (t < duration);

    if (cell != null) {
      cell.BoostImpact(jammed, ignoreItem: true);
    }

    // A created star is passed on as ignoreCnt so that BoostItem.SilentCollect does not try to
    // create another one.
    bool starCreated = CreateTargetStar(1);
    // Scaling to zero hides the bird while it waits for its bubbles.
    transform.localScale = Vector3.zero;

    Broadcaster.Broadcast("PlayOneShotWithoutSkip", collectedSound);
    yield return new WaitForSeconds(0.5F);
    yield return new WaitUntil(() => cnt == 0);
    yield return null;
    base.SilentCollect(ignoreCnt:starCreated, multiplier:1);
  }

  /// <summary>
  /// Resets both types to ANY so the next use chooses again, and shows the sprites hidden during
  /// collection.
  /// </summary>
  public override void Reused()
  {
    base.Reused();
    bonusType = ItemType.ANY;
    targetType = ItemType.ANY;
    selfSprite.enabled = true;
    shadowSprite.enabled = true;
  }

  /// <summary>
  /// Bubbles are parented to the grid, so they are unaffected when this item is scaled to zero.
  /// </summary>
  BubbleBehavior MkChildBubble ()
  {
    var res = bublePrefab.PoolGetOrCreate<BubbleBehavior>();
    res.transform.SetParent(gridState.transform);
    res.transform.position = transform.position;
    return res;
  }

  /// <summary>
  /// Warms one bubble per cell of the grid.
  /// </summary>
  public override void Warm (int cnt)
  {
    base.Warm (cnt);
    bublePrefab.PoolWarm(GlobalCacheFinder.FindObjectOfType<GridState>().Count());
  }
}
