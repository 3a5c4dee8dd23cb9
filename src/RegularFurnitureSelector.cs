/*
 * Picker for regular furniture earned through main gifts. Show(slot) takes the three variants from
 * the earned gift for that slot. It marks each variant as owned or buyable, pre-selects the placed
 * one, and shows the crystal balance. Claim places an owned variant, or buys one when crystals are
 * enough and otherwise opens the shop. Cancel closes without saving anything. Show, Claim and
 * Cancel each write an impression op log.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RegularFurnitureSelector : AbstractFurnitureSelector {
    [System.Serializable]
    public struct BubbleConf {
        public GameObject root;
        public GameObject earned;
        public GameObject buy;
        public Text price;
    }

    public BubbleConf[] bubbles;
    public Text coins;

    int FUNITURE_PRICE {
        get {
            // Read on every access from the first "FURNITURE" pricing entry, so price changes
            // apply without reopening.
            return PricingConnector.GetInGamePricing("FURNITURE").entries[0].cost;
        }
    }

    string[] variants;
    protected override string[] Variants => variants;

    protected override void Awake() {
        base.Awake();
        Broadcaster.Subscribe(gameObject, nameof(CrystalsChanged));
    }

    protected override void Update() {
        base.Update();

        for (int i = 0; i < SLOT_COUNT; i++) {
            // Only the bubble of the toggled variant is visible.
            bubbles[i].root.SetActive(toggles[i].isOn);
        }
    }

    public static FurnitureMainGiftConfig GetEarnedGift(string slot) {
        // Returns the first furniture gift already passed: one below the next gift's level, or any
        // gift when none is pending. Its first furniture name must belong to the given room slot.
        // Returns null when none matches.
        return MainGiftConfig.Configs
            .OfType<FurnitureMainGiftConfig>()
            .Where(i => MainGiftService.NextGift == null || i.lvl < MainGiftService.NextGift.lvl)
            .Where(i => FurnitureConf.Configs.ContainsKey(i.FurnitureNames[0]) && FurnitureConf.Configs[i.FurnitureNames[0]].RoomSlotName == slot).FirstOrDefault();
    }

    public void Show(string slot) {
        var gift = GetEarnedGift(slot);
        if (gift == null) {
            gameObject.SetActive(false);
            return;
        }
        variants = GetEarnedGift(slot).FurnitureNames;
        for (int i = 0; i < SLOT_COUNT; i++) {
            var x = bubbles[i];
            // A variant counts as earned when any saved entry has its name, placed or not.
            x.earned.SetActive(FurniturePrefs.Furniture.Any(f => Variants[i] == f.FurnitureName));
            x.buy.SetActive(!x.earned.activeSelf);
            x.price.text = FUNITURE_PRICE.ToString();
        }
        
        // Toggles are set after base Show has reset selected, so the next Update previews the
        // already placed variant.
        Show();
        for (int i = 0; i < SLOT_COUNT; i++) {
            toggles[i].isOn = FurniturePrefs.Furniture.Any(f => f.FurnitureName == Variants[i] && f.Placed);
        }
        coins.text = UserPrefs.crystals.ToString();
        new Net.OpLogConnector.ImpressionOpLog("SHOW", null, "FURNITURE").Save();
    }

    void CrystalsChanged() {
        coins.text = UserPrefs.crystals.ToString();
    }

    public void Claim() {
        if (!FurniturePrefs.Furniture.Any(i => i.FurnitureName == selected)) {
            // Without enough crystals the shop opens and the selector stays open, so the player
            // can claim after buying.
            if (UserPrefs.crystals < FUNITURE_PRICE) {
                UIManager.UI<ShopWindow>().Show("FURNITURE", "BUY", selected);
                return;
            }
            UserPrefs.DecCrystals((uint)FUNITURE_PRICE, "furniture", selected);
            // The purchase is recorded with reason "BUY" and the price paid; an owned variant is
            // re-placed with the default reason "ON".
            FurniturePrefs.SetFurniture(selected, "BUY", FUNITURE_PRICE);
        } else {
            FurniturePrefs.SetFurniture(selected);
        }
        Close();
        new Net.OpLogConnector.ImpressionOpLog("CLAIM", null, "FURNITURE").Save();
    }

    public void OpenShop() {
        UIManager.UI<ShopWindow>().Show("FURNITURE", "TOP");
    }

    public void Cancel() {
        // Calls room.FurnitureUpdated before closing, and no choice is saved.
        room.FurnitureUpdated();
        Close();
        new Net.OpLogConnector.ImpressionOpLog("CANCEL", null, "FURNITURE").Save();
    }
}
