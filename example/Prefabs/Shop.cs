// The shop: the ShopWindow prefab with its offer cards, the store's product list (the local prices a store gives for
// the server's store items) and the plain pricing the server's operator serves (pricing.json beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using static Example.Make;

namespace Example
{
    public static class Shop
    {
        /// <summary>The store's listing: product id → local price.</summary>
        static readonly Dictionary<string, decimal> StorePrices = new Dictionary<string, decimal>
        {
            { "crystals_s", 0.99m }, { "crystals_m", 4.99m }, { "crystals_l", 9.99m }, { "pack_s", 2.99m }, { "pack_l", 19.99m },
        };

        /// <summary>
        /// Reads pricing.json from the program's base directory on every access, not from the
        /// working directory, so a change to the file shows on the next read; File.ReadAllText
        /// throws if the file is missing.
        /// </summary>
        public static string PricingJson => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "pricing.json"));

        /// <summary>
        /// Order matters here: the store prices go in first, then both card templates are built,
        /// then the window's builder is registered with those templates captured.
        /// </summary>
        public static void RegisterAssets()
        {
            // Copies each listed price into the purchasing module. The indexer overwrites an id
            // that is already present, so running this twice still leaves one price per id.
            foreach (var p in StorePrices) StandardPurchasingModule.Prices[p.Key] = p.Value;
            // Both card templates are built once, outside the window's builder, and captured by
            // it, so the window's singlePrefab and compositePrefab fields point at these same two
            // objects.
            var single = Host.BuildAsset(() => Card<ShopItem>("ShopItem"));
            var composite = Host.BuildAsset(Composite);
            Make.Prefab("windows/ShopWindow", () =>
            {
                var go = Make.Obj("ShopWindow", null, typeof(RectTransform), typeof(CanvasGroup));
                go.SetActive(false);
                Make.Animator(go, Make.WindowAnimator());
                var window = go.AddComponent<ShopWindow>();
                var offers = Make.Obj("Offers", go.transform, typeof(RectTransform)).GetComponent<RectTransform>();
                // The More button sits inside the offers container and calls the window's Moar
                // method. Its GameObject is also handed over below as the moar field.
                var more = Make.Button("More", offers, window, "Moar");
                Make.Text("Label", more.transform, "More offers");
                Make.Button("Close", go.transform, window, "Close");
                // Each pair names a ShopWindow field and the object to put in it, so the strings
                // must match the field names exactly as spelled.
                Make.Set(window, ("singlePrefab", single), ("compositePrefab", composite), ("container", offers),
                    ("hardCount", Make.Text("Crystals", go.transform)), ("moar", more.gameObject));
                return go;
            });
        }

        /// <summary>
        /// Builds the layout both card kinds share: a Buy button that calls the card's Buy method,
        /// the crystals text on the card and the price text inside the button.
        /// </summary>
        static T Card<T>(string name) where T : ShopItem
        {
            var card = Make.Obj(name, null, typeof(RectTransform)).AddComponent<T>();
            var buy = Make.Button("Buy", card.transform, card, "Buy");
            Make.Set(card, ("hard", Make.Text("Crystals", card.transform)), ("price", Make.Text("Price", buy.transform)));
            return card;
        }

        static CompositeShopItem Composite()
        {
            var card = Card<CompositeShopItem>("CompositeShopItem");
            // There are exactly three extra slots, named Extra0 to Extra2, and each is a root with
            // shadow, icon and count children.
            var slots = new CompositeShopItem.AdditionalSlot[3];
            for (int i = 0; i < slots.Length; i++)
            {
                var root = Make.Obj("Extra" + i, card.transform, typeof(RectTransform));
                slots[i] = new CompositeShopItem.AdditionalSlot
                {
                    root = root, shadow = Make.Image("Shadow", root.transform), icon = Make.Image("Icon", root.transform),
                    count = Make.Text("Count", root.transform),
                };
            }
            // Make.Set hands back the card it filled, and that card is the composite template. The
            // field names, including infifnityLifesIcon, are used as spelled.
            return Make.Set(card, ("title", Make.Text("Title", card.transform)), ("mainImage", Make.Image("Picture", card.transform)),
                ("additional", slots), ("sprites", new[] { Art("offer0", 128), Art("offer1", 128), Art("offer2", 128) }),
                ("infifnityLifesIcon", Art("infiniteLives", 128)), ("infinityLifesShadow", Art("infiniteLivesShadow", 128)));
        }

    }
}
