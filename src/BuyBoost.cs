using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sells a boost for crystals at its in-game price (named after the boost type; PricingConnector falls back
/// to "BOOST"): the entry's amount of charges, or with infinite that many hours of unlimited use (priced as
/// "TYPE_INFINITE"). Short of crystals the shop opens and nothing is bought.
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
    private bool infinite;

    private PricingConnector.InGamePriceEntryTransfer offer
    {
        get { return PricingConnector.GetInGamePricing(type + (infinite ? "_INFINITE" : string.Empty)).entries[0]; }
    }

    public void Show(Boosts.BoostType type, bool infinite)
    {
        this.type = type;
        this.infinite = infinite;
        var cfg = Boosts.BoostsConfig.Instance[type];
        icon.sprite = cfg.sprite;
        caption.text = cfg.name;
        description.text = cfg.description;
        var o = offer;
        amount.text = string.Format(LEManager.GetLocString(infinite ? "BuyBoost/hours" : "BuyBoost/amount"), o.amount);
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
        var prefs = new BoostPrefs(type);
        if (infinite)
        {
            prefs.IncInfinite("BUY", o.amount, null, o.cost, 0);
        }
        else
        {
            prefs.IncCount("BUY", o.amount, null, o.cost, 0);
        }
        Broadcaster.Broadcast("PlayOneShot", "Buy_Shop");
        base.Close();
    }
}
