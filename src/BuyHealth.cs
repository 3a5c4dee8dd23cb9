using System;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lives for crystals: a refill to the maximum for PRICE_HEALTH, or INFINITE_HOURS of unlimited lives for
/// PRICE_INFINITE. Short of crystals, the shop opens instead and nothing is bought. The callback given to Show
/// runs after a purchase.
/// </summary>
public class BuyHealth : ShadeWindow
{
    public const int PRICE_HEALTH = 900;
    public const int PRICE_INFINITE = 1500;
    public const int INFINITE_HOURS = 2;
    /// <summary>Crystal worth of one more life slot, logged by HealthPrefs.IncMax (slots come from store offers).</summary>
    public const int maxPrice = 3000;

    [SerializeField]
    private Text refillPrice;

    [SerializeField]
    private Text infinitePrice;

    [SerializeField]
    private Text infiniteInfo;

    [SerializeField]
    private Button refill;

    private Action onBought;

    protected override void Awake()
    {
        base.Awake();
        Broadcaster.Subscribe(gameObject, nameof(HealthChanged));
    }

    public void Show(Action onBought)
    {
        this.onBought = onBought;
        Show();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        refillPrice.text = PRICE_HEALTH.ToString();
        infinitePrice.text = PRICE_INFINITE.ToString();
        infiniteInfo.text = string.Format(LEManager.GetLocString("BuyHealth/infinite"), INFINITE_HOURS);
        HealthChanged();
    }

    void HealthChanged()
    {
        refill.interactable = !HealthPrefs.IsFull;
    }

    public void BuyRefill()
    {
        if (HealthPrefs.IsFull || !Pay(PRICE_HEALTH, "FULL")) return;
        HealthPrefs.full();
        Bought();
    }

    public void BuyInfinite()
    {
        if (!Pay(PRICE_INFINITE, "INFINITE")) return;
        HealthPrefs.IncInfiniteHours(INFINITE_HOURS);
        Bought();
    }

    private bool Pay(int price, string pack)
    {
        if (UserPrefs.crystals < price)
        {
            UIManager.UI<ShopWindow>().Show("HEALTH", pack);
            return false;
        }
        UserPrefs.DecCrystals((uint)price, "HEALTH", pack);
        Broadcaster.Broadcast("PlayOneShot", "Buy_Shop");
        return true;
    }

    private void Bought()
    {
        base.Close();
        var cb = onBought;
        onBought = null;
        cb?.Invoke();
    }
}
