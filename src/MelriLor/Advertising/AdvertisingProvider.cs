/*
 * Defines the contract each ad network implements: session control, a version string, and
 * per-format cache and fetch calls that Advertising sends across its provider list.
 */
using UnityEngine;

namespace MelriLor.Advertising {

	public abstract class AdvertisingProvider : ScriptableObject {

		public abstract void StartSession();
		public abstract void EndSession();
		public abstract string GetVersion();

		// Banners.
		public abstract Banner GetBanner(Banner.AdPosition position);

		// Interstitial Ads.
		public abstract void CacheInterstitial();
		public abstract Interstitial GetInterstitial();

		// Video Ads.
		public abstract void CacheVideo();
		public abstract Video GetVideo();
	}
}
