/*
 * Models a layered item whose `next` prefab chain holds the remaining layers. A hit replaces the
 * item with its next layer, or marks it collected when no layer is left.
 */
using UnityEngine;
using System.Collections;

public class BreakableItem : HitableItem, ItemWithState
{
  public GameObject next;

  /// <summary>
  /// Counts the layers below: for a chain A→B→C with C.next null, C is 0, B is 1 and A is 2.
  /// </summary>
  public virtual int state
  {
    get {
      if (next == null) return 0;
      var behaviour = next.GetComponentCached<BreakableItem>();
      return behaviour != null ? behaviour.state + 1 : 1;
    }
    set {
      // On a mismatch the item is replaced by its next layer and the setter runs again on the
      // replacement, so setting 0 on a state-2 item moves down two layers.
      if (state != value) {
        AbstractItem replacement = Replace(next);
        (replacement as BreakableItem).state = value;
      }
    }
  }

  protected override void CellChanged ()
  {
    base.CellChanged ();
    if (cell != null) {
      // The sort order depends on the row plus the page scroll, so each row sorts below the one
      // before it, and the shadow goes one step below the sprite.
      int levelIdx = cell.row + gridState.curPage.scrolled;
      selfSprite.sortingOrder = -levelIdx;
      shadowSprite.sortingOrder = -levelIdx - 1;
    }
  }

  public override void Hit ()
  {
    // Hits are ignored once collected or when off the grid.
    if (!collected && cell != null) {
      base.Hit ();
      if (CreateReplacement() == null) {
        collected = true;
      }
    }
  }

  protected virtual AbstractItem CreateReplacement ()
  {
    if (next == null) {
      return null;
    }
    // The replacement takes over the position and cell, and this layer is then collected silently.
    AbstractItem replacement = itemFactory.Create(next);
    replacement.transform.position = transform.position;
    replacement.cell = cell;
    if (switchEffect != null) {
      SwitchEffectBehaviour effect = switchEffect.PoolGetOrCreate<SwitchEffectBehaviour>();
      effect.Switch(this, replacement);
    }
    SilentCollect (ignoreCnt: false, multiplier: 1);
    return replacement;
  }

  public override void CollectingAbstractItem ()
  {
    Hit();
  }

  protected override IEnumerator Collecting ()
  {
    // Collecting impacts its own cell without jam, ignoring the item.
    if (cell != null) {
      cell.BoostImpact(needJam: false, ignoreItem: true);
    }
    return base.Collecting ();
  }
}
