// Stands in for an ad network's AdvertisingProvider: a banner that shows and hides, and an interstitial that is
// ready once cached and, when shown, closes at once. Compiles into the game assembly (it derives from the framework).
using UnityEngine;

namespace MelriLor.Advertising
{
	public class AdNetworkProvider : AdvertisingProvider
	{
		class NetworkBanner : Banner
		{
			public NetworkBanner(Banner.AdPosition position) : base(position, true)
			{
				Provider = "AdNetwork";
				Show();
			}

			public override void Show()
			{
				State = AdState.Showing;
				Height = 50.0f;
				Debug.Log("AdNetwork: banner shown at " + Position);
			}

			public override void Hide()
			{
				State = AdState.Hidden;
				Height = 0.0f;
			}

			public override void Destroy()
			{
				Hide();
				State = AdState.Invalid;
			}
		}

		class NetworkInterstitial : Interstitial
		{
			public NetworkInterstitial()
			{
				Provider = "AdNetwork";
				TestAd = true;
				State = AdState.Ready;
			}

			public override bool Show()
			{
				if (State != AdState.Ready)
				{
					return false;
				}
				State = AdState.Showing;
				Debug.Log("AdNetwork: interstitial shown and closed");
				State = AdState.Shown;
				State = AdState.Finished;
				return true;
			}
		}

		Interstitial m_interstitial;

		public override void StartSession()
		{
		}

		public override void EndSession()
		{
		}

		public override string GetVersion()
		{
			return "1.0";
		}

		public override Banner GetBanner(Banner.AdPosition position)
		{
			return new NetworkBanner(position);
		}

		public override void CacheInterstitial()
		{
			if (m_interstitial == null || m_interstitial.State != Interstitial.AdState.Ready)
			{
				m_interstitial = new NetworkInterstitial();
			}
		}

		public override Interstitial GetInterstitial()
		{
			Interstitial interstitial = m_interstitial;
			m_interstitial = null;
			return interstitial;
		}

		public override void CacheVideo()
		{
		}

		public override Video GetVideo()
		{
			return null;
		}
	}
}
