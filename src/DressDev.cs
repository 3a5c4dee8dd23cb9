/*
 * Debug controls that grant one dress, or every dress to the first cat sharing its cat prefab.
 * First throws when no cat matches.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DressDev : MonoBehaviour
{
    public InputField dressName;
    public InputField catName;

    public void Give()
    {
        DressPrefs.SetDress(dressName.text, catName.text);
    }

    public void GiveAll()
    {
        foreach (var d in DressConf.Configs)
            DressPrefs.SetDress(d.Key, CatConf.Configs.Values.First(c => c.Prefab == d.Value.CatPrefab).CatName);
    }
}
