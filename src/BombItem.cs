/*
 * Runs the bomb's collection: an optional boost pair is consumed first, then the bomb either
 * impacts every cell inside a radius or, for a pair of another boost type, spawns six copies of
 * that boost in a cross and activates them. A bomb pair raises the radius from 2.4 to 3.7 units.
 * After a 0.55 s wait the bomb is collected silently.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class BombItem : BoostItem
{
  public GameObject explosion;

  const float defRange = 2.4F;

  const float boostedRange = 3.7F;

  float range;

  /// <summary>
  /// Accepts flappers, bombs, and any movable item that is not a boost.
  /// </summary>
  public override bool IsAccept (ItemType type)
  {
    AbstractItem item = GlobalCacheFinder.GetComponentCached<AbstractItem>(factory.GetPrefab(type));
    return item is FlapperItem 
      || item is BombItem 
      || item is MoveableItem && (item as MoveableItem).canMove && !(item is BoostItem); 
  }

  /// <summary>
  /// Restores the sprites and explosion state that Collecting changes.
  /// </summary>
  public override void Reused ()
  {
    base.Reused ();
    selfSprite.enabled = true;
    shadowSprite.enabled = true;
    explosion.SetActive (false);
  }

  protected override IEnumerator Collecting ()
  {
    yield return base.Collecting();
    var bonus = ItemType.ANY;
    AbstractItem pair = curPair;
    // Only a boost pair counts; any other pair is dropped and the bomb uses its plain blast.
    if (pair != null && pair is BoostItem) {
      bonus = pair.type;
      Broadcaster.SendEvent("ComboCollected", new [] { this, pair }, new GameObject[0]);
      if (bonus == ItemType.BOMB)
      {
        pair.CreateTargetStar(1);
      }
      // The blast waits until the pair has slid in and faded out.
      yield return consumePair();
    } else {
      pair = null;
    }

    PlaySound(collectedSound);

    if (bonus == ItemType.BOMB) {
      range = boostedRange;
      bonus = ItemType.ANY;
    } else
    {
      range = defRange;
    }

    needJam = jammed;

    explosion.SetActive (true);
    // The position is read before the cell is cleared, and clearing it frees the cell for the
    // blast.
    var p = cell != null ? cell.transform.position : this.transform.position;
    cell = null;

    if (bonus == ItemType.ANY)
    {
      // The effect scales with the radius: 3.7 / 2.4 ≈ 1.54 for a bomb pair, 1 otherwise.
      explosion.transform.localScale = range / defRange * Vector3.one;

      yield return new WaitForSeconds(0.05F);
      // Distance is measured in 2D and must be strictly below the range.
      var affected = gridState.Where(item => ((Vector2)(item.transform.position - p)).magnitude < range).ToArray();
      Cell.BreakAffectedWalls(affected);


      // The set is shared by the calls below, so each cell gets only one third impact.
      var impacted = new System.Collections.Generic.HashSet<Cell>(affected);
      foreach (var cell in affected)
      {
        MissleItem.ThirdImpact(cell, transform.position, impacted);
        cell.BoostImpact(jammed, ignoreItem: false);
      }
    }
    else
    {
      // Scales the effect to 0.4 / 0.6 ≈ 0.67 for the cross of spawned boosts.
      explosion.transform.localScale = 0.4F / 0.6F * Vector3.one;
      yield return new WaitForSeconds(0.05F);

      var boosts = new System.Collections.Generic.List<BoostItem>();
      // For i = -1, 0, 1 it places a state-0 copy along the row and a state-1 copy along the
      // column, so both centre copies sit on the bomb's position.
      for (int i = -1; i <= 1; ++i)
      {
        BoostItem bnsA = (BoostItem)factory.Create(bonus);
        bnsA.transform.position = p + Vector3.left * i;
        ((ItemWithState)bnsA).state = 0;
        bnsA.StartCoroutine(bnsA.fadeIn(0.1F, 0.1F));
        boosts.Add(bnsA);

        // Each copy is activated at once and carries this bomb's jam flag.
        bnsA.BoostImpact(jammed);

        BoostItem bnsB = (BoostItem)factory.Create(bonus);
        bnsB.transform.position = p + Vector3.up * i;
        ((ItemWithState)bnsB).state = 1;
        bnsB.StartCoroutine(bnsB.fadeIn(0.1F, 0.1F));
        boosts.Add(bnsB);

        bnsB.BoostImpact(jammed);
      }
    }

    selfSprite.enabled = false;
    shadowSprite.enabled = false;

    // Keeps the object alive for 0.55 s while the explosion plays.
    yield return new WaitForSeconds(0.55F);

    SilentCollect();
  }

  IEnumerator Rotating (AbstractItem i)
  {
    while (true) {
      i.transform.rotation = i.transform.rotation * Quaternion.AngleAxis(360F * Time.deltaTime * 2F, Vector3.forward);
      yield return null;
    }
  }

  public void StartParticleSystem ()
  {
    this.GetComponentCached<ParticleSystem>().Play();
  }
}
