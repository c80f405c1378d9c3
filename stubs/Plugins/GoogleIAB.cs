// Stands in for the Google Play billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo):
// billing is supported, nothing is owned and every purchase fails as cancelled (unpaid). Only tests set PaidForTests.
// A purchase is answered in the next frame, as the plug-in's messages from the store come back.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
	public string productId;
	public string originalJson;
	public string signature;
}

public class GoogleSkuInfo
{
	public string productId;
	public string price;
	public long priceAmountMicros;
	public string priceCurrencyCode;
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;

	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void PurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
	internal static void PurchaseFailed(string error) { if (purchaseFailedEvent != null) purchaseFailedEvent(error); }
	internal static void ConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
	internal static void ConsumeFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
	internal static void AwaitingVerification(string data, string signature) { if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(data, signature); }
	internal static void InventoryQueried(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
}

public static class GoogleIAB
{
	// False (unpaid) unless a test sets it: then purchases succeed and are owned until consumed.
	public static bool PaidForTests;

	static string m_publicKey = string.Empty;
	static bool m_logging;
	static bool m_autoVerify = true;
	static Dictionary<string, GooglePurchase> m_owned = new Dictionary<string, GooglePurchase>();

	public static void init(string publicKey)
	{
		m_publicKey = publicKey ?? string.Empty;
		// Billing support is reported at once, inside init, and billingNotSupportedEvent is never
		// raised; the plug-in reports either one later, when the store's answer comes back.
		GoogleIABManager.BillingSupported();
	}

	public static void enableLogging(bool enable)
	{
		m_logging = enable;
	}

	public static void setAutoVerifySignatures(bool shouldVerify)
	{
		m_autoVerify = shouldVerify;
	}

	// Owned purchases of the skus asked for; no sku details are listed, so the catalogue's own prices stay.
	public static void queryInventory(string[] skus)
	{
		List<GooglePurchase> owned = new List<GooglePurchase>();
		foreach (string sku in skus)
		{
			GooglePurchase p;
			if (m_owned.TryGetValue(sku, out p))
			{
				owned.Add(p);
			}
		}
		// This answer comes inside the call, not a frame later as purchases do here and as the
		// plug-in's answers do.
		GoogleIABManager.InventoryQueried(owned, new List<GoogleSkuInfo>());
	}

	public static void purchaseProduct(string sku)
	{
		if (m_logging)
		{
			Debug.Log("GoogleIAB: purchaseProduct " + sku + (PaidForTests ? " paid" : " cancelled"));
		}
		if (!PaidForTests)
		{
			Answers.Later(() => GoogleIABManager.PurchaseFailed("Purchase cancelled"));
			return;
		}
		string token = Guid.NewGuid().ToString("N");
		string json = "{\"orderId\":\"" + token.Substring(0, 20) + "\",\"productId\":\"" + sku + "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0,\"purchaseToken\":\"" + token + "\"}";
		// The signature is an HMAC-SHA256 of the JSON keyed with the init key, not the RSA
		// signature Google Play gives, so it does not verify against the public key.
		string signature = Convert.ToBase64String(System.Security.Cryptography.HMACSHA256.HashData(System.Text.Encoding.UTF8.GetBytes(m_publicKey), System.Text.Encoding.UTF8.GetBytes(json)));
		GooglePurchase purchase = new GooglePurchase { productId = sku, originalJson = json, signature = signature };
		m_owned[sku] = purchase;
		bool verify = !m_autoVerify;
		Answers.Later(() =>
		{
			if (verify)
			{
				GoogleIABManager.AwaitingVerification(json, signature);
			}
			GoogleIABManager.PurchaseSucceeded(purchase);
		});
	}

	// The plug-in's message receiver: it hands on the answers due, one frame after they were given.
	class Answers : MonoBehaviour
	{
		static Answers s_receiver;
		readonly List<Action> m_due = new List<Action>();

		public static void Later(Action answer)
		{
			if (s_receiver == null)
			{
				s_receiver = new GameObject("GoogleIABManager").AddComponent<Answers>();
			}
			s_receiver.m_due.Add(answer);
		}

		void Update()
		{
			List<Action> due = new List<Action>(m_due);
			m_due.Clear();
			due.ForEach(answer => answer());
		}
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase p;
		if (m_owned.TryGetValue(sku, out p))
		{
			m_owned.Remove(sku);
			GoogleIABManager.ConsumeSucceeded(p);
		}
		else
		{
			GoogleIABManager.ConsumeFailed("Item not owned: " + sku);
		}
	}
}
