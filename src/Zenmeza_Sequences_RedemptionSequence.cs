using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;


////////////////////////////////////////////////////////////////////////////////
// Zenmeza_Sequences_RedemptionSequence:

/// Master Zenmeza sequences object in charge of all game commands
public class Zenmeza_Sequences_RedemptionSequence : MonoBehaviour
{

	// Static singleton property
	public static Zenmeza_Sequences_RedemptionSequence instance;
	private static GameObject container;


	// Variables
	private static int debugLevel = 1;
	public static string messageLog = "";
	private static ZenmezaDataManager dataMgr = null;
	public static string serverApiUrl = "";
	public static string appKey = null;
	private static GameObject callbackGameObj = null;
	private static bool sdkEnabled = false;
	private static string emailStr = "";
	private static int redeemRewardIndex = 0;
	private static ZenmezaDataManager.UserAccount userAccount = new ZenmezaDataManager.UserAccount ();
	private static List<ZenmezaDataManager.Reward> userRewards = new List<ZenmezaDataManager.Reward>();


	////////////////////////////////////////////////////////////////////////////////
	// Plugin Functions:

	// Function is called when the object loads
	void Awake()
	{
		if( debugLevel > 0 ) Debug.Log( "Zenmeza_Sequences_RedemptionSequence: Awake" );
		instance = this;
		dataMgr = Zenmeza.instance.getDataManager();
	}
	
	
	// Function called before Update
	void Start()
	{
		if( debugLevel > 0 ) Debug.Log( "Zenmeza_Sequences_RedemptionSequence: Start" );
	}
	
	
	// Unity Update function
	void Update()
	{
	}
	
	
	// Function for getting the singleton instance
	public static Zenmeza_Sequences_RedemptionSequence GetInstance()
	{
		if (!instance) 
		{
			container = new GameObject();
			container.name = "Zenmeza_Sequences_RedemptionSequence";                  
			instance = container.AddComponent(typeof(Zenmeza_Sequences_RedemptionSequence)) as Zenmeza_Sequences_RedemptionSequence;
		}
		return instance;
	}


	// Encode a value as a quoted JSON string
	private static string JsonString( object value )
	{
		return Json.Serialize( value == null ? "" : value.ToString() );
	}



	////////////////////////////////////////////////////////////////////////////////
	// App Functions: Wrapper functions to begin Zenmeza sequences 
	
	public void startSequence( string inputApiURL, string appKeyInput, GameObject inputCallbackGameObj, int inputRedeemIndex, string inputEmailStr )
	{
		serverApiUrl = inputApiURL;
		appKey = appKeyInput;
		callbackGameObj = inputCallbackGameObj;
		redeemRewardIndex = inputRedeemIndex;
		emailStr = inputEmailStr;
		sdkEnabled = Zenmeza.instance.getSdkEnabled();

		// Reset redemption errors:
		ZenmezaGui_BaseRewardsPage.could_not_afford = false;
		ZenmezaGui_BaseRewardsPage.redemption_maxed = false;
		ZenmezaGui_BaseRewardsPage.invalid_email = false;
		ZenmezaGui_BaseRewardsPage.unknown_error = false;


		if( dataMgr != null ){
			userAccount = dataMgr.getUserAccount();
			if( userAccount.is_guest == true )
			{
				userAccount.email = emailStr;	
				instance.StartCoroutine( Coroutine_PostUserSessionEmailOnly() );
			} else {
				instance.StartCoroutine( Coroutine_PostUserRewardEmailRedemption() );
			}
		} else {
			Debug.LogWarning("Zenmeza_Sequences_RedemptionSequence: startSequence: dataMgr is null!");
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
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: email: " + userAccount.email );
		
		// Perform PostURL request and look for response:
		yield return instance.StartCoroutine( webAsync.PostURL( checkThisURL, "{\"email\": " + JsonString( userAccount.email ) + "}" ));
		if( webAsync.isResponseCompleted == true && webAsync.isURLcompletedWithError == true )
		{
			// Refused (e.g. an invalid email): the user stays a guest, and the reason is shown as the redemption's failure
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: error response: " + webAsync.resultStr );
			userAccount.email = null;
			if( webAsync.resultStr.Length > 0 ) messageLog += dataMgr.parsePostUserRewardEmailRedemptionResponse( webAsync.resultStr );
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onPostUserRewardEmailRedemptionFailed", "Coroutine PostUserSessionEmailOnly: error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
			}
		} else if( webAsync.isResponseCompleted == true )
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: response: " + webAsync.resultStr );
			userAccount.is_guest = false;
			
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onPostUserSessionEmailOnlySuccess", "Coroutine PostUserSessionEmailOnly: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
			}

			// Now perform the reward redemption:
			instance.StartCoroutine( Coroutine_PostUserRewardEmailRedemption() );
			
		} else {
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: response not completed: " );
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onPostUserSessionEmailOnlyFailed", "Coroutine PostUserSessionEmailOnly: response not completed:", SendMessageOptions.DontRequireReceiver );
			}
		}

		// Done
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserSessionEmailOnly: finish" );
	}

	


	static IEnumerator Coroutine_PostUserRewardEmailRedemption() 
	{
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserRewardEmailRedemption: start" );
		
		// Check to see if SDK is disabled
		if( sdkEnabled != true )
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserRewardEmailRedemption: sdk is disabled!" );
			messageLog += "PostUserRewardEmailRedemption: sdk is disabled! \n";
			yield break;
		}
		
		// Set the URL of the server request
		string checkThisURL = serverApiUrl + "user/reward/email_redemption";

		// Create WebAsync instance and set Headers:
		ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
		webAsync.apiSessionToken = dataMgr.apiSessionToken;
		webAsync.userSessionToken = dataMgr.userSessionToken;
		webAsync.appKey = appKey;

		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserRewardEmailRedemption: redeemRewardIndex: " + redeemRewardIndex );
		userRewards = dataMgr.getUserRewards();
		ZenmezaDataManager.Reward redeemReward = userRewards[ redeemRewardIndex ];
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserRewardEmailRedemption: reward_id: " + redeemReward.id );

		// Perform PostURL request and look for response:
		yield return instance.StartCoroutine( webAsync.PostURL( checkThisURL, "{\"reward_ids\": [" + JsonString( redeemReward.id ) + "], \"email\": " + JsonString( emailStr ) + "}" ));

		// An answer, even a refusal, tells the outcome; a request that got none (the service unreachable) has failed
		if( webAsync.isResponseCompleted == true && webAsync.resultStr.Length > 0 )
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserRewardEmailRedemption: response: " + webAsync.resultStr );
			while( dataMgr == null ){
				yield return null;
			}
			// Record server message:
			redeemReward.message = dataMgr.parsePostUserRewardEmailRedemptionResponse( webAsync.resultStr );
			messageLog += redeemReward.message;

			// Update balance point amount:
			Zenmeza.instance.zenmezaRewardsPage.userLPBalance = dataMgr.getUserLPBalance();

			// Update reward entry
			Zenmeza.instance.zenmezaRewardsPage.updateReward( redeemRewardIndex );

			// Log response and post back results:
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onPostUserRewardEmailRedemptionSuccess", "Coroutine PostUserRewardEmailRedemption: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
			}
		}
		else
		{
			if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserRewardEmailRedemption: response not completed: " );
			if( callbackGameObj != null ){
				callbackGameObj.SendMessage( "onPostUserRewardEmailRedemptionFailed", "Coroutine PostUserRewardEmailRedemption: response not completed:", SendMessageOptions.DontRequireReceiver );
			}
		}
		
		// Done
		if( debugLevel > 0 ) Debug.Log( "Coroutine PostUserRewardEmailRedemption: finish" );
		
		
	}
	
	
	
}
