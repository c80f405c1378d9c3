/*
 * Reports one achievement as reached to the server and relays the outcome to a caller's GameObject
 * by SendMessage. One component instance, created on demand by GetInstance, keeps its inputs in
 * static fields set by startSequence, which also clears the achievements page's limit flags and
 * starts the coroutine. The coroutine checks the SDK flag and the achievement list, posts the
 * achievement id to serverApiUrl + "user/achievements" through ZenmezaWebAsync with the data
 * manager's tokens, then passes the response to the data manager. Every path ends by sending a
 * pair of messages: onZenmezaSuccess or onZenmezaFailed, then the matching onAchievementReached
 * message.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using System.Linq;

using UnityEngine;

public class Zenmeza_Sequences_AchievementReachedSequence : MonoBehaviour
{
    /// <summary>
    /// Set to 1, so tracing logs are on.
    /// </summary>
    private static int debugLevel = 1;
    /// <summary>
    /// Appends across calls and is never cleared here.
    /// </summary>
    public static string messageLog = string.Empty;
    
    public static Zenmeza_Sequences_AchievementReachedSequence instance = null;
    private static GameObject container;
    private static ZenmezaDataManager dataMgr;
    
    public static string appKey;
    public static string serverApiUrl = string.Empty;
    
    private static GameObject callbackGameObj = null;
    
    private static bool sdkEnabled = false;
    
    private static ZenmezaDataManager.Achievement popupAchievement = null;
    private static string achievementIdStr = string.Empty;
    
	/// <summary>
	/// Needs Zenmeza.instance to exist already, because the data manager is fetched from it here.
	/// </summary>
	void Awake() {
        if (debugLevel > 0) Debug.Log("Zenmeza_Sequences_AchievementReachedSequence: Awake"); 
		instance = this;
		
		dataMgr = Zenmeza.instance.getDataManager();
	}
	
    void Start() {
        if (debugLevel > 0) Debug.Log("Zenmeza_Sequences_AchievementReachedSequence: Start");
    }
    
    // Update is called once per frame
	void Update()
	{
	}
	
    /// <summary>
    /// AddComponent runs Awake at once, so instance and dataMgr are set before this returns;
    /// startSequence relies on instance being set.
    /// </summary>
    public static Zenmeza_Sequences_AchievementReachedSequence GetInstance()
    {
        if (instance == null)
        {
            container = new GameObject();
            container.name = "Zenmeza_Sequences_AchievementReachedSequence";
            instance = container.AddComponent(typeof(Zenmeza_Sequences_AchievementReachedSequence)) as Zenmeza_Sequences_AchievementReachedSequence;
        }
        return instance;
    }

	public void startSequence(string inputApiURL, string appKeyInput, GameObject inputCallbackGameObj, string inputAchievementIdStr) {
		serverApiUrl = inputApiURL;
		appKey = appKeyInput;
		callbackGameObj = inputCallbackGameObj;
		achievementIdStr = inputAchievementIdStr;
		sdkEnabled = Zenmeza.instance.getSdkEnabled();
		
		// Clears results from an earlier call so the page shows only this call's limits.
		ZenmezaGui_BaseAchievementsPage.daily_max_reached = false;
		ZenmezaGui_BaseAchievementsPage.global_daily_max_reached = false;
		ZenmezaGui_BaseAchievementsPage.unknown_error = false;
		
		instance.StartCoroutine(Coroutine_AchievementReached());
	}
	
	private static IEnumerator Coroutine_AchievementReached() {
		if (debugLevel > 0) Debug.Log("Coroutine AchievementReached: start");
		
		if (!sdkEnabled) {
			if (debugLevel > 0) Debug.Log("Coroutine AchievementReached: sdk is disabled!");
			messageLog += "AchievementReached: sdk is disabled! \n";
			
			if (callbackGameObj != null)
			callbackGameObj.SendMessage("onZenmezaFailed", SendMessageOptions.DontRequireReceiver);
			
			if (callbackGameObj != null)
			callbackGameObj.SendMessage("onAchievementReachedFailed", "Coroutine_AchievementReached: no achievements available!", SendMessageOptions.DontRequireReceiver);
		
			yield return false;
			yield break;
		}
		
		string checkThisURL = serverApiUrl + "user/achievements";
		
		ZenmezaWebAsync webAsync = new ZenmezaWebAsync();
		webAsync.apiSessionToken = dataMgr.apiSessionToken;
		webAsync.userSessionToken = dataMgr.userSessionToken;
		webAsync.appKey = appKey;
		
		List<ZenmezaDataManager.Achievement> appAchievements = dataMgr.getAppAchievements();
		if (appAchievements.Count == 0) {
			Debug.LogWarning("Coroutine_AchievementReached: no achievements available!");	
			// Waits one frame before reporting the failure.
			yield return null;
			if (callbackGameObj != null) callbackGameObj.SendMessage("onZenmezaFailed", SendMessageOptions.DontRequireReceiver );
			if (callbackGameObj != null) callbackGameObj.SendMessage("onAchievementReachedFailed", "Coroutine_AchievementReached: no achievements available!", SendMessageOptions.DontRequireReceiver );
			yield break;
		} else {
			if (debugLevel > 0) Debug.Log("Achievements: " + appAchievements.Count);
		}
		
		// Defaults to the first achievement; the loop stops at the first id match, so for a list
		// [A, B] and id "C", A is kept and later shown as popupAchievement.
		ZenmezaDataManager.Achievement ach = appAchievements[0];
		
		bool foundAchievement = false;
		for (int i = 0; i < appAchievements.Count && foundAchievement == false; ++i) {
			ZenmezaDataManager.Achievement searchAch = appAchievements[i];
			
			if (searchAch.id == achievementIdStr) {
				ach = appAchievements[i];
				foundAchievement = true;
			}
		}
		
		if (debugLevel > 0) Debug.Log("Coroutine_AchievementReached: achievement: " + achievementIdStr);
			
		// The id is placed into a JSON array by string joining, so id "42" gives
		// {"achievement_ids": ["42"]}.
		yield return Zenmeza.instance.StartCoroutine( webAsync.PostURL( checkThisURL, "{\"achievement_ids\": [\""+achievementIdStr+"\"]}" ) );
		
		// This is true after any finished request, errors included, so success is decided below by
		// isURLcompletedWithError.
		if (webAsync.isResponseCompleted) {
			if (debugLevel > 0) Debug.Log("Coroutine AchievementReached: response: " + webAsync.resultStr);
			
			while (dataMgr == null) yield return null;
			
			// Runs for error responses too, before the error check.
			messageLog += dataMgr.parsePostUserAchievementsResponse(webAsync.resultStr);
			
			if (!webAsync.isURLcompletedWithError) {
				popupAchievement = ach;
				
				if (callbackGameObj != null) callbackGameObj.SendMessage("onZenmezaSuccess", SendMessageOptions.DontRequireReceiver );
				if (callbackGameObj != null) callbackGameObj.SendMessage("onAchievementReachedSuccess", "Coroutine AchievementReached: response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
				
				Zenmeza.instance.zenmezaRewardsPage.userLPBalance = dataMgr.getUserLPBalance ();
				
			} else {
				// The error body is available because GetResponse reads the response even on HTTP
				// error statuses.
				Dictionary<string, object> dict = Json.Deserialize(webAsync.resultStr) as Dictionary<string, object>;
				
				if (dict != null && dict.ContainsKey("errors")) {
					List<object> errorsList = (List<object>) dict["errors"];
					
					for (int i = 0; i < errorsList.Count; ++i) {
						Dictionary<string, object> errorDict = (Dictionary<string, object>) errorsList[i];
						string errorMessage = (string) errorDict["message"];
						// Exact text matches: "LP maxed" sets daily_max_reached, "Redemption Limit
						// reached" sets global_daily_max_reached, and any other message sets
						// unknown_error; several errors can set several flags.
						if (errorMessage.CompareTo("LP maxed") == 0) {
							ZenmezaGui_BaseAchievementsPage.daily_max_reached = true;
						} else if (errorMessage.CompareTo("Redemption Limit reached") == 0) {
							ZenmezaGui_BaseAchievementsPage.global_daily_max_reached = true;
						} else {
							ZenmezaGui_BaseAchievementsPage.unknown_error = true;
						}
					}
				}
				
				if (callbackGameObj != null) callbackGameObj.SendMessage("onZenmezaFailed", SendMessageOptions.DontRequireReceiver );
				if (callbackGameObj != null) callbackGameObj.SendMessage("onAchievementReachedFailed", "Coroutine AchievementReached: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
			}
		} else {
			// The request never completed, so resultStr may still hold an earlier response.
			if (debugLevel > 0) Debug.Log("Coroutine AchievementReached: response not completed: ");
			
			if (callbackGameObj != null) callbackGameObj.SendMessage("onZenmezaFailed", SendMessageOptions.DontRequireReceiver );
			if (callbackGameObj != null) callbackGameObj.SendMessage("onAchievementReachedFailed", "Coroutine AchievementReached: Error response: " + webAsync.resultStr, SendMessageOptions.DontRequireReceiver );
		}
		
		if (debugLevel > 0) Debug.Log("Coroutine AchievementReached: finish");
	}
}
