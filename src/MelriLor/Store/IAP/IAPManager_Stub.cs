/*
 * Stands in for a platform store: it always reports ready and answers every call synchronously
 * with success events, without any platform billing.
 */
using System.Collections.Generic;

namespace MelriLor.Store.IAP
{
    public class IAPManager_Stub : IAPManager
    {
#region Constructor/Init
        public IAPManager_Stub()
        {
        }
#endregion

#region Abstract Methods Implemented

        public override bool IsStoreReady
        {
            get { return true; }
        }

        public override void RequestInfoForProducts(List<StoreProduct> products)
        {
            m_products = products;
            // No price info is updated, so products keep whatever prices they already hold.
            OnProductInfoReceivedEvent();
        }

        public override void PurchaseProduct(string productId)
        {
            //No transaction data for testing
            string transactionData = string.Empty;

            // Success is raised for any id with an empty payload, and UnlockProduct is not called
            // here.
            OnPurchaseSucceededEvent(productId, transactionData);
        }

        public override void RestorePurchases(List<StoreProduct> products)
        {
            m_products = products;

            // Only non-consumable products are reported as restored, one event each, followed by a
            // single finished event; an empty list raises only the finished event.
            foreach (StoreProduct product in products)
            {
                if (!product.Consumable)
                {
                    OnRestorePurchaseEvent(product.ProductId);
                }
            }
            OnRestorePurchasesFinishedEvent();
        }
#endregion
    }
}
