/*
 * Wraps Unity IAP purchasing behind RSG promises, with the manager acting as its own store
 * listener. Init creates the single instance, has each IAPProduct register itself on a
 * ConfigurationBuilder, and starts UnityPurchasing. The returned promise settles in OnInitialized
 * or OnInitializeFailed. The store controller and extension provider are static, are kept from
 * OnInitialized, and IsInitialized checks both. BuyProductID stores one pending promise in
 * completePrm, which ProcessPurchase resolves or OnPurchaseFailed rejects; both callbacks also
 * post the Product through EventListenerCenter, and ProcessPurchase sends transaction details to
 * AnalyticsCenter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using RSG;
using AlreNor.Tools.Extensions;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.ExternalServices.IAP
{
    public class IAPManager : IStoreListener
    {
        /// <summary>
        /// Static, so the controller set by OnInitialized is shared by whatever instance is
        /// current; it stays null until initialization succeeds.
        /// </summary>
        private static IStoreController m_StoreController;
        private static IExtensionProvider m_StoreExtensionProvider;

        private static IAPManager instance;
        /// <summary>
        /// Creates an instance on first access. Once any instance exists, Init returns at once and
        /// does not start purchasing.
        /// </summary>
        public static IAPManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IAPManager();
                }
                return instance;
            }
        }


        /// <summary>
        /// Keys under which ProcessPurchase and OnPurchaseFailed post the Product through
        /// EventListenerCenter.
        /// </summary>
        public static string ProductPurchasedNotification = "ProductPurchasedNotification";
        public static string ProductPurchaseFailNotification = "ProductPurchaseFailNotification";

        /// <summary>
        /// Pending promise of the latest BuyProductID call. A new call replaces it, so the store
        /// callbacks settle only the most recent request.
        /// </summary>
        Promise<PurchaseProcessingResult> completePrm;

        /// <summary>
        /// Settled by OnInitialized or OnInitializeFailed; builder is the value it resolves with.
        /// </summary>
        Promise<ConfigurationBuilder> initPrm;
        ConfigurationBuilder builder;

        /// <summary>
        /// Only the first call starts initialization. Later calls get a promise already resolved
        /// with the stored builder, even while the first initialization is still pending.
        /// </summary>
        public static IPromise<ConfigurationBuilder> Init(List<IAPProduct> iapProducts)
        {
            if (instance != null)
            {
                return Promise<ConfigurationBuilder>.Resolved(instance.builder);
            }
            instance = new IAPManager();
            // The promise must exist before initialization starts, because OnInitialized resolves
            // it without a null check.
            instance.initPrm = new Promise<ConfigurationBuilder>();
            instance.InitializePurchasing(iapProducts);
            return instance.initPrm;
        }

        private void InitializePurchasing(List<IAPProduct> iapProducts)
        {
            // Skips a rebuild when the static controller and extensions from an earlier
            // initialization are already set.
            if (IsInitialized())
            {
                return;
            }
            // Each product adds its own definition, so the builder lists every IAPProduct passed
            // to Init before the store starts.
            builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (IAPProduct product in iapProducts)
            {
                product.AddToBuilder(builder);
            }

            // Asynchronous: the result arrives later through this object's IStoreListener methods.
            UnityPurchasing.Initialize(this, builder);
        }

        public bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        /// <summary>
        /// The returned promise is rejected at once when the store is not ready or the product is
        /// unknown or unavailable. Otherwise it waits for ProcessPurchase or OnPurchaseFailed.
        /// </summary>
        public Promise<PurchaseProcessingResult> BuyProductID(string productId)
        {
            completePrm = new Promise<PurchaseProcessingResult>();
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
                else if (completePrm != null)
                {
                    completePrm.Reject(new Exception("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase"));
                }
            }
            else if (completePrm != null)
            {
                completePrm.Reject(new Exception("BuyProductID FAIL. Not initialized."));
            }
            return completePrm;
        }

        /// <summary>
        /// Always returns a rejected promise, whatever the store.
        /// </summary>
        public IPromise<bool> RestorePurchases()
        {
            return Promise<bool>.Rejected(new Exception("This plateform does not support the restore purchases."));
        }

        /// <summary>
        /// Searches all store products linearly by definition id. Returns null when the store
        /// controller is missing or no product matches.
        /// </summary>
        public JSONObject GetLocalizedInfos(string productId)
        {
            if (m_StoreController == null)
            {
                Debug.LogError("IAPManager is not initialized or failed to initialized.");
                return null;
            }

            foreach (Product product in m_StoreController.products.all)
            {
                if (product.definition.id == productId)
                {
                    JSONObject js = new JSONObject();
                    // Values come from the store's localized metadata; the decimal price is cast
                    // to double for the JSON value.
                    js.Accumulate("title", product.metadata.localizedTitle)
                        .Accumulate("description", product.metadata.localizedDescription)
                        .Accumulate("localizedPrice", (double)product.metadata.localizedPrice)
                        .Accumulate("localizedPriceString", product.metadata.localizedPriceString)
                        .Accumulate("isoCurrencyCode", product.metadata.isoCurrencyCode);
                    return js;
                }
            }
            return null;
        }

        #region IStoreListner

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("OnInitialized: PASS");

            // Stored statically; IsInitialized checks these two fields.
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;

            // Resolves the Init promise with the builder that configured the products.
            initPrm.Resolve(builder);
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            if (initPrm != null)
            {
                initPrm.Reject(new Exception("OnInitializeFailed InitializationFailureReason:" + error));
            }

            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }

        /// <summary>
        /// Analytics and the notification run before the pending BuyProductID promise resolves.
        /// Returning Complete tells Unity IAP that the purchase needs no further confirmation.
        /// </summary>
        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            Debug.Log(e.purchasedProduct == null);
            Debug.Log(e.purchasedProduct.definition.id);
            OnProcessPurchase(e);

            EventListenerCenter.Default.SetValueAndForceNotify(ProductPurchasedNotification, e.purchasedProduct);

            // completePrm is null when no BuyProductID call has been made on this instance.
            if (completePrm != null)
            {
                completePrm.Resolve(PurchaseProcessingResult.Complete);
            }
            return PurchaseProcessingResult.Complete;

        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            EventListenerCenter.Default.SetValueAndForceNotify(ProductPurchaseFailNotification, product);

            if (completePrm != null)
            {
                // The message uses the store-specific id rather than the product's general id.
                completePrm.Reject(new Exception(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason)));
            }
        }
        #endregion

        /// <summary>
        /// Decodes the receipt JSON, then decodes its Payload string as a second JSON object
        /// holding json and signature. It reports one unit at the localized price.
        /// </summary>
        public static void OnProcessPurchase(PurchaseEventArgs purchaseEventArgs)
        {
            string localizedPriceString = purchaseEventArgs.purchasedProduct.metadata.localizedPriceString;
            string isoCurrencyCode = purchaseEventArgs.purchasedProduct.metadata.isoCurrencyCode;
            // android only
            var jsonObj = (Dictionary<string, object>)MiniJson.JsonDecode(purchaseEventArgs.purchasedProduct.receipt);
            // If the receipt does not decode, the method stops here and reports no transaction.
            if (jsonObj == null) return;
            var PayloadStr = (string)jsonObj["Payload"];
            string ProductId = purchaseEventArgs.purchasedProduct.definition.id;
            double UnitPrice = 0;
            UnitPrice = (double)purchaseEventArgs.purchasedProduct.metadata.localizedPrice;
            var payload2 = (Dictionary<string, object>)MiniJson.JsonDecode(PayloadStr);
            var Receipt = (string)payload2["json"];
            var Signature = (string)payload2["signature"];
            CompletedAndroidPurchase(ProductId, isoCurrencyCode, 1, UnitPrice, Receipt, Signature);
        }


        /// <summary>
        /// Android transactions pass the signature and no transaction id; CompletedIosPurchase
        /// passes a transaction id and no signature.
        /// </summary>
        static void CompletedAndroidPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice, string Receipt, string Signature)
        {
            Services.ExternalServices.Analytics.AnalyticsCenter.SendTransaction(ProductId, CurrencyCode, Quantity, UnitPrice, null, Receipt, Signature, Services.ExternalServices.Analytics.AnalyticsCenter.PROVIDERS.ALL);
        }

        static void CompletedIosPurchase(string ProductId, string CurrencyCode, int Quantity, double UnitPrice, string TransactionId, string Receipt)
        {
            Services.ExternalServices.Analytics.AnalyticsCenter.SendTransaction(ProductId, CurrencyCode, Quantity, UnitPrice, TransactionId, Receipt, null, Services.ExternalServices.Analytics.AnalyticsCenter.PROVIDERS.ALL);
        }
    }
}
