/*
 * Stores the owned cats and each one's room slot as a JSON array in player prefs, plus the active
 * cat's name. Reads drop records whose cat has no config, and writes skip unchanged text and
 * broadcast CatsUpdated. SetCat validates a cat and can evict others from its slot. It then logs
 * the operation, stores the new record first in place of any older record for that cat, and makes
 * the cat active.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CatPrefs
{
    const string CATS_ARRAY_KEY = "catsArray";
    const string ACTIVE_CAT_KEY = "activeCat";

    public const string DEFAULT_CAT = "boxCat";

    const string DEFAULT_UNSELECTED_CAT = "greyCat";

    public string CatName
        , RoomSlotName;

    public static CatPrefs[] Cats
    {
        get
        {
            try
            {
                // Any parse failure yields an empty array instead of an exception.
                return JsonArrayUtility.FromJson<CatPrefs>(ExtPlayerPrefs.GetString(CATS_ARRAY_KEY, "[]"))
                    .Where(i => i.Valid)
                    .ToArray();
            }
            catch
            {
                return new CatPrefs[0];
            }
        }
        set
        {
            var txt = JsonArrayUtility.ToJson<CatPrefs>(value);
            // Comparing the serialized text avoids a write and a CatsUpdated broadcast when
            // nothing changed.
            if (txt == ExtPlayerPrefs.GetString(CATS_ARRAY_KEY, "[]"))
                return;

            ExtPlayerPrefs.SetString(CATS_ARRAY_KEY, txt, true);
            Broadcaster.SendEvent("CatsUpdated");
        }
    }

    public static string ActiveCatName
    {
        get
        {
            var cn = ExtPlayerPrefs.GetString(ACTIVE_CAT_KEY, string.Empty);
            // A stored name that has no config or is not owned falls back to the first owned cat
            // that has a config.
            if (!CatConf.Configs.ContainsKey(cn) || !Cats.Any(i => i.CatName == cn))
            {
                cn = Cats.Where(i => CatConf.Configs.ContainsKey(i.CatName))
                    .Select(i => i.CatName).FirstOrDefault();
            }
            if (string.IsNullOrEmpty(cn))
            {
                // With no cat at all, if there is no next gift or it is past level 1, the grey cat
                // is granted and saved as active. Otherwise the box cat name is returned without
                // being saved.
                if (MainGiftService.NextGift == null || MainGiftService.NextGift.lvl > 1)
                {
                    SetCat(DEFAULT_UNSELECTED_CAT, string.Empty, true, "DEFAULT");
                    ActiveCatName = DEFAULT_UNSELECTED_CAT;
                    cn = DEFAULT_UNSELECTED_CAT;
                }
                else
                    cn = DEFAULT_CAT;
            }
            return cn;
        }
        set
        {
            ExtPlayerPrefs.SetString(ACTIVE_CAT_KEY, value, true);
            Broadcaster.SendEvent("CatsUpdated");
        }
    }

    public static void SetCat(string CatName, string RoomSlotName, bool force = false, string reason = "ON", int cost = 0)
    {
        var c = new CatPrefs { CatName = CatName, RoomSlotName = RoomSlotName };
        if (!c.Valid)
            throw new System.Exception("invalid");

        var array = Cats;
        // With force, other cats in the same slot get their slot cleared and an OFF log entry.
        if (force)
            foreach (var i in array.Where(i => i.CatName != CatName && i.RoomSlotName == RoomSlotName))
            {
                i.RoomSlotName = null;
                new CatOpLog("OFF", i.CatName, i.RoomSlotName, 0).Save(false, true);
            }

        // If the same cat already holds this slot, the call returns without logging or changing
        // the active cat. A different cat there throws.
        var here = array.FirstOrDefault(i => i.RoomSlotName == RoomSlotName);
        if (here != null)
        {
            if (here.CatName != CatName)
                throw new System.ArgumentException("Place is not free");
            return;
        }
        new CatOpLog(reason, c.CatName, c.RoomSlotName, cost).Save(false, true);

        Cats = new[] { c }.Concat(array.Where(c1 => c1.CatName != c.CatName)).ToArray();
        ActiveCatName = CatName;
    }

    public CatConf Conf
    {
        get { return CatConf.Configs[CatName]; }
    }

    public bool Valid
    {
        get
        {
            if (!CatConf.Configs.ContainsKey(CatName))
                return false;
            return true;
        }
    }

    public class CatOpLog : Net.OpLogConnector.TransferOplog
    {
        public string name, roomSlotName;
        public int cost;

        public CatOpLog(string reason, string catName, string roomSlotName, int cost)
            : base(".CatOpLog", reason)
        {
            name = catName;
            this.roomSlotName = roomSlotName;
            this.cost = cost;
        }

        protected override Net.OpLogConnector.ModGroup modifying
        {
            get { return Net.OpLogConnector.ModGroup.PROFILE; }
        }
    }
}
