/*
 * Saved per-player furniture list, kept as a JSON array in ExtPlayerPrefs. Each entry holds a name
 * and a placed flag. SetFurniture is the entry point for granting and placing: it unplaces
 * whatever shares the new item's room slot, writes op-log records, and stores the list. The list
 * is written only when its JSON changes, and each write broadcasts "FurnitureUpdated".
 */
using Net;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class FurniturePrefs {
    /// <summary>
    /// Op-log record for a furniture change, grouped under PROFILE.
    /// </summary>
    public class FurnitureOpLog : OpLogConnector.TransferOplog {
        public string name;
        public bool placed;
        public int cost;
        public FurnitureOpLog(string reason, string furnitureName, bool placed, int cost) : base(".FurnitureOpLog", reason) {
            this.name = furnitureName; 
            this.placed = placed;
            this.cost = cost;
        }

        protected override OpLogConnector.ModGroup modifying { get => OpLogConnector.ModGroup.PROFILE; }
    }

    const string FURNITURE_ARRAY_KEY = "furnitureArray";

    public static FurniturePrefs[] Furniture {
        get {
            try {
                // Entries whose names are no longer in the configs are dropped. Any parse error
                // yields an empty array instead of throwing.
                return JsonArrayUtility.FromJson<FurniturePrefs>(ExtPlayerPrefs.GetString(FURNITURE_ARRAY_KEY, "[]")).Where(i => i.Valid).ToArray();
            } catch {
                return new FurniturePrefs[0];
            }
        }
        set {
            var str = JsonArrayUtility.ToJson(value);
            // An identical JSON string skips both the write and the broadcast, so listeners fire
            // only on real changes.
            if (str == ExtPlayerPrefs.GetString(FURNITURE_ARRAY_KEY, "[]")) return;

            ExtPlayerPrefs.SetString(FURNITURE_ARRAY_KEY, JsonArrayUtility.ToJson(value), true);
            Broadcaster.SendEvent("FurnitureUpdated");
        }
    }

    public static void SetFurniture(string FurnitureName, string reason = "ON", int price = 0) {
        var f = new FurniturePrefs() { FurnitureName = FurnitureName, Placed = true };
        if (!f.Valid) throw new System.Exception("invalid");
        var ff = Furniture;
        foreach (var x in ff) {
            if (x.Placed) {
                // Placing an item unplaces every other placed item in the same room slot and logs
                // each as "OFF". Example: owned [A(bed, placed), B(lamp, placed)] plus
                // SetFurniture("C") with C in bed gives [C placed, A unplaced, B placed].
                x.Placed = x.Placed && x.Conf.RoomSlotName != f.Conf.RoomSlotName;
                if (!x.Placed) {
                    new FurnitureOpLog("OFF", x.FurnitureName, x.Placed, 0).Save();
                }
            }
        }
        new FurnitureOpLog(reason, f.FurnitureName, f.Placed, price).Save();
        // The new entry goes first, and any older entry with the same name is dropped, so names
        // stay unique in the list.
        Furniture = new[] { f }.Concat(ff.Where(fff => fff.FurnitureName != f.FurnitureName)).ToArray();
    }

    public string FurnitureName;
    public bool Placed;

    public FurnitureConf Conf { get { return FurnitureConf.Configs[FurnitureName]; } }

    public bool Valid {
        get {
            if (!FurnitureConf.Configs.ContainsKey(FurnitureName)) return false;
            return true;
        }
    }
}
