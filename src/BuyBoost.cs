using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sells a boost for crystals at its in-game price (named after the boost type; PricingConnector falls back
/// to "BOOST"): the entry's amount of charges. Short of crystals the shop opens and nothing is bought.
/// </summary>
public class BuyBoost : ShadeWindow
{
    [SerializeField]
    private Image icon;

    [SerializeField]
    private Text caption;

    [SerializeField]
    private Text description;

    [SerializeField]
    private Text amount;

    [SerializeField]
    private Text price;

    private Boosts.BoostType type;

    private PricingConnector.InGamePriceEntryTransfer offer
    {
        get { return PricingConnector.GetInGamePricing(type.ToString()).entries[0]; }
    }

    public void Show(Boosts.BoostType type, bool unused)
    {
        this.type = type;
        var cfg = Boosts.BoostsConfig.Instance[type];
        icon.sprite = cfg.sprite;
        caption.text = cfg.name;
        description.text = cfg.description;
        var o = offer;
        amount.text = string.Format(LEManager.GetLocString("BuyBoost/amount"), o.amount);
        price.text = o.cost.ToString();
        Show();
    }

    public void Buy()
    {
        var o = offer;
        if (UserPrefs.crystals < o.cost)
        {
            UIManager.UI<ShopWindow>().Show("BOOST", type.ToString());
            return;
        }
        UserPrefs.DecCrystals((uint)o.cost, "BOOST", type.ToString());
        new BoostPrefs(type).IncCount("BUY", o.amount, null, o.cost, 0);
        Broadcaster.Broadcast("PlayOneShot", "Buy_Shop");
        base.Close();
    }
}
