/*
 * Wraps the advertising library's banner and interstitial, fetching each one only when it is first
 * needed and keeping it in a field. The banner appears only when ProfileManager allows banner
 * adverts. It is hidden while an interstitial plays and shown again when the interstitial finishes
 * or fails to show. ShowInterstitial relies on IsInterstitialAvailable to fetch the interstitial
 * and subscribe to it. InterstitialFinished raises the public event, then unsubscribes from and
 * destroys the interstitial so that the next check fetches a new one.
 */
using MelriLor.Advertising;
using MelriLor.Core;
using UnityEngine;

public class AdManager : Singleton<AdManager>
{
   private Banner m_bannerAd;

   private Interstitial m_interstitialAd;

#region Events

	public event InterstitialAdvertFinishedEvent EventInterstitialAdvertFinished;

#endregion


	void Start()
	{


	}

	void Awake()
	{

	}

    public void ShowBanner(){
        if (Singleton<ProfileManager>.Instance.ShouldShowBannerAdverts ()){
            // The first call only fetches the banner and subscribes to it, without calling Show;
            // later calls call Show on the cached banner.
            if(m_bannerAd == null){
                m_bannerAd = Advertising.GetBanner(Banner.AdPosition.TopCenter);
                if(m_bannerAd != null){
                    m_bannerAd.HeightChanged += OnHeightChanged;
                }

            }else{
                m_bannerAd.Show ();
            }
        }
    }

    public void HideBanner(){
        if (m_bannerAd != null){
            m_bannerAd.Hide ();
        }
    }

    public void OnHeightChanged(Banner ad){

    }

    public void DisableAds(bool disable){
        Advertising.Instance.AdsDisabled = disable;
        if (disable){
            // Destroying the banner and nulling the field makes a later ShowBanner fetch a new
            // one; passing false changes only the flag.
            if(m_bannerAd != null){
                m_bannerAd.Destroy ();
                m_bannerAd = null;
            }
        }
    }

    private void InterstitialFinished (Interstitial interstitial){
        ShowBanner ();
        // The banner is reshown even when a null interstitial is passed, but the event and cleanup
        // run only for a non-null one.
        if (interstitial != null){
            if (EventInterstitialAdvertFinished != null){
                EventInterstitialAdvertFinished ();
            }
            // Unsubscribing and destroying act on the cached field, not the parameter.
            m_interstitialAd.Finished -= InterstitialFinished;
            m_interstitialAd.Destroy ();
            m_interstitialAd = null;
        }
    }

    public void CacheInterstitial(){
        Advertising.CacheInterstitial ();
    }

    public bool IsInterstitialAvailable(){
        if(m_interstitialAd == null){
            m_interstitialAd = Advertising.GetInterstitial ();
            if(m_interstitialAd != null){
                m_interstitialAd.Finished += InterstitialFinished;
            }
        }

        return m_interstitialAd != null && m_interstitialAd.State == Interstitial.AdState.Ready;
    }

    public bool ShowInterstitial(){

        if (!IsInterstitialAvailable ()){ return false; }

        HideBanner ();

        // If Show fails, the banner hidden just above is restored and false is returned.
        if (m_interstitialAd.Show ()){
            return true;
        }

        ShowBanner ();

       return false;
    }

	#region Interstitial Events
	public delegate void InterstitialAdvertFinishedEvent();
	#endregion

}
