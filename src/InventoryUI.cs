using System;
using System.Collections.Generic;
using System.Linq;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The cats and the outfits of the active cat. Tapping an owned item uses it (active cat, outfit on or off);
/// tapping another previews it on the main cat and offers it at its catalogue price. The main cat stops
/// following the saved prefs while the window is open and shows them again once it closes.
/// </summary>
public class InventoryUI : ShadeWindow
{
    [SerializeField] Transform cats;
    [SerializeField] Transform dresses;
    [SerializeField] Button itemPrefab;
    [SerializeField] GameObject buyPanel;
    [SerializeField] Text price;
    [SerializeField] Button buy;
    [SerializeField] Text coins;

    InventoryItemConf selected;

    static MainCat mainCat
    {
        get { return GlobalCacheFinder.FindObjectOfType<MainCat>(); }
    }

    protected override void Awake()
    {
        base.Awake();
        Broadcaster.Subscribe(gameObject, nameof(CrystalsChanged));
    }

    public override void Show()
    {
        selected = null;
        base.Show();
        Refresh();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        var main = mainCat;
        if (main == null || !main.gameObject.scene.isLoaded)
            return;
        main.syncEnabled = true;
        main.UpdateCat();
    }

    void CrystalsChanged()
    {
        coins.text = UserPrefs.crystals.ToString();
    }

    void Refresh()
    {
        var active = CatConf.Configs[CatPrefs.ActiveCatName];
        Fill(cats, CatConf.Configs.Values.Where(c => c.CatName != CatPrefs.DEFAULT_CAT), i => i == active);
        // Only outfits made for the active cat's prefab fit it (DressPrefs.Valid).
        Fill(dresses, DressConf.Configs.Values.Where(d => d.CatPrefab == active.Prefab),
            i => DressPrefs.Dresses.Any(d => d.DressName == i.StrVal && d.CatName == active.CatName));
        buyPanel.SetActive(selected != null);
        if (selected != null)
        {
            price.text = PriceText(selected);
            buy.interactable = CanBuy(selected);
        }
        CrystalsChanged();
        Preview();
    }

    void Fill(Transform content, IEnumerable<InventoryItemConf> items, Func<InventoryItemConf, bool> inUse)
    {
        foreach (Transform row in content)
            Destroy(row.gameObject);
        foreach (var item in items.OrderBy(i => i.order))
        {
            var row = Instantiate(itemPrefab, content, false);
            row.name = item.StrVal;
            var owned = item.owned;
            row.transform.Find("icon").GetComponent<Image>().sprite = owned || item.shadow == null ? item.icon : item.shadow;
            row.transform.Find("used").gameObject.SetActive(inUse(item));
            row.transform.Find("new").gameObject.SetActive(item.GetWatchedCount() == 0);
            var label = row.transform.Find("price").GetComponent<Text>();
            label.gameObject.SetActive(!owned);
            label.text = PriceText(item);
            row.onClick.AddListener(() => Select(item));
        }
    }

    void Select(InventoryItemConf item)
    {
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        item.IncWatchedCount();
        selected = item.owned ? null : item;
        if (item.owned)
        {
            var cat = item as CatConf;
            if (cat != null)
                CatPrefs.ActiveCatName = cat.CatName;
            else
            {
                // A second tap takes the outfit off; it stays owned.
                var catName = CatPrefs.ActiveCatName;
                var worn = DressPrefs.Dresses.Any(d => d.DressName == item.StrVal && d.CatName == catName);
                DressPrefs.SetDress(item.StrVal, worn ? string.Empty : catName, worn ? "OFF" : "ON");
            }
        }
        Refresh();
    }

    /// <summary>
    /// COIN items cost crystals (the shop opens when they are short); LEVEL items are free from level cost on.
    /// A bought cat becomes the active one, a bought outfit goes on the active cat.
    /// </summary>
    public void Buy()
    {
        var item = selected;
        if (item == null || !CanBuy(item))
            return;
        var cost = item.priceType == InventoryItemConf.PriceType.COIN ? item.cost : 0;
        if (UserPrefs.crystals < cost)
        {
            UIManager.UI<ShopWindow>().Show("INVENTORY", "BUY", item.StrVal);
            return;
        }
        var cat = item as CatConf;
        if (cost > 0)
            UserPrefs.DecCrystals((uint)cost, cat != null ? "cat" : "dress", item.StrVal);
        var reason = cost > 0 ? "BUY" : item.priceType.ToString();
        if (cat != null)
            CatPrefs.SetCat(cat.CatName, string.Empty, true, reason, cost);
        else
            DressPrefs.SetDress(item.StrVal, CatPrefs.ActiveCatName, reason, cost);
        selected = null;
        Refresh();
    }

    static bool CanBuy(InventoryItemConf item)
    {
        return item.priceType == InventoryItemConf.PriceType.COIN
            || (item.priceType == InventoryItemConf.PriceType.LEVEL && UserPrefs.lastLevel >= item.cost);
    }

    static string PriceText(InventoryItemConf item)
    {
        switch (item.priceType)
        {
            case InventoryItemConf.PriceType.COIN:
                return item.cost.ToString();
            case InventoryItemConf.PriceType.LEVEL:
                return string.Format(LEManager.GetLocString("Inventory/level"), item.cost);
            default:
                return LEManager.GetLocString("Inventory/notForSale");
        }
    }

    /// <summary>
    /// Shows the selected cat, or the active cat with its outfits plus the selected outfit, on the main cat.
    /// </summary>
    void Preview()
    {
        var main = mainCat;
        if (main == null)
            return;
        main.syncEnabled = false;
        var cat = selected as CatConf;
        main.SetCat(cat != null ? cat.CatName : CatPrefs.ActiveCatName);
        // The pooled cat turned its sync back on when it was enabled.
        var shown = main.catPlacement.GetChild(0).GetComponentCached<Cat>();
        shown.syncEnabled = false;
        var dress = selected as DressConf;
        if (dress != null)
            shown.GetComponentCached<SlotConf>().SetupSlot(dress.SlotName, dress.CreateDress().transform, true);
    }
}
