// Stand-in for Unity IAP, a billing service: its products come from the game's catalog
// (src/Resources/IAPProductCatalog.json) and it answers unpaid. A purchase fails and a restore finds
// nothing, unless a test's own call to MarkBought says that the store holds the purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum AppStore { GooglePlay, SamsungApps, CloudMoolah }

    public enum RestoreTransactionIDState { RestoreSucceed, RestoreFailed, NotKnown }

    public class ProductMetadata
    {
        public string localizedTitle, localizedDescription, localizedPriceString;
    }

    public class Product
    {
        public string id;
        public ProductMetadata metadata;
        public string receipt;
    }

    public class ProductCollection
    {
        public Product[] all;
    }

    public class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public AppStore appStore = AppStore.GooglePlay;
        public static StandardPurchasingModule Instance() => instance;
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
        string GetTransactionReceiptForProduct(Product product);
    }

    public interface ISamsungAppsExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IMicrosoftExtensions
    {
        void RestoreTransactions();
    }

    public interface IMoolahExtension
    {
        void RestoreTransactionID(Action<RestoreTransactionIDState> result);
    }

    public class IAPButton : MonoBehaviour
    {
        public enum ButtonType { Purchase, Restore }

        public string productId;
        public ButtonType buttonType;
        public UI.Text titleText, descriptionText, priceText;
        public UnityEvent<Product> onPurchaseComplete = new UnityEvent<Product>();
        public UnityEvent<Product> onPurchaseFailed = new UnityEvent<Product>();
    }

    public class CodelessIAPStoreListener : IAppleExtensions, ISamsungAppsExtensions, IMicrosoftExtensions, IMoolahExtension
    {
        /// <summary>Set anew by each start of the program.</summary>
        public static CodelessIAPStoreListener Instance = new CodelessIAPStoreListener();
        public static bool initializationComplete;
        public readonly ProductCollection products = new ProductCollection();
        /// <summary>Set only by a test's own call: the store reports the next restore failed.</summary>
        public bool failRestore;
        readonly List<IAPButton> buttons = new List<IAPButton>();

        public CodelessIAPStoreListener()
        {
            using (var catalog = typeof(Product).Assembly.GetManifestResourceStream("IAPProductCatalog.json"))
            {
                products.all = JsonSerializer.Deserialize<Dictionary<string, string>[]>(catalog).Select(p => new Product
                {
                    id = p["id"],
                    metadata = new ProductMetadata { localizedTitle = p["title"], localizedDescription = p["description"], localizedPriceString = p["price"] }
                }).ToArray();
            }
            initializationComplete = true;
        }

        /// <summary>
        /// In Unity these are separate store-controller and extension-provider objects; here both
        /// are the listener itself, and GetExtension casts it to the requested interface.
        /// </summary>
        public CodelessIAPStoreListener ExtensionProvider => this;
        public CodelessIAPStoreListener StoreController => this;

        public T GetExtension<T>() => (T)(object)this;

        public Product GetProduct(string productId) => products.all.FirstOrDefault(p => p.id == productId);

        public bool HasProductInCatalog(string productId) => GetProduct(productId) != null;

        public void AddButton(IAPButton button) => buttons.Add(button);

        public void RemoveButton(IAPButton button) => buttons.Remove(button);

        /// <summary>A test's own call: the store now holds a purchase of this product.</summary>
        public void MarkBought(string productId) => GetProduct(productId).receipt = Guid.NewGuid().ToString();

        /// <summary>
        /// Unity's IAPButton failure event also carries a PurchaseFailureReason; here the product
        /// alone is passed, and it is null for an id that is not in the catalog.
        /// </summary>
        public void InitiatePurchase(string productId)
        {
            var product = GetProduct(productId);
            foreach (var button in buttons.Where(b => b.productId == productId).ToList())
            {
                if (product?.receipt != null) button.onPurchaseComplete.Invoke(product);
                else button.onPurchaseFailed.Invoke(product);
            }
        }

        public string GetTransactionReceiptForProduct(Product product) => product.receipt;

        public void RestoreTransactions()
        {
            foreach (var product in products.all.Where(p => p.receipt != null)) InitiatePurchase(product.id);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            if (!failRestore) RestoreTransactions();
            callback(!failRestore);
        }

        public void RestoreTransactionID(Action<RestoreTransactionIDState> result) =>
            RestoreTransactions(success => result(success ? RestoreTransactionIDState.RestoreSucceed : RestoreTransactionIDState.RestoreFailed));
    }
}

namespace UnityEngine.Purchasing.Security
{
    // Receipt validation, which CustomIAPButton names and no script calls.
}
