// Stands in for UnityEngine.Purchasing (Unity IAP), only what IAPManager calls. The store is a
// service that is not rebuilt: every purchase is answered as not paid (OnPurchaseFailed) half a
// second of game time later. Only a test's own StoreStandIn.PayNext() makes the next one paid.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new Product { definition = new ProductDefinition { id = id, type = type } });
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public bool hasReceipt { get; internal set; }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }
        public Product WithID(string id) => Array.Find(all, p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers OnInitialized a moment later, as the real store does.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StoreStandIn { listener = listener, products = new ProductCollection { all = builder.products.ToArray() } };
            StoreStandIn.Later(() => listener.OnInitialized(store, store));
        }
    }

    /// <summary>
    /// Stand-in only: the store's side. Recorded holds "InitiatePurchase ID", "OnPurchaseFailed ID"
    /// and "ProcessPurchase ID" in order; it and PayNext are cleared by EngineHost.Reset.
    /// </summary>
    public class StoreStandIn : IStoreController, IExtensionProvider
    {
        public static readonly List<string> Recorded = new List<string>();
        static bool pay_next;
        static Runner runner;
        internal IStoreListener listener;

        static StoreStandIn() { EngineHost.OnReset += () => { Recorded.Clear(); pay_next = false; }; }

        /// <summary>The next purchase is answered as paid. For tests only.</summary>
        public static void PayNext() => pay_next = true;

        public ProductCollection products { get; internal set; }

        public void InitiatePurchase(Product product)
        {
            bool paid = pay_next;
            pay_next = false;
            string id = product.definition.id;
            Record("InitiatePurchase " + id);
            Later(() =>
            {
                if (paid)
                {
                    product.hasReceipt = true;
                    Record("ProcessPurchase " + id);
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                }
                else
                {
                    Record("OnPurchaseFailed " + id);
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            });
        }

        static void Record(string line)
        {
            Recorded.Add(line);
            Debug.Log("[Store] " + line);
        }

        /// <summary>Runs the answer after 0.5 s of game time on a hidden object of its own.</summary>
        internal static void Later(Action answer)
        {
            if (runner == null)
            {
                var obj = new GameObject("(StandIn)Store");
                Object.DontDestroyOnLoad(obj);
                runner = obj.AddComponent<Runner>();
            }
            runner.StartCoroutine(Answer(answer));
        }

        static IEnumerator Answer(Action answer)
        {
            yield return new WaitForSeconds(0.5f);
            answer();
        }

        class Runner : MonoBehaviour { }
    }
}
