/*
 * Downloads the price list (offers, store items, triggers and in-game prices) for the platform and
 * country, keeps it in ExtPlayerPrefs and exposes it through the static pricing property. Sync
 * fetches when the profile is connected, outside the level scene, and when the op log allows a
 * profile sync or nothing is cached. It retries every CONNECTION_CHECK_PERIOD until it gets a 200.
 * It then idles until the country changes or a Purchased broadcast arrives, and fetches again. The
 * cached copy is read from prefs the first time pricing is accessed.
 */
using Net;
using UnityEngine;
using System.Collections;
using System.Text;
using System;
using System.Linq;

public class PricingConnector : Net.AbstractConnector
{
    private const string URL = "https://game-backend.example/pricing/{0}/{1}";
    private const string PRICING_KEY = "pricing";

    [Serializable]
    public class PricingTransfer
    {
        public OfferTransfer[] regularOffers;
        public StoreItemTransfer[] storeItems;
        public float coolTime;
        public EventTriggerTransfer[] eventTriggers;
        public ProbabilityTriggerTransfer[] probabilityTriggers;
        public InGamePriceTransfer[] inGamePrices;

        /// <summary>
        /// Regular offers first, then each event trigger's single offer, then every probability
        /// trigger's offers, in that order.
        /// </summary>
        public System.Collections.Generic.IEnumerable<OfferTransfer> allOffers
        {
            get
            {
                return regularOffers
                    .Concat(eventTriggers.Select(i => i.offer))
                    .Concat(probabilityTriggers.SelectMany(i => i.offers));
            }
        }
    }
        [Serializable]
        public class OfferTransfer
        {
            public string name;
            public int crystals;
            public OfferItemTransfer[] additional;
            public int discount = 65;
            public string storeItem;
            public string tags;

            public string title
            {
                get
                {
                    try
                    {
                        // Takes the text between "[title=" and the next "]": tags
                        // "[payer-only][title=Big Sale]" give "Big Sale". Without the marker, or
                        // with null tags, the lookup throws and the title is empty.
                        return tags.Split(new[] { "[title=" }, StringSplitOptions.None)[1].Split(new[] { "]" }, StringSplitOptions.None)[0];
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }

            /// <summary>
            /// Latches: once a positive store price has been seen the offer stays valid even if the
            /// price later reads 0.
            /// </summary>
            private bool _valid = false;

            public string priceStr
            {
                get
                {
                    return Purchaser.FormatPrice(priceDecimal, 4);
                }
            }

            public decimal priceDecimal
            {
                get
                {
                    return Purchaser.GetPrice(storeItem);
                }
            }

            public bool valid
            {
                get
                {
                    if (tags != null)
                    {
                        // The payer tags are checked on every read, before the latch: a depositor
                        // never sees a "[non-payer-only]" offer.
                        if (tags.Contains("[non-payer-only]") && UserPrefs.depositor 
                            || tags.Contains("[payer-only]") && !UserPrefs.depositor)
                        {
                            return false;
                        }
                    }
                    _valid = _valid || priceDecimal > 0;
                    return _valid;
                }
            }
        }

            [Serializable]
            public class OfferItemTransfer
            {
                public string name;
                public int count;
            }

        [Serializable]
        public class StoreItemTransfer
        {
            public string name;
            public float cost;
        }

        [Serializable]
        public class EventTriggerTransfer
        {
            public long start;
            public long finish;
            public OfferTransfer offer;
        }

        [Serializable]
        public class ProbabilityTriggerTransfer
        {
            public OfferTransfer[] offers;
            public float duration = 2;
        }

        [Serializable]
        public class InGamePriceTransfer
        {
            public string name;
            public InGamePriceEntryTransfer[] entries;
        }

            [Serializable]
            public class InGamePriceEntryTransfer
            {
                public int amount;
                public int cost;
                public bool soft;
                public int levelStage;
            }

    private static PricingTransfer _pricing = null;

    public static InGamePriceTransfer GetInGamePricing(string name)
    {
        try
        {
            // First throws when pricing is null or no entry matches, which lands in the catch. The
            // fallback is the default entry with the same name, then the "BOOST" default, which
            // may also be null.
            return pricing.inGamePrices.First(i => (i.name == name));
        }
        catch
        {
            var dp = DefaultPricingRegistry.Instance.defaultInGame.FirstOrDefault(i => i.name == name);
            if (dp != null) return dp;
            return DefaultPricingRegistry.Instance.defaultInGame.FirstOrDefault(i => i.name == "BOOST");
        }
    }

    private static bool loaded = false;

    public static PricingTransfer pricing
    {
        get
        {
            // The loaded flag means the cache is parsed only once; a failed parse leaves null
            // until the setter stores a new list.
            if (!loaded)
            {
                try
                {
                    _pricing = JsonUtility.FromJson<PricingTransfer>(ExtPlayerPrefs.GetString(PRICING_KEY, string.Empty));
                }
                catch
                {
                    _pricing = null;
                }
                loaded = true;
            }
            return _pricing;
        }
        private set
        {
            // Persists the list as JSON before swapping the in-memory copy.
            ExtPlayerPrefs.SetString(PRICING_KEY, JsonUtility.ToJson(value), true);
            _pricing = value;
            loaded = true;
        }
    }

    private bool purchased = false;

    /// <summary>
    /// Invoked through the Broadcaster subscription made in Sync.
    /// </summary>
    private void Purchased()
    {
        purchased = true;
    }

    protected override IEnumerator Sync()
    {
        Broadcaster.Subscribe(gameObject, "Purchased");

        var platform = "ANDROID";

        while (true)
        {
            var country = OpLogConnector.country;
            // The URL is built from platform and country, e.g. ANDROID and "DE" give
            // ".../pricing/ANDROID/DE".
            var url = string.Format(URL, platform, country);

            // Reset at the start of each round; a purchase made during the fetch ends the idle
            // wait at once and starts another round.
            purchased = false;

            while (true)
            {
                // pricing == null lets the first download go ahead even while the op log blocks
                // profile syncs.
                yield return new WaitUntil(() => ProfileConnector.connected
                    && (OpLogConnector.CanSync(OpLogConnector.ModGroup.PROFILE) || pricing == null)
                    && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "level");

                var www = new WWW(url, new byte[1], headers);
                yield return www;
                if (www.GetStatusCode() == 200)
                {
                    pricing = JsonUtility.FromJson<PricingTransfer>(www.text);
                    www.Dispose();
                    break;
                }
                else
                {
                    www.Dispose();
                    yield return new WaitForSeconds(CONNECTION_CHECK_PERIOD);
                }
            }

            // The country was captured at the start of the round, so any later change triggers a
            // fetch for the new country.
            yield return new WaitUntil(() => country != OpLogConnector.country || purchased);
        }
    }

}
