// Stand-in for Unity IAP (billing service), plain: initialises with the products the builder added;
// every purchase answers OnPurchaseFailed(PaymentDeclined) unless a test sets UnityPurchasing.testPays,
// then ProcessPurchase gets a Google Play style receipt. Answers come on the next frame when the
// listener is an active MonoBehaviour (as the real store answers later), else at once.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        /// <summary>
        /// The modules are ignored and the builder starts empty, whereas in Unity IAP they choose
        /// the store that products are bought from.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // Prices come from this fixed list in the order products are added, so the seventh
            // product costs 0.99 again. In Unity IAP the metadata holds the store's localized
            // price, which is known only after initialization.
            decimal[] prices = { 0.99m, 2.99m, 4.99m, 9.99m, 19.99m, 49.99m };
            decimal price = prices[products.Count % prices.Length];
            products.Add(new Product(new ProductDefinition(id, type), new ProductMetadata(price)));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(decimal price)
        {
            localizedPrice = price;
            localizedPriceString = "$" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }
        public decimal localizedPrice { get; private set; }
        public string localizedPriceString { get; private set; }
        /// <summary>
        /// This is always USD here, whereas Unity IAP reports the currency the store uses for the
        /// user.
        /// </summary>
        public string isoCurrencyCode { get { return "USD"; } }
    }

    public class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// This is always true in this stub, whereas in Unity IAP it depends on the store's answer
        /// for that product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product[] all { get; private set; }
        public Product WithID(string id) { return Array.Find(all, p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public static class UnityPurchasing
    {
        /// <summary>Only a test sets this: purchases then succeed and go to ProcessPurchase.</summary>
        public static bool testPays;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, new ProductCollection(builder.products.ToArray()));
            // Initialization always succeeds here, so OnInitializeFailed is never called. Unity
            // IAP calls it when the store is unavailable or offers no products.
            StandInCallbacks.Later(listener, () => listener.OnInitialized(store, store));
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            int transactions;

            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (!testPays)
                {
                    StandInCallbacks.Later(listener, () => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                string transaction = "GPA.0000-0000-0000-" + (++transactions).ToString("00000");
                var purchase = new Hashtable
                {
                    { "orderId", transaction }, { "packageName", "stand.in.package" },
                    { "productId", product.definition.id }, { "purchaseTime", 0 },
                    { "purchaseState", 0 }, { "purchaseToken", "token" + transactions },
                };
                var payload = new Hashtable { { "json", JSON.JsonEncode(purchase) }, { "signature", "c3RhbmQtaW4" } };
                product.receipt = JSON.JsonEncode(new Hashtable
                {
                    { "Store", "GooglePlay" }, { "TransactionID", transaction }, { "Payload", JSON.JsonEncode(payload) },
                });
                StandInCallbacks.Later(listener, () => listener.ProcessPurchase(new PurchaseEventArgs(product)));
            }

            /// <summary>
            /// This does nothing in this stub, whereas in Unity IAP it finishes a purchase that
            /// ProcessPurchase returned as Pending.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) { }

            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

            /// <summary>
            /// This answers true at once without asking any store, whereas Unity IAP asks the App
            /// Store and answers later.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) { callback(true); }
        }
    }
}
