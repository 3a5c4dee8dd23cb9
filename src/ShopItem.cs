/*
 * Shows one shop offer and starts its purchase. Assigning Offer redraws the entry through the
 * overridable OfferChanged, which writes the crystal amount and price text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    public Text hard;
    public Text price;

    private PricingConnector.OfferTransfer offer;

    public PricingConnector.OfferTransfer Offer
    {
        get { return offer; }
        set 
        {
            offer = value;
            OfferChanged();
        }
    }

    /// <summary>
    /// Called on every assignment to Offer; derived entries extend it.
    /// </summary>
    protected virtual void OfferChanged()
    {
        hard.text = Offer.crystals.ToString();
        price.text = Offer.priceStr;
    }

    public void Buy()
    {
        // Logs the click before purchasing, with the offer name and the shop references joined by
        // "_": references "Wheel" and "Map" give "Wheel_Map".
        new Net.OpLogConnector.ImpressionOpLog("SHOP_CLICK", offer.name, string.Join("_", Purchaser.reference)).Save();
        Purchaser.Purchase(Offer);
    }
}
