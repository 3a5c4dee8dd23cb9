/*
 * A breakable wrapper that keeps another item's type and state. When transparent, it also shows a
 * child copy of that item. Outer layers pass the contents to the next container layer; when the
 * last layer breaks, the real item is created on the same cell. A third impact counts as a hit.
 */
using UnityEngine;

public class ContainerItem : BreakableItem, IBoostThirdImpact
{
  public ItemType containedType;

  public int containedState;

  public bool transparent;

  AbstractItem containedItem;

  /// <summary>
  /// Takes over the item's cell and position, records its type and state, then collects the item
  /// silently without counting it.
  /// </summary>
  public void Setup (AbstractItem item)
  {
    cell = item.cell;
    transform.position = item.transform.position;
    containedType = item.type;
    if (item is ItemWithState) {
      containedState = ((ItemWithState)item).state;
    }
    item.SilentCollect(true, 1);
    Setup(containedType, containedState);
  }

  public void Setup (ItemType coveredType, int coveredState)
  {
    containedType = coveredType;
    containedState = coveredState;

    // The transparent copy is only a visual child at the container's centre.
    if (transparent) {
      containedItem = itemFactory.Create (coveredType, true, false);
      if (containedItem is ItemWithState) {
        ((ItemWithState)containedItem).state = coveredState;
      }
      containedItem.transform.SetParent(transform);
      containedItem.transform.localPosition = Vector3.zero;
      // If the copy has a cell and the container has none, the container takes that cell and moves
      // to it.
      if (containedItem.cell != null && cell == null) {
        cell = containedItem.cell;
        transform.position = cell.transform.position;
        containedItem.transform.localPosition = Vector3.zero;
      }
    }
  }

  public void BoostThirdImpact()
  {
    Hit();
  }

  protected override AbstractItem CreateReplacement ()
  {
    // Outer layer: releases its visual copy and hands the same contents to the next container.
    if (next != null) {
      var replacement = base.CreateReplacement ();
      if (replacement is ContainerItem) {
        ContainerItem nextLayer = (ContainerItem)replacement;
        if (containedItem != null) {
          containedItem.SilentCollect(ignoreCnt: true, multiplier: 1);
        }
        nextLayer.Setup(containedType, containedState);
      }
      return replacement;
    }

    // Last layer: swaps the visual copy for a real item on this cell, parented like the container,
    // and marks the container collected.
    if (containedItem != null) {
      containedItem.SilentCollect(true, 1);
    }
    containedItem = itemFactory.Create(containedType, true, false);
    if (containedItem is ItemWithState) {
      ((ItemWithState)containedItem).state = containedState;
    }
    containedItem.transform.parent = transform.parent;
    containedItem.transform.position = transform.position;
    containedItem.cell = cell;
    collected = true;
    return containedItem;
  }

  public override void Reused ()
  {
    // Only a copy still parented here is released, so an item already handed to the grid is left
    // alone.
    if (containedItem != null && containedItem.transform.parent == transform) {
      containedItem.PoolRelease();
    }
    containedItem = null;
    base.Reused ();
    this.GetComponentCached<SpriteRenderer>().sortingOrder = 10;
  }

  protected override void CellChanged ()
  {
    base.CellChanged ();
    // Fixed sorting orders replace the row-based orders set by BreakableItem.
    selfSprite.sortingOrder = 2;
    shadowSprite.sortingOrder = 1;
  }
}
