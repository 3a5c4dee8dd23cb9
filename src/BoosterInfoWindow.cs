/*
 * Fills a shade window with the boosts that have isStartBooster set. Each time it is enabled, the
 * children of body that carry a BoosterInfoItem are matched to those boosts in order, and any
 * surplus rows are hidden.
 */
using Boosts;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BoosterInfoWindow : ShadeWindow
{
    public VerticalLayoutGroup body;

    protected override void OnEnable()
    {
        base.OnEnable();

        var boosters = BoostsConfig.Instance.boostConfigList.Where(i => i.isStartBooster).ToArray();

        foreach (var i in body.transform.OfType<Transform>().Select(t => t.GetComponent<BoosterInfoItem>()).Where(i => i != null).Select((v, k) => new { v, k }))
        {
            if (i.k < boosters.Length)
            {
                i.v.gameObject.SetActive(true);
                i.v.info = boosters[i.k];
            }
            else
                i.v.gameObject.SetActive(false);
        }

        foreach (var i in body.transform.OfType<Transform>().Where(t => t.GetComponent<BoosterInfoItem>() == null).Select((v, k) => new { v, k }))
        {
            // Children without a BoosterInfoItem are counted on their own, and only the first
            // boosters.Length - 1 of them stay active: with 3 start boosters, indices 0 and 1 show
            // and every later one hides.
            i.v.gameObject.SetActive(i.k < boosters.Length - 1);
        }
    }
}
