/*
 * Stores owned dresses and which cat wears each as a JSON array in player prefs. Reads drop
 * invalid records, and writes skip unchanged text and broadcast DressUpdated, which Cat objects
 * listen for. SetDress takes off any other dress the same cat wears in the same slot, logs the
 * change and stores the new record first.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class DressPrefs
{
    const string DRESS_ARRAY_KEY = "dressesArray";

    public string CatName
        , DressName;

    public static DressPrefs[] Dresses
    {
        get
        {
            try
            {
                return JsonArrayUtility.FromJson<DressPrefs>(ExtPlayerPrefs.GetString(DRESS_ARRAY_KEY, "[]"))
                    .Where(i => i.Valid)
                    .ToArray();
            }
            catch
            {
                return new DressPrefs[0];
            }
        }
        set
        {
            var txt = JsonArrayUtility.ToJson<DressPrefs>(value);
            if (txt == ExtPlayerPrefs.GetString(DRESS_ARRAY_KEY, "[]"))
                return;

            ExtPlayerPrefs.SetString(DRESS_ARRAY_KEY, txt, true);
            Broadcaster.SendEvent("DressUpdated");
        }
    }

    public static void SetDress(string DressName, string CatName, string reason = "ON", int cost = 0)
    {
        var d = new DressPrefs { DressName = DressName, CatName = CatName };
        if (!d.Valid)
            throw new System.Exception("invalid");

        var array = Dresses;

        // Displaced dresses stay owned with no cat, and each gets an OFF log entry.
        foreach (var i in array)
            if (i.CatName == CatName && i.Conf.SlotName == d.Conf.SlotName && i.DressName != d.DressName)
            {
                i.CatName = null;
                new DressOpLog("OFF", i.DressName, CatName, 0).Save(false, true);
            }

        new DressOpLog(reason, d.DressName, d.CatName, cost).Save(false, true);
        // Any older record of this dress is replaced, so one dress belongs to at most one cat.
        Dresses = new[] { d }.Concat(array.Where(c1 => c1.DressName != d.DressName)).ToArray();
    }

    public DressConf Conf
    {
        get { return DressConf.Configs[DressName]; }
    }

    public bool Valid
    {
        get
        {
            // An empty cat name is valid and means owned but not worn. A named cat must exist and
            // share the dress's cat prefab, so a dress made for one prefab is rejected for a cat
            // with a different prefab.
            if (!string.IsNullOrEmpty(CatName) && !CatConf.Configs.ContainsKey(CatName))
                return false;
            if (!DressConf.Configs.ContainsKey(DressName))
                return false;
            if (!string.IsNullOrEmpty(CatName) && DressConf.Configs[DressName].CatPrefab != CatConf.Configs[CatName].Prefab)
                return false;
            return true;
        }
    }

    public class DressOpLog : Net.OpLogConnector.TransferOplog
    {
        public string name, catName;
        public int cost;

        public DressOpLog(string reason, string dressName, string catName, int cost)
            : base(".DressOpLog", reason)
        {
            name = dressName;
            this.catName = catName;
            this.cost = cost;
        }

        protected override Net.OpLogConnector.ModGroup modifying
        {
            get { return Net.OpLogConnector.ModGroup.PROFILE; }
        }
    }
}
