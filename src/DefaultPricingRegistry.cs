using UnityEngine;

/// <summary>
/// The built-in in-game prices (Resources "defaultPricingRegistry"), used where the server's
/// pricing has no entry.
/// </summary>
public class DefaultPricingRegistry : ScriptableObject
{
    private static DefaultPricingRegistry instance;

    public static DefaultPricingRegistry Instance
    {
        get
        {
            if (instance == null) instance = Resources.Load<DefaultPricingRegistry>("defaultPricingRegistry");
            return instance;
        }
    }

    public PricingConnector.InGamePriceTransfer[] defaultInGame = new PricingConnector.InGamePriceTransfer[0];
}
