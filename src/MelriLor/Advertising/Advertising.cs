/*
 * Coordinates a list of ad providers through one shared instance. Unity's Start and
 * OnApplicationPause callbacks drive session start and end, and each is sent to every provider.
 * Cache requests also go to every provider. Lookups walk the list in order and return the first
 * usable ad. AdsDisabled stops caching and lookups but not sessions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Advertising {

	/// <summary>
	/// Manager of all Advertising.
	/// </summary>
	public class Advertising : MelriLor.Core.Singleton<Advertising> {

		public bool AdsDisabled { get; set; }
		/// <summary>
		/// List order is priority: earlier providers win in the Get methods.
		/// </summary>
		public List<AdvertisingProvider> Providers = new List<AdvertisingProvider>();

		private void Start() {
			StartSession();
		}

		/// <summary>
		/// Pausing ends every provider's session and resuming starts a new one, so sessions cover
		/// only foreground time.
		/// </summary>
		private void OnApplicationPause(bool paused) {
			if (paused) {
				EndSession();
			} else {
				StartSession();
			}
		}

		public static void StartSession() {
			foreach (var provider in Instance.Providers) {
				provider.StartSession();
			}
		}

		public static void EndSession() {
			foreach (var provider in Instance.Providers) {
				provider.EndSession();
			}
		}


		public static Banner GetBanner(Banner.AdPosition position) {
			if (Instance.AdsDisabled) return null;
			Banner banner = null;
			foreach (var provider in Instance.Providers) {
				banner = provider.GetBanner(position);
				// Any non-null banner is taken; unlike interstitials and videos, its state is not
				// checked.
				if (banner != null) break;
			}

			return banner;
		}

		// Interstitial ads.
		public static void CacheInterstitial() {

			// Do not cache anything if we do not show ads.
			if (Instance.AdsDisabled) return;

			foreach (var provider in Instance.Providers) {
				provider.CacheInterstitial();
			}
		}

		public static Interstitial GetInterstitial() {
			if (Instance.AdsDisabled) return null;

			Interstitial interstitial = null;

			foreach (var provider in Instance.Providers) {
				interstitial = provider.GetInterstitial();
				// If no provider has a Ready ad, the loop returns the last provider's result. For
				// example, A gives a loading ad and B gives null, so the result is null; an empty
				// list also gives null.
				if (interstitial != null && interstitial.State == Interstitial.AdState.Ready) break;
			}

			return interstitial;
		}

		// Video ads.
		public static void CacheVideo() {

			// Do not cache anything if we do not show ads.
			if (Instance.AdsDisabled) return;

			foreach (var provider in Instance.Providers) {
				provider.CacheVideo();
			}
		}

		public static Video GetVideo() {
			if (Instance.AdsDisabled) return null;
			Video video = null;
			foreach (var provider in Instance.Providers) {
				video = provider.GetVideo();
				// Same rule as interstitials: a not-Ready video from the last provider can still
				// be returned.
				if (video != null && video.State == Video.AdState.Ready) break;
			}

			return video;
		}
	}
}
