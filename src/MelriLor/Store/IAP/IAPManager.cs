/*
 * Base of the platform billing managers. The platform side fills in the abstract members and reports
 * through the public delegates, which StoreManager subscribes.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.Store.IAP
{
    public abstract class IAPManager
    {
        public Action OnProductInfoReceivedEvent;
        public Action<string> OnProductInfoRequestFailedEvent;
        public Action<string, string> OnPurchaseSucceededEvent;
        public Action<string> OnPurchaseFailedEvent;
        public Action<string> OnRestorePurchaseEvent;
        public Action<string> OnRestorePurchasesFailedEvent;
        public Action OnRestorePurchasesFinishedEvent;

        protected List<StoreProduct> m_products = new List<StoreProduct>();
        protected bool m_restoringPurchases;
        protected StoreTransactionManager m_transactionManager = new StoreTransactionManager();

        public abstract bool IsStoreReady { get; }
        public abstract void RequestInfoForProducts(List<StoreProduct> products);
        public abstract void PurchaseProduct(string productId);
        public abstract void RestorePurchases(List<StoreProduct> products);
    }
}
