/*
 * Holds tuning values for adverts, upsell prompts, word lists, scoring and points, each starting
 * at a compiled default and later overwritten from a string-to-string remote config resource named
 * "Settings". Initialise waits until a RemoteConfigService can be found, takes the resource it
 * already holds, and applies it. Reload throttles calls to RequestRemoteContent, which asks the
 * service for the latest config and re-applies the resource only when its version differs.
 * Applying goes through LoadFromResource, which reads every remote key through the TryGet helpers,
 * so a missing or unparsable key falls back to its constant default rather than keeping an earlier
 * value. Listeners on OnRemoteConfigReceived are notified after each successful request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 	This class acts as a wrapper for the remote config settings contained within a remote config service.
/// You are able to query the properties which will always be valid
/// Each property value will be the default first time it is used, and then uses the remote config resource as necessary
/// </summary>
public class RemoteConfigSettings : Singleton<RemoteConfigSettings>
{
    //	the name of the resource used to contain remote config values
    private const string c_remoteConfigResourceName = "Settings";

    //	the names of each of our properties within the resource
    private const string c_playTimeBeforeBannersKey = "BeforeShowBannersTime";
    /// <summary>
    /// These keys and the Facebook play-count key feed the banner, interstitial and Facebook fields
    /// in LoadFromResource; a key spelled differently on the server is simply absent there, so its
    /// field silently takes the default.
    /// </summary>
    private const string c_playTimeBeforeInterstitialsKey = "BeforeShowInterstitialsTime";
    private const string c_minTimeBetweenInterstitialsKey = "BetweenInterstitialMinTime";
    private const string c_playCountBeforeFacebookKey = "BeforeFacebookMinPlayCount";

    /// <summary>
    /// Values under these five keys are comma-separated strings that LoadFromResource splits into
    /// lists of strings; nothing here parses them as numbers, so the value lists stay strings for
    /// callers to interpret.
    /// </summary>
    private const string c_prohibitedWordsKey = "ProhibitedWords";
    private const string c_wordDifficultyOverrideListKey = "WordDifficultyOverrideList";
    private const string c_wordRarityOverrideListKey = "WordRarityOverrideList";    
    private const string c_wordDifficultyOverrideValueListKey = "WordDifficultyOverrideValueList";
    private const string c_wordRarityOverrideValueListKey = "WordRarityOverrideValueList";

    /// <summary>
    /// Upsell timings come in before/between pairs, each read as a float by
    /// TryGetFloatFromResource.
    /// </summary>
    private const string c_PlayTimeBeforeRateGameUpsellKey = "BeforeShowRateGameUpsellTime";
    private const string c_PlayTimeBetweenRateGameUpsellsKey = "BetweenRateGameUpsellsTime";
    private const string c_PlayTimeBeforeDisableAdsUpsellKey = "BeforeDisableAdsUpsellTime";
    private const string c_PlayTimeBetweenDisableAdsUpsellsKey = "BetweenDisableAdsUpsellsTime";
    private const string c_PlayTimeBeforePushNotificationUpsellKey = "BeforePushNotificationUpsellTime";
    private const string c_PlayTimeBetweenPushNotificationUpsellsKey = "BetweenPushNotificationUpsellsTime";
    private const string c_PlayTimeBeforeFacebookConnectUpsellKey = "BeforeFacebookConnectUpsellTime";
    private const string c_PlayTimeBetweenFacebookConnectUpsellsKey = "BetweenFacebookConnectUpsellsTime";

    //Scoring Balance
    private const string c_InitialTimeRemainingKey = "InitialTimeRemaining";
    /// <summary>
    /// The int scoring settings (decay bounds, MaxBonus, word bounds) go through int.TryParse, so a
    /// server value such as "40.0" fails to parse and the default is used instead.
    /// </summary>
    private const string c_TimerDecayBounds1Key = "TimerDecayBounds1";
    private const string c_TimerDecayBounds2Key = "TimerDecayBounds2";
    private const string c_TimeBonusForCorrectAnswerKey = "TimeBonusForCorrectAnswer";
    private const string c_TimeDecayScaleInitialKey = "TimeDecayScaleInitial";
    private const string c_TimeDecayIncreasePerWordEarlyKey = "TimeDecayIncreasePerWordEarly";
    private const string c_TimeDecayIncreasePerWordMidKey = "TimeDecayIncreasePerWordMid";
    private const string c_TimeDecayIncreasePerWordLateKey = "TimeDecayIncreasePerWordLate";
    private const string c_MaxBonusKey = "MaxBonus";
    private const string c_DifficultyWordBounds1Key = "DifficultyWordBounds1";
    private const string c_DifficultyWordBounds2Key = "DifficultyWordBounds2";
    private const string c_DifficultyWordBounds3Key = "DifficultyWordBounds3";
    private const string c_DifficultyWordBounds4Key = "DifficultyWordBounds4";
    private const string c_DifficultyPoolBoundsPercentage1Key = "DifficultyPoolBoundsPercentage1";
    private const string c_DifficultyPoolBoundsPercentage2Key = "DifficultyPoolBoundsPercentage2";
    private const string c_DifficultyPoolBoundsPercentage3Key = "DifficultyPoolBoundsPercentage3";
    private const string c_DifficultyPoolBoundsPercentage4Key = "DifficultyPoolBoundsPercentage4";
    private const string c_SpeedBonusTimeKey = "SpeedBonusTime";

    //PickPok Points
    private const string c_MelriLorPointsEnabledKey = "MelriLorPointsEnabled";
    /// <summary>
    /// The enabled flag is stored as an int and exposed as a bool that is true only for exactly 1.
    /// </summary>
    private const string c_NumGamesBetweenMelriLorPointsUpsellKey = "NumGamesBetweenMelriLorPointsUpsell";
    private const string c_NumGamesTillFirstMelriLorPointsUpsellKey = "NumGamesTillFirstMelriLorPointsUpsell";
    private const string c_MelriLorPointsPerWordKey = "MelriLorPointsPerWord";

    //	default property values
    //	default played for a specific period of time before receiving adverts
    private const float c_defaultPlayTimeBeforeBannerAdverts = 60.0f * 8.0f;
    /// <summary>
    /// Defaults are written as 60 times a count: this one is 720, the one below 360, and the banner
    /// default above is 480.
    /// </summary>
    private const float c_defaultPlayTimeBeforeInterstitialAdverts = 60.0f * 12.0f;
    private const float c_defaultMinPlayTimeBetweenInterstitialAdverts = 60.0f * 6.0f;

    /// <summary>
    /// 60 times 3 gives 180; this constant only initialises m_PlayTimeBeforeKiip.
    /// </summary>
    private const float c_defaultPlayTimeBeforeKiip = 60.0f * 3.0f;

    /// <summary>
    /// Read through TryGetIntFromResource, so a fractional remote value such as "2.5" falls back to
    /// this 2.
    /// </summary>
    private const int c_defaultPlayCountBeforeFacebookConnect = 2;

    /// <summary>
    /// For each upsell pair the "between" default is far larger than the "before" default, e.g. 360
    /// then 5400 for rating the game.
    /// </summary>
    private const float c_defaultPlayTimeBeforeRateGameUpsell = 60.0f * 6.0f;
    private const float c_defaultPlayTimeBetweenRateGameUpsells = 60.0f * 90.0f;

    private const float c_defaultPlayTimeBeforeDisableAdsUpsell = 60.0f * 14.0f;
    private const float c_defaultPlayTimeBetweenDisableAdsUpsells = 60.0f * 30.0f;

    private const float c_defaultPlayTimeBeforePushNotificationUpsell = 60.0f * 10.0f;
    private const float c_defaultPlayTimeBetweenPushNotificationUpsells = 60.0f * 60.0f;

    private const float c_defaultPlayTimeBeforeFacebookConnectUpsell = 60.0f * 12.0f;
    private const float c_defaultPlayTimeBetweenFacebookConnectUpsells = 60.0f * 55.0f;


    //Scoring Balance
    private const float c_defaultInitialTimeRemaining = 15.0f;
    /// <summary>
    /// The decay bounds 40 and 80 and the word bounds 10, 20, 30, 50 ascend here, but
    /// LoadFromResource reads each key on its own with no ordering check, so remote values can
    /// arrive out of order.
    /// </summary>
    private const int c_defaultTimerDecayBounds1 = 40;
    private const int c_defaultTimerDecayBounds2 = 80;
    private const float c_defaultTimeBonusForCorrectAnswer = 5.0f;
    private const float c_defaultTimeDecayScaleInitial = 1.0f;
    private const float c_defaultTimeDecayIncreasePerWordEarly = 0.025f;
    private const float c_defaultTimeDecayIncreasePerWordMid = 0.02f;
    private const float c_defaultTimeDecayIncreasePerWordLate = 0.015f;
    private const int c_defaultMaxBonus = 10;
    private const int c_defaultDifficultyWordBounds1 = 10;
    private const int c_defaultDifficultyWordBounds2 = 20;
    private const int c_defaultDifficultyWordBounds3 = 30;
    private const int c_defaultDifficultyWordBounds4 = 50;
    /// <summary>
    /// These are fractions (0.05 is five hundredths); the float parser uses invariant culture, so
    /// the remote string must use a dot, e.g. "0.05", while "0,05" fails and keeps this default.
    /// </summary>
    private const float c_defaultDifficultyPoolBoundsPercentage1 = 0.05f;
    private const float c_defaultDifficultyPoolBoundsPercentage2 = 0.1f;
    private const float c_defaultDifficultyPoolBoundsPercentage3 = 0.25f;
    private const float c_defaultDifficultyPoolBoundsPercentage4 = 0.5f;
    private const float c_defaultSpeedBonusTime = 1.45f;

    //PickPok Points
    private const int c_MelriLorPointsEnabled = 1;
    /// <summary>
    /// These same constants are also the fallbacks passed to TryGetIntFromResource in
    /// LoadFromResource.
    /// </summary>
    private const int c_NumGamesBetweenMelriLorPointsUpsell = 6;
    private const int c_NumGamesTillFirstMelriLorPointsUpsell = 2;
    private const int c_MelriLorPointsPerWord = 2;

    //	These are our actual setting fields which are fed by the resource
    [SerializeField]
    private float m_PlayTimeBeforeBannerAdverts= c_defaultPlayTimeBeforeBannerAdverts;
    /// <summary>
    /// These serialized fields start at the constants and may be edited in the inspector, but once
    /// a non-null resource loads, every remote-backed field is overwritten by the remote value or
    /// the constant, never by the inspector value.
    /// </summary>
    [SerializeField]
    private float m_PlayTimeBeforeInterstitialAdverts= c_defaultPlayTimeBeforeInterstitialAdverts;
    [SerializeField]
    private float m_MinPlayTimeBetweenInterstitialAdverts = c_defaultMinPlayTimeBetweenInterstitialAdverts;

    /// <summary>
    /// LoadFromResource never assigns this field and no key exists for it, so it only ever holds
    /// its default or serialized value.
    /// </summary>
    [SerializeField]
    private float m_PlayTimeBeforeKiip = c_defaultPlayTimeBeforeKiip;

    [SerializeField]
    private int m_PlayCountBeforeFacebookConnect = c_defaultPlayCountBeforeFacebookConnect;

    [SerializeField]
    private float m_PlayTimeBeforeRateGameUpsell = c_defaultPlayTimeBeforeRateGameUpsell;
    [SerializeField]
    private float m_PlayTimeBetweenRateGameUpsells = c_defaultPlayTimeBetweenRateGameUpsells;

    [SerializeField]
    private float m_PlayTimeBeforeDisableAdsUpsell = c_defaultPlayTimeBeforeDisableAdsUpsell;
    [SerializeField]
    private float m_PlayTimeBetweenDisableAdsUpsells = c_defaultPlayTimeBetweenDisableAdsUpsells;

    [SerializeField]
    private float m_PlayTimeBeforePushNotificationUpsell = c_defaultPlayTimeBeforePushNotificationUpsell;
    [SerializeField]
    private float m_PlayTimeBetweenPushNotificationUpsells = c_defaultPlayTimeBetweenPushNotificationUpsells;

    [SerializeField]
    private float m_PlayTimeBeforeFacebookConnectUpsell = c_defaultPlayTimeBeforeFacebookConnectUpsell;
    [SerializeField]
    private float m_PlayTimeBetweenFacebookConnectUpsells = c_defaultPlayTimeBetweenFacebookConnectUpsells;

    /// <summary>
    /// LoadFromResource replaces this list with a new instance on each load rather than clearing
    /// it, so a reference obtained earlier through ProhibitedWordList keeps the old contents.
    /// </summary>
    [SerializeField]
    private List<string> m_ProhibitedWordList = new List<string>();

    /// <summary>
    /// Each word list and its value list are split independently; nothing checks that the two have
    /// the same number of entries.
    /// </summary>
    [SerializeField]
    private List<string> m_WordDifficultyOverrideList = new List<string>();
    [SerializeField]
    private List<string> m_WordDifficultyOverrideValueList = new List<string>();

    [SerializeField]
    private List<string> m_WordRarityOverrideList = new List<string>();
    [SerializeField]
    private List<string> m_WordRarityOverrideValueList = new List<string>();

    //Scoring Balance
    [SerializeField]
    private float m_InitialTimeRemaining = c_defaultInitialTimeRemaining;
    [SerializeField]
    private int m_TimerDecayBounds1 = c_defaultTimerDecayBounds1;
    [SerializeField]
    private int m_TimerDecayBounds2 = c_defaultTimerDecayBounds2;
    [SerializeField]
    private float m_TimeBonusForCorrectAnswer = c_defaultTimeBonusForCorrectAnswer;
    [SerializeField]
    private float m_TimeDecayScaleInitial = c_defaultTimeDecayScaleInitial;
    [SerializeField]
    private float m_TimeDecayIncreasePerWordEarly = c_defaultTimeDecayIncreasePerWordEarly;
    [SerializeField]
    private float m_TimeDecayIncreasePerWordMid = c_defaultTimeDecayIncreasePerWordMid;
    [SerializeField]
    private float m_TimeDecayIncreasePerWordLate = c_defaultTimeDecayIncreasePerWordLate;
    [SerializeField]
    private int m_MaxBonus = c_defaultMaxBonus;
    [SerializeField]
    private int m_DifficultyWordBounds1 = c_defaultDifficultyWordBounds1;
    [SerializeField]
    private int m_DifficultyWordBounds2 = c_defaultDifficultyWordBounds2;
    [SerializeField]
    private int m_DifficultyWordBounds3 = c_defaultDifficultyWordBounds3;
    [SerializeField]
    private int m_DifficultyWordBounds4 = c_defaultDifficultyWordBounds4;
    [SerializeField]
    private float m_DifficultyPoolBoundsPercentage1 = c_defaultDifficultyPoolBoundsPercentage1;
    [SerializeField]
    private float m_DifficultyPoolBoundsPercentage2 = c_defaultDifficultyPoolBoundsPercentage2;
    [SerializeField]
    private float m_DifficultyPoolBoundsPercentage3 = c_defaultDifficultyPoolBoundsPercentage3;
    [SerializeField]
    private float m_DifficultyPoolBoundsPercentage4 = c_defaultDifficultyPoolBoundsPercentage4;
    [SerializeField]
    private float m_SpeedBonusTime = c_defaultSpeedBonusTime;

    //MelriLor Points
    [SerializeField]
    private int m_MelriLorPointsEnabled = c_MelriLorPointsEnabled;
    [SerializeField]
    private int m_NumGamesBetweenMelriLorPointsUpsell = c_NumGamesBetweenMelriLorPointsUpsell;
    [SerializeField]
    private int m_NumGamesTillFirstMelriLorPointsUpsell = c_NumGamesTillFirstMelriLorPointsUpsell;
    [SerializeField]
    private int m_MelriLorPointsPerWord = c_MelriLorPointsPerWord;

    /// <summary>
    /// Seconds compared against Time.realtimeSinceStartup in Reload; 600 allows at most one request
    /// to start per ten minutes.
    /// </summary>
    [SerializeField]
    private float m_minimumTimeBetweenRequests = 600.0f;

    /// <summary>
    /// Before any resource loads, these getters return the defaults or serialized values, so they
    /// are always readable.
    /// </summary>
    public float PlayTimeBeforeBannerAdverts { get { return m_PlayTimeBeforeBannerAdverts; } }
    public float PlayTimeBeforeInterstitialAdverts { get { return m_PlayTimeBeforeInterstitialAdverts; } }
    public float MinPlayTimeBetweenInterstitialAdverts { get { return m_MinPlayTimeBetweenInterstitialAdverts; } }
    public float PlayTimeBeforeKiip { get { return m_PlayTimeBeforeKiip; } }
    public float PlayTimeBeforeRateGameUpsell { get { return m_PlayTimeBeforeRateGameUpsell; } }
    public float PlayTimeBetweenRateGameUpsells { get { return m_PlayTimeBetweenRateGameUpsells; } }
    public float PlayTimeBeforeDisableAdsUpsell { get { return m_PlayTimeBeforeDisableAdsUpsell; } }
    public float PlayTimeBetweenDisableAdsUpsells { get { return m_PlayTimeBetweenDisableAdsUpsells; } }
    public float PlayTimeBeforePushNotificationUpsell { get { return m_PlayTimeBeforePushNotificationUpsell; } }
    public float PlayTimeBetweenPushNotificationUpsells { get { return m_PlayTimeBetweenPushNotificationUpsells; } }
    public float PlayTimeBeforeFacebookConnectUpsell { get { return m_PlayTimeBeforeFacebookConnectUpsell; } }
    public float PlayTimeBetweenFacebookConnectUpsells { get { return m_PlayTimeBetweenFacebookConnectUpsells; } }

    /// <summary>
    /// These hand out the live list instance, so a caller that edits it changes what other callers
    /// see until the next load swaps in a new list.
    /// </summary>
    public List<string> ProhibitedWordList { get { return m_ProhibitedWordList; } }
    public List<string> WordDifficultyOverrideList { get { return m_WordDifficultyOverrideList; } }
    public List<string> WordDifficultyOverrideValueList { get { return m_WordDifficultyOverrideValueList; } }
    public List<string> WordRarityOverrideList { get { return m_WordRarityOverrideList; } }
    public List<string> WordRarityOverrideValueList { get { return m_WordRarityOverrideValueList; } }

    public int PlayCountBeforeFacebookConnect { get { return m_PlayCountBeforeFacebookConnect; } }

    /// <summary>
    /// Static, so subscribers need no instance reference; raised only at the end of a successful
    /// RequestRemoteContent, never by Initialise or a failed request.
    /// </summary>
    public static event Action OnRemoteConfigReceived;

    /// <summary>
    /// Set only by RequestRemoteContent when it adopts a resource.
    /// </summary>
    public string CurrentRemoteConfigResourceVersion
    {
        get;
        private set;
    }

    /// <summary>
    /// Looked up lazily through CoreObjectManager.ServiceManager and kept once found, so later
    /// waits skip the lookup.
    /// </summary>
    private RemoteConfigService m_remoteConfigService;
    /// <summary>
    /// float.MinValue lets the first Reload pass the throttle: adding 600 to it still leaves a
    /// value far below any realtimeSinceStartup.
    /// </summary>
    private float m_lastRequestTime = float.MinValue;

    //	this is the main remote config resource, contains a dictionary of string/string key value pairs
    private RemoteConfigResource m_currentSettings;

    public float InitialTimeRemaining { get { return m_InitialTimeRemaining; } }
    public int TimerDecayBounds1 { get { return m_TimerDecayBounds1; } }
    public int TimerDecayBounds2 { get { return m_TimerDecayBounds2; } }
    public float TimeBonusForCorrectAnswer { get { return m_TimeBonusForCorrectAnswer; } }
    public float TimeDecayScaleInitial { get { return m_TimeDecayScaleInitial; } }
    public float TimeDecayIncreasePerWordEarly { get { return m_TimeDecayIncreasePerWordEarly; } }
    public float TimeDecayIncreasePerWordMid { get { return m_TimeDecayIncreasePerWordMid; } }
    public float TimeDecayIncreasePerWordLate { get { return m_TimeDecayIncreasePerWordLate; } }
    public int MaxBonus { get { return m_MaxBonus; } }
    public int DifficultyWordBounds1 { get { return m_DifficultyWordBounds1; } }
    public int DifficultyWordBounds2 { get { return m_DifficultyWordBounds2; } }
    public int DifficultyWordBounds3 { get { return m_DifficultyWordBounds3; } }
    public int DifficultyWordBounds4 { get { return m_DifficultyWordBounds4; } }
    public float DifficultyPoolBoundsPercentage1 { get { return m_DifficultyPoolBoundsPercentage1; } }
    public float DifficultyPoolBoundsPercentage2 { get { return m_DifficultyPoolBoundsPercentage2; } }
    public float DifficultyPoolBoundsPercentage3 { get { return m_DifficultyPoolBoundsPercentage3; } }
    public float DifficultyPoolBoundsPercentage4 { get { return m_DifficultyPoolBoundsPercentage4; } }
    public float SpeedBonusTime { get { return m_SpeedBonusTime; } }

    //MelriLor Points
    public bool MelriLorPointsEnabled { get { return m_MelriLorPointsEnabled == 1; } }
    public int NumGamesBetweenMelriLorPointsUpsell { get { return m_NumGamesBetweenMelriLorPointsUpsell; } }
    public int NumGamesTillFirstMelriLorPointsUpsell { get { return m_NumGamesTillFirstMelriLorPointsUpsell; } }
    public int MelriLorPointsPerWord { get { return m_MelriLorPointsPerWord; } }

    //	Wait to be able to grab the remote config resource
    //	this may happen straight away but if the service is not ready or not created, it will wait
    public IEnumerator Initialise()
    {
		// Each pass retries the service lookup, so Initialise can start before the service exists;
		// it must be iterated, e.g. through StartCoroutine, to make progress.
		do
        {
            //  assign the remote config service if necessary
            m_remoteConfigService = m_remoteConfigService ?? (CoreObjectManager.ServiceManager.GetService<RemoteConfigService>()) ;
            
			//	Wait until the remote config service is available (eg if this remote config settings is created before the service has started / is ready)
			if( m_remoteConfigService == null )
            {
                // In a Unity coroutine this pauses until a later frame before the lookup is
                // retried.
                yield return false;
            }
        }
        while (m_remoteConfigService == null);

        //	once we are here, it means we can grab the remote config resource
        RemoteConfigResource newResource = m_remoteConfigService.GetResource(c_remoteConfigResourceName);

        // Adopt the fetched resource when none is held yet, even if the fetch returned null, or
        // when a non-null one carries a different version; with the same version the held instance
        // is kept, and a null fetch never replaces a held resource.
        if(m_currentSettings == null || (newResource != null && newResource.Version != m_currentSettings.Version))
        {
            m_currentSettings = newResource;
        }

        // Runs even when the held resource was kept, re-applying its values; with no resource it
        // returns at once and the fields keep their current values.
        LoadFromResource();
    }

    public void Reload()
    {
        // Requests only when the server connection reports ready and the window has passed: with
        // the last start at 100 s and the 600 s minimum, the next is allowed after 700 s.
        if (CoreObjectManager.ServerConnection.IsReady && Time.realtimeSinceStartup > m_lastRequestTime + m_minimumTimeBetweenRequests)
        {
            // Stamped before the coroutine runs, so the window counts from when the request began
            // and a failed request still blocks retries until it elapses.
            m_lastRequestTime = Time.realtimeSinceStartup;
            // Reload returns at once; the outcome reaches others only through
            // OnRemoteConfigReceived.
            StartCoroutine(RequestRemoteContent());
        }
    }
    
    //	Request the latest config from the remote config service
    //	It is possible the resource data has not changed, so remember to check the version
    //	It is also possible that we remote resource has not changed / is not available, so use default values
    public IEnumerator RequestRemoteContent()
    {
        //	wait until the remote config service is available
        do
        {
            //  assign the remote config service if necessary
            m_remoteConfigService = m_remoteConfigService ?? (CoreObjectManager.ServiceManager.GetService<RemoteConfigService>());

            //	Wait until the remote config service is available (eg if this remote config settings is created before the service has started / is ready)
            if(m_remoteConfigService == null )
            {
                // Same wait as in Initialise, since Reload may start this before the service
                // exists.
                yield return false;
            }
        }
        while(m_remoteConfigService == null );

        //	Request the latest config and wait for the request to complete
        AsyncFenbeLioOperation<bool> op = m_remoteConfigService.RequestLatestConfig(false, null);

        // The nested coroutine suspends this one until op.Wait finishes, so IsSuccessful is read
        // only once the request has completed.
        yield return StartCoroutine(op.Wait());

        // On failure nothing changes and no event fires; the previously loaded values stay in
        // place.
        if (op.IsSuccessful)
        {
            RemoteConfigResource newResource = m_remoteConfigService.GetResource(c_remoteConfigResourceName);

            // A null resource after a successful request leaves the current settings and fields
            // untouched.
            if (newResource != null)
            {
                // Compares against CurrentRemoteConfigResourceVersion, not
                // m_currentSettings.Version; since Initialise adopts a resource without recording
                // its version, the first successful request here reloads it unless its Version
                // equals that unset value.
                if (m_currentSettings == null || (newResource.Version != CurrentRemoteConfigResourceVersion))
                {
                    m_currentSettings = newResource;
                    CurrentRemoteConfigResourceVersion = m_currentSettings.Version;
                    // Loading happens only on a version change, so an unchanged version leaves
                    // every field as it was.
                    LoadFromResource();
                }
            }

            // Raised even when the resource was null or unchanged, so listeners cannot tell from
            // the event alone whether any value moved.
            OnRemoteConfigReceived();
        }
    }

    //	load data from the remote config resource
    private void LoadFromResource()
    {
        //	if the remote config settings are null then don't even bother
        if(m_currentSettings == null) 
        {
            // Returning early leaves the fields at their previous values, which are the defaults
            // on a first run; it also guards the helpers below, which dereference
            // m_currentSettings without their own check.
            return;
        }

        // Each assignment takes the parsed remote value or the constant default, so removing a key
        // from the server reverts that setting to its default on the next load instead of keeping
        // the last remote value.
        m_PlayTimeBeforeBannerAdverts = TryGetFloatFromResource(c_playTimeBeforeBannersKey, c_defaultPlayTimeBeforeBannerAdverts);
        m_PlayTimeBeforeInterstitialAdverts = TryGetFloatFromResource(c_playTimeBeforeInterstitialsKey, c_defaultPlayTimeBeforeInterstitialAdverts);
        m_MinPlayTimeBetweenInterstitialAdverts = TryGetFloatFromResource(c_minTimeBetweenInterstitialsKey, c_defaultMinPlayTimeBetweenInterstitialAdverts);
        m_PlayCountBeforeFacebookConnect = TryGetIntFromResource(c_playCountBeforeFacebookKey, c_defaultPlayCountBeforeFacebookConnect);

        m_PlayTimeBeforeRateGameUpsell = TryGetFloatFromResource(c_PlayTimeBeforeRateGameUpsellKey, c_defaultPlayTimeBeforeRateGameUpsell);
        m_PlayTimeBetweenRateGameUpsells = TryGetFloatFromResource(c_PlayTimeBetweenRateGameUpsellsKey, c_defaultPlayTimeBetweenRateGameUpsells);

        m_PlayTimeBeforeDisableAdsUpsell = TryGetFloatFromResource(c_PlayTimeBeforeDisableAdsUpsellKey, c_defaultPlayTimeBeforeDisableAdsUpsell);
        m_PlayTimeBetweenDisableAdsUpsells = TryGetFloatFromResource(c_PlayTimeBetweenDisableAdsUpsellsKey, c_defaultPlayTimeBetweenDisableAdsUpsells);

        m_PlayTimeBeforePushNotificationUpsell = TryGetFloatFromResource(c_PlayTimeBeforePushNotificationUpsellKey, c_defaultPlayTimeBeforePushNotificationUpsell);
        m_PlayTimeBetweenPushNotificationUpsells = TryGetFloatFromResource(c_PlayTimeBetweenPushNotificationUpsellsKey, c_defaultPlayTimeBetweenPushNotificationUpsells);

        m_PlayTimeBeforeFacebookConnectUpsell = TryGetFloatFromResource(c_PlayTimeBeforeFacebookConnectUpsellKey, c_defaultPlayTimeBeforeFacebookConnectUpsell);
        m_PlayTimeBetweenFacebookConnectUpsells = TryGetFloatFromResource(c_PlayTimeBetweenFacebookConnectUpsellsKey, c_defaultPlayTimeBetweenFacebookConnectUpsells);

        m_InitialTimeRemaining = TryGetFloatFromResource(c_InitialTimeRemainingKey, c_defaultInitialTimeRemaining);
        m_TimerDecayBounds1 = TryGetIntFromResource(c_TimerDecayBounds1Key, c_defaultTimerDecayBounds1);
        m_TimerDecayBounds2 = TryGetIntFromResource(c_TimerDecayBounds2Key, c_defaultTimerDecayBounds2);
        m_TimeBonusForCorrectAnswer = TryGetFloatFromResource(c_TimeBonusForCorrectAnswerKey, c_defaultTimeBonusForCorrectAnswer);
        m_TimeDecayScaleInitial = TryGetFloatFromResource(c_TimeDecayScaleInitialKey, c_defaultTimeDecayScaleInitial);
        m_TimeDecayIncreasePerWordEarly = TryGetFloatFromResource(c_TimeDecayIncreasePerWordEarlyKey, c_defaultTimeDecayIncreasePerWordEarly);
        m_TimeDecayIncreasePerWordMid = TryGetFloatFromResource(c_TimeDecayIncreasePerWordMidKey, c_defaultTimeDecayIncreasePerWordMid);
        m_TimeDecayIncreasePerWordLate = TryGetFloatFromResource(c_TimeDecayIncreasePerWordLateKey, c_defaultTimeDecayIncreasePerWordLate);
        m_MaxBonus = TryGetIntFromResource(c_MaxBonusKey, c_defaultMaxBonus);
        m_DifficultyWordBounds1 = TryGetIntFromResource(c_DifficultyWordBounds1Key, c_defaultDifficultyWordBounds1);
        m_DifficultyWordBounds2 = TryGetIntFromResource(c_DifficultyWordBounds2Key, c_defaultDifficultyWordBounds2);
        m_DifficultyWordBounds3 = TryGetIntFromResource(c_DifficultyWordBounds3Key, c_defaultDifficultyWordBounds3);
        m_DifficultyWordBounds4 = TryGetIntFromResource(c_DifficultyWordBounds4Key, c_defaultDifficultyWordBounds4);
        m_DifficultyPoolBoundsPercentage1 = TryGetFloatFromResource(c_DifficultyPoolBoundsPercentage1Key, c_defaultDifficultyPoolBoundsPercentage1);
        m_DifficultyPoolBoundsPercentage2 = TryGetFloatFromResource(c_DifficultyPoolBoundsPercentage2Key, c_defaultDifficultyPoolBoundsPercentage2);
        m_DifficultyPoolBoundsPercentage3 = TryGetFloatFromResource(c_DifficultyPoolBoundsPercentage3Key, c_defaultDifficultyPoolBoundsPercentage3);
        m_DifficultyPoolBoundsPercentage4 = TryGetFloatFromResource(c_DifficultyPoolBoundsPercentage4Key, c_defaultDifficultyPoolBoundsPercentage4);
        m_SpeedBonusTime = TryGetFloatFromResource(c_SpeedBonusTimeKey, c_defaultSpeedBonusTime);

        // A remote "0" disables points and "1" enables them; "true" fails int parsing and falls
        // back to 1, so it leaves them enabled.
        m_MelriLorPointsEnabled = TryGetIntFromResource(c_MelriLorPointsEnabledKey, c_MelriLorPointsEnabled);
        m_NumGamesBetweenMelriLorPointsUpsell = TryGetIntFromResource(c_NumGamesBetweenMelriLorPointsUpsellKey, c_NumGamesBetweenMelriLorPointsUpsell);
        m_NumGamesTillFirstMelriLorPointsUpsell = TryGetIntFromResource(c_NumGamesTillFirstMelriLorPointsUpsellKey, c_NumGamesTillFirstMelriLorPointsUpsell);
        m_MelriLorPointsPerWord = TryGetIntFromResource(c_MelriLorPointsPerWordKey, c_MelriLorPointsPerWord);
        
        string listValue;

        // Split on commas with no trimming and no removal of empties: "cat, dog,,emu" yields
        // "cat", " dog", "" and "emu"; an empty value yields one empty entry, while a missing key
        // yields an empty list.
        if (m_currentSettings.ResourceData.TryGetValue(c_prohibitedWordsKey, out listValue))
        {
            m_ProhibitedWordList = new List<string>(listValue.Split(','));
        }
        else
        {
            m_ProhibitedWordList = new List<string>();
        }

        // The four override lists follow the same rule, each rebuilt from its own key regardless
        // of the others.
        if (m_currentSettings.ResourceData.TryGetValue(c_wordDifficultyOverrideListKey, out listValue))
        {
            m_WordDifficultyOverrideList = new List<string>(listValue.Split(','));
        }
        else
        {
            m_WordDifficultyOverrideList = new List<string>();
        }

        if (m_currentSettings.ResourceData.TryGetValue(c_wordDifficultyOverrideValueListKey, out listValue))
        {
            m_WordDifficultyOverrideValueList = new List<string>(listValue.Split(','));
        }
        else
        {
            m_WordDifficultyOverrideValueList = new List<string>();
        }

        if (m_currentSettings.ResourceData.TryGetValue(c_wordRarityOverrideListKey, out listValue))
        {
            m_WordRarityOverrideList = new List<string>(listValue.Split(','));
        }
        else
        {
            m_WordRarityOverrideList = new List<string>();
        }

        if (m_currentSettings.ResourceData.TryGetValue(c_wordRarityOverrideValueListKey, out listValue))
        {
            m_WordRarityOverrideValueList = new List<string>(listValue.Split(','));
        }
        else
        {
            m_WordRarityOverrideValueList = new List<string>();
        }

    }

    //	attempt to get the float value from the given key
    private float TryGetFloatFromResource(string key, float defaultValue)
    {
        // Uses NumberStyles.Float with invariant culture: a dot decimal point, a sign, an exponent
        // and surrounding whitespace are accepted, so "4.8e2" gives 480 while "480,0" or "8 min"
        // fail and return defaultValue.
        string stringValue;
        float floatValue;

        //	try to get the string from the dictionary, and if it succeeds, try to parse it as a float
        if( m_currentSettings.ResourceData.TryGetValue(key, out stringValue) && float.TryParse(stringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatValue) )
        {
            return floatValue;
        }
        else
        {
            // A missing key and an unparsable value both end here and nothing is logged, so the
            // two cases look the same to callers.
            return defaultValue;
        }
    }

    //	attempt to get the int value from the given key
    private int TryGetIntFromResource( string key, int defaultValue)
    {
        // int.TryParse without a culture argument uses the current culture and integer style: "12"
        // parses, while "12.0", "1e2" or a value outside the int range fails and returns
        // defaultValue.
        string stringValue;
        int intValue;

        if (m_currentSettings.ResourceData.TryGetValue(key, out stringValue) && int.TryParse(stringValue, out intValue))
        {
            return intValue;
        }
        else
        {
            // As with floats, a missing key and a bad value are indistinguishable to the caller.
            return defaultValue;
        }
    }
}
