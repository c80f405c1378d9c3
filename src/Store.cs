/*
 * Wraps the shared store manager as a singleton that sells and restores a single ads-removal
 * product. Start hands the catalogue location and Android public key to the store manager, opens
 * it and subscribes to its callbacks. Purchases and restores are requested through the interface
 * methods. The results return through the callbacks, which update the profile, log analytics and
 * raise this class's events for UI listeners.
 */
using System;
using UnityEngine;
using Logging=MelriLor.Core.Log;
using StoreManager = MelriLor.Store.StoreManager;
using StoreProduct = MelriLor.Store.StoreProduct;
using Analytics=MelriLor.Analytics.Analytics;

public class Store : Singleton<Store>
{
    /// <summary>
    /// Set in the inspector and copied into the store manager before the store opens.
    /// </summary>
    public string AndroidPublicKey;
    /// <summary>
    /// Location the store manager reads the product list from; copied across in Start.
    /// </summary>
    public string ProductCatalogueURL = "http://web-dev.example/dlc.fl.content.example/staticProductList.json";

    /// <summary>
    /// Raised from the store callbacks; restore failure and restore success both raise
    /// RestorePurchasesFinishedEvent, so listeners learn only that restoring has ended.
    /// </summary>
    public event System.Action DisableAdsPurchasedEvent;
    public event System.Action DisableAdsPurchaseFailedEvent;
    public event System.Action RestorePurchasesFinishedEvent;

    /// <summary>
    /// Configuration is assigned before OpenStore so the store opens with this catalogue and key.
    /// </summary>
    void Start()
	{
        StoreManager.ProductCatalogueURL = ProductCatalogueURL;
        StoreManager.AndroidPublicKey = AndroidPublicKey;

        StoreManager.OpenStore();

        StoreManager.StoreUpdated += OnStoreUpdated;
        StoreManager.PurchaseSucceeded += OnProductPurchased;
        StoreManager.PurchaseFailed += OnProductPurchaseFailed;
        StoreManager.RestorePurchasesFailed += OnRestorePurchasesFailed;
        StoreManager.RestorePurchasesFinished += OnRestorePurchasesFinished;
    }

	#region Interface
	public void RestorePurchases()
	{
		StoreManager.RestorePurchases();
	}
	
	public void PurchaseDisableAds()
	{
		StoreManager.PurchaseProduct("com.melrilor.fl.disableads");
	}
	#endregion
	
	#region Store state getters
	/// <summary>
	/// Returns false when the store manager has no product with that id, so a missing catalogue
	/// entry reads as not purchased.
	/// </summary>
	public bool HasPurchasedDisableAds()
	{
		StoreProduct product = StoreManager.GetProduct("com.melrilor.fl.disableads");
		if (product != null)
		{
			return product.Purchased;
		}
		return false;	
	}
	
	void OnStoreUpdated()
	{
		Logging.Debug("Store: Store Updated.\n");
	}
	#endregion


    #region Store callbacks
    /// <summary>
    /// Any non-null product reported here turns adverts off in the profile, then listeners are
    /// notified and the purchase is sent to analytics with its receipt.
    /// </summary>
    void OnProductPurchased(StoreProduct product, string receipt)
    {
        if (product != null)
        {
            Logging.Debug("Store: Product purchased: " + product.ProductId);

            ProfileManager.Instance.SetAdvertsDisabled(true);

            // An event with no subscribers is null, hence the check before each raise.
            if (DisableAdsPurchasedEvent != null)
                DisableAdsPurchasedEvent();

            Analytics.ProductPurchasedEvent(product.ProductId, product.Category, product.PriceValue, product.LocalisedPrice, product.CurrencyCode, false, receipt).EndEvent();
        }
    }

    void OnProductPurchaseFailed(string error)
    {
        Logging.Debug("Store: Product purchase failed: " + error);

        if (DisableAdsPurchaseFailedEvent != null)
            DisableAdsPurchaseFailedEvent();
    }

    void OnRestorePurchasesFailed(string error)
    {
        Logging.Debug("Store: Restoring purchases failed: " + error);

        if (RestorePurchasesFinishedEvent != null)
            RestorePurchasesFinishedEvent();
    }

    void OnRestorePurchasesFinished()
    {
        Logging.Debug("Store: Restoring finished.\n");

        if (RestorePurchasesFinishedEvent != null)
            RestorePurchasesFinishedEvent();
    }
    #endregion
}
