/*
 * Abstract base for inventory item assets, holding sort order, icon and shadow sprites, price kind
 * and cost; subclasses supply a string value and ownership.
 */
using UnityEngine;

public abstract class InventoryItemConf : ValidScriptable
{
    public enum PriceType
    {
        NONE,
        VIDEO,
        COIN,
        LEVEL,
    }
    public int order;
    public Sprite icon;
    public Sprite shadow;
    public PriceType priceType;
    public int cost;
    public abstract string StrVal { get; }
    public abstract bool owned { get; }
}
