/*
 * Dress config asset keyed by DressName and tied to one cat prefab and a slot name. It reports
 * ownership from saved dress records and spawns its prefab from the pool, applying its skin when
 * one is named.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Dress", menuName = "Config/Dress", order = 2)]
public class DressConf : InventoryItemConf
{
    public string DressName;
    public GameObject Prefab;
    public string SkinName;
    public Cat CatPrefab;
    public string SlotName;

    static Dictionary<string, DressConf> dressName2Config;
    const string PATH = "meta/dresses";

    public static Dictionary<string, DressConf> Configs
    {
        get
        {
            // The dictionary is rebuilt on each access outside play mode and cached in play mode.
            // Duplicate DressName values throw.
            if (dressName2Config == null || !Application.isPlaying)
                dressName2Config = LoadConfigArray().ToDictionary(i => i.DressName, i => i);
            return dressName2Config;
        }
    }

    public override string StrVal
    {
        get { return DressName; }
    }

    public override bool owned
    {
        get { return DressPrefs.Dresses.Any(i => i.DressName == DressName); }
    }

    static DressConf[] LoadConfigArray()
    {
        return ValidScriptable.Load<DressConf>(PATH);
    }

    public GameObject CreateDress()
    {
        var item = Prefab.PoolGetOrCreate();
        if (!string.IsNullOrEmpty(SkinName))
        {
            var skin = item.GetComponentCached<SkinConf>();
            // The skin is applied only if the spawned object carries a SkinConf.
            if (skin != null)
                skin.ApplySkin(SkinName);
        }
        return item;
    }
}
