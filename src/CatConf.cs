/*
 * Cat config asset, looked up by CatName through a dictionary built on demand. It reports
 * ownership from saved cat records and spawns its prefab from the pool with the name applied.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Cat", menuName = "Config/Cat", order = 1)]
public class CatConf : InventoryItemConf
{
    public string CatName;
    public Cat Prefab;
    public string SkinName;

    static Dictionary<string, CatConf> configs;

    const string PATH = "meta/cats";

    public static Dictionary<string, CatConf> Configs
    {
        get
        {
            // Outside play mode the dictionary is rebuilt on every access; in play mode it is
            // built once. Duplicate CatName values make ToDictionary throw.
            if (configs == null || !Application.isPlaying)
                configs = LoadConfigArray().ToDictionary(i => i.CatName, i => i);
            return configs;
        }
    }

    public override string StrVal { get { return CatName; } }

    public override bool owned
    {
        get { return CatPrefs.Cats.Any(i => i.CatName == CatName); }
    }

    static CatConf[] LoadConfigArray()
    {
        return ValidScriptable.Load<CatConf>(PATH);
    }

    public Cat CreateCat()
    {
        var obj = Prefab.gameObject.PoolGetOrCreate();
        var cat = obj.GetComponentCached<Cat>();
        cat.CatName = CatName;
        return cat;
    }
}
