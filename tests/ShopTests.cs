// Shop, pricing and purchases: the shop lists the server's offers, a paid purchase grants its contents once, an
// unpaid one grants nothing, the offer filters, and where in-game prices come from.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Pointer = UnityEngine.EventSystems.Pointer;

namespace Tests
{
    /// <summary>
    /// xUnit calls Dispose after each test. It clears the pricing and store statics again and gives
    /// the tests' server a pricing with no offers, so the next test does not inherit this one's.
    /// </summary>
    public class ShopTests : IDisposable
    {
        /// <summary>
        /// Trigger and cool-time fields with nothing in them, appended to every pricing JSON here
        /// to complete it.
        /// </summary>
        const string Empty = "\"eventTriggers\": [], \"probabilityTriggers\": [], \"coolTime\": 0";

        // The pricing and the store live in static fields; each test starts them as a new launch does.
        static void NewLaunch()
        {
            // Private static fields are reset by name through reflection. If a field is renamed,
            // GetField returns null and the SetValue call throws.
            foreach (var (type, field, value) in new (Type, string, object)[]
            {
                (typeof(PricingConnector), "_pricing", null), (typeof(PricingConnector), "loaded", false),
                (typeof(Purchaser), "initialized", false), (typeof(Purchaser), "m_StoreController", null),
                (typeof(Purchaser), "m_StoreExtensionProvider", null),
            })
                type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
            // GetProperty finds only a public property here. Setting ready back to false makes
            // OpenShop's wait see the store initialise again.
            typeof(Purchaser).GetProperty("ready").SetValue(null, false);
            UserPrefs.looseSessionId = null;
        }

        public void Dispose()
        {
            NewLaunch();
            Harness.Server.SetPricing("{\"regularOffers\": [], \"storeItems\": [], \"inGamePrices\": [], " + Empty + "}");
        }

        /// <summary>A player who has played a few levels is in the room and taps the top panel's crystals.</summary>
        static ShopWindow OpenShop(string pricing, bool depositor = false)
        {
            Harness.Fresh();
            NewLaunch();
            // The pricing is given to the server before Example.Game.Setup, so the launch fetches
            // these offers. The depositor flag chooses which tag filters apply.
            Harness.Server.SetPricing(pricing);
            UserPrefs.lastLevel = 4;
            UserPrefs.depositor = depositor;
            Example.Game.Setup();
            // The shop card list needs both the room and a ready store, and both arrive through
            // real-time server calls, hence Until.
            Until(() => SceneManager.GetActiveScene().name == "room" && Purchaser.ready);
            Assert.True(Pointer.Tap(GameObject.Find("Canvas/TopPanel/AddCrystals")));
            var shop = UIManager.UI<ShopWindow>();
            // The shop is only tapped through once its canvas group turns interactable.
            Harness.RunUntil(() => shop.GetComponent<CanvasGroup>().interactable);
            return shop;
        }

        // The server answers in real time while frames run back to back: each frame lets a millisecond pass.
        static void Until(Func<bool> condition) => Harness.RunUntil(() => { System.Threading.Thread.Sleep(1); return condition(); }, 60f);

        /// <summary>
        /// The cards come back in their order under the container, which is the order the
        /// assertions list.
        /// </summary>
        static ShopItem[] Cards(ShopWindow shop) => shop.container.GetComponentsInChildren<ShopItem>();

        static void Buy(ShopWindow shop, string offer)
        {
            // Taps the Buy child of the first card with that offer name. One frame then lets the
            // tap reach the purchaser.
            Assert.True(Pointer.Tap(Cards(shop).First(c => c.Offer.name == offer).transform.Find("Buy").gameObject));
            Host.Frame();
        }

        [Fact]
        public void PaidOfferGrantsCrystalsLivesAndBoostsOnce()
        {
            var shop = OpenShop(Example.Shop.PricingJson);
            Assert.Equal(new[] { "WELCOME", "CRYSTALS_S", "CRYSTALS_M" }, Cards(shop).Select(c => c.Offer.name));
            var welcome = Cards(shop)[0] as CompositeShopItem;
            Assert.Equal("Welcome pack", welcome.title.text);
            Assert.EndsWith("2.99", welcome.price.text);
            var crystals = UserPrefs.crystals;
            // Set before the tap so this purchase is paid. The unpaid test does not set it and
            // gets UserCancelled.
            StandardPurchasingModule.PayForTests = true;
            Buy(shop, "WELCOME");
            Harness.RunUntil(() => !shop.gameObject.activeSelf);
            Assert.Equal(crystals + 200, UserPrefs.crystals);
            Assert.True(HealthPrefs.infinite > DateTime.Now.AddMinutes(59));
            Assert.Equal(1u, new BoostPrefs(Boosts.BoostType.PLUS5).count);
            Assert.True(UserPrefs.depositor);

            // The store hands the same transaction over again (as after a restart): nothing more is granted.
            var store = (IStoreController)typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Builds a purchase event for pack_s through its non-public constructor and feeds it
            // to ProcessPurchase again. The unchanged crystals and boost count show the repeat is
            // ignored.
            var again = (PurchaseEventArgs)Activator.CreateInstance(typeof(PurchaseEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { store.products.WithID("pack_s") }, null);
            UnityEngine.Object.FindObjectOfType<Purchaser>().ProcessPurchase(again);
            Assert.Equal(crystals + 200, UserPrefs.crystals);
            Assert.Equal(1u, new BoostPrefs(Boosts.BoostType.PLUS5).count);
        }

        [Fact]
        public void OfferTagsThatBeginWithTheImageShowThatImage()
        {
            // Swapping the tag order puts the image tag first, and the card must then show sprite
            // 2 as its main image.
            var shop = OpenShop(Example.Shop.PricingJson.Replace("[onlooker][img=0]", "[img=2][onlooker]"));
            var welcome = (CompositeShopItem)Cards(shop)[0];
            Assert.Same(welcome.sprites[2], welcome.mainImage.sprite);
        }

        [Fact]
        public void UnpaidPurchaseGrantsNothingAndSaysWhy()
        {
            var shop = OpenShop(Example.Shop.PricingJson);
            var crystals = UserPrefs.crystals;
            Buy(shop, "CRYSTALS_M");
            Harness.RunUntil(() => UIManager.Active<Confirmation>());
            // The reason the store gave appears in brackets in the confirmation's text. The
            // crystals, the depositor flag and the open shop are all unchanged.
            Assert.Contains(UIManager.UI<Confirmation>().GetComponentsInChildren<Text>(), t => t.text == "The purchase did not go through (UserCancelled).");
            Assert.Equal(crystals, UserPrefs.crystals);
            Assert.False(UserPrefs.depositor);
            Assert.True(shop.gameObject.activeSelf);
        }

        /// <summary>
        /// One regular offer as JSON, with no additional contents. The tags string is inserted as
        /// given.
        /// </summary>
        static string Offer(string name, int crystals, string item, string tags) =>
            "{\"name\": \"" + name + "\", \"crystals\": " + crystals + ", \"additional\": [], \"storeItem\": \"" + item + "\", \"tags\": \"" + tags + "\"}";

        /// <summary>
        /// Eight offers, mostly one per tag. NOT_IN_STORE never appears in either player's card
        /// list.
        /// </summary>
        static readonly string Tagged = "{\"regularOffers\": [" + string.Join(", ",
            Offer("PLAIN", 1, "crystals_s", ""), Offer("STARTER", 2, "crystals_m", "[starter]"), Offer("PAYER", 3, "crystals_l", "[payer]"),
            Offer("ONLOOKER", 4, "pack_s", "[onlooker]"), Offer("EXT", 5, "pack_l", "[ext]"), Offer("PAYER_ONLY", 6, "crystals_s", "[payer-only]"),
            Offer("NON_PAYER_ONLY", 7, "crystals_m", "[non-payer-only]"), Offer("NOT_IN_STORE", 8, "unlisted", "")) +
            "], \"storeItems\": [{\"name\": \"crystals_s\"}, {\"name\": \"crystals_m\"}, {\"name\": \"crystals_l\"}, {\"name\": \"pack_s\"}, " +
            "{\"name\": \"pack_l\"}, {\"name\": \"unlisted\"}], \"inGamePrices\": [], " + Empty + "}";

        [Fact]
        public void NewPlayerSeesOnlookerOffersThenMoreOnRequest()
        {
            var shop = OpenShop(Tagged);
            // Before the extra offers are requested, a non-payer sees no STARTER, PAYER, EXT or
            // PAYER_ONLY card. The tap adds PAYER and EXT at the end and hides the button.
            Assert.Equal(new[] { "PLAIN", "ONLOOKER", "NON_PAYER_ONLY" }, Cards(shop).Select(c => c.Offer.name));
            Assert.True(Pointer.Tap(shop.moar));
            Host.Frame();
            Assert.Equal(new[] { "PLAIN", "ONLOOKER", "NON_PAYER_ONLY", "PAYER", "EXT" }, Cards(shop).Select(c => c.Offer.name));
            Assert.False(shop.moar.activeSelf);
        }

        [Fact]
        public void PayerSeesPayerOffersButNoStarterOnes()
        {
            var shop = OpenShop(Tagged, depositor: true);
            // A depositor sees PAYER_ONLY in place of NON_PAYER_ONLY, and neither STARTER nor EXT.
            Assert.Equal(new[] { "PLAIN", "PAYER_ONLY", "ONLOOKER", "PAYER" }, Cards(shop).Select(c => c.Offer.name));
        }

        [Fact]
        public void InGamePricesComeFromServerElseCacheElseDefaults()
        {
            Harness.Fresh();
            NewLaunch();
            // Before any server answer, furniture costs 30, and an unknown name falls back to the
            // BOOST entry.
            Assert.Equal(30, PricingConnector.GetInGamePricing("FURNITURE").entries[0].cost);
            Assert.Equal("BOOST", PricingConnector.GetInGamePricing("NO_SUCH_PRICE").name);

            Harness.Server.SetPricing("{\"regularOffers\": [], \"storeItems\": [], \"inGamePrices\": [{\"name\": \"FURNITURE\", \"entries\": " +
                "[{\"amount\": 1, \"cost\": 45}]}], " + Empty + "}");
            UserPrefs.lastLevel = 4;
            Example.Game.Setup();
            Until(() => PricingConnector.pricing != null);
            // The server's 45 replaces the default. DAILY_RESTORE, absent from the server's list,
            // is still found by its name.
            Assert.Equal(45, PricingConnector.GetInGamePricing("FURNITURE").entries[0].cost);
            Assert.Equal("DAILY_RESTORE", PricingConnector.GetInGamePricing("DAILY_RESTORE").name);

            // The next launch, before the server answers: the pricing kept in prefs.
            NewLaunch();
            // NewLaunch clears the loaded pricing, yet 45 comes back from the copy kept in prefs
            // before any new answer.
            Assert.Equal(45, PricingConnector.GetInGamePricing("FURNITURE").entries[0].cost);
        }
    }
}
