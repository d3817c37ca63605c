// Billing stand-in (Unity IAP and no store are here): the part of UnityEngine.Purchasing that Purchaser
// calls, in its names. Every registered product gets one price; every purchase answers on a later frame
// and fails as unpaid, unless a test's own call sets StandInStore.payNext.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PaymentDeclined }

    public class ProductDefinition { public string id; }
    public class ProductMetadata { public string localizedPriceString; }
    public class Product { public ProductDefinition definition; public ProductMetadata metadata; }
    public class PurchaseEventArgs { public Product purchasedProduct; }

    public class ProductCollection
    {
        internal readonly List<Product> all = new();
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule { public static StandardPurchasingModule Instance() => new(); }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection products = new();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // Every product is priced $0.99 here, whereas Unity IAP fills localizedPriceString
            // from the store's listing.
            products.all.Add(new Product { definition = new() { id = id }, metadata = new() { localizedPriceString = "$0.99" } });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Initialization finishes at once, inside Initialize; Unity IAP answers later and can call
        /// OnInitializeFailed, which this listener interface lacks.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) =>
            listener.OnInitialized(new StandInStore(listener, builder.products));
    }

    public class StandInStore : IStoreController
    {
        /// <summary>Makes the next purchase pay; only a test sets it.</summary>
        public static bool payNext;
        readonly IStoreListener listener;
        public ProductCollection products { get; }

        internal StandInStore(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

        public void InitiatePurchase(string productId)
        {
            var product = products.WithID(productId);
            bool paid = payNext;
            payNext = false;
            Engine.Later(() =>
            {
                if (paid) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            });
        }
    }
}
