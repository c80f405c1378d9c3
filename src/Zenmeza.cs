/*
 * Runs a client for a rewards and achievements web service as one Unity component whose state sits
 * in static fields. Callers first run init with an app key. They then call static methods that
 * either start coroutines on the shared instance or pass the stored server URL, app key and
 * callback object to sequence singletons that do the web work. Most actions return early unless
 * setsdkEnabled(true) has been called, and showing a page also needs setsdkInitialized(true).
 * Results reach callers through SendMessage on the optional callback object, and most outcomes are
 * also written to the messageLog string.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography.X509Certificates;

public class Zenmeza : MonoBehaviour
{	
	/// <summary>
	/// Set by Awake to the most recently awoken component; the static methods dereference it
	/// directly, so a component must exist before any of them runs.
	/// </summary>
	public static Zenmeza instance;
	
	public string googleAPIKey = string.Empty;
	
	/// <summary>
	/// Holds the GameObject that GetInstance creates; it stays null when the component was placed
	/// in a scene instead.
	/// </summary>
	private static GameObject container = null;

	/// <summary>
	/// The GUI page references are assigned outside this class; the show, hide and image-loading
	/// methods call into them without null checks.
	/// </summary>
	public ZenmezaGui_BaseInGameHook zenmezaHook;
	public ZenmezaGui_BaseRewardsPage zenmezaRewardsPage;
	public ZenmezaGui_BaseAchievementsPage zenmezaAchievementsPage;
	public ZenmezaGui_BaseTermsPage zenmezaTermsPage;
	public ZenmezaGui_BaseAccountPage zenmezaAccountPage;

	/// <summary>
	/// Unity's bool conversion treats a destroyed component as false, so a destroyed instance also
	/// leads to a new GameObject. AddComponent runs Awake right away on the new component, which
	/// sets instance and creates the data manager before the assignment below.
	/// </summary>
	public static Zenmeza GetInstance()
	{
		if( !instance )
		{
			container = new GameObject();
			container.name = "ZenmezaWebChecker";
			instance = container.AddComponent( typeof( Zenmeza ) ) as Zenmeza;
		}
		return instance;
	}
	
	/// <summary>
	/// Returns the shared static data manager, which is null until some component's Awake has run.
	/// </summary>
	public ZenmezaDataManager getDataManager()
	{
		
		return dataMgr;
	}
	

	
    /// <summary>
    /// At 0, logging is off; above 0, steps are logged; above 1, each frame's download progress is
    /// also logged.
    /// </summary>
    private static int debugLevel = 0;
    
    /// <summary>
    /// Each Awake replaces this with a new manager, so a second component waking up discards the
    /// data held by the earlier one.
    /// </summary>
    private static ZenmezaDataManager dataMgr = null;
	/// <summary>
	/// Most callers append text to this, each line ending in a newline; updateMessageLog instead
	/// replaces the whole text.
	/// </summary>
	public static string messageLog = string.Empty;
	

	/// <summary>
	/// Round-robin position for Coroutine_PostUserAchievements: with 3 achievements, calls 0, 1, 2
	/// and 3 pick list entries 0, 1, 2 and 0.
	/// </summary>
	private static int achievementIndex = 0;
	private static ZenmezaDataManager.Achievement popupAchievement = null;
	/// <summary>
	/// Replaced as a whole by setUserRewards; the image loaders look up rewards by position in this
	/// list.
	/// </summary>
	private static List<ZenmezaDataManager.Reward> userRewards = new List<ZenmezaDataManager.Reward>();
	/// <summary>
	/// Its is_guest flag decides whether PostRegisterEmailOnly sends anything.
	/// </summary>
	public static ZenmezaDataManager.UserAccount userAccount = new ZenmezaDataManager.UserAccount();
	private static string emailStr = string.Empty;


    /// <summary>
    /// Optional receiver of outcome messages; while null, no notifications are sent.
    /// DontRequireReceiver means a missing handler method is ignored.
    /// </summary>
    private static GameObject callbackGameObj = null;

    /// <summary>
    /// Starts false, so the guarded methods do nothing but log until setsdkEnabled(true) is called.
    /// </summary>
    private static bool sdkEnabled = false;
    private static bool sdkInitialized = false;
    public static string appKey = null;
    public static string serverApiUrl = "https://api-v2.rewards-service.example/v2/";

	public static bool getSessionComplete = false;
	public static bool getSettingsComplete = false;
	public static bool postUserSessionGuestComplete = false;
	public static bool getLocationComplete = false;
	public static bool getUserAccountComplete = false;
	public static bool getCountryCodeComplete = false;
	public static bool getUserRewardComplete = false;
	public static bool getAppComplete = false;
	public static bool getUserAchievementsComplete = false;
	
	public static bool getLatLongAndCountryCodeFropIPAddress = false;

	/// <summary>
	/// Running byte count shared by both image loaders; it is set back to 0 only by
	/// Coroutine_LoadRewardImages.
	/// </summary>
	private static int totalBytesDownloaded = 0;
	private static int LocationServiceTimeout = 5;
	
	/// <summary>
	/// Set to true by the matching Show method and to false by the matching hide method.
	/// </summary>
	public static bool bAchievementsPage = false;
    public static bool bRewardsPage = false;
	
	
	void Awake()
	{
		if( debugLevel > 0 )
		{
			Debug.Log( "Zenmeza: Awake" );
		}
		
		instance = this;

        // A fresh manager here means any session data parsed before this Awake is gone.
        dataMgr = new ZenmezaDataManager();
	}
	
	void Start()
	{
		if( debugLevel > 0 )
		{
			Debug.Log( "Zenmeza: Start" );
		}
	}
	
	public void setsdkEnabled( bool inputValue )
	{
		sdkEnabled = inputValue;
	}
	
	public bool getSdkEnabled()
	{
		return sdkEnabled;
	}

	public void setsdkInitialized( bool inputValue )
	{
		sdkInitialized = inputValue;
	}
	
	
	public void updateMessageLog( string inputLog )
	{
		messageLog = inputLog;
	}
	
	
	public void setUserRewards( List<ZenmezaDataManager.Reward> inputUserRewards )
	{
		userRewards = inputUserRewards;
	}
	
	/// <summary>
	/// With no callback object, outcomes reach only messageLog and the data manager.
	/// </summary>
	public static void init( string appKeyInput )
	{
		init( appKeyInput, null );
	}
	
	public static void init( string appKeyInput, GameObject inputCallbackGameObj )
	{
       if( debugLevel > 0 )
        {
            Debug.Log( "WebChecker: init" );
        }
		
		// Both values are stored before the sequence starts, so later calls that read them get
		// this key and callback; calling init again replaces both.
		appKey = appKeyInput;
		callbackGameObj = inputCallbackGameObj;
	 
		// The init sequence starts whatever the state of sdkEnabled.
		Zenmeza_Sequences_InitSequence.GetInstance().startSequence( Zenmeza.serverApiUrl, appKeyInput, inputCallbackGameObj );
	}
	
	public static void Reset()
	{
        if( debugLevel > 0 )
        {
            Debug.Log( "Zenmeza: Reset" );
        }
        // Appended even when debugLevel is 0, unlike the Debug.Log above.
        messageLog += "Zenmeza: Reset \n";
		
		// resetSession passes the reset on to the data manager, so this requires both instance and
		// dataMgr to exist.
		instance.resetSession();
	}
	
	public void resetSession()
	{
		 if( debugLevel > 0 )
        {
            Debug.Log( "Zenmeza: resetSession" );
        }
        
        
        dataMgr.ResetSession();
	}
	

	
	
	void Update()
	{
	}
	
	void OnGUI()
	{
		
	}
	
	public static void PostUserSessionEmail( string inputEmailStr, string inputPasswordStr )
	{
		// Returns at once; the sdkEnabled check and the request happen inside the coroutine.
		instance.StartCoroutine( Coroutine_PostUserSessionEmail( inputEmailStr, inputPasswordStr ) );

	}
	
	private static IEnumerator Coroutine_PostUserSessionEmail( string inputEmailStr, string inputPasswordStr )
	{
        if( debugLevel > 0 )
        {
			Debug.Log( "Coroutine PostUserSessionEmail: start" );
		}

		if( sdkEnabled == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "Coroutine PostUserSessionEmail: sdk is disabled!" );
            }
			messageLog += "PostUserSessionEmail: sdk is disabled! \n";
			yield break;
		}
		
		string checkThisURL;
		
        checkThisURL = serverApiUrl + "user/session/email";
		
		// Only the app key is set on this request, unlike PostRegisterEmailOnly, which also sends
		// the stored session tokens.
		ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
		webAsync.appKey = appKey;		
		
		// The JSON body is built by concatenation, and MiniJSON.Json.Serialize quotes and escapes
		// each string, so an email of x"y becomes "x\"y" in the body.
		yield return instance.StartCoroutine( 
			webAsync.PostURL( checkThisURL, "{\"email\": " + MiniJSON.Json.Serialize( inputEmailStr ) + ", \"password\": " + MiniJSON.Json.Serialize( inputPasswordStr ) + "}" ) );
		
        
		// Success needs both a completed response and no error; a completed response with an error
		// takes the failure branch.
		if( webAsync.isResponseCompleted && !webAsync.isURLcompletedWithError )
		{
            if( debugLevel > 0 )
            {
                Debug.Log( "Coroutine PostUserSessionEmail: response: " + webAsync.resultStr );
            }
            
			// Waits one frame at a time until Awake has created the data manager.
			while( dataMgr == null )
			{
				yield return null;
			}
			
			// The manager parses the response and returns text that is added to the log.
			messageLog += dataMgr.parsePostUserSessionEmailResponse( webAsync.resultStr );
			
			if( callbackGameObj != null )
			{
				callbackGameObj.SendMessage( "onPostUserSessionEmailSuccess", "Coroutine PostUserSessionEmail: response: "+webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
			}
		}
		else
		{
            if( debugLevel > 0 )
            {
                Debug.Log( "Coroutine PostUserSessionEmail: response not completed: " );
            }
            if( callbackGameObj != null )
			{
				callbackGameObj.SendMessage( "onPostUserSessionEmailFailed", "Coroutine PostUserSessionEmail: response not completed:", SendMessageOptions.DontRequireReceiver );
			}
		}

        if( debugLevel > 0 )
        {
            Debug.Log( "Coroutine PostUserSessionEmail: finish" );
        }
	}
	
	
	public static void PostUserRewardEmailRedemption( int inputRedeemIndex, string inputEmailStr )
	{
		if( sdkEnabled == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "Coroutine PostUserRewardEmailRedemption: sdk is disabled!" );
            }
			messageLog += "PostUserRewardEmailRedemption: sdk is disabled! \n";
			return;
		}
		
		// The index and email go to the sequence unchanged, along with the stored key and
		// callback.
		Zenmeza_Sequences_RedemptionSequence.GetInstance().startSequence( Zenmeza.serverApiUrl, appKey, callbackGameObj, inputRedeemIndex, inputEmailStr );
	}
	
	
	public static void PostRegisterEmailOnly( string inputEmailStr )
	{
		if( sdkEnabled == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "Coroutine PostUserEmailOnly: sdk is disabled!" );
            }
			messageLog += "PostUserEmailOnly: sdk is disabled! \n";
			return;
		}
		
		// Stored before the guest check, so it is kept even when the user is already registered.
		emailStr = inputEmailStr;
		
		if( userAccount.is_guest )
		{
			// Set on the account before the coroutine starts, because the coroutine reads
			// userAccount.email to build the request body.
			userAccount.email = emailStr;
			instance.StartCoroutine( Coroutine_PostRegisterEmailOnly() );
		}
		else
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "User is already registered" );
            }
			messageLog += "User is already registered \n";
			return;
			
		}

	}
	
	
	
	
	private static IEnumerator Coroutine_PostRegisterEmailOnly()
	{
        if( debugLevel > 0 )
        {
			Debug.Log( "Coroutine PostRegisterEmailOnly: start" );
		}

		if( sdkEnabled == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "Coroutine PostRegisterEmailOnly: sdk is disabled!" );
            }
			messageLog += "PostRegisterEmailOnly: sdk is disabled! \n";
			yield break;
		}
		
		string checkThisURL;
		
        checkThisURL = serverApiUrl + "user/session/emailonly";
		
		ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
		// Reads dataMgr directly without the wait loop used by Coroutine_PostUserSessionEmail, so
		// the manager must already exist.
		webAsync.apiSessionToken = dataMgr.apiSessionToken;
		webAsync.userSessionToken = dataMgr.userSessionToken;
		webAsync.appKey = appKey;		

		if( debugLevel > 0 )
		{
            Debug.Log( "Coroutine PostRegisterEmailOnly: email: "+userAccount.email );
        }
        
		yield return instance.StartCoroutine( 
			webAsync.PostURL( checkThisURL, 
							"{\"email\": "+MiniJSON.Json.Serialize( userAccount.email )+"}" ) );
		
        
		if( webAsync.isResponseCompleted && !webAsync.isURLcompletedWithError )
		{
            if( debugLevel > 0 )
            {
                Debug.Log( "Coroutine PostRegisterEmailOnly: response: " + webAsync.resultStr );
            }
            
			// After a successful response the account counts as registered, so a second
			// PostRegisterEmailOnly only logs.
			userAccount.is_guest = false;
			
			if( callbackGameObj != null )
			{
				callbackGameObj.SendMessage( "onPostRegisterEmailOnlySuccess", "Coroutine PostRegisterEmailOnly: response: "+webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
			}
			
			// Runs the init sequence again with the stored URL, key and callback after
			// registration.
			Zenmeza_Sequences_InitSequence.instance.startSequence( Zenmeza.serverApiUrl, appKey, callbackGameObj );
		}
		else
		{
            if( debugLevel > 0 )
            {
                Debug.Log( "Coroutine PostRegisterEmailOnly: response not completed: " );
            }
            if( callbackGameObj != null )
			{
				callbackGameObj.SendMessage( "onPostRegisterEmailOnlyFailed", "Coroutine PostRegisterEmailOnly: response not completed:", SendMessageOptions.DontRequireReceiver );
			}
		}

        if( debugLevel > 0 )
        {
            Debug.Log( "Coroutine PostRegisterEmailOnly: finish" );
        }
	}
	
	
	
	public static void ShowRewardsPage()
	{
        if( debugLevel > 0 )
        {
            Debug.Log( "Zenmeza: ShowRewardsPage: " );
        }
		
		if( sdkEnabled == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "ShowRewardsPage: sdk is disabled!" );
            }
			messageLog += "ShowRewardsPage: sdk is disabled! \n";
			return;
		}
		
		// The page is shown only once both flags are true; otherwise the reason is logged and
		// nothing else happens.
		if( sdkInitialized == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "ShowRewardsPage: sdk is not yet initialized!" );
            }
			messageLog += "ShowRewardsPage: sdk is not yet initialized! \n";
			return;
		}

		if( callbackGameObj != null )
		{
			// The callback hears that the bar is expanding before the page is shown.
			callbackGameObj.SendMessage( "onZenmezaBarExpanded", 
			                            SendMessageOptions.DontRequireReceiver );	
		}
		
		instance.zenmezaRewardsPage.ShowRewardsPage();
        bRewardsPage = true;
	}

    /// <summary>
    /// Makes no flag checks, so it runs even when the SDK is disabled; it notifies, clears the
    /// flag, then hides the page.
    /// </summary>
    public static void hideRewardsPage()
    {
        if( debugLevel > 0 )
        {
            Debug.Log( "Zenmeza: hideRewardsPage: " );
        }
        if( callbackGameObj != null )
        {
            callbackGameObj.SendMessage( "onZenmezaBarClosed", 
			                            SendMessageOptions.DontRequireReceiver );	
        }
        bRewardsPage = false;
        instance.zenmezaRewardsPage.HideRewardsPage();
    }

    /// <summary>
    /// Only notifies the callback and clears the flag; it makes no call on zenmezaAchievementsPage.
    /// </summary>
    public static void hideAchievementsPage()
    {
        if( debugLevel > 0 )
        {
            Debug.Log( "Zenmeza: hideAchievementsPage: " );
        }
        if( callbackGameObj != null )
        {
            callbackGameObj.SendMessage( "onZenmezaBarClosed", 
			                            SendMessageOptions.DontRequireReceiver );	
        }
        bAchievementsPage = false;
    }
	
	public static void ShowAchievementsPage()
	{
        if( debugLevel > 0 )
        {
            Debug.Log( "Zenmeza: ShowAchievementsPage: " );
        }
		
		if( sdkEnabled == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "ShowAchievementsPage: sdk is disabled!" );
            }
			messageLog += "ShowAchievementsPage: sdk is disabled! \n";
			return;
		}
		
		if( sdkInitialized == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "ShowAchievementsPage: sdk is not yet initialized!" );
            }
			messageLog += "ShowAchievementsPage: sdk is not yet initialized! \n";
			return;
		}

		if( callbackGameObj != null )
		{
			callbackGameObj.SendMessage( "onZenmezaBarExpanded",
			                           SendMessageOptions.DontRequireReceiver );	
		}
		
    	// Asks the init sequence for the user's achievements before the page is shown.
    	Zenmeza_Sequences_InitSequence.GetUserAchievements();
		
		instance.zenmezaAchievementsPage.ShowAchievementsPage();
        bAchievementsPage = true;
	}

	public static void AchievementReached( string achievement )
	{
        if( debugLevel > 0 )
        {
            Debug.Log( "Zenmeza: AchievementReached: " + achievement );
        }

		// The id goes straight to the sequence, without the sdkEnabled check the other entry
		// points make.
		Zenmeza_Sequences_AchievementReachedSequence.GetInstance().startSequence( Zenmeza.serverApiUrl, appKey, callbackGameObj, achievement );
	}
	
	public static void PostUserAchievements()
	{
		instance.StartCoroutine( Coroutine_PostUserAchievements() );
	}
	
	/// <summary>
	/// Reports the next app achievement in turn as reached; if the SDK is disabled or not
	/// initialized, it sends onZenmezaFailed to the callback.
	/// </summary>
	private static IEnumerator Coroutine_PostUserAchievements()
	{
        if( debugLevel > 0 )
        {
			Debug.Log( "Coroutine PostUserAchievements: start" );
		}

		if( sdkEnabled == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "Coroutine PostUserAchievements: sdk is disabled!" );
            }
			messageLog += "PostUserAchievements: sdk is disabled! \n";
			if( callbackGameObj != null )
			{
				callbackGameObj.SendMessage( "onZenmezaFailed", SendMessageOptions.DontRequireReceiver );	
			}
				
			yield break;
		}
		
		if( sdkInitialized == false )
		{
            if( debugLevel > 0 )
            {
               Debug.Log( "Coroutine PostUserAchievements: sdk is not yet initialized!" );
            }
			messageLog += "PostUserAchievements: sdk is not yet initialized! \n";
			if( callbackGameObj != null )
			{
				callbackGameObj.SendMessage( "onZenmezaFailed", SendMessageOptions.DontRequireReceiver );	
			}
			
			yield break;
		}
		
		while( dataMgr == null )
		{
			yield return null;
		}
		
		List<ZenmezaDataManager.Achievement> appAchievements = dataMgr.getAppAchievements();
		
		// With an empty list, it logs a warning, waits one frame and ends without moving
		// achievementIndex.
		if( appAchievements.Count == 0 )
		{
			Debug.LogWarning( "Coroutine_PostUserAchievements: no achievements available!" );
			
			yield return null;
			
			yield break;
		}

        if( debugLevel > 0 )
        {
		    Debug.Log( "Achievements: " + appAchievements.Count );
		}
		
		// The modulo keeps the index in range even when the list size changes between calls: index
		// 7 with 3 achievements picks entry 1.
		ZenmezaDataManager.Achievement ach = appAchievements[achievementIndex % appAchievements.Count];
		
        if( debugLevel > 0 )
        {
		    Debug.Log( "Achievment["+ achievementIndex+"]:"+ ach.id );
		}
		AchievementReached( ach.id );
		// Advanced after the call, so the next run picks the following achievement.
		achievementIndex++;

	}
	
	
	/// <summary>
	/// Downloads the medium image of reward i into reward.tex. It does nothing when i is past the
	/// end of the list, when the URL is null or empty, or when a texture is already there.
	/// </summary>
	private static IEnumerator Coroutine_LoadRewardImage( int i )
	{
		if( i >= userRewards.Count )
		{
			Debug.LogWarning( "Coroutine_LoadRewardImage: load image["+i+"] out of range of userRewards.Count"+userRewards.Count );
		}
		else
		{
			ZenmezaDataManager.Reward reward = userRewards[i];
			
			if( reward != null && reward.image_url_medium != null && reward.image_url_medium.Length > 0 )
			{
                if( debugLevel > 0 )
                {
				    Debug.Log( "Coroutine_LoadRewardImage: load image["+i+"]: " + reward.image_url_medium );
				}
				
				if( reward.tex == null )
				{
					WWW www = new WWW( reward.image_url_medium );
					
					// Polls the download once per frame instead of yielding the WWW object itself.
					while( www.isDone == false )
					{
                        if( debugLevel > 1 )
                        {
						    Debug.Log( "Coroutine_LoadRewardImage: load image["+i+"]: "+ www.progress.ToString("F2") );
						}
						
						yield return null;
					}
					
                    if( debugLevel > 0 )
                    {
    					// Integer division by 1000, so 1999 bytes shows as 1 kb.
    					Debug.Log( "Coroutine_LoadRewardImage: load image["+i+"]: " + www.bytesDownloaded/1000 +" kb");
					}
					totalBytesDownloaded += www.bytesDownloaded;
					
					int totalKBytesDownloaded = totalBytesDownloaded/1000;
                    
                    if( debugLevel > 0 )
                    {
					    Debug.Log( "Coroutine_LoadRewardImage: totalKBytesDownloaded: " +totalKBytesDownloaded+" kb" );
					}
					
					try
					{
						// The 4x4 texture is only a target; LoadImageIntoTexture resizes it and
						// fills it with the decoded image.
						reward.tex = new Texture2D( 4, 4 );
						www.LoadImageIntoTexture( reward.tex );
						
						// Clearing tex on error lets a later call retry, since the download only
						// happens while tex is null.
						if( !string.IsNullOrEmpty( www.error ) ) //if unity somehow set www.texture to something invalid
						{
							messageLog += "LoadRewardImage: error for image: "+reward.image_url_medium + " \n";
							reward.tex = null;
						}
						else
						{
							// Only a successful load tells the rewards page to refresh the entry
							// at index i.
							instance.zenmezaRewardsPage.updateRewardData( i );
						}
					}
					catch( Exception e )
					{
						Debug.LogWarning( "Coroutine GetUserReward: load image exception: " + e.Message );
						reward.tex = null;
					}
					// Runs after both the success and the exception paths, so the download is
					// released either way.
					www.Dispose();
				}
				else
				{
                    if( debugLevel > 0 )
                    {
					    Debug.LogWarning( "Coroutine GetUserReward:load image["+i+"]: already loaded" );
					}
				}
			}
		}
	}	
	
	
	
	/// <summary>
	/// Works like Coroutine_LoadRewardImage, but uses image_url_small and texSmall. Its "already
	/// loaded" warning is logged whatever debugLevel is.
	/// </summary>
	private static IEnumerator Coroutine_LoadRewardImageSmall( int i )
	{
		if( i >= userRewards.Count )
		{
			Debug.LogWarning( "Coroutine_LoadRewardImageSmall: load image["+i+"] out of range of userRewards.Count"+userRewards.Count );
		}
		else
		{
			ZenmezaDataManager.Reward reward = userRewards[i];
			
			if( reward != null && reward.image_url_small != null && reward.image_url_small.Length > 0 )
			{
                if( debugLevel > 0 )
                {
				    Debug.Log( "Coroutine_LoadRewardImageSmall: load image["+i+"]: " + reward.image_url_small );
				}
				
				if( reward.texSmall == null )
				{
					WWW www = new WWW( reward.image_url_small );
					
					while( www.isDone == false )
					{
                        if( debugLevel > 1 )
                        {
						    Debug.Log( "Coroutine_LoadRewardImageSmall: load image["+i+"]: "+ www.progress.ToString("F2") );
						}
						yield return null;
					}
					
                    if( debugLevel > 0 )
                    {
    					Debug.Log( "Coroutine_LoadRewardImageSmall: load image["+i+"]: " + www.bytesDownloaded/1000 +" kb");
					}
					// Shares the counter with the medium-image loader, so the logged total covers
					// both sizes.
					totalBytesDownloaded += www.bytesDownloaded;
					
					int totalKBytesDownloaded = totalBytesDownloaded/1000;
                    
                    if( debugLevel > 0 )
                    {
					    Debug.Log( "Coroutine_LoadRewardImageSmall: totalKBytesDownloaded: " +totalKBytesDownloaded+" kb" );
					}
					
					try
					{
						reward.texSmall = new Texture2D( 4, 4 );
						www.LoadImageIntoTexture( reward.texSmall );
						
						if( !string.IsNullOrEmpty( www.error ) ) //if unity somehow set www.texture to something invalid
						{
							messageLog += "LoadRewardImageSmall: error for image: "+reward.image_url_small + " \n";
							reward.texSmall = null;
						}
						else
						{
							instance.zenmezaRewardsPage.updateRewardData( i );
						}

					}
					catch( Exception e )
					{
						Debug.LogWarning( "Coroutine LoadRewardImageSmall: load image exception: " + e.Message );
						reward.texSmall = null;					
					}
					www.Dispose();
				
					
				}
				else
				{
					Debug.LogWarning( "Coroutine LoadRewardImageSmall:load image["+i+"]: already loaded" );
				}
			}
		}
	}	
	
	public static void LoadRewardImages()
	{
		instance.StartCoroutine( Coroutine_LoadRewardImages() );
	}

    /// <summary>
    /// Only resets the shared byte counter and yields once; it starts no downloads.
    /// </summary>
    private static IEnumerator Coroutine_LoadRewardImages()
    {
		totalBytesDownloaded = 0;
		
		yield return (null);
	}

	/// <summary>
	/// Starts the medium-image download for one reward; the loader itself checks the index and any
	/// existing texture.
	/// </summary>
	public static void updateRewardData( int rewardIndex )
	{
		instance.StartCoroutine( Coroutine_LoadRewardImage( rewardIndex ) );

	}
	
	/// <summary>
	/// The small-image counterpart of updateRewardData, filling texSmall instead of tex.
	/// </summary>
	public static void updateRewardDataImageSmall( int rewardIndex )
	{
		instance.StartCoroutine( Coroutine_LoadRewardImageSmall( rewardIndex ) );

	}

    
    
	public static void mergePoints( string inputEmailStr )
	{
	    if( debugLevel > 0 )
	    {
	        Debug.Log( "Zenmeza: mergePoints" );
	    }
	    
		if( sdkEnabled == false )
		{
		    if( debugLevel > 0 )
		    {
		       Debug.Log( "mergePoints: sdk is disabled!" );
		    }
			messageLog += "mergePoints: sdk is disabled! \n";
			return;
		}
		
		// The email is passed through unchanged with the stored key and callback.
		Zenmeza_Sequences_MergePointsSequence.GetInstance().startSequence( serverApiUrl, appKey, callbackGameObj, inputEmailStr );
	}
	

    
    
	public static void updateUserAccount( ZenmezaDataManager.UserAccount inputUserAccount )
	{
	    if( debugLevel > 0 )
	    {
	        Debug.Log( "Zenmeza: updateUserAccount" );
	    }
	    
		if( sdkEnabled == false )
		{
		    if( debugLevel > 0 )
		    {
		       Debug.Log( "updateUserAccount: sdk is disabled!" );
		    }
			messageLog += "updateUserAccount: sdk is disabled! \n";
			return;
		}
		
		// The given account object goes to the sequence; the static userAccount is not changed
		// here.
		Zenmeza_Sequences_UpdateUserAccountSequence.GetInstance().startSequence( serverApiUrl, appKey, callbackGameObj, inputUserAccount );
	}
	


}
