// Stand-in for Unity IAP (UnityEngine.Purchasing and UnityEngine.Purchasing.Extension): a plain app
// store. Initialize answers OnInitialized in a later frame with the configured products at a
// placeholder price (0.99 USD); offline (GAME_INTERNET=none) it never answers, as the real store waits. Every purchase is answered as not paid (OnPurchaseFailed with
// PaymentDeclined in a later frame); only a test's own call to
// StandardPurchasingModule.MarkNextPurchasePaid() makes the next one paid (ProcessPurchase with a
// receipt and transaction id). ConfirmPendingPurchase records the confirmation.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled,
        PaymentDeclined, DuplicateTransaction, Unknown
    }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum AndroidStore { GooglePlay, AmazonAppStore, CloudMoolah, SamsungApps, NotSpecified }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true in this stub, unlike Unity IAP, where it is false for a product the store
        /// did not return or cannot sell.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] products) { all = products; }

        public Product[] all { get; private set; }

        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; private set; }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        internal static bool nextPurchasePaid;

        public static StandardPurchasingModule Instance() { return instance; }

        /// <summary>Stand-in only, for tests: the store answers the next purchase as paid.</summary>
        public static void MarkNextPurchasePaid() { nextPurchasePaid = true; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The modules passed in are ignored here, whereas in Unity IAP they decide which store the
        /// builder is configured for.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable) return;
            var store = new StandInStore(listener, builder.products);
            Engine.RunNextFrame(() => listener.OnInitialized(store, store));
        }
    }

    // The store: products at a placeholder price; purchases not paid unless a test marked the next one.
    internal sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private readonly IStoreListener listener;

        public StandInStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions
                .Select(d => new Product(d, new ProductMetadata("$0.99", d.id, "", "USD", 0.99m))).ToArray());
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (!StandardPurchasingModule.nextPurchasePaid)
            {
                Debug.Log("Store: purchase of " + product.definition.id + " declined (not paid).");
                Engine.RunNextFrame(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                return;
            }
            StandardPurchasingModule.nextPurchasePaid = false;
            product.transactionID = "standin." + Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
            Debug.Log("Store: purchase of " + product.definition.id + " paid, transaction " + product.transactionID + ".");
            Engine.RunNextFrame(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            Debug.Log("Store: purchase of " + product.definition.id + " confirmed, transaction " + product.transactionID + ".");
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T extension ? extension : default(T); }

        /// <summary>
        /// Calls back with true at once, in the same call, and replays no earlier purchases,
        /// whereas Unity's Apple restore answers later and first sends restored purchases to
        /// ProcessPurchase.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback) { callback(true); }
    }
}
