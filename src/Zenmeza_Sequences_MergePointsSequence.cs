/*
 * Upgrades a guest player to an email-identified session, then reloads the account, using two
 * chained static coroutines. startSequence stores the API base URL, app key, callback object and
 * email in static fields. Only for a guest, it then starts the email-only session post. A
 * successful post clears the guest flag and starts an account fetch that refreshes the account
 * page and marks the fetch as complete on Zenmeza. Every stage reads the shared statics and the
 * data manager taken in Awake, and reports to the optional callback object through SendMessage
 * names that need no receiver.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;


////////////////////////////////////////////////////////////////////////////////
// Zenmeza_Sequences_MergePointsSequence:

/// Master Zenmeza sequences object in charge of all game commands
public class Zenmeza_Sequences_MergePointsSequence : MonoBehaviour
{

	// Static singleton property
	public static Zenmeza_Sequences_MergePointsSequence instance;
	/// <summary>
	/// Set only by GetInstance when it has to create the object; it stays null when the component
	/// was placed some other way.
	/// </summary>
	private static GameObject container;


	// Variables
	private static int debugLevel = 1;
	/// <summary>
	/// Accumulates parse results and SDK-disabled notes across runs; this class only appends to it,
	/// and GetUserAccount passes the whole text to Zenmeza.updateMessageLog.
	/// </summary>
	public static string messageLog = "";
	/// <summary>
	/// Taken from Zenmeza in Awake, so Zenmeza.instance must exist before this component wakes;
	/// while it is null, startSequence only logs a warning.
	/// </summary>
	private static ZenmezaDataManager dataMgr = null;
	/// <summary>
	/// Endpoint paths are appended by plain concatenation, so the base needs its own trailing
	/// slash: a base ending in "api/" gives "api/user/account".
	/// </summary>
	public static string serverApiUrl = "";
	public static string appKey = null;
	private static GameObject callbackGameObj = null;
	/// <summary>
	/// Sampled from Zenmeza on each startSequence; both coroutines stop at once when it is false.
	/// </summary>
	private static bool sdkEnabled = false;
	private static string emailStr = "";
	/// <summary>
	/// Replaced by the data manager's account in startSequence and again after a successful fetch.
	/// </summary>
	private static ZenmezaDataManager.UserAccount userAccount = new ZenmezaDataManager.UserAccount ();
	

	////////////////////////////////////////////////////////////////////////////////
	// Plugin Functions:

	// Function is called when the object loads
	void Awake()
	{
		if( debugLevel > 0 ) Debug.Log( "Zenmeza_Sequences_MergePointsSequence: Awake" );
		// Awake also runs inside AddComponent, so instance is already set when GetInstance assigns
		// it again.
		instance = this;
		dataMgr = Zenmeza.instance.getDataManager();
	}
	

	// Function called before Update
	void Start()
	{
		if( debugLevel > 0 ) Debug.Log( "Zenmeza_Sequences_MergePointsSequence: Start" );
	}


	// Unity Update function
	void Update()
	{
	}


	// Function for getting the singleton instance
	public static Zenmeza_Sequences_MergePointsSequence GetInstance()
	{
		// Unity's overloaded bool test treats a destroyed component as missing, so a destroyed
		// singleton is replaced by a new GameObject.
		if (!instance) 
		{
			container = new GameObject();
			container.name = "Zenmeza_Sequences_MergePointsSequence";                  
			instance = container.AddComponent(typeof(Zenmeza_Sequences_MergePointsSequence)) as Zenmeza_Sequences_MergePointsSequence;
		}
		return instance;
	}


	// Encode a value as a quoted JSON string
	private static string JsonString( object value )
	{
		// Null becomes an empty string and anything else its ToString text, so the result is a
		// quoted JSON string: 42 gives "42" with quotes and true gives "True".
		return Json.Serialize( value == null ? "" : value.ToString() );
	}




	////////////////////////////////////////////////////////////////////////////////
	// App Functions: Wrapper functions to begin Zenmeza sequences 

	public void startSequence( string inputApiURL, string appKeyInput, GameObject inputCallbackGameObj, string inputEmailStr )
	{
		serverApiUrl = inputApiURL;
		appKey = appKeyInput;
		callbackGameObj = inputCallbackGameObj;
		emailStr = inputEmailStr;
		// Read on every call, so a change to the SDK switch takes effect on the next run.
		sdkEnabled = Zenmeza.instance.getSdkEnabled();

		if( dataMgr != null ){
			userAccount = dataMgr.getUserAccount();
			// Only a guest is upgraded; for an account holder no request is sent, just a warning
			// and a page message.
			if( userAccount.is_guest == true )
			{
				// The post coroutine serializes userAccount.email, so it must be set before the
				// coroutine starts.
				userAccount.email = emailStr;	
				// The coroutines are static and need a MonoBehaviour to run on, so they are
				// started on the singleton.
				instance.StartCoroutine( Coroutine_PostUserSessionEmailOnly() );
			}
			else
			{
				Debug.LogWarning("Zenmeza_Sequences_MergePointsSequence: can't merge points if user isn't a guest!");
				Zenmeza.instance.zenmezaAccountPage.updateMessage( "We can't merge points if user isn't a guest!" );
			}
		} else {
			Debug.LogWarning("Zenmeza_Sequences_MergePointsSequence: startSequence: dataMgr is null!");
		}
	}


	////////////////////////////////////////////////////////////////////////////////
	// Sequence Functions: 

	static IEnumerator Coroutine_PostUserSessionEmailOnly() 
	{
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: start" );

		// Check to see if SDK is disabled
		if( sdkEnabled != true )
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: sdk is disabled!" );
			messageLog += "PostUserSessionEmailOnly: sdk is disabled! \n";
			yield break;
		}

		// Set the URL of the server request
		string checkThisURL = serverApiUrl + "user/session/emailonly";

		// Create WebAsync instance and set Headers:
		ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
		// The email-only post sends both session tokens and the app key; the later account fetch
		// sends only the user token.
		webAsync.apiSessionToken = dataMgr.apiSessionToken;
		webAsync.userSessionToken = dataMgr.userSessionToken;
		webAsync.appKey = appKey;

		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: email: " + userAccount.email );
		
		// Perform PostURL request and look for response:
		yield return instance.StartCoroutine( webAsync.PostURL( checkThisURL, "{\"email\": " + JsonString( userAccount.email ) + "}" ));
		// isResponseCompleted separates a finished request, refused or not, from one that never
		// finished; the refused branch only logs and updates the page, sending no callback.
		if( webAsync.isResponseCompleted == true )
		{
			if( webAsync.isURLcompletedWithError == true ){
				Debug.LogError( "Coroutine PostUserSessionEmailOnly: error response: " + webAsync.resultStr );
				if( Zenmeza.instance.zenmezaAccountPage != null ){
					Zenmeza.instance.zenmezaAccountPage.updateMessage( "Account merge error: PostUserSessionEmailOnly!" );
				}
			}
			else
			{
				if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: response: " + webAsync.resultStr );
				// Clears the guest flag locally before the fetch replaces the account with the
				// server's copy.
				userAccount.is_guest = false;

				if( callbackGameObj != null ){
					// The fetch that follows is started, not awaited, so this coroutine finishes
					// before the fetch does.
					callbackGameObj.SendMessage( "onPostUserSessionEmailOnlySuccess", "Coroutine PostUserSessionEmailOnly: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
				}
				// Now perform a GetUserAccount:
				instance.StartCoroutine( Coroutine_GetUserAccount() );
			}

		} else {
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: response not completed: " );
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onPostUserSessionEmailOnlyFailed", "Coroutine PostUserSessionEmailOnly: response not completed:", SendMessageOptions.DontRequireReceiver );
			}
		}

		// Done
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: finish" );


	}


	static IEnumerator Coroutine_GetUserAccount() 
	{
		if( debugLevel > 0 ) Debug.Log( "Coroutine GetUserAccount: start" );

		// Check to see if SDK is disabled
		if( sdkEnabled != true )
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine GetUserAccount: sdk is disabled!" );
			messageLog += "GetUserAccount: sdk is disabled! \n";
			yield break;
		}
		
		// Set the URL of the server request
		string checkThisURL = serverApiUrl + "user/account";
		
		// Create WebAsync instance and set Headers:
		while( dataMgr == null ){
			// Polls once per frame until both the data manager and a user session token exist; if
			// either never appears, the coroutine waits indefinitely.
			yield return null;
		}
		while( dataMgr.userSessionToken == null ){
			yield return null;
		}
		ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
		webAsync.userSessionToken = dataMgr.userSessionToken;
		webAsync.appKey = appKey;
		
		// Perform GetURL request and look for response:
		yield return instance.StartCoroutine( webAsync.GetURL( checkThisURL ));
		
		// A refused request falls into the failure branch together with one that never completed.
		if( webAsync.isResponseCompleted == true && webAsync.isURLcompletedWithError == false )
		{
			if( debugLevel > 0 ) Debug.Log ( "Coroutine GetUserAccount: response: " + webAsync.resultStr );
			// The parse result text goes into the log, then the account is read back from the data
			// manager for the page.
			messageLog += dataMgr.parseGetUserAccountResponse( webAsync.resultStr );

			userAccount = dataMgr.getUserAccount();
			// Log response and post back results:
			if( Zenmeza.instance.zenmezaAccountPage != null ){
				Zenmeza.instance.zenmezaAccountPage.setUserAccount( userAccount );
				Zenmeza.instance.zenmezaAccountPage.updateMessage( "Account merge success!" );
			}
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onGetUserAccountSuccess", "Coroutine GetUserAccount: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
			}
		}
		else
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine GetUserAccount: response not completed: " );
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onGetUserAccountFailed", "Coroutine GetUserAccount response not completed:", SendMessageOptions.DontRequireReceiver );
			}
		}
		
		// Done
		if( debugLevel > 0 ) Debug.Log( "Coroutine GetUserAccount: finish" );
		// Reached after both success and failure, but not when the SDK is disabled, because that
		// path leaves earlier.
		Zenmeza.getUserAccountComplete = true;
		Zenmeza.instance.updateMessageLog( messageLog );

	}
	

}
