/*
 * Restores a cached backend user from KeyValueStorage in Awake and hooks the FenbeLioManager's
 * ready, initialised and session-error events. Each time the manager becomes ready, it reloads
 * remote config and auto-logs in. OnAutoLoginCompleted handles completion for both auto-login and
 * Facebook sign-in, persisting the user's credentials and raising EventLoginStateChanged or
 * EventLoginFailed. Initialise wipes the profile when the stored version differs from
 * CurrentProfileVersion. Other methods get and set single settings, flushing storage on each set,
 * and gate banners, interstitials and Kiip on network state, ad flags and remote-config play-time
 * thresholds.
 */
using UnityEngine;
using P31;
using MelriLor;
using System;
using System.Collections.Generic;
using MelriLor.Analytics;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.FenbeLio.Services.Cloud;
using MelriLor.FenbeLio.Tasks;


public class ProfileManager : Singleton<ProfileManager>
{
	/// <summary>
	/// Listeners receive the new value of m_loggedIn; it is raised on a successful login and when a
	/// logged-in session is lost because the manager stopped being ready.
	/// </summary>
	public delegate void LoginStateChangedEvent(bool new_login_state);

	public event LoginStateChangedEvent EventLoginStateChanged;
	/// <summary>
	/// Raised on every unsuccessful login task, after AuthFailed has been updated.
	/// </summary>
	public event Action EventLoginFailed;

	private const string ProfileKeyID_Version = "Version";
	private const string ProfileKeyID_SFXDisabled = "SFXDisabled";
	private const string ProfileKeyID_MusicDisabled = "MusicDisabled";
	private const string ProfileKeyID_ZenmezaAvailable = "ZenmezaAvailable";
	private const string ProfileKeyID_AdvertsDisabled = "AdvertsDisabled";
	private const string ProfileKeyID_KiipDisabled = "KiipDisabled";
	private const string ProfileKeyID_NUFComplete = "NUFComplete";
	private const string ProfileKeyID_FenbeLioUserType = "FenbeLio.User.Type";
	private const string ProfileKeyID_FenbeLioUserToken = "FenbeLio.User.Token";
	private const string ProfileKeyID_FenbeLioUserAuthID = "FenbeLio.User.AuthID";
	private const string ProfileKeyID_FenbeLioUserID = "FenbeLio.User.ID";

	public const string ProfileKeyID_RateGameRated = "RateGameRated";
	public const string ProfileKeyID_LastRateGameTime = "LastRateGameTime";
	public const string ProfileKeyID_LastDisableAdsUpsellTime = "LastDisableAdsUpsellTime";
	public const string ProfileKeyID_LastPushNotificationUpsellTime = "LastPushNotificationUpsellTime";
	public const string ProfileKeyID_LastFacebookConnectUpsellTime = "LastFacebookConnectUpsellTime";

	// Version number - increment to trash old profiles
	private const int CurrentProfileVersion = 2;

	/// <summary>
	/// These are the keys ResetProfile removes from KeyValueStorage; a new profile key not added
	/// here survives a reset.
	/// </summary>
	private string[] ProfileKeys = {
		ProfileKeyID_Version,
		ProfileKeyID_SFXDisabled,
		ProfileKeyID_MusicDisabled,
		ProfileKeyID_ZenmezaAvailable,
		ProfileKeyID_AdvertsDisabled,
		ProfileKeyID_KiipDisabled,
		ProfileKeyID_NUFComplete,
		ProfileKeyID_FenbeLioUserType,
		ProfileKeyID_FenbeLioUserToken,
		ProfileKeyID_FenbeLioUserAuthID,
		ProfileKeyID_FenbeLioUserID,
		ProfileKeyID_RateGameRated,
		ProfileKeyID_LastRateGameTime,
		ProfileKeyID_LastDisableAdsUpsellTime,
		ProfileKeyID_LastPushNotificationUpsellTime,
		ProfileKeyID_LastFacebookConnectUpsellTime
	};

	private FenbeLioManager m_FenbeLioManager;
	private bool m_loggedIn;
	/// <summary>
	/// Restored from storage in Awake and replaced on a successful login or alias change, so it can
	/// be non-null while m_loggedIn is false.
	/// </summary>
	private User m_storedUser;
	/// <summary>
	/// The persisted backend ID, kept separately so GetUserID can fall back to it when the cached
	/// user's own ID is 0.
	/// </summary>
	private Int64 m_storedFenbelioUserID;

	/// <summary>
	/// float.MinValue means no interstitial has been approved this run; the field is not persisted,
	/// so the spacing starts over each launch.
	/// </summary>
	private float m_lastInterstitialTime = float.MinValue;

	void Awake() {

		// Restore the stored user
		if (KeyValueStorage.Contains(ProfileKeyID_FenbeLioUserType) && 
			KeyValueStorage.Contains(ProfileKeyID_FenbeLioUserToken) && 
			KeyValueStorage.Contains(ProfileKeyID_FenbeLioUserAuthID))
		{
			// A user is rebuilt only from a complete set of type, token and auth ID; if any is
			// missing, m_storedUser stays null and auto-login runs without a user.
			m_storedUser = new User((string)KeyValueStorage.GetValue(ProfileKeyID_FenbeLioUserType, string.Empty),
									(string)KeyValueStorage.GetValue(ProfileKeyID_FenbeLioUserAuthID, string.Empty),
									(string)KeyValueStorage.GetValue(ProfileKeyID_FenbeLioUserToken, string.Empty));
		}

		KeyValueStorage.TryGetValue<Int64>(ProfileKeyID_FenbeLioUserID, out m_storedFenbelioUserID);

		// This needs a FenbeLioManager in the scene, because FindObjectOfType returns null
		// otherwise and the subscriptions below throw.
		m_FenbeLioManager = FindObjectOfType<FenbeLioManager>();
		m_FenbeLioManager.ReadyStateChanged += OnReadyStateChanged;
		m_FenbeLioManager.Initialised += OnFenbeLioManagerInitialised;

		IRequestErrorHandler error_handler = m_FenbeLioManager;
		// Invalid and expired sessions share one handler that retries auto-login.
		error_handler.AddErrorHandler(Error.InvalidSession, OnInvalidSession);
		error_handler.AddErrorHandler(Error.ExpiredSession, OnInvalidSession);

		m_loggedIn = false;
		AuthFailed = false;

		bool kiip_value = false;

		// The Kiip flag is seeded from the adverts flag only when no Kiip value has been stored
		// yet, so an existing stored choice is kept.
		bool has_kiip_value = KeyValueStorage.TryGetValue<bool>(ProfileKeyID_KiipDisabled, out kiip_value);

		if (!has_kiip_value)
		{
			SetKiipDisabled(GetAdvertsDisabled());	// If leegit users refuse to pay to disable ads they probably don't like kiip either
		}
	}

	public void Initialise()
	{
		// Check that stored profile version is valid - if not, reset profile
		int stored_version = (int)KeyValueStorage.GetValue(ProfileKeyID_Version, 0);

		// A missing version reads as 0, so a fresh install (0 against 2) also goes through
		// ResetProfile, which writes version 2 so the next launch skips the reset.
		if (stored_version != CurrentProfileVersion)
		{
			Log.Debug("Version number mismatch, resetting profile");

			ResetProfile();
		}
	}

	void Update()
	{

	}

	private void OnReadyStateChanged(FenbeLioManager manager, bool ready) {
		// Remote config is reloaded before the auto-login starts.
		if (ready) {
			Singleton<RemoteConfigSettings>.Instance.Reload();
			DoAutoLogin();
		} else if (m_loggedIn) {
			m_loggedIn = false;
			if (EventLoginStateChanged != null) {
				EventLoginStateChanged.Invoke(m_loggedIn);
			}
		}
	}

	private void OnFenbeLioManagerInitialised(FenbeLioManager manager) {
		// The user service is obtained from the manager, so this subscription can only be made
		// once the manager is initialised.
		UserService user_service = m_FenbeLioManager.GetService<UserService>();
		user_service.LoginChanged += OnLoginChanged;
	}

	private void OnLoginChanged(User user) {
		Analytics analytics = Analytics.UserInfoEvent();
		// With a null user, the analytics event is still sent, just without user fields.
		if (user != null) {
			analytics.AddString("FenbeLio ID", user.FenbeLioID.ToString());
			UserAuthService auth_service = user.PrimaryAuthService;
			if (auth_service != null) {
				analytics.AddString("FenbeLio Auth ID", auth_service.ID);
				analytics.AddString("FenbeLio Auth Service", auth_service.Type);
			}
		}
		analytics.EndEvent();
	}

	private void OnInvalidSession(Request r) {
		// Retries are skipped while the manager is not ready; OnReadyStateChanged starts a fresh
		// auto-login once it becomes ready.
		if (m_FenbeLioManager.IsReady) {
			DoAutoLogin();
		}
	}

	//-----------------------------------------------------------------------------
	// Login
	public bool AuthFailed { get; private set; }

	public bool IsLoggedIn() {
		return m_loggedIn;
	}

	public bool IsFacebookAuthenticated() {
		// This reflects the cached user, which may come from an earlier session, not the live
		// login state.
		return (m_storedUser != null && m_storedUser.PrimaryAuthService.Type == "facebook");
	}

	public void SignInWithFacebook(Action<bool> onSignedIn = null) {
		ServerTaskMachine machine = UserLoginTaskMachineFactory.CreateSignInWith();

		// The service name travels in the machine's metadata, and completion goes through
		// OnFacebookSigninCompleted so the caller's callback runs after the shared login handling.
		machine.Begin(sm => { OnFacebookSigninCompleted(sm, onSignedIn); }, new Dictionary<string, object>() { { "service", "facebook" } }, true);
	}


	private void DoAutoLogin()
	{
		Log.Debug("DoAutoLogin");
		ServerTaskMachine machine = UserLoginTaskMachineFactory.CreateAutoLoginNoReAuth();
		// With a cached user, the machine receives it under "user"; otherwise it starts with no
		// metadata.
		if (m_storedUser == null) {
			machine.Begin(OnAutoLoginCompleted, null, true);
		} else {
			machine.Begin(OnAutoLoginCompleted, new Dictionary<string, object>() { { "user", m_storedUser } }, true);
		}
	}

	//-----------------------------------------------------------------------------
	// Profile handling

	public void ResetProfile()
	{
		// Reset player profile to default
		PlayerPrefs.DeleteAll();
		// The reset wipes PlayerPrefs entirely, then the listed KeyValueStorage keys, then resets
		// and saves each component. The version is written before the flush, so Initialise will
		// not reset again. In-memory fields such as m_storedUser and m_loggedIn are left
		// unchanged.
		PlayerPrefs.Save();

		Log.Debug("ResetProfile");

		foreach (string key in ProfileKeys)
		{
			if (KeyValueStorage.Contains(key)) KeyValueStorage.Remove(key);
		}

		Singleton<DictionaryManager>.Instance.Reset();
		Singleton<DictionaryManager>.Instance.Save();

		Singleton<OverallStatsTracker>.Instance.Reset();
		Singleton<OverallStatsTracker>.Instance.Save();

		Singleton<GameStatsRecorder>.Instance.Reset();
		Singleton<GameStatsRecorder>.Instance.Save();

		Singleton<WatchStatsTracker>.Instance.Reset();
		Singleton<WatchStatsTracker>.Instance.Save();

		Singleton<AchievementsManager>.Instance.Reset();
		Singleton<AchievementsManager>.Instance.Save();

		KeyValueStorage.SetValue(ProfileKeyID_Version, CurrentProfileVersion);
		KeyValueStorage.Flush();

		Singleton<LeaderboardManager>.Instance.InvalidateLeaderboard(GameDefines.ELeaderboard.Normal);
		Singleton<LeaderboardManager>.Instance.InvalidateLeaderboard(GameDefines.ELeaderboard.Watch);
	}

	/// <summary>
	/// Loads the same five components that SaveProfile and ResetProfile save.
	/// </summary>
	public void LoadProfile()
	{
		// Load components of profile
		Singleton<DictionaryManager>.Instance.Load();
		Singleton<OverallStatsTracker>.Instance.Load();
		Singleton<GameStatsRecorder>.Instance.Load();
		Singleton<WatchStatsTracker>.Instance.Load();
		Singleton<AchievementsManager>.Instance.Load();
	}

	public void SaveProfile()
	{
		Singleton<DictionaryManager>.Instance.Save();
		Singleton<OverallStatsTracker>.Instance.Save();
		Singleton<GameStatsRecorder>.Instance.Save();
		Singleton<WatchStatsTracker>.Instance.Save();
		Singleton<AchievementsManager>.Instance.Save();

		KeyValueStorage.Flush();
	}

	private void OnFacebookSigninCompleted(ServerTaskMachine machine, Action<bool> onCompleted) {
		// The shared handling runs first, so stored credentials, m_loggedIn and the login events
		// are updated before the caller hears the outcome; the callback gets true only for
		// Result.Success.
		OnAutoLoginCompleted(machine);
		if (onCompleted != null) {
			onCompleted(machine.TaskResult == ServerTaskMachine.Result.Success);
		}
	}

	private void OnAutoLoginCompleted(ServerTaskMachine machine) {
		Log.Debug("Login returned - " + machine.TaskResult);
		// AuthFailed is cleared on every completion and set again only in the failure branch
		// below.
		AuthFailed = false;
		if (machine.TaskResult == ServerTaskMachine.Result.Success) {
			User user;
			// A success without a "user" entry changes nothing and raises no event.
			if (machine.MachineMetaData.TryGetTypedValue("user", out user)) {
				m_loggedIn = true;
				KeyValueStorage.SetValue(ProfileKeyID_FenbeLioUserType, user.PrimaryAuthService.Type);
				KeyValueStorage.SetValue(ProfileKeyID_FenbeLioUserToken, user.PrimaryAuthService.Token);
				KeyValueStorage.SetValue(ProfileKeyID_FenbeLioUserAuthID, user.PrimaryAuthService.ID);
				KeyValueStorage.SetValue(ProfileKeyID_FenbeLioUserID, user.FenbeLioID);
				// The credentials are flushed at once so Awake can rebuild the user from them on
				// the next launch.
				KeyValueStorage.Flush();
				m_storedUser = user;
				m_storedFenbelioUserID = user.FenbeLioID;
				if (user.Alias == string.Empty) {
					// A user without an alias gets one built from the auth ID (auth ID "12345"
					// gives "Player12345"); the reply is handled by AliasChanged.
					string alias = "Player" + user.PrimaryAuthService.ID.ToString();
					CoreObjectManager.ServiceManager.GetService<UserService>().ChangeCurrentUserAlias(alias, AliasChanged);
				}

				if (EventLoginStateChanged != null) {
					EventLoginStateChanged(m_loggedIn);
				}
			}
		} else {
			m_loggedIn = false;
			// A missing request status or a rejected Facebook or Google token sets AuthFailed; any
			// other error leaves it false.
			if (machine.RelevantRequestStatus == null || machine.RelevantRequestStatus.FenbeLioError == Error.InvalidFacebookToken || machine.RelevantRequestStatus.FenbeLioError == Error.InvalidGoogleToken)
				AuthFailed = true;

			if (EventLoginFailed != null) {
				EventLoginFailed();
			}
		}
	}

	public bool GetNUFComplete()
	{
		return (bool)KeyValueStorage.GetValue(ProfileKeyID_NUFComplete, false);
	}

	public void SetNUFComplete()
	{
		KeyValueStorage.SetValue(ProfileKeyID_NUFComplete, true);
		KeyValueStorage.Flush();
	}

	public bool GetMusicDisabled()
	{
		return (bool)KeyValueStorage.GetValue(ProfileKeyID_MusicDisabled, 0);
	}

	public void SetMusicDisabled(bool disabled)
	{
		KeyValueStorage.SetValue(ProfileKeyID_MusicDisabled, disabled);
		// The stored flag is inverted because the audio controller takes an enabled flag.
		Singleton<AudioController>.Instance.SetMusicEnabled(!disabled);
		KeyValueStorage.Flush();
	}

	public bool GetSFXDisabled()
	{
		return (bool)KeyValueStorage.GetValue(ProfileKeyID_SFXDisabled, 0);
	}

	public void SetSFXDisabled(bool disabled)
	{
		KeyValueStorage.SetValue(ProfileKeyID_SFXDisabled, disabled);
		Singleton<AudioController>.Instance.SetSfxEnabled(!disabled);
		KeyValueStorage.Flush();
	}

	public bool GetZenmezaAvailable()
	{
		return (bool)KeyValueStorage.GetValue(ProfileKeyID_ZenmezaAvailable, 0);
	}

	public void SetZenmezaAvailable(bool available)
	{
		KeyValueStorage.SetValue(ProfileKeyID_ZenmezaAvailable, available);
		KeyValueStorage.Flush();
	}

	public bool GetAdvertsDisabled()
	{
		int adverts_disabled = (int)KeyValueStorage.GetValue(ProfileKeyID_AdvertsDisabled, 0);
		return (adverts_disabled == 1);
	}

	public void SetAdvertsDisabled(bool disabled)
	{
		// The ad manager is told before the flag is stored.
		MelriLor.Core.Singleton<AdManager>.Instance.DisableAds(disabled);
		KeyValueStorage.SetValue(ProfileKeyID_AdvertsDisabled, disabled);

		// Disabling ads also disables Kiip, while re-enabling ads leaves the Kiip flag unchanged.
		if (disabled)
		{
			SetKiipDisabled(disabled);
		}

		KeyValueStorage.Flush();
	}

	public bool GetKiipDisabled()
	{
		int kiip_disabled = (int)KeyValueStorage.GetValue(ProfileKeyID_KiipDisabled, 0);
		return (kiip_disabled == 1);
	}

	public void SetKiipDisabled(bool disabled)
	{
		KeyValueStorage.SetValue(ProfileKeyID_KiipDisabled, disabled);
		KeyValueStorage.Flush();
	}

	public bool ShouldShowBannerAdverts()
	{
		if (NetworkState.CurrentState != NetworkState.Status.Online)
		{
			return false;
		}

		if (GetAdvertsDisabled())
		{
			return false;
		}

		// A negative threshold from remote config turns banners off entirely.
		if (Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeBannerAdverts < 0)
		{
			return false;
		}

		// The comparison is strictly greater: with a threshold of 300, play time 300 shows no
		// banner and 301 does.
		return (Singleton<OverallStatsTracker>.Instance.StatPlayTime > Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeBannerAdverts);
	}

	public bool ShouldShowInterstitialAdvert()
	{
		// In debug builds, the UpsellManager override bypasses every check, including the spacing
		// below, and leaves m_lastInterstitialTime unchanged.
		if (Debug.isDebugBuild && Singleton<UpsellManager>.Instance.DebugAlwaysShowInterstitial)
		{
			return true;
		}

		if (NetworkState.CurrentState != NetworkState.Status.Online)
		{
			return false;
		}

		if (GetAdvertsDisabled())
		{
			return false;
		}

		if (!MelriLor.Core.Singleton<AdManager>.Instance.IsInterstitialAvailable())
		{
			return false;
		}

		if (Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeInterstitialAdverts < 0)
		{
			return false;
		}

		// Unlike the banner and Kiip checks, this test lets play time equal to the threshold pass.
		if (Singleton<OverallStatsTracker>.Instance.StatPlayTime < Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeInterstitialAdverts)
		{
			return false;
		}

		// Returning true records the current play time, so a call that returns true counts as
		// showing one. With a minimum gap of 120 and a last time of 500, play time 600 gives 100,
		// which is not over 120, so the result is false; at 621 it returns true and the last time
		// becomes 621.
		if ((m_lastInterstitialTime == float.MinValue) ||
			((Singleton<OverallStatsTracker>.Instance.StatPlayTime - m_lastInterstitialTime) > Singleton<RemoteConfigSettings>.Instance.MinPlayTimeBetweenInterstitialAdverts))
		{
			m_lastInterstitialTime = Singleton<OverallStatsTracker>.Instance.StatPlayTime;
			return true;
		}

		return false;
	}

	public bool ShouldShowKiip()
	{
		// Debug builds can force Kiip on through the UpsellManager flag, as with interstitials.
		if (Debug.isDebugBuild && Singleton<UpsellManager>.Instance.DebugAlwaysShowKiipPoptart)
		{
			return true;
		}

		if (NetworkState.CurrentState != NetworkState.Status.Online)
		{
			return false;
		}

		if (GetKiipDisabled())
		{
			return false;
		}

		if (Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeKiip < 0)
		{
			return false;
		}

		// This uses the same negative-threshold switch and strict comparison as banners.
		return (Singleton<OverallStatsTracker>.Instance.StatPlayTime > Singleton<RemoteConfigSettings>.Instance.PlayTimeBeforeKiip);
	}

	public Int64 GetUserID()
	{
		if (m_storedUser != null) {
			// A cached user with ID 0 falls back to the persisted ID when that is nonzero; with no
			// cached user, the result is 0 even if an ID was persisted.
			if (m_storedUser.FenbeLioID == 0 && m_storedFenbelioUserID != 0) {
				return m_storedFenbelioUserID;
			}

			return m_storedUser.FenbeLioID;
		}
		
		return 0L;
	}

	public string GetUserAlias()
	{
		if (m_storedUser != null) {
			return m_storedUser.Alias;
		}
		
		return string.Empty;
	}

	// Useful for marketing etc, for stuff such as "Tweet about your success!"
	public string GetUserName() {
		if (m_storedUser != null) {
			return m_storedUser.Name;
		}

		return string.Empty;
	}

	///
	/// SOCIAL
	///
	public void ChangeUserAlias(string new_alias) {
		// The cached user changes only when AliasChanged reports success.
		CoreObjectManager.ServiceManager.GetService<UserService>().ChangeCurrentUserAlias(new_alias, AliasChanged);
	}

	private void AliasChanged(bool success, User user, RequestStatus error)
    {
		// A failed alias change is ignored, and the cached user keeps its old alias.
		if (success) {
			m_storedUser = user;
		}
    }
}
