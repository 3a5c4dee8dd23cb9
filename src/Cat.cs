/*
 * Dresses a cat object from saved dress records. Setting the name rebuilds its slots from the
 * records for that name and applies the configured skin. A DressUpdated broadcast repeats the
 * rebuild while syncing is on.
 */
using System.Linq;
using UnityEngine;

public class Cat : MonoBehaviour
{
    SlotConf slotConf;
    SkinConf skinConf;
    string catName;

    public bool syncEnabled;
    public int idleCount = 2;

    public string CatName
    {
        get
        {
            return catName;
        }

        set
        {
            catName = value;
            ApplyDress();

            // Once a SkinConf is present, the indexer throws for a name with no CatConf entry, and
            // the dress has already been applied by then.
            if (skinConf != null)
            {
                var skinName = CatConf.Configs[catName].SkinName;
                if (!string.IsNullOrEmpty(skinName))
                    skinConf.ApplySkin(skinName);
            }
        }
    }

    void Awake()
    {
        slotConf = GetComponent<SlotConf>();
        skinConf = GetComponent<SkinConf>();
        Broadcaster.Subscribe(gameObject, "DressUpdated");
    }

    void OnEnable()
    {
        // Each enable turns syncing back on, and this class never clears it.
        syncEnabled = true;
    }

    void DressUpdated()
    {
        if (syncEnabled)
            ApplyDress();
    }

    void ApplyDress()
    {
        if (slotConf != null)
        {
            slotConf.SetupDefaults();
            foreach (var pack in DressPrefs.Dresses.Where(i => i.CatName == CatName))
            {
                var item = pack.Conf.CreateDress();
                slotConf.SetupSlot(pack.Conf.SlotName, item.transform, true);
            }
        }
    }
}
