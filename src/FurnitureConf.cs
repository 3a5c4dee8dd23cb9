/*
 * Asset config for one furniture item, with a lazily built lookup of every config keyed by
 * FurnitureName. In play mode the lookup is built once; outside play mode it is rebuilt on every
 * access, so edited assets show up at once. ToDictionary throws if two assets share a
 * FurnitureName.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Furniture", menuName = "Config/Furniture", order = 3)]
public class FurnitureConf : ValidScriptable {
    public string FurnitureName;
    public GameObject Prefab;
    public string SkinName;
    public Room RoomPrefab;
    public string RoomSlotName;
    public Sprite Icon;

    const string PATH = "meta/furniture";

    static System.Collections.Generic.Dictionary<string, FurnitureConf> configs;
    public static System.Collections.Generic.Dictionary<string, FurnitureConf> Configs {
        get {
            if (configs == null || !Application.isPlaying) {
                configs = LoadConfigArray().ToDictionary(i => i.FurnitureName, i => i);
            }
            return configs;
        }
    }

    static FurnitureConf[] LoadConfigArray() {
        return Load<FurnitureConf>(PATH);
    }

    /// <summary>
    /// Takes an instance of Prefab through PoolGetOrCreate. If SkinName is set and the instance has
    /// a SkinConf, it applies that skin.
    /// </summary>
    public GameObject CreateFurniture() {
        var inst = Prefab.PoolGetOrCreate();
        if (!string.IsNullOrEmpty(SkinName)) {
            var sconf = GlobalCacheFinder.GetComponentCached<SkinConf>(inst);
            if (sconf != null) {
                sconf.ApplySkin(SkinName);
            }
        }
        return inst;
    }
}
