/*
 * Extends the IAP button so that restores report which products came back. In Start, a Purchase
 * button's click starts a purchase through CodelessIAPStoreListener, and a Restore button's click
 * runs the restore for the current store. While enabled, a Purchase button is registered with the
 * listener, and UpdateText fills its title, description and price labels. Restore results reach
 * OnTransactionsRestored. On failure it fires onRestoreFailed. On Apple platforms it fires
 * onRestoreComplete with the products that have a receipt.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Attach this script to a UnityEngine.UI.Button GameObject to make a
    /// fully self-contained IAP button, including a price and description label.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    [AddComponentMenu("Unity IAP/IAP Button")]
    [HelpURL("https://docs.unity3d.com/Manual/UnityIAP.html")]
    public class CustomIAPButton : IAPButton
    {
        /// <summary>
        /// Passes the list of restored products to handlers set in the Inspector.
        /// </summary>
        [Serializable]
        public class OnRestoreCompletedEvent : UnityEvent<List<Product>> { }
        [Serializable]
        public class OnRestoreFailedEvent : UnityEvent { }

        [Tooltip("Event fired after a successful restore of products")]
        public OnRestoreCompletedEvent onRestoreComplete;
        [Tooltip("Event fired when a restore event fails")]
        public OnRestoreFailedEvent onRestoreFailed;

        void Start()
        {
            // The button is null-checked, so without one no click handler is added, but the
            // product checks still run.
            var button = GetComponent<UnityEngine.UI.Button>();
            if (buttonType == ButtonType.Purchase)
            {
                if (button) button.onClick.AddListener(PurchaseProduct);
                if (string.IsNullOrEmpty(productId)) Debug.LogError("IAPButton productId is empty");
                // A product missing from the catalog only logs a warning, and the click handler
                // stays attached.
                if (!CodelessIAPStoreListener.Instance.HasProductInCatalog(productId))
                {
                    Debug.LogWarning("The product catalog has no product with the ID \"" + productId + "\"");
                }
            }
            else if (buttonType == ButtonType.Restore)
            {
                if (button) button.onClick.AddListener(Restore);
            }
        }

        void OnEnable()
        {
            if (buttonType == ButtonType.Purchase)
            {
                // The button registers each time it is enabled, and OnDisable removes it. Labels
                // are filled here only if store initialization has already finished.
                CodelessIAPStoreListener.Instance.AddButton(this);
                if (CodelessIAPStoreListener.initializationComplete)
                {
                    UpdateText();
                }
            }
        }

        void OnDisable()
        {
            if (buttonType == ButtonType.Purchase)
            {
                CodelessIAPStoreListener.Instance.RemoveButton(this);
            }
        }

        void PurchaseProduct()
        {
            if (buttonType == ButtonType.Purchase)
            {
                Debug.Log("IAPButton.PurchaseProduct() with product ID: " + productId);
                CodelessIAPStoreListener.Instance.InitiatePurchase(productId);
            }
        }

        void Restore()
        {
            if (buttonType == ButtonType.Restore)
            {
                // The extension is chosen by platform. The Microsoft path passes no callback, so
                // OnTransactionsRestored does not run from it.
                if (Application.platform == RuntimePlatform.WSAPlayerARM
                    || Application.platform == RuntimePlatform.WSAPlayerX64
                    || Application.platform == RuntimePlatform.WSAPlayerX86)
                {
                    CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<IMicrosoftExtensions>()
                            .RestoreTransactions();
                }
                else if (Application.platform == RuntimePlatform.OSXPlayer ||
                         Application.platform == RuntimePlatform.IPhonePlayer ||
                         Application.platform == RuntimePlatform.tvOS)
                {
                    CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions(OnTransactionsRestored);
                }
                else if (Application.platform == RuntimePlatform.Android &&
                         StandardPurchasingModule.Instance().appStore == AppStore.SamsungApps)
                {
                    CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<ISamsungAppsExtensions>().RestoreTransactions(OnTransactionsRestored);
                }
                else if (Application.platform == RuntimePlatform.Android &&
                         StandardPurchasingModule.Instance().appStore == AppStore.CloudMoolah)
                {
                    CodelessIAPStoreListener.Instance.ExtensionProvider.GetExtension<IMoolahExtension>().
                            RestoreTransactionID((restoreTransactionIDState) =>
                                {
                                    // The CloudMoolah state counts as success unless it is
                                    // RestoreFailed or NotKnown.
                                    OnTransactionsRestored(
                                            restoreTransactionIDState != RestoreTransactionIDState.RestoreFailed &&
                                            restoreTransactionIDState != RestoreTransactionIDState.NotKnown);
                                });
                }
                else
                {
                    Debug.LogWarning(Application.platform.ToString() +
                    " is not a supported platform for the Codeless IAP restore button");
                }
            }
        }

        void OnTransactionsRestored(bool success)
        {
            // After a success, only Apple platforms build the list. A Samsung or CloudMoolah
            // success fires no event.
            if (!success)
            {
                onRestoreFailed.Invoke();
                return;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer ||
                     Application.platform == RuntimePlatform.OSXPlayer ||
                     Application.platform == RuntimePlatform.tvOS)
            {
                var listener = CodelessIAPStoreListener.Instance;
                var extension = listener.ExtensionProvider.GetExtension<IAppleExtensions>();
                var products = listener.StoreController.products.all;
                var restoredProducts = new List<Product>();
                // A product counts as restored when the Apple extension returns a non-empty
                // receipt for it. For example, three products with one receipt give a list of one.
                foreach (var product in products)
                {
                    if (!string.IsNullOrEmpty(extension.GetTransactionReceiptForProduct(product)))
                    {
                        restoredProducts.Add(product);
                    }
                }
                onRestoreComplete.Invoke(restoredProducts);
            }
        }


        internal void UpdateText()
        {
            var product = CodelessIAPStoreListener.Instance.GetProduct(productId);
            // If the listener has no product for productId, the labels stay as they are. Each
            // label is optional and is skipped when null.
            if (product == null) return;
            if (titleText != null) titleText.text = product.metadata.localizedTitle;
            if (descriptionText != null) descriptionText.text = product.metadata.localizedDescription;
            if (priceText != null) priceText.text = product.metadata.localizedPriceString;
       }
    }
}
