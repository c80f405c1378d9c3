/*
 * Connects the shared store manager to a Google in-app billing plugin. The constructor subscribes
 * handlers to the plugin's static events and then initialises it. The store counts as ready only
 * once the billing-supported callback sets a flag. Product info requests and restores send the
 * same inventory query, and the shared m_restoringPurchases flag decides whether the inventory
 * result is reported as a restore or as product info. Purchases, whether live or replayed during a
 * restore, unlock matching products and forward a payload built from the purchase JSON and
 * signature, while purchases awaiting verification become transactions only for consumable
 * products.
 */
using System.Collections.Generic;

namespace MelriLor.Store.IAP
{
    public class IAPManager_Android : IAPManager 
    {
        /// <summary>
        /// Set only by the billing support callbacks; it stays false until the plugin reports
        /// support, so every request made before then fails at once.
        /// </summary>
        private bool billingSupported;

#region Constructor/Init
        public IAPManager_Android(string AndroidPublicKey)
        {
            // Handlers are attached before init is called, so callbacks raised during
            // initialisation already reach this instance.
            GoogleIABManager.billingSupportedEvent += OnBillingSupported;
            GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;

            GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
            GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;

            GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
            GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;

            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnPurchaseAwaitingVerification;

            GoogleIABManager.queryInventorySucceededEvent += OnPurchaseInfoReceived;
            GoogleIABManager.queryInventoryFailedEvent += OnPurchaseInfoRequestFailed;

            GoogleIAB.init(AndroidPublicKey);
            GoogleIAB.enableLogging(false);
        }
#endregion

#region Abstract Methods Implemented
        public override bool IsStoreReady
        {
            get { return billingSupported; }
        }

        public override void RequestInfoForProducts(List<StoreProduct> products)
        {
            if (IsStoreReady)
            {
                // Stored so the inventory callback can match SKU details back to these products;
                // products with an empty platform id stay in the list but are left out of the
                // query.
                m_products = products;
                List<string> productIds = new List<string>();
                foreach (StoreProduct product in products)
                {
                    if (!string.IsNullOrEmpty(product.PlatformId))
                    {
                        productIds.Add(product.PlatformId);
                    }
                }

                GoogleIAB.queryInventory(productIds.ToArray());
            }
            else
            {
                // Goes through the same handler as a plugin-reported failure, which picks the
                // restore or product-info failure event from m_restoringPurchases.
                OnPurchaseInfoRequestFailed("Store is currently unavailable.");
            }
        }

        public override void PurchaseProduct(string productId)
        {
            if (IsStoreReady)
            {
                GoogleIAB.purchaseProduct(productId);
            }
            else
            {
                OnPurchaseFailedEvent("Store is currently unavailable.");
            }
        }

        public override void RestorePurchases(List<StoreProduct> products)
        {
            if (IsStoreReady)
            {
                m_products = products;
                // Set before the query so OnPurchaseInfoReceived replays owned purchases and
                // raises the restore finished event instead of the product info event.
                m_restoringPurchases = true;

                List<string> productIds = new List<string>();
                foreach (StoreProduct product in products)
                {
                    if (!string.IsNullOrEmpty(product.PlatformId))
                    {
                        productIds.Add(product.PlatformId);
                    }
                }

                GoogleIAB.queryInventory(productIds.ToArray());
            }
            else
            {
                // Cleared so later inventory results are reported as product info rather than as a
                // restore.
                m_restoringPurchases = false;
                OnRestorePurchasesFailedEvent("Store is currently unavailable.");
            }
        }
#endregion

#region Private Methods
        public void OnBillingSupported()
        {
            billingSupported = true;
            // Signature checking is switched off in the plugin; the signature is forwarded in the
            // success payload built in OnPurchaseSucceeded.
            GoogleIAB.setAutoVerifySignatures(false);
        }

        public void OnBillingNotSupported(string error)
        {
            billingSupported = false;
        }

        /// <summary>
        /// During a restore, each owned purchase from the query is first handled as a new success,
        /// which unlocks it and raises a purchase success event. Prices are then copied onto each
        /// product matching a SKU id. Finally the flag is cleared and one completion event is
        /// raised.
        /// </summary>
        public void OnPurchaseInfoReceived(List<GooglePurchase> purchases, List<GoogleSkuInfo> info)
        {
            if (m_restoringPurchases)
            {
                foreach (GooglePurchase purchase in purchases)
                {
                    OnPurchaseSucceeded(purchase);
                }
            }

            foreach (GoogleSkuInfo skuInfo in info)
            {
                foreach (StoreProduct product in m_products)
                {
                    // A SKU may match either the platform id or the product id, so a single SKU
                    // can update several products.
                    if (string.Compare(skuInfo.productId, product.PlatformId) == 0 ||
                        string.Compare(skuInfo.productId, product.ProductId) == 0)
                    {
                        product.UpdatePriceInfo(skuInfo);
                    }
                }
            }

            if (m_restoringPurchases)
            {
                m_restoringPurchases = false;
                OnRestorePurchasesFinishedEvent();
            }
            else
            {
                OnProductInfoReceivedEvent();
            }
        }

        /// <summary>
        /// Clears the restore flag on failure so the next inventory result is not mistaken for a
        /// restore.
        /// </summary>
        public void OnPurchaseInfoRequestFailed(string error)
        {
            if (m_restoringPurchases)
            {
                m_restoringPurchases = false;
                OnRestorePurchasesFailedEvent(error);
            }
            else
            {
                OnProductInfoRequestFailedEvent(error);
            }
        }

        /// <summary>
        /// Unlocks every product whose platform or product id equals the purchase's id, then raises
        /// success even if nothing matched.
        /// </summary>
        public void OnPurchaseSucceeded(GooglePurchase purchase)
        {
            foreach (StoreProduct product in m_products)
            {
                if (string.Compare(purchase.productId, product.PlatformId) == 0 ||
                    string.Compare(purchase.productId, product.ProductId) == 0)
                {
                    product.UnlockProduct();
                }
            }

            // The original JSON is Base64-encoded from UTF-8 bytes so its own quotes cannot break
            // the hand-built payload string.
            string purchase_info = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(purchase.originalJson));
            // The resulting shape is {purchase_info:"<base64>",signature:"<signature>"}.
            string payload = "{purchase_info:\"" + purchase_info + "\",signature:\"" + purchase.signature + "\"}";
            OnPurchaseSucceededEvent(purchase.productId, payload);
        }

        public void OnPurchaseFailed(string error)
        {
            OnPurchaseFailedEvent(error);
        }
        public void OnConsumePurchaseSucceeded(GooglePurchase purchase)
        {
        }

        public void OnConsumePurchaseFailed(string error)
        {
        }

        /// <summary>
        /// Parses the purchase data JSON into a dictionary and skips products found to be
        /// non-consumable; otherwise it copies the order id and purchase token into a Transaction
        /// and hands it to the transaction manager, leaving fields unset when keys are missing.
        /// </summary>
        public void OnPurchaseAwaitingVerification(string purchaseData, string signature)
        {
            Dictionary<string,object> purchaseInfo = MelriLor.Core.JSON.Deserialise(purchaseData) as Dictionary<string,object>;
            Transaction transaction = new Transaction();

            if (purchaseInfo.ContainsKey("productId"))
            {
                transaction.ProductId = purchaseInfo["productId"].ToString();

                foreach (StoreProduct product in m_products)
                {
                    if (string.Compare(transaction.ProductId, product.PlatformId) == 0 ||
                        string.Compare(transaction.ProductId, product.ProductId) == 0)
                    {
                        //Transaction only needed for consumable products
                        if (!product.Consumable)
                        {
                            // Returns at the first matching non-consumable product; a purchase
                            // with no productId key or no matching product still gets a
                            // transaction.
                            return;
                        }
                    }
                }
            }

            if (purchaseInfo.ContainsKey("orderId"))
            {
                transaction.TransactionId = purchaseInfo["orderId"].ToString();
            }

            if (purchaseInfo.ContainsKey("purchaseToken"))
            {
                transaction.Receipt = purchaseInfo["purchaseToken"].ToString();
            }

            m_transactionManager.FinishTransaction(transaction);
        }

#endregion

    }
}
