using System.Linq;
using UnityEngine;

/// <summary>Makes item covers from its prefabs, one per ItemCoverType, through the pool.</summary>
public class ItemCoverFactory : MonoBehaviour
{
    public ItemCover[] prefabs;

    /// <summary>Null for NONE, or when no prefab has that type.</summary>
    public ItemCover Create(ItemCoverType type)
    {
        var prefab = type == ItemCoverType.NONE ? null : prefabs.FirstOrDefault(p => p != null && p.type == type);
        if (prefab == null)
            return null;
        var cover = prefab.PoolGetOrCreate();
        cover.Reused();
        return cover;
    }
}
