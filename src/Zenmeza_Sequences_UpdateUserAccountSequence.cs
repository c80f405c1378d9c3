/*
 * Saves edited profile fields to the player's server account and then reloads it, first tying a
 * guest session to an email when needed. startSequence clears the account page's error flags,
 * stores its inputs in static fields and picks a path. A guest with an email goes through the
 * email-only post, then the PUT, then the GET. A non-guest goes straight to the PUT, then the GET.
 * A guest without an email gets only a page message. Each stage starts the next only on success,
 * while failures set account-page error flags from the server's error list and report through
 * optional SendMessage callbacks.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using MiniJSON;


////////////////////////////////////////////////////////////////////////////////
// Zenmeza_Sequences_UpdateUserAccountSequence:

/// Master Zenmeza sequences object in charge of all game commands
public class Zenmeza_Sequences_UpdateUserAccountSequence : MonoBehaviour
{
	// Static singleton property
	public static Zenmeza_Sequences_UpdateUserAccountSequence instance;
	/// <summary>
	/// Set only when GetInstance has to create the object itself.
	/// </summary>
	private static GameObject container;
	
	
	// Variables
	private static int debugLevel = 1;
	/// <summary>
	/// Only appended to here; GetUserAccount passes the accumulated text to
	/// Zenmeza.updateMessageLog.
	/// </summary>
	public static string messageLog = "";
	private static ZenmezaDataManager dataMgr = null;
	/// <summary>
	/// Set only through startSequence; paths are appended by concatenation, so the base needs a
	/// trailing slash.
	/// </summary>
	private static string serverApiUrl = "";
	private static string appKey = null;
	private static GameObject callbackGameObj = null;
	/// <summary>
	/// Sampled per run; every coroutine stops at once when it is false.
	/// </summary>
	private static bool sdkEnabled = false;
	/// <summary>
	/// Holds the caller's edited account until the final fetch replaces it with the data manager's
	/// copy.
	/// </summary>
	private static ZenmezaDataManager.UserAccount userAccount = new ZenmezaDataManager.UserAccount ();
	
	
	////////////////////////////////////////////////////////////////////////////////
	// Plugin Functions:
	
	// Function is called when the object loads
	void Awake()
	{
		if( debugLevel > 0 ) Debug.Log( "Zenmeza_Sequences_UpdateUserAccountSequence: Awake" );
		instance = this;
		// Zenmeza.instance must exist when this wakes, or the data manager cannot be taken.
		dataMgr = Zenmeza.instance.getDataManager();
	}
	
	
	// Function called before Update
	void Start()
	{
		if( debugLevel > 0 ) Debug.Log( "Zenmeza_Sequences_UpdateUserAccountSequence: Start" );
	}
	
	
	// Unity Update function
	void Update()
	{
	}
	
	
	// Function for getting the singleton instance
	public static Zenmeza_Sequences_UpdateUserAccountSequence GetInstance()
	{
		// Unity's overloaded bool test treats a destroyed component as missing, so a new
		// GameObject replaces it.
		if (!instance) 
		{
			container = new GameObject();
			container.name = "Zenmeza_Sequences_UpdateUserAccountSequence";                  
			instance = container.AddComponent(typeof(Zenmeza_Sequences_UpdateUserAccountSequence)) as Zenmeza_Sequences_UpdateUserAccountSequence;
		}
		return instance;
	}
	
	
	
	////////////////////////////////////////////////////////////////////////////////
	// App Functions: Wrapper functions to begin Zenmeza sequences 
	
	public void startSequence( string inputApiURL, string appKeyInput, GameObject inputCallbackGameObj, ZenmezaDataManager.UserAccount inputUserAccount )
	{
		serverApiUrl = inputApiURL;
		appKey = appKeyInput;
		callbackGameObj = inputCallbackGameObj;
		sdkEnabled = Zenmeza.instance.getSdkEnabled();

		// Reset invalid email error:
		ZenmezaGui_BaseAccountPage.invalid_email = false;
		// ParseReturnMessage and the post coroutine only ever set these flags to true, so they are
		// cleared here; otherwise an earlier run's error would still be showing.
		ZenmezaGui_BaseAccountPage.unknown_error = false;

		
		if( dataMgr != null ){
			userAccount = inputUserAccount;
			// The guest flag comes from the stored account, not from the caller's object, so the
			// caller cannot choose the path.
			userAccount.is_guest = dataMgr.getUserAccount().is_guest;
			if( userAccount.is_guest == true ){
				// Can't update user account if user is a guest - so need to first issue a PostUserSessionEmailOnly
				if( userAccount == null || userAccount.email == null || userAccount.email.Length == 0 ){
					// On this path no request and no callback are sent, and the error flags stay
					// cleared.
					Zenmeza.instance.zenmezaAccountPage.updateMessage( "Account update failure: invalid email !" );
				} else {
					instance.StartCoroutine( Coroutine_PostUserSessionEmailOnly() );
				}
			} else {
				// Otherwise, just do a PutUserAccount
				instance.StartCoroutine( Coroutine_PutUserAccount() );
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
		webAsync.apiSessionToken = dataMgr.apiSessionToken;
		webAsync.userSessionToken = dataMgr.userSessionToken;
		webAsync.appKey = appKey;
		// The post below runs on the merge-points sequence's singleton, which GetInstance creates
		// if absent; the later PUT and GET run on this class's own instance.
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: email: " + userAccount.email );
		
		// Perform PostURL request and look for response:
		yield return Zenmeza_Sequences_MergePointsSequence.GetInstance().StartCoroutine( webAsync.PostURL( checkThisURL, "{\"email\": " + JsonString( userAccount.email ) + "}" ));
		if( webAsync.isResponseCompleted == true )
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: response: " + webAsync.resultStr );

			// Refused by the server: the error list decides which page flag is set, a failure
			// callback is sent and the PUT is skipped.
			if( webAsync.isURLcompletedWithError == true ){
				// Check to see if this was an invalid email issue:
				ParseReturnMessage( webAsync.resultStr );
				
				if( callbackGameObj != null ){
					callbackGameObj.SendMessage( "onPostUserSessionEmailOnlyFailed", "Coroutine PostUserSessionEmailOnly: response not completed:", SendMessageOptions.DontRequireReceiver );
				}
				Zenmeza.instance.zenmezaAccountPage.updateMessage( "Account update failure: PostUserSessionEmailOnly !" );
			} else {
				// Only the local copy's flag changes here; the GET at the end brings in the
				// server's account.
				userAccount.is_guest = false;
				
				if( callbackGameObj != null ){
					callbackGameObj.SendMessage( "onPostUserSessionEmailOnlySuccess", "Coroutine PostUserSessionEmailOnly: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
				}
				
				// Now perform a PutUserAccount:
				instance.StartCoroutine( Coroutine_PutUserAccount() );
			}
		} else {
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: response not completed: " );
			// Parse the reason why the post failed here - probably just an invalid email
			ParseReturnMessage( webAsync.resultStr );
			// Set after the parse so the page shows an error even when the body holds no error
			// list.
			ZenmezaGui_BaseAccountPage.unknown_error = true;
			
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onPostUserSessionEmailOnlyFailed", "Coroutine PostUserSessionEmailOnly: response not completed:", SendMessageOptions.DontRequireReceiver );
			}
			Zenmeza.instance.zenmezaAccountPage.updateMessage( "Account update failure: PostUserSessionEmailOnly !" );

		}
		
		// Done
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: finish" );
	}


	// Parse response message and set errors
	static void ParseReturnMessage( string message ){
		// Text that does not deserialize to a JSON object fails the as-cast and yields null, so it
		// sets no flag.
		var jsonDict = Json.Deserialize( message ) as Dictionary<string, object>;
		if( jsonDict != null ){
			if( jsonDict.ContainsKey( "errors" ) ){
				// Each entry must be an object with string "field" and "message" values; the
				// explicit casts and indexers throw on any other shape or a missing key.
				List<System.Object> errorList = (List<System.Object>)jsonDict["errors"];
				for( int i=0; i< errorList.Count; i++){
					Dictionary<string, object> errorDict = (Dictionary<string, object>)errorList[i];
					string error_field = (string)errorDict["field"];
					string error_message = (string)errorDict["message"];

					// Only message "invalid" on field "email" sets invalid_email, and every other
					// pair sets unknown_error: a list with {email, invalid} and {city, blank} sets
					// both flags.
					if( error_message.CompareTo( "invalid" ) == 0 ){
						if( error_field.CompareTo( "email" ) == 0 ) {
							ZenmezaGui_BaseAccountPage.invalid_email = true;
						} else { // check for other possible errors
							ZenmezaGui_BaseAccountPage.unknown_error = true;
						}
					} else { // check for other possible errors
						ZenmezaGui_BaseAccountPage.unknown_error = true;
					}
				}
			}
		}

	}


	// Encode a value as a quoted JSON string
	private static string JsonString( object value )
	{
		// Null becomes an empty string and anything else its ToString text, always as a quoted
		// JSON string: 7 gives "7" with quotes.
		return Json.Serialize( value == null ? "" : value.ToString() );
	}

	
	
	static IEnumerator Coroutine_PutUserAccount() 
	{
		if( debugLevel > 0 ) Debug.Log( "Coroutine Coroutine_PutUserAccount: start" );
		
		// Check to see if SDK is disabled
		if( sdkEnabled != true )
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine Coroutine_PutUserAccount: sdk is disabled!" );
			messageLog += "Coroutine_PutUserAccount: sdk is disabled! \n";
			yield break;
		}
		
		// Set the URL of the server request
		string checkThisURL = serverApiUrl + "user/account";
		
		// Create WebAsync instance and set Headers:
		while( dataMgr == null ){
			yield return null;
		}
		// Polls once per frame until the data manager and a user session token exist; if either
		// never appears, the coroutine waits indefinitely.
		while( dataMgr.userSessionToken == null ){
			yield return null;
		}
		ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
		webAsync.userSessionToken = dataMgr.userSessionToken;
		// In the body built next, every field goes through JsonString and is sent as a quoted
		// string (a bool as "True" or "False", null as an empty string). The exception is zipcode,
		// which Json.Serialize keeps in its own JSON type.
		webAsync.appKey = appKey;

		// Formulate parameters to PUT up:
		string parameters = "{\"first_name\": " + JsonString( userAccount.first_name ) +
			",\"last_name\": " + JsonString( userAccount.last_name ) +
			",\"birthdate\": " + JsonString( userAccount.birthdate ) +
			",\"gender\": " + JsonString( userAccount.gender ) +
			",\"address\": " + JsonString( userAccount.address ) +
			",\"city\": " + JsonString( userAccount.city ) +
			",\"state\": " + JsonString( userAccount.state ) +
			",\"zipcode\": " + Json.Serialize( userAccount.zipcode ) +
			",\"accepted_tos\": " + JsonString( userAccount.accepted_tos ) +
			",\"zenmeza_optin\": " + JsonString( userAccount.zenmeza_optin ) +
			",\"partner_optin\": " + JsonString( userAccount.partner_optin ) +
			",\"confirmed_age\": " + JsonString( userAccount.confirmed_age ) +
			",\"home_zipcode\": " + JsonString( userAccount.home_zipcode ) +
			",\"email\": " + JsonString( userAccount.email ) +
			"}";
		
		// Perform PutURL request and look for response:
		yield return instance.StartCoroutine( webAsync.PutURL( checkThisURL, parameters ));
		
		// A refused PUT and an unfinished one share the failure branch; neither is parsed for
		// field errors, so the page flags stay as reset.
		if( webAsync.isResponseCompleted == true && webAsync.isURLcompletedWithError == false )
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine PutUserAccount: response: " + webAsync.resultStr );
			// Marks the local copy as no longer a guest ahead of the reload.
			userAccount.is_guest = false;
			
			if( callbackGameObj != null ){
				// After this callback the GET is started, not awaited, so this coroutine finishes
				// first.
				callbackGameObj.SendMessage( "onPutUserAccountSuccess", "Coroutine PutUserAccount: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
			}

			// Now perform a GetUserAccount:
			instance.StartCoroutine( Coroutine_GetUserAccount() );
			
		}
		else
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine PutUserAccount: response not completed: " );
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onPutUserAccountFailed", "Coroutine PutUserAccount: response not completed:", SendMessageOptions.DontRequireReceiver );
			}
			Zenmeza.instance.zenmezaAccountPage.updateMessage( "Account update failure: PutUserAccount !" );
		}
		
		// Done
		if( debugLevel > 0 ) Debug.Log( "Coroutine PutUserAccount: finish" );
		
		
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
			yield return null;
		}
		while( dataMgr.userSessionToken == null ){
			// Same per-frame wait as in the PUT; the GET sends only the user session token and the
			// app key.
			yield return null;
		}
		ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
		webAsync.userSessionToken = dataMgr.userSessionToken;
		webAsync.appKey = appKey;
		
		// Perform GetURL request and look for response:
		yield return instance.StartCoroutine( webAsync.GetURL( checkThisURL ));
		
		// A refused GET and an unfinished one both take the failure branch and the failure page
		// message.
		if( webAsync.isResponseCompleted == true && webAsync.isURLcompletedWithError == false )
		{
			if( debugLevel > 0 ) Debug.Log ( "Coroutine GetUserAccount: response: " + webAsync.resultStr );
			// The parse result text goes into the log, then the account is read back from the data
			// manager for the page.
			messageLog += dataMgr.parseGetUserAccountResponse( webAsync.resultStr );

			userAccount = dataMgr.getUserAccount();
			// Log response and post back results:
			if( Zenmeza.instance.zenmezaAccountPage != null ){
				// The page is refreshed only when Zenmeza has an account page; the callback below
				// does not depend on it.
				Zenmeza.instance.zenmezaAccountPage.setUserAccount( userAccount );
				Zenmeza.instance.zenmezaAccountPage.updateMessage( "Account update success!" );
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
			if( Zenmeza.instance.zenmezaAccountPage != null ){
				Zenmeza.instance.zenmezaAccountPage.updateMessage( "Account update failure!" );
			}
		}
		
		// Done
		if( debugLevel > 0 ) Debug.Log( "Coroutine GetUserAccount: finish" );
		// Reached after both success and failure, but not when the SDK is disabled, because that
		// path leaves earlier.
		Zenmeza.getUserAccountComplete = true;		
		// Passes the whole accumulated log, including text from earlier runs.
		Zenmeza.instance.updateMessageLog( messageLog );
	}
	
}
