// Part of the stand-in for the Unity engine: stand-in for Unity IAP (pre-4.8 API); always unpaid unless a test calls StoreStandIn.PayNext.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; } = "USD";
        public string localizedPriceString { get; internal set; } = "";
        public string localizedTitle { get; internal set; } = "";
        public string localizedDescription { get; internal set; } = "";
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; } = true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        readonly List<Product> list;
        internal ProductCollection(IEnumerable<Product> products) { list = products.ToList(); }
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id) ?? list.FirstOrDefault(p => p.definition.storeSpecificId == id); }
        public Product[] all { get { return list.ToArray(); } }
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// The modules are ignored, whereas Unity IAP uses them to choose the store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!products.Any(p => p.id == id)) products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StoreStandIn(listener, builder.products.Select(d => new Product(d)));
            Debug.Log("[IAP stand-in] initialized with " + builder.products.Count + " products");
            // OnInitialized is called before Initialize returns, while Unity IAP reports it later,
            // once the store answers.
            listener.OnInitialized(store, store);
        }
    }

    public class StoreStandIn : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static readonly List<string> payNext = new List<string>();
        public static readonly List<string> Confirmed = new List<string>();
        public static void PayNext(string productId) { lock (payNext) payNext.Add(productId); }
        public static void Reset() { lock (payNext) payNext.Clear(); Confirmed.Clear(); }
        [System.Runtime.CompilerServices.ModuleInitializer] internal static void Hook() => Host.Resetting += Reset;

        readonly IStoreListener listener;
        internal StoreStandIn(IStoreListener listener, IEnumerable<Product> products) { this.listener = listener; this.products = new ProductCollection(products); }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            if (product == null) return;
            bool pay;
            lock (payNext) pay = payNext.Remove(product.definition.id);
            if (!pay)
            {
                Debug.Log("[IAP stand-in] purchase of " + product.definition.id + " declined");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                return;
            }
            product.transactionID = Guid.NewGuid().ToString();
            product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string> { { "Store", "StandIn" }, { "TransactionID", product.transactionID }, { "Payload", product.definition.id } });
            Debug.Log("[IAP stand-in] test-paid purchase of " + product.definition.id);
            // The Complete or Pending result is discarded, so a Pending purchase is never held
            // open; ConfirmPendingPurchase only records the id in Confirmed.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null) Confirmed.Add(product.definition.id);
        }

        public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

        /// <summary>
        /// Nothing is restored and the callback always gets false, where Unity reports whether the
        /// restore succeeded.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback) { if (callback != null) callback(false); }
    }
}
