// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store that lists the added products at the prices the
// host or a test sets, and answers every purchase unpaid (cancelled) unless a test has switched paying on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { UserCancelled }
    public enum InitializationFailureReason { NoProductsAvailable }

    public interface IExtensionProvider { }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class ProductDefinition
    {
        public string id { get; }
        internal ProductDefinition(string id) { this.id = id; }
    }
    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string localizedPriceString { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
    }
    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }
    public class ProductCollection
    {
        public Product[] all { get; }
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }
    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class StandardPurchasingModule
    {
        /// <summary>Test switch: when on, a purchase is paid and a receipt issued. Off again after Host.Reset.</summary>
        public static bool PayForTests { get; set; }
        /// <summary>Local store prices by product id (unlisted = 0) and their currency.</summary>
        public static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();
        public static string Currency { get; set; } = "USD";

        static StandardPurchasingModule() { Host.OnReset(() => PayForTests = false); }
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Unity IAP reports the result of Initialize to the listener later. This stub calls
        /// OnInitialized or OnInitializeFailed before Initialize returns, so the listener runs
        /// inside the caller's own Initialize call.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            var store = new Store(listener, builder.products.Select(d =>
            {
                StandardPurchasingModule.Prices.TryGetValue(d.id, out var price);
                var currency = StandardPurchasingModule.Currency;
                // The price string is the currency code, a space and the price with two decimals.
                // For example, price 1.5 in USD gives "USD 1.50", where the real store gives text
                // formatted for the player's locale.
                return new Product
                {
                    definition = d, availableToPurchase = true,
                    metadata = new ProductMetadata
                    {
                        localizedPrice = price, isoCurrencyCode = currency,
                        localizedPriceString = currency + " " + price.ToString("0.00", CultureInfo.InvariantCulture),
                    },
                };
            }).ToArray());
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }
            public Store(IStoreListener listener, Product[] all) { this.listener = listener; products = new ProductCollection(all); }

            /// <summary>
            /// Unity IAP answers a purchase later. Here it is settled before InitiatePurchase
            /// returns. The value ProcessPurchase returns is ignored, so no purchase is ever left
            /// pending.
            /// </summary>
            public void InitiatePurchase(Product product)
            {
                if (!StandardPurchasingModule.PayForTests)
                {
                    Console.WriteLine("store: purchase of " + product.definition.id + " not paid");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                    return;
                }
                product.transactionID = "standin." + Guid.NewGuid().ToString("N");
                product.receipt = JsonConvert.SerializeObject(new { Store = "StandIn", TransactionID = product.transactionID, Payload = product.definition.id });
                CrossPlatformValidator.Issue(product.receipt);
                Console.WriteLine("store: purchase of " + product.definition.id + " paid, transaction " + product.transactionID);
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
