/*
 * Fills a shop entry for an offer that bundles extra items, building on the base entry's crystal
 * and price display. It shows one slot for each extra item, sets the localized title, and picks
 * the main picture from an index written in the offer's tags.
 */
using System;
using System.Linq;
using Boosts;
using UnityEngine;
using UnityEngine.UI;

public class CompositeShopItem : ShopItem
{
    public Sprite infifnityLifesIcon;
    public Sprite infinityLifesShadow;

    public Text title;

    [Serializable]
    public class AdditionalSlot
    {
        public GameObject root;
        public Image icon;
        public Image shadow;
        public Text count;
    }

    public AdditionalSlot[] additional;

    public Sprite[] sprites;
    public Image mainImage;
    

    protected override void OfferChanged()
    {
        base.OfferChanged();
        // Every slot is hidden first, so slots without a matching extra, or whose extra has no
        // known icon, stay hidden.
        foreach (var i in additional)
        {
            i.root.SetActive(false);
        }
        // Fills only as many slots as both arrays allow: 3 slots and 2 extras fill slots 0 and 1.
        for (int i = 0, count = Mathf.Min(additional.Length, Offer.additional.Length); i < count; i++)
        {
            var a = additional[i];
            var o = Offer.additional[i];
            a.count.text = o.count.ToString();
            if ("INF_HEALTH".Equals(o.name))
            {
                a.icon.sprite = infifnityLifesIcon;
                a.shadow.sprite = infinityLifesShadow;
            }
            else
            {
                // The extra's name is matched against the text form of each boost type. If nothing
                // matches, the count is already written but the slot stays hidden.
                var n = Boosts.BoostsConfig.Instance.boostConfigList.Where(j => j.type.ToString() == o.name).FirstOrDefault();
                if (n == null)
                    continue;
                a.icon.sprite = n.sprite;
                a.shadow.sprite = n.shadow;
            }
            a.root.SetActive(true);
        }
        var t = LocalizationEditor.LEManager.GetLocString(Offer.title);
        // An empty localization result falls back to the generic offer title.
        if (string.IsNullOrEmpty(t))
        {
            t = LocalizationEditor.LEManager.GetLocString("shop/offer/default");
        }
        title.text = t;
        var imgIndex = 0;
        if (Offer.tags.Contains("[img="))
        {
            try
            {
                // Takes the text between "[img=" and the next "]": tags "[ext][img=2]" give "2]"
                // after the first split, then "2", so sprites[2] is used.
                imgIndex = int.Parse(Offer.tags.Split(new string[] { "[img=" }, StringSplitOptions.None)[1].Split(new string[] { "]" }, StringSplitOptions.RemoveEmptyEntries)[0]);
            }
            catch
            {
                // Any parse failure falls back to the first sprite.
                imgIndex = 0;
            }
        }

        mainImage.sprite = sprites[imgIndex];
    }
}
