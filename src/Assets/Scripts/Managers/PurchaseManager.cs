/*
 * Wraps Unity IAP. InitializePurchasing registers every SKU from the shop master data as a
 * consumable. OnInitialized stores the controller and extension provider statically, and
 * IsInitialized checks that they are set. The Buy methods save one success/failure callback pair
 * and start a store purchase. ProcessPurchase then forwards the product to ApiManager and returns
 * Pending, so the store keeps the transaction open until CompleteReceipt confirms it by
 * transaction ID. Only one callback pair is held at a time, so a new purchase replaces the
 * previous callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace QuavoTo
{
    public class PurchaseManager : SingletonMonoBehaviour<PurchaseManager>, IStoreListener
    {
        // Store Controller for subscription and payment operations 
        private static IStoreController m_StoreController;
        /// <summary>
        /// Static, so the store connection outlives any single component instance.
        /// </summary>
        private static IExtensionProvider m_StoreExtensionProvider;

        /// <summary>
        /// Callbacks for the most recent purchase; ProcessPurchase and OnPurchaseFailed invoke
        /// whatever is stored when the store responds.
        /// </summary>
        private System.Action cbPurchaseSuccess;
        private System.Action cbPurchaseFailed;

        /// <summary>
        /// A duplicate manager removes only its own component, not its GameObject.
        /// </summary>
        public void Awake()
        {
            //SINGLETON
            if (this != Instance)
            {
                Destroy(this);
                return;
            }
        }

        void Start()
        {
        }

        /// <summary>
        /// INITIALIZE FOR IN APP PURCHASING
        /// </summary>
        public void InitializePurchasing()
        {
            // Prevents a second UnityPurchasing.Initialize call once the store is connected.
            if (IsInitialized())
            {
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Every product is registered as Consumable, whichever Buy method is later used for
            // it.
            var productList = MasterDataManager.Instance.ShopProductResponseData.ProductList;

            productList.ForEach(p =>
            {
                builder.AddProduct(p.Sku, ProductType.Consumable);
            });

            // Initialization is asynchronous; the result arrives in OnInitialized or
            // OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }
        
        public bool IsInitialized()
        {
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        /// <summary>
        /// Returns null when the store is not initialized, the ID is unknown or the product is not
        /// available to purchase.
        /// </summary>
        public Product GetProduct(string productId)
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);
                if (product != null && product.availableToPurchase)
                {
                    return product;
                }
            }

            return null;
        }


        public void BuyConsumable(string productId, Action cbSuccess, Action cbFailed)
        {                
            BuyProductID(productId, cbSuccess, cbFailed);                       
        }

        /// <summary>
        /// All three Buy methods take the same path; the product type comes only from registration.
        /// </summary>
        public void BuyNonConsumable(string productId, Action cbSuccess, Action cbFailed)
        {                
            BuyProductID(productId, cbSuccess, cbFailed);                           
        }


        public void BuySubscription(string productId, Action cbSuccess, Action cbFailed)
        {                
            BuyProductID(productId, cbSuccess, cbFailed);                    
        }

        private void BuyProductID(string productId, Action cbSuccess, Action cbFailed)
        {
            cbPurchaseSuccess = cbSuccess;
            cbPurchaseFailed = cbFailed;

            bool callFailed = true;
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);

                if (product != null && product.availableToPurchase)
                {
                    // The outcome arrives later through ProcessPurchase or OnPurchaseFailed, which
                    // use the callbacks stored above.
                    m_StoreController.InitiatePurchase(product);
                    callFailed = false;
                }
                else if (cbFailed != null)
                {
                    cbFailed();
                    callFailed = false;
                }
            }

            if (callFailed && cbFailed != null)
            {
                cbFailed();
            }
        }

        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                return;
            }


            // Does nothing on platforms other than iPhone and macOS players, and the restore
            // result is not inspected.
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                IAppleExtensions apple =      m_StoreExtensionProvider.GetExtension<IAppleExtensions>();    
                
                // Begin the asynchronous process of restoring purchases. 
                apple.RestoreTransactions((result) =>
                {
                });
            }
        }
        
        /// <summary>
        /// IN APP PURCHASE
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="extensions"></param>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Setting both fields is what makes IsInitialized return true.
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }

        /// <summary>
        /// Leaves both fields null, so purchases keep failing through cbFailed until initialization
        /// succeeds.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
        }
        
        /// <summary>
        /// Requires a successful initialization, since it dereferences m_StoreController. For each
        /// product whose transactionID matches, it reports the price and currency to AdManager and
        /// confirms the pending purchase. With no match, nothing happens.
        /// </summary>
        public void CompleteReceipt(string transactionId)
        {
            var products = m_StoreController.products;
            var list = products.all;
            foreach (Product p in list)
            {
                if (String.Equals(transactionId, p.transactionID))
                {
                    AdManager.TrackPurchase(p.definition.storeSpecificId, p.metadata.isoCurrencyCode, (double)p.metadata.localizedPrice);
                    m_StoreController.ConfirmPendingPurchase(p);
                }
            }
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // The success or failure callback runs only when ApiManager calls back. A purchase
            // that arrives without a preceding Buy call uses whatever callbacks are stored, which
            // may be null.
            SingletonMonoBehaviour<ApiManager>.Instance.RequestPurchase(args.purchasedProduct, 
                () => {

                    if (cbPurchaseSuccess != null)
                    {
                        cbPurchaseSuccess();
                    }
                },
                () => {
                    if (cbPurchaseFailed != null)
                    {
                        cbPurchaseFailed();
                    }                    
                });

            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch.  Use PurchaseProcessingResult.Pending when still 
            // saving purchased products to the cloud, and when that save is delayed.    
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Store-side failures, such as a user cancel, go to the same stored failure callback as
        /// server-side failures.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            if (cbPurchaseFailed != null)
            {
                cbPurchaseFailed();
            }                     
        }
    }

}
