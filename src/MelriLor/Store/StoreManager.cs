using MelriLor.Core;
using MelriLor.Store.IAP;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core.Storage;

namespace MelriLor.Store
{
	// Manager of functionality related to buying things in game.
	public class StoreManager : SingletonBehaviour<StoreManager>
	{
		// Events
		public static event Action StoreUpdated;
		public static event Action<StoreProduct, string> PurchaseSucceeded;
		public static event Action<string> PurchaseFailed;
		public static event Action<StoreProduct> RestorePurchase;
		public static event Action<string> RestorePurchasesFailed;
		public static event Action RestorePurchasesFinished;

		public static string ProductCatalogueURL = "http://web-dev.example/dlc.fl.content.example/staticProductList.json";
		public static string AndroidPublicKey = string.Empty;
		public static bool IsStoreReady { get { return Instance.m_iapManager.IsStoreReady; } }
		public static ProductCatalogueState CatalogueState { get; private set; }
		public static int NumberOfProducts { get { return Instance.m_productList.Count; } }

		public const string ProductCatalogKey = "ProductCatalog";

		string LocalDirectory;
		IAPManager m_iapManager;
		List<StoreProduct> m_productList = new List<StoreProduct>();
		bool m_isDownloadingCatalogue;
		
		// There is a chicken and egg problem with opening the store, because the instance of a singleton doesnt exist until we get its first access.
		// The correct methods of calling OpenStore or RequestCakalogueUpdate are "StoreManager.Instance.OpenStore()", but these are fairly ugly statements.
		// To fix this we define the initialise method privately, and make a static wrapper here so that "StoreManager.OpenStore()" looks a bit nicer!
		public static void OpenStore()
		{
			Instance.Initialise();
		}

		public static StoreProduct GetProduct ( string productId )
		{
			foreach ( StoreProduct prod in Instance.m_productList )
			{
				if ( prod.ProductId == productId || prod.PlatformId == productId )
				{
					return prod;
				}
			}

			return null;
		}

		public static StoreProduct GetProductByIndex ( int index )
		{
			if(index >= 0 && index < Instance.m_productList.Count)
			{
				return Instance.m_productList[index];
			}

			return null;
		}

		public static void GetProductsByCategory( out List<StoreProduct> products, string category )
		{
			products = new List<StoreProduct>();
			
			foreach ( StoreProduct prod in Instance.m_productList )
			{
				if ( prod.Category == category )
				{
					products.Add( prod );
				}
			}
		}

		public static void PurchaseProduct( string productId )
		{
			var product = GetProduct( productId );
			if(product != null)
			{
				Instance.m_iapManager.PurchaseProduct( product.PlatformId );
			}
			else
			{
				Log.Error( "MelriLor Store: Attempted to purchase unknown product! productId: " + productId + "\n" );
			}
		}

		public static void RestorePurchases()
		{
			Instance.m_iapManager.RestorePurchases( Instance.m_productList );
		}

		public static void UpdateProductCatalogue()
		{
			// If we havent yet load our product catalogue, first check if there is already one cached from a previous session!
			if ( CatalogueState == ProductCatalogueState.NotLoaded )
			{
				bool loaded = Instance.LoadPreviouslyCachedCatalogue();

				if ( loaded )
				{
					CatalogueState = ProductCatalogueState.PreviousCached;
				}
				else
				{
					// If we didnt find a previous catalogue (the player is most likely opening the game for the first time),
					// we'll instead load up what ships with the game. 
					// This wont have any updated information, we MUST be sure to always have prices listed in the local one!
					if ( Instance.LoadLocalCatalogue() )
					{
						CatalogueState = ProductCatalogueState.Local;
					}
					else
					{
						Log.Error( "MelriLor Store: Failed to load local product catalogue!\n" );
					}
				}
			}

			if ( CatalogueState == ProductCatalogueState.NewlyCached )
			{
				Instance.UpdateProductCataloguePriceInfo();
			}
			else
			{
				if ( NetworkState.CurrentState == NetworkState.Status.Online && !Instance.m_isDownloadingCatalogue )
				{
					Instance.StartCoroutine( Instance.DownloadCatalogueFromServer() );
				}
			}
		}

		public void OnProductInfoReceived()
		{
			if ( StoreUpdated != null )
			{
				StoreUpdated();
			}

			SaveProductCatalogue();
		}

		public void OnProductInfoRequestFailed( string error )
		{
			Log.Error( "MelriLor Store: OnProductInfoRequestFailed() error: " + error + "\n" );
		}

		public void OnPurchaseSucceded( string productId, string receipt )
		{
			Log.Debug( "MelriLor Store: Purchase Succeeded! product: " + productId + "\n" );
			
			SaveProductCatalogue();

			if ( PurchaseSucceeded != null )
			{
				PurchaseSucceeded( GetProduct( productId ), receipt );
			}
		}

		public void OnPurchaseFailed( string error )
		{
			Log.Debug( "MelriLor Store: Purchase failed! error: " + error + "\n" );

			if ( PurchaseFailed != null )
			{
				PurchaseFailed( error );
			}
		}

		public void OnRestorePurchase( string productId )
		{
			Log.Debug( "MelriLor Store: Purchase Restored! product: " + productId + "\n" );
			
			if ( RestorePurchase != null )
			{
				RestorePurchase( GetProduct( productId ) );
			}
		}

		public void OnRestorePurchasesFailed( string error )
		{
			Log.Debug( "MelriLor Store: Restore Purchase Failed! error: " + error + "\n" );

			if ( RestorePurchasesFailed != null )
			{
				RestorePurchasesFailed( error );
			}
		}

		public void OnRestorePurchasesFinished()
		{
			Log.Debug( "MelriLor Store: Restore Purchases Finished!\n" );

			SaveProductCatalogue();

			if ( RestorePurchasesFinished != null )
			{
				RestorePurchasesFinished();
			}
		}

		#region Private Methods

		private void Initialise()
		{
			m_iapManager = new IAPManager_Android( AndroidPublicKey );

			CatalogueState = ProductCatalogueState.NotLoaded;

			// Grab a copy of our product catalog that ships with our app!
			LocalDirectory = "product_catalogue";

			// Listen in on IAP manager events, we re-route these to our own events to make them platform agnostic.
			m_iapManager.OnProductInfoReceivedEvent += OnProductInfoReceived;
			m_iapManager.OnProductInfoRequestFailedEvent += OnProductInfoRequestFailed;

			m_iapManager.OnPurchaseSucceededEvent += OnPurchaseSucceded;
			m_iapManager.OnPurchaseFailedEvent += OnPurchaseFailed;

			m_iapManager.OnRestorePurchaseEvent += OnRestorePurchase;
			m_iapManager.OnRestorePurchasesFailedEvent += OnRestorePurchasesFailed;
			m_iapManager.OnRestorePurchasesFinishedEvent += OnRestorePurchasesFinished;

			// Update the catalogue when we resume
			Core.Application.ApplicationPaused += OnApplicationPaused;
			NetworkState.NetworkStateChanged += OnNetworkStateChanged;

			UpdateProductCatalogue();
		}

		private IEnumerator DownloadCatalogueFromServer()
		{
			m_isDownloadingCatalogue = true;

			var catalogueDownloader = new WWW( ProductCatalogueURL );

			yield return catalogueDownloader;

			m_isDownloadingCatalogue = false;

			if ( !string.IsNullOrEmpty( catalogueDownloader.error ) )
			{
				Log.Error( "MelriLor Store: Failed to download product catalogue from server! error: " + catalogueDownloader.error + "\n" );
			}
			else
			{
				UpdateCatalogueFromJSON( catalogueDownloader.text );
				CatalogueState = ProductCatalogueState.NewlyCached;

				UpdateProductCataloguePriceInfo();
			}
		}

		private void UpdateProductCataloguePriceInfo()
		{
			m_iapManager.RequestInfoForProducts( m_productList );
		}

		private bool LoadLocalCatalogue()
		{
			var textAsset = Resources.Load<TextAsset>( LocalDirectory );
			if ( textAsset != null && !string.IsNullOrEmpty( textAsset.text ) )
			{
				UpdateCatalogueFromJSON( textAsset.text );
				return true;
			}

			return false;
		}

		private bool LoadPreviouslyCachedCatalogue()
		{
			string catalog;
			if ( KeyValueStorage.TryGetValue( ProductCatalogKey, out catalog ) )
			{
				UpdateCatalogueFromJSON( catalog );
				return true;
			}
			return false;
		}
		
		private string ProductsAsJSON()
		{
			var products = new List<Dictionary<string, object>>();

			// The number of products should remain consistant across all of these methods, 
			// but if we implement deletions in the catalogue we should work on a copy to prevent changes to the collection
			int numProducts = NumberOfProducts;
			for ( int i = 0; i != numProducts; ++i )
			{
				var product = GetProductByIndex( i );
				if ( product != null )
				{
					products.Add( product.ToDictionary() );
				}
			}

			var prod_list = new Dictionary<string, object>() { { "products", products } };

			return JSON.Serialise( prod_list );
		}

		private void SaveProductCatalogue()
		{
			if(NumberOfProducts == 0) // Dont save empty data, that only happens at app start or after reinstall. Gotta make sure we keep data.
			{
				return;
			}
			KeyValueStorage.SetValue(ProductCatalogKey, ProductsAsJSON());
		}

		private void UpdateCatalogueFromJSON( string text )
		{
			var dict = JSON.Deserialise( text ) as Dictionary<string, object>;

			var prod_list = dict["products"] as List<object>;

			foreach ( var dict_obj in prod_list )
			{
				var product_info = dict_obj as Dictionary<string, object>;

				var prod_id = product_info ["product_id"].ToString();
				if( !string.IsNullOrEmpty( prod_id ) )
				{
					var product = GetProduct( prod_id );

					if ( product == null )
					{
						product = new StoreProduct();
						m_productList.Add( product );
					}

					product.ReadFrom( product_info );
				}
				else
				{
					Log.Error( "MelriLor Store: Trying to create product with invalid product id!\n" );
				}
			}
		}

		#endregion

		#region DEBUG methods

		private void LogCatalogue()
		{
			foreach ( var product in m_productList )
			{
				Log.Debug( "------------------------\n" );
				Log.Debug( product.ToString() );
				Log.Debug( "\n" );
			}
		}
		#endregion

		#region Application Event Handling

		// We refresh the product catalog with update pricing info when the app is resumed, incase things are out of date
		public void OnApplicationPaused( bool paused )
		{
			if ( paused )
			{
				SaveProductCatalogue();
			}
			else
			{
				if ( NetworkState.CurrentState == NetworkState.Status.Online && !m_isDownloadingCatalogue )
				{
					StartCoroutine( DownloadCatalogueFromServer() );
				}
			}
		}

		public void OnNetworkStateChanged( NetworkState.Status status )
		{
			if ( status == NetworkState.Status.Online && CatalogueState != ProductCatalogueState.NewlyCached && !m_isDownloadingCatalogue )
			{
				StartCoroutine( DownloadCatalogueFromServer());
			}
		}

		#endregion

		#region Enums
		public enum ProductCatalogueState
		{
			NotLoaded,
			Local,
			PreviousCached,    // cached from a previous session
			NewlyCached        // a new catalogue has been downloaded from the server
		}
		#endregion
	}
}
