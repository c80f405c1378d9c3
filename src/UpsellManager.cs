/*
 * Decides which upsell window to show after a game and keeps the state behind that choice: a
 * pending poptart from Kiip and the play time at which each prompt was last deferred. Kiip
 * callbacks set or clear the pending poptart and, on dismissal or a show error, raise
 * EventKiipPoptartFinished, which UIController uses to leave the poptart window. ShouldShowUpsell
 * and ShowUpsell test the same checks in the same priority order (rate, disable adverts, Facebook,
 * push notifications), and ShowUpsell drives UIController triggers for the first one that passes.
 * The Set…Later methods store the current play time so that a prompt waits its configured interval
 * before returning.
 */
using MelriLor.Advertising.Kiip;
using MelriLor.Core;
using MelriLor.Core.Storage;
using System;
using UnityEngine;

public class UpsellManager : Singleton<UpsellManager>
{
	// Configuration
	public bool DebugAlwaysShowKiipPoptart = false;
	public bool DebugAlwaysShowInterstitial = false;
	/// <summary>
	/// The upsell flags below take effect only in debug builds, where they make the matching check
	/// pass before any other condition is tested.
	/// </summary>
	public bool DebugAlwaysShowRateGameUpsell = false;
	public bool DebugAlwaysShowDisableAdsUpsell = false;
	public bool DebugAlwaysShowPushNotificationUpsell = false;
	public bool DebugAlwaysShowFacebookConnectUpsell = false;

	/// <summary>
	/// Poptart returned by the last successful moment save; non-null means one is waiting to be
	/// shown.
	/// </summary>
	private Poptart m_poptart = null;

	public event Action EventKiipPoptartFinished;

	void Start()
	{
		Debug.Log ("UpsellManager: Set up Kiip callback");
		Kiip.Instance.MomentSaveSuccess += OnKiipMomentSaveSuccess;
		Kiip.Instance.MomentSaveFailed += OnKiipMomentSaveFailed;
		// Dismissal of a poptart, modal or notification, and a show error, all end in
		// EventKiipPoptartFinished.
		Kiip.Instance.PoptartDismissed += OnDismissKiipPoptart;
		Kiip.Instance.ModalDismissed += OnDismissKiipPoptart;
		Kiip.Instance.NotificationDismissed += OnDismissKiipPoptart;
		Kiip.Instance.PoptartShowError += OnErrorShowingKiipPoptart;
	}

	public void ShowKiipPoptart()
	{
		// Each poptart is shown at most once, because the reference is cleared after Show; a call
		// with nothing pending does nothing.
		if (m_poptart != null)
		{
			m_poptart.Show();
			m_poptart = null;
		}
	}

	public void SaveKiipMoment(string moment, double value)
	{
		// Clears any earlier poptart first, so only the result of this save can become pending;
		// that result arrives through OnKiipMomentSaveSuccess.
		m_poptart = null;
		Kiip.Instance.SaveMoment(moment, value);
	}

	public void OnKiipMomentSaveSuccess(Poptart poptart)
	{
		Log.Debug("UpsellManager - OnKiipMomentSaveSuccess");
		
		m_poptart = poptart;
	}

	public void OnKiipMomentSaveFailed(string error)
	{
		Log.Debug("UpsellManager - OnKiipMomentSaveFailed");
		
		m_poptart = null;
	}

	public bool KiipPoptartAvailable()
	{
		return m_poptart != null;
	}

	public void DiscardAnyPoptart()
	{
		m_poptart = null;
	}

	public void OnDismissKiipPoptart()
	{
		// With no subscriber nothing is raised; UIController subscribes in its Start.
		if (EventKiipPoptartFinished != null)
		{
			Log.Debug("UpsellManager.OnDismissKiipPoptart");
			EventKiipPoptartFinished();
		}
	}

	public void OnErrorShowingKiipPoptart(string error)
	{
		if (EventKiipPoptartFinished != null)
		{
			Log.Debug("UpsellManager.OnErrorShowingKiipPoptart");
			EventKiipPoptartFinished();
		}
	}

	//
	// All upsell forms
	//

	public bool ShouldShowUpsell()
	{
		// The order here matters in terms of priority

		// Rate
		if(ShouldShowRateGameUpsell())
		{
			return true;
		}
	
		// Disable Adverts
		if(ShouldShowDisableAdvertsUpsell())
		{
			return true;
		}

		// Facebook
		if(ShouldShowFacebookConnectUpsell())
		{
			return true;
		}

		// Push notifications
		if(ShouldShowPushNotificationUpsell())
		{
			return true;
		}

		// While both methods keep the same order and nothing changes between the calls, false here
		// matches the case where ShowUpsell goes to the main menu.
		return false;
	}

	public void ShowUpsell()
	{
		// The order here matters in terms of priority
		
		// Rate
		if(ShouldShowRateGameUpsell())
		{
			// Each branch sets gameOver_to_upsell and then the trigger naming its window; the
			// disable-adverts branch also turns the background blue first.
			Singleton<UIController>.Instance.SetMainFlowTrigger("gameOver_to_upsell");
			Singleton<UIController>.Instance.SetMainFlowTrigger("to_rateGameUpsell");
		}
		// Disable Adverts
		else if(ShouldShowDisableAdvertsUpsell())
		{
			Singleton<UIController>.Instance.TransitionBackgroundToBlue();
			Singleton<UIController>.Instance.SetMainFlowTrigger("gameOver_to_upsell");
			Singleton<UIController>.Instance.SetMainFlowTrigger("to_disableAdsUpsell");
		}
		// Facebook
		else if(ShouldShowFacebookConnectUpsell())
		{
			Singleton<UIController>.Instance.SetMainFlowTrigger("gameOver_to_upsell");
			Singleton<UIController>.Instance.SetMainFlowTrigger("to_facebookConnectUpsell");
		}
		// Push notifications
		else if(ShouldShowPushNotificationUpsell())
		{
			Singleton<UIController>.Instance.SetMainFlowTrigger("gameOver_to_upsell");
			Singleton<UIController>.Instance.SetMainFlowTrigger("to_pushNotificationUpsell");
		}
		// Nothing to show
		else
		{
			Singleton<UIController>.Instance.SetMainFlowTrigger("gameOver_to_mainMenu");
		}
	}

	//
	// Rate game
	//

	private bool ShouldShowRateGameUpsell()
	{
		// Checks run in order: debug override, online, not already rated, and remote threshold not
		// negative, where a negative threshold turns the prompt off. A stored LastRateGameTime of
		// 0 means the prompt was never deferred, so total play time is compared with
		// PlayTimeBeforeRateGameUpsell; otherwise the play time since the deferral is compared
		// with PlayTimeBetweenRateGameUpsells. With Before 600 and Between 1200, the prompt shows
		// at play time 700; after SetRateGameLater at 700, it stays hidden until play time reaches
		// 1900.
		if (Debug.isDebugBuild && DebugAlwaysShowRateGameUpsell)
		{
			return true;
		}

		if (NetworkState.CurrentState != NetworkState.Status.Online)
		{
			return false;
		}

		if ((int)KeyValueStorage.GetValue ("RateGameRated", 0) == 1)
		{
			return false;
		}

		if(Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeRateGameUpsell < 0.0f)
		{
			return false;
		}

		float lastRateGameTime = (float)KeyValueStorage.GetValue ("LastRateGameTime", 0.0f);
		
		if(lastRateGameTime == 0.0f)
		{
			if(Singleton<OverallStatsTracker>.Instance.StatPlayTime < Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeRateGameUpsell)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			if((Singleton<OverallStatsTracker>.Instance.StatPlayTime - lastRateGameTime) < Singleton<RemoteConfigSettings>.Instance.PlayTimeBetweenRateGameUpsells)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	public void SetGameRated()
	{
		// Once this stores 1, the rate prompt is offered again only through the debug flag.
		KeyValueStorage.SetValue ("RateGameRated", 1);
	}

	public void	SetRateGameLater()
	{
		// Sets the deferral point that the interval check in ShouldShowRateGameUpsell measures
		// from.
		KeyValueStorage.SetValue ("LastRateGameTime", Singleton<OverallStatsTracker>.Instance.StatPlayTime);
	}

	//
	// Disable adverts
	//

	private bool ShouldShowDisableAdvertsUpsell()
	{
		// Uses the same scheme as the rate prompt, skipped once adverts are disabled, with
		// deferrals tracked under LastDisableAdsUpsellTime.
		if (Debug.isDebugBuild && DebugAlwaysShowDisableAdsUpsell)
		{
			return true;
		}
		
		if (NetworkState.CurrentState != NetworkState.Status.Online)
		{
			return false;
		}
		
		if (Singleton<ProfileManager>.Instance.GetAdvertsDisabled())
		{
			return false;
		}
		
		if(Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeDisableAdsUpsell < 0.0f)
		{
			return false;
		}
		
		float lastDisableAdsUpsellTime = (float)KeyValueStorage.GetValue ("LastDisableAdsUpsellTime", 0.0f);
		
		if(lastDisableAdsUpsellTime == 0.0f)
		{
			if(Singleton<OverallStatsTracker>.Instance.StatPlayTime < Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeDisableAdsUpsell)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			if((Singleton<OverallStatsTracker>.Instance.StatPlayTime - lastDisableAdsUpsellTime) < Singleton<RemoteConfigSettings>.Instance.PlayTimeBetweenDisableAdsUpsells)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	public void SetDisableAdvertsLater()
	{
		KeyValueStorage.SetValue ("LastDisableAdsUpsellTime", Singleton<OverallStatsTracker>.Instance.StatPlayTime);
	}

	//
	// Push notifications
	//

	private bool ShouldShowPushNotificationUpsell()
	{
		// Passes only through the debug override.
		if (Debug.isDebugBuild && DebugAlwaysShowPushNotificationUpsell)
		{
			return true;
		}
		
		return false;
	}

	public void SetPushNotificationsLater()
	{
		KeyValueStorage.SetValue ("LastPushNotificationUpsellTime", Singleton<OverallStatsTracker>.Instance.StatPlayTime);
	}

	//
	// Facebook connect
	//

	private bool ShouldShowFacebookConnectUpsell()
	{
		// Uses the same scheme as the rate prompt, skipped for players already authenticated with
		// Facebook, with deferrals tracked under LastFacebookConnectUpsellTime.
		if (Debug.isDebugBuild && DebugAlwaysShowFacebookConnectUpsell)
		{
			return true;
		}
		
		if (NetworkState.CurrentState != NetworkState.Status.Online)
		{
			return false;
		}
		
		if (Singleton<ProfileManager>.Instance.IsFacebookAuthenticated())
		{
			return false;
		}
		
		if(Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeFacebookConnectUpsell < 0.0f)
		{
			return false;
		}
		
		float lastFacebookConnectUpsellTime = (float)KeyValueStorage.GetValue ("LastFacebookConnectUpsellTime", 0.0f);
		
		if(lastFacebookConnectUpsellTime == 0.0f)
		{
			if(Singleton<OverallStatsTracker>.Instance.StatPlayTime < Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeFacebookConnectUpsell)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			if((Singleton<OverallStatsTracker>.Instance.StatPlayTime - lastFacebookConnectUpsellTime) < Singleton<RemoteConfigSettings>.Instance.PlayTimeBetweenFacebookConnectUpsells)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	public void SetFacebookConnectLater()
	{
		KeyValueStorage.SetValue ("LastFacebookConnectUpsellTime", Singleton<OverallStatsTracker>.Instance.StatPlayTime);
	}
}
