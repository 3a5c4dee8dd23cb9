using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens when the turns run out. Buy adds the in-game "TURNS" price's amount of turns for its cost in crystals
/// (the second entry, when there is one, prices a further purchase in the same level) and play goes on; short
/// of crystals the shop opens. Closing the window ends the level as lost.
/// </summary>
public class BuyTurns : ShadeWindow
{
    /// <summary>Turns were bought in this level; LevelManager clears it at each start.</summary>
    public static bool boughtTurns;

    [SerializeField]
    private Text info;

    [SerializeField]
    private Text price;

    private PricingConnector.InGamePriceEntryTransfer offer
    {
        get
        {
            var entries = PricingConnector.GetInGamePricing("TURNS").entries;
            return entries[Mathf.Min(boughtTurns ? 1 : 0, entries.Length - 1)];
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        var o = offer;
        info.text = string.Format(LEManager.GetLocString("BuyTurns/info"), o.amount);
        price.text = o.cost.ToString();
    }

    public void Buy()
    {
        var o = offer;
        if (UserPrefs.crystals < o.cost)
        {
            UIManager.UI<ShopWindow>().Show("TURNS");
            return;
        }
        UserPrefs.DecCrystals((uint)o.cost, "TURNS", UserPrefs.currentLevelId.levelNumber.ToString());
        boughtTurns = true;
        Broadcaster.Broadcast("PlayOneShot", "Buy_Shop");
        base.Close();
        // GridLoop is waiting for turns above zero and goes on by itself.
        GlobalCacheFinder.FindObjectOfType<TurnCounter>().turns += o.amount;
    }

    public override void Close()
    {
        // Ignored while showing or already hiding, so a repeated Back cannot lose the level twice.
        if (!canvasGroup.interactable) return;
        base.Close();
        GlobalCacheFinder.FindObjectOfType<LevelManager>().FinishLevel();
    }
}
