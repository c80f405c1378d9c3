/*
 * Runs the settings menu: sound and music toggles, an extra toggle that appears once adverts are
 * removed, ad removal, purchase restore, support contact, a more-games web view and an
 * achievements button. Each toggle flips a flag through profile_manager and then calls
 * RefreshButtonStates, which redraws every control from those flags. It ends by calling
 * OnNetworkStateChanged, so buttons that need the network are dimmed again. Store purchase events
 * and network changes feed into the same refresh path, and controls are looked up by path under
 * ScrollRect/Content on every call.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : UISceneBase
{
	/// <summary>
	/// Null means no more-games view is open; a non-null value blocks opening a second one.
	/// </summary>
	private MelriLor.Core.WebView m_moreGames;
	
	public override void Start()
	{
		base.Start();

		Store.Instance.DisableAdsPurchasedEvent += OnDisableAdsPurchased;
		Store.Instance.RestorePurchasesFinishedEvent += OnRestorePurchasesFinished;

		// The debug button is destroyed on every start, so it never appears on this screen.
		Destroy( transform.FindChild( "ScrollRect/Content/DebugScreenButton" ).gameObject );

		MelriLor.Core.NetworkState.NetworkStateChanged += OnNetworkStateChanged;
	}

	public void OnDisableAdsPurchased()
	{
		MelriLor.Core.Log.Debug("Purchased!");
		
		// true plays the toggle transitions instead of snapping straight to the final state.
		RefreshButtonStates( true );
	}

	public void OnRestorePurchasesFinished()
	{
		RefreshButtonStates( true );
		// Runs after the refresh so the restored-purchases animation plays over the updated
		// buttons.
		GetComponent<Animator>().SetTrigger( "purchases_restored" );
	}

	public void OnButtonClick_ToggleSFXEnabled()
	{
		// The stored flag means disabled, so negating the current value flips it: a false flag
		// becomes true and sound effects turn off.
		bool state = !profile_manager.GetSFXDisabled();
		profile_manager.SetSFXDisabled( state );
		RefreshButtonStates(true);
	}

	public void OnButtonClick_ToggleMusicEnabled()
	{
		bool state = !profile_manager.GetMusicDisabled();
		profile_manager.SetMusicDisabled( state );
		RefreshButtonStates(true);
	}

	public void OnButtonClick_ToggleKiipEnabled()
	{
		bool state = !profile_manager.GetKiipDisabled();
		profile_manager.SetKiipDisabled( state );
		RefreshButtonStates( true );
	}

	public void OnButtonClick_RestorePurchases()
	{
		Store.Instance.RestorePurchases();
	}

	public void OnButtonClick_ContactUs()
	{
		string url = GameDefines.SupportURL;
		string query = string.Empty;
		// Each value is URL-escaped so spaces or symbols in device or locale names cannot break
		// the query string.
		query += "?os=" + WWW.EscapeURL( MelriLor.Core.Parameters.OS );
		query += "&osversion=" + WWW.EscapeURL( MelriLor.Core.Parameters.OsVersion );
		query += "&device=" + WWW.EscapeURL( MelriLor.Core.Parameters.DeviceName );
		query += "&locale=" + WWW.EscapeURL( MelriLor.Core.Parameters.Locale );
		query += "&appname=" + WWW.EscapeURL( MelriLor.Core.Parameters.AppShortName );
		query += "&bundleversion=" + WWW.EscapeURL( MelriLor.Core.Parameters.AppVersion );
		query += "&datetime=" + WWW.EscapeURL( System.DateTime.Now.ToString("dd-MM-yyyy HH:mm") );	//NOTE: M needs to be uppercase!
		
		// Adds the social-login state as true or false.
		if( ProfileManager.Instance.IsFacebookAuthenticated() )
			query += "&facebook_connected=true";
		else
			query += "&facebook_connected=false";
		
		// A user ID of 0 counts as no ID, so the parameter is left out.
		if( ProfileManager.Instance.GetUserID() != 0 )
			query += "&currentid=" + ProfileManager.Instance.GetUserID();
		
		Application.OpenURL( url + query );
	}

	public void OnButtonClick_MoreGames()
	{
		// Repeated presses while the view is open are ignored until OnMoreGamesClosed clears the
		// field.
		if( m_moreGames == null )
		{
			m_moreGames = new MelriLor.Core.WebView( "CrossClose" );
			m_moreGames.WebViewClosed += OnMoreGamesClosed;
			m_moreGames.Load( new System.Uri( GameDefines.MoreGamesLink ) );
			m_moreGames.Show();
		}
	}
	
	public void OnMoreGamesClosed()
	{
		if( m_moreGames != null )
		{
			// Disposed and cleared so the next press builds a fresh view.
			m_moreGames.Dispose();
			m_moreGames = null;
		}
	}

	public void OnButtonClick_GooglePlayGames()
	{
		// If the user is not signed in, a press only starts authentication, so a second press is
		// needed to open the achievements UI.
		if( !Social.localUser.authenticated )
			AchievementsManager.Instance.SocialAuthenticate();
		else
			Social.ShowAchievementsUI();
	}

	public void OnNetworkStateChanged( MelriLor.Core.NetworkState.Status status )
	{
		// Network-dependent buttons get full alpha and stay clickable online; offline they drop to
		// 0.5 alpha and are disabled.
		bool online = ( status == MelriLor.Core.NetworkState.Status.Online );

		Text more_games_text = transform.FindChild( "ScrollRect/Content/MoreGamesButton/Text" ).gameObject.GetComponent<Text>();
		Button more_games_button = transform.FindChild( "ScrollRect/Content/MoreGamesButton" ).gameObject.GetComponent<Button>();
		Color col = more_games_text.color;
		col.a = online ? 1.0f : 0.5f;
		more_games_text.color = col;
		more_games_button.enabled = online;

		Text restore_purchases_text = transform.FindChild( "ScrollRect/Content/RestorePurchasesButton/Text" ).gameObject.GetComponent<Text>();
		Button restore_purchases_button = transform.FindChild( "ScrollRect/Content/RestorePurchasesButton" ).gameObject.GetComponent<Button>();
		col = restore_purchases_text.color;
		col.a = online ? 1.0f : 0.5f;
		restore_purchases_text.color = col;
		restore_purchases_button.enabled = online;

		Text disable_adverts_text = transform.FindChild( "ScrollRect/Content/DisableAdvertsButton/Text" ).gameObject.GetComponent<Text>();
		Button disable_adverts_button = transform.FindChild( "ScrollRect/Content/DisableAdvertsButton" ).gameObject.GetComponent<Button>();
		col = disable_adverts_text.color;
		// Remove-ads needs both a connection and no earlier purchase, so it stays dimmed after
		// buying even when online.
		col.a = ( online && !profile_manager.GetAdvertsDisabled() ) ? 1.0f : 0.5f;
		disable_adverts_text.color = col;
		disable_adverts_button.enabled = ( online && !profile_manager.GetAdvertsDisabled() );
	}

	public void OnScreenEntry()
	{
		// false snaps the toggles to their state on entry instead of animating from whatever state
		// they were last left in.
		RefreshButtonStates( false );
	}

	private void RefreshButtonStates( bool transition )
	{
		Animator sfx = transform.FindChild( "ScrollRect/Content/SFXToggleButton" ).gameObject.GetComponent<Animator>();
		sfx.SetBool( "on", !profile_manager.GetSFXDisabled() );
		if( !transition )
			sfx.CrossFade( profile_manager.GetSFXDisabled() ? "ui_buttonToggle_off" : "ui_buttonToggle_on", 0.0f );

		Animator music = transform.FindChild( "ScrollRect/Content/MusicToggleButton" ).gameObject.GetComponent<Animator>();
		music.SetBool( "on", !profile_manager.GetMusicDisabled() );
		if( !transition )
			music.CrossFade( profile_manager.GetMusicDisabled() ? "ui_buttonToggle_off" : "ui_buttonToggle_on", 0.0f );

		//disable SFX and music buttons if necessary
		Text sfx_button_text = transform.FindChild( "ScrollRect/Content/SFXToggleButton/Text" ).gameObject.GetComponent<Text>();
		Text music_button_text = transform.FindChild( "ScrollRect/Content/MusicToggleButton/Text" ).gameObject.GetComponent<Text>();
		Color col = sfx_button_text.color;
		// Disabled sound or music dims the label text to 0.5 alpha.
		col.a = profile_manager.GetSFXDisabled() ? 0.5f : 1.0f;
		sfx_button_text.color = col;
		col = music_button_text.color;
		col.a = profile_manager.GetMusicDisabled() ? 0.5f : 1.0f;
		music_button_text.color = col;

		//disable remove ads button if necessary
		Button remove_ads_button = transform.FindChild( "ScrollRect/Content/DisableAdvertsButton" ).gameObject.GetComponent<Button>();
		UILocalise remove_ads_text = transform.FindChild( "ScrollRect/Content/DisableAdvertsButton/Text" ).gameObject.GetComponent<UILocalise>();
		if( profile_manager.GetAdvertsDisabled() )
		{
			remove_ads_button.enabled = false;
			remove_ads_text.SetKey( "ID_COMMON_ADS_REMOVED" );
			// OnLocalize is called right after SetKey so the new text shows immediately.
			remove_ads_text.OnLocalize();
		}
		else
		{
			remove_ads_button.enabled = true;
			remove_ads_text.SetKey( "ID_COMMON_REMOVE_ADS" );
			remove_ads_text.OnLocalize();
		}

		//disable kiip button if necessary
		GameObject kiip_toggle_button = transform.FindChild( "ScrollRect/Content/KiipToggleButton" ).gameObject;
		// The extra toggle is shown only after adverts are disabled; otherwise the whole button is
		// hidden.
		if( profile_manager.GetAdvertsDisabled() )
		{
			kiip_toggle_button.SetActive( true );
			UILocalise kiip_button_toggle_text = kiip_toggle_button.transform.FindChild( "Text" ).gameObject.GetComponent<UILocalise>();
			GameObject kiip_button_toggle_text_off = kiip_toggle_button.transform.FindChild( "TextOff" ).gameObject;
			GameObject kiip_button_toggle_text_on = kiip_toggle_button.transform.FindChild( "TextOn" ).gameObject;
			if( profile_manager.GetKiipDisabled() )
			{
				kiip_button_toggle_text.SetKey( "ID_SETTINGS_KIIP_DISABLED" );
				kiip_button_toggle_text.OnLocalize();
				kiip_button_toggle_text_off.SetActive( true );
				kiip_button_toggle_text_on.SetActive( false );
			}
			else
			{
				kiip_button_toggle_text.SetKey( "ID_SETTINGS_KIIP_ENABLED" );
				kiip_button_toggle_text.OnLocalize();
				kiip_button_toggle_text_off.SetActive( false );
				kiip_button_toggle_text_on.SetActive( true );
			}
		}
		else
		{
			kiip_toggle_button.SetActive( false );
		}

		// Must come last: it re-applies network dimming and can turn off the remove-ads button
		// that was just re-enabled while offline.
		OnNetworkStateChanged( MelriLor.Core.NetworkState.CurrentState );
	}
}
