/*
 * Holds the client-side state for the backend: session tokens, app details, achievement and reward
 * lists, point balances, the account profile and location. Each parse method takes a raw JSON
 * string and deserializes it with MiniJSON into nested dictionaries and lists. It copies the keys
 * it recognizes into the private fields and returns a newline-separated text log of what it read.
 * UI code reads that state through the getters. Session tokens are loaded from PlayerPrefs in the
 * constructor, written back by the session parsers and cleared by ResetSession.
 * parseGetUserAchievements marks app achievements as reached by id, so it only has an effect after
 * parseGetAppResponse has filled the app list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class ZenmezaDataManager
{
		/// <summary>
		/// Null until loaded from PlayerPrefs in the constructor or set by
		/// parsePostUserSessionEmailResponse or parsePostUserSessionGuestResponse; ResetSession
		/// nulls it again.
		/// </summary>
		public string userSessionToken;
		/// <summary>
		/// Same lifecycle as userSessionToken, but set by parsePostSessionResponse.
		/// </summary>
		public string apiSessionToken;
		/// <summary>
		/// Defaults to false; parseGetSettingsResponse sets it, and forces it to false on an empty
		/// response.
		/// </summary>
		public bool sdkEnabled;
		/// <summary>
		/// Holds the ZenmezaApp defaults until parseGetAppResponse overwrites individual fields;
		/// the object is reused and never replaced.
		/// </summary>
		private ZenmezaApp app = new ZenmezaApp ();
		/// <summary>
		/// Points earned in this app, taken from achieved_lp in parseGetUserAchievements.
		/// </summary>
		private long userLPAppBalance = 0;
		/// <summary>
		/// Rebuilt by parseGetAppResponse; parseGetUserAchievements sets reached on its items.
		/// </summary>
		private List<Achievement> appAchievements = new List<Achievement> ();
		private List<Achievement> userAchievements = new List<Achievement> ();
		private List<Reward> userRewards = new List<Reward> ();
		/// <summary>
		/// Overall point balance. The last writer wins among parseGetUserAchievements,
		/// parseGetUserAccountResponse, parsePostUserAchievementsResponse and the success branch of
		/// parsePostUserRewardEmailRedemptionResponse.
		/// </summary>
		private long userLPBalance = 0;
		private UserAccount userAccount = new UserAccount ();
		/// <summary>
		/// Filled only by parseGetTelizeResponse, whereas countryCode can come from either
		/// parseGetTelizeResponse or parseGetCountryCodeResponse, whichever ran last.
		/// </summary>
		private float latitude = 0f;
		private float longitude = 0f;
		private string countryCode = string.Empty;
		/// <summary>
		/// Static so the nested classes share it; any value above zero turns on extra Debug.Log
		/// output and the per-item lines in the returned logs.
		/// </summary>
		static int debugLevel = 0;

		// Use this for initialization
		public ZenmezaDataManager ()
		{
				if (debugLevel > 0) {
						Debug.Log ("Datamanager: Start");
				}

				// Restores tokens saved by an earlier run; a key that is absent leaves its field
				// null.
				if (PlayerPrefs.HasKey ("ZenmezaUserSessionToken")) {
						userSessionToken = PlayerPrefs.GetString ("ZenmezaUserSessionToken");
						if (debugLevel > 0) {
								Debug.Log ("Datamanager: ['X-Zenmeza-User-Session-Token'] loaded");
						}
				}

				if (PlayerPrefs.HasKey ("ZenmezaAPISessionToken")) {
						apiSessionToken = PlayerPrefs.GetString ("ZenmezaAPISessionToken");
						if (debugLevel > 0) {
								Debug.Log ("Datamanager: ['X-Zenmeza-API-Session-Token'] loaded");
						}
				}

		}

		/// <summary>
		/// Clears both tokens in memory and in PlayerPrefs, so a new instance also starts without
		/// them.
		/// </summary>
		public void ResetSession ()
		{
				userSessionToken = null;
				apiSessionToken = null;

				if (PlayerPrefs.HasKey ("ZenmezaUserSessionToken")) {
						PlayerPrefs.DeleteKey ("ZenmezaUserSessionToken");
				}
				if (PlayerPrefs.HasKey ("ZenmezaAPISessionToken")) {
						PlayerPrefs.DeleteKey ("ZenmezaAPISessionToken");
				}
		}

		void Update ()
		{	
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, so callers see later Clear and Add calls
		/// from the parse methods, and any change they make alters this state.
		/// </summary>
		public List<Achievement> getAppAchievements ()
		{
				return appAchievements;
		}

		public List<Achievement> getUserAchievements ()
		{
				return userAchievements;
		}

		public List<Reward> getUserRewards ()
		{
				return userRewards;
		}

		public long getUserLPBalance ()
		{
				return userLPBalance;
		}

		public long getUserLPAppBalance ()
		{
				return userLPAppBalance;
		}

		public long getAppAchievableLP ()
		{
				return app.appAchievableLP;
		}

		public long getAppLPEarned ()
		{
				return app.appLPEarned;
		}

		public UserAccount getUserAccount ()
		{
				return userAccount;
		}

		public string getCountryCode ()
		{
				return countryCode;
		}

		public float getLatitude ()
		{
				return latitude;
		}

		public float getLongitude ()
		{
				return longitude;
		}

		/// <summary>
		/// The app colors are Color values converted from the Color32 read in parseGetAppResponse,
		/// so their channels lie in 0 to 1.
		/// </summary>
		public Color getAppTextColor ()
		{
				return app.textColor;
		}
		public Color getAppBackgroundColor ()
		{
				return app.bgColor;
		}
		public string getAppTitle ()
		{
				return app.appName;
		}

		/// <summary>
		/// Reads the app description. Every top-level key is optional, and a key that is absent
		/// keeps its previous value. Returns an empty log without touching state when the text is
		/// not a JSON object.
		/// </summary>
		public string parseGetAppResponse (string jsonString)
		{
				string results = string.Empty;

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (dict == null) {
						return results;
				}
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				if (dict.ContainsKey ("achievements")) {
						// The list is cleared only when the key is present, so a response without
						// achievements keeps the old list. New items start with reached false.
						appAchievements.Clear ();
						results += "GetApp: achievements:\n";
						List<object> achievementsList = (List<object>)dict ["achievements"];
						for (int i = 0; i < achievementsList.Count; i++) {
								// Each array element must be a JSON object, or the cast throws
								// InvalidCastException.
								Dictionary<string, object> achievementDict = (Dictionary<string, object>)achievementsList [i];
								Achievement achievementItem = new Achievement ();
								achievementItem.parseFromDict (achievementDict);

								appAchievements.Add (achievementItem);
								if (debugLevel > 0) {
										results += "GetApp: achievement[" + i + "]:";
										results += achievementItem.printToString ();
								}
						}
						if (debugLevel > 0) {
								Debug.Log ("etApp: appAchievements: " + appAchievements.Count);
						}
						// The count line is added regardless of debugLevel; the per-item lines are
						// added only when it is above zero.
						results += "GetApp: appAchievements: " + appAchievements.Count + "\n";
				}

				if (dict.ContainsKey ("name")) {
						app.appName = (string)dict ["name"];
						if (debugLevel > 0) {
								Debug.Log ("GetApp: name: " + app.appName);
						}
						results += "GetApp: name: " + app.appName + "\n";
				}

				if (dict.ContainsKey ("achievable_lp")) {
						// achievable_lp arrives as a JSON string and is parsed with long.Parse,
						// which throws FormatException on non-numeric text; "1500" gives 1500.
						string lpStr = (string)dict ["achievable_lp"];
						app.appAchievableLP = long.Parse (lpStr);
						if (debugLevel > 0) {
								Debug.Log ("GetApp: achieveable_lp: " + app.appAchievableLP);
						}
						results += "GetApp: achieveable_lp: " + app.appAchievableLP + "\n";
				}

				if (dict.ContainsKey ("total_lp_earned")) {
						// total_lp_earned arrives as a JSON number, which MiniJSON yields as long
						// for integers, hence the unboxing cast.
						app.appLPEarned = (long)dict ["total_lp_earned"];
						if (debugLevel > 0) {
								Debug.Log ("GetApp: total_lp_earned: " + app.appLPEarned);
						}
						results += "GetApp: total_lp_earned: " + app.appLPEarned + "\n";
				}

				if (dict.ContainsKey ("text_color")) {
						// Channels missing from the object stay 0; {R:255} alone gives opaque red.
						Color32 textColor = new Color32 ();
						Dictionary<string, object> textColorDict = (Dictionary<string, object>)dict ["text_color"];
						if (textColorDict.ContainsKey ("R")) {
								// MiniJSON yields integers as long, so the value is unboxed first
								// and then narrowed. In the default unchecked context only the low
								// 8 bits survive, so 300 would become 44.
								textColor.r = (byte)(long)textColorDict ["R"];
						}
						if (textColorDict.ContainsKey ("G")) {
								textColor.g = (byte)(long)textColorDict ["G"];
						}
						if (textColorDict.ContainsKey ("B")) {
								textColor.b = (byte)(long)textColorDict ["B"];
						}
						// Alpha is always forced opaque because the object carries only R, G and
						// B.
						textColor.a = 255;
						if (debugLevel > 0) {
								Debug.Log ("GetApp: text_color: " + textColor.ToString ());
						}
						results += "GetApp: text_color: " + textColor.ToString () + "\n";
						// Color32 converts implicitly to Color, dividing each channel by 255, so
						// 255 becomes 1.0.
						app.textColor = textColor;
				}

				if (dict.ContainsKey ("background_color")) {
						Color32 bgColor = new Color32 ();
						Dictionary<string, object> bgColorDict = (Dictionary<string, object>)dict ["background_color"];
						if (bgColorDict.ContainsKey ("R")) {
								bgColor.r = (byte)(long)bgColorDict ["R"];
						}
						if (bgColorDict.ContainsKey ("G")) {
								bgColor.g = (byte)(long)bgColorDict ["G"];
						}
						if (bgColorDict.ContainsKey ("B")) {
								bgColor.b = (byte)(long)bgColorDict ["B"];
						}
						// Same as the text color: missing channels are 0 and alpha is opaque.
						bgColor.a = 255;
						if (debugLevel > 0) {
								Debug.Log ("GetApp: background_color: " + bgColor.ToString ());
						}
						results += "GetApp: background_color: " + bgColor.ToString () + "\n";
						app.bgColor = bgColor;
				}

				return results;
		}

		/// <summary>
		/// An empty or null body turns the SDK off; otherwise sdkEnabled changes only when a
		/// settings object is present.
		/// </summary>
		public string parseGetSettingsResponse (string jsonString)
		{
				string results = string.Empty;

				if (string.IsNullOrEmpty (jsonString)) {
						Debug.LogWarning ("Empty GetSettings Server Response.");
						results += "Empty GetSettings Server Response.\n";
						results += "sdk.enabled: false\n";
						sdkEnabled = false;
						return results;
				}

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				if (dict.ContainsKey ("settings")) {
						Dictionary<string, object> settingsDict = (Dictionary<string, object>)dict ["settings"];
						// sdk.enabled is a single key containing a dot inside settings, not a
						// nested path.
						string sdkString = (string)settingsDict ["sdk.enabled"];
						// Convert.ToBoolean accepts "true" or "false" in any letter case; other
						// text throws FormatException.
						sdkEnabled = System.Convert.ToBoolean (sdkString);
						results += "sdk.enabled: " + sdkEnabled + " \n";
				}
				return results;


		}



		/// <summary>
		/// Reads only the first result and, within it, only the first address component, taking its
		/// short_name as the country code; formatted_address is logged but not stored. Missing
		/// parts produce warnings and leave countryCode unchanged.
		/// </summary>
		public string parseGetCountryCodeResponse (string jsonString)
		{
				string results = string.Empty;
                Dictionary<string, object> dict = Json.Deserialize(jsonString) as Dictionary<string, object>;
                if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}
                if (dict.ContainsKey("results")) {
						List<object> resultsList = (List<object>)dict ["results"];
						if (resultsList.Count > 0) {
								Dictionary<string, object> resultsDict = (Dictionary<string, object>)resultsList [0];
								results += "GetCountryCode: results: \n";
								if (resultsDict.ContainsKey ("address_components")) {
										List<object> addressComponentsList = (List<object>)resultsDict ["address_components"];
										Dictionary<string, object> addressComponentsDict = (Dictionary<string, object>)addressComponentsList [0];
										results += "GetCountryCode: address_components: \n";
										if (addressComponentsDict.ContainsKey ("short_name")) {
												countryCode = (string)addressComponentsDict ["short_name"];
												results += "GetCountryCode: short_name: " + countryCode + "\n";
										} else {
												Debug.LogWarning ("parseGetCountryCodeResponse: short_name not found!");
										}
								} else {
										Debug.LogWarning ("parseGetCountryCodeResponse: address_components not found!");
								}

								if (resultsDict.ContainsKey ("formatted_address")) {
										Debug.Log ("parseGetCountryCodeResponse: formatted_address: " + (string)resultsDict ["formatted_address"]);
								} else {
										Debug.LogWarning ("parseGetCountryCodeResponse: formatted_address not found!");
								}
						} else {
								Debug.LogWarning ("parseGetCountryCodeResponse: no results available!");
						}
				} else {
						Debug.LogWarning ("parseGetCountryCodeResponse: results not found!");
				}

				return results;
		}

		/// <summary>
		/// Reads longitude, latitude and country_code, each optional. Empty input returns a message
		/// without touching state.
		/// </summary>
		public string parseGetTelizeResponse (string jsonString)
		{
				string results = string.Empty;
				if (debugLevel > 0) {
						Debug.Log ("parseGetTelizeResponse: " + jsonString);
				}
				if (jsonString == null || jsonString.Length == 0) {
						Debug.LogWarning ("ZenmezaDataManager: parseGetTelizeResponse json is invalid!");
						results += "ZenmezaDataManager: parseGetTelizeResponse json is invalid! \n";
						return results;
				}
				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}
				if (dict.ContainsKey ("longitude")) {
						longitude = (float)System.Convert.ToDouble (dict ["longitude"]);
						results += "GetTelizeResponse: longitude: " + longitude + "\n";
				}
				if (dict.ContainsKey ("latitude")) {
						latitude = (float)System.Convert.ToDouble (dict ["latitude"]);
						results += "GetTelizeResponse: latitude: " + latitude + "\n";
				}
				if (dict.ContainsKey ("country_code")) {
						countryCode = (string)dict ["country_code"];
						results += "GetTelizeResponse: countryCode: " + countryCode + "\n";
				}
				return results;
		}

		/// <summary>
		/// Stores the API session token in the field and in PlayerPrefs so the constructor can
		/// reload it.
		/// </summary>
		public string parsePostSessionResponse (string jsonString)
		{
				string results = string.Empty;

				if (string.IsNullOrEmpty (jsonString)) {
						Debug.LogWarning ("Empty GetSession Server Response.");
						results += "Empty GetSession Server Response.\n";
						return results;
				}

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				if (dict.ContainsKey ("X-Zenmeza-API-Session-Token")) {
						apiSessionToken = (string)dict ["X-Zenmeza-API-Session-Token"];
						if (debugLevel > 0) {
								Debug.Log ("dict['X-Zenmeza-API-Session-Token'] received");
						}
						PlayerPrefs.SetString ("ZenmezaAPISessionToken", apiSessionToken);
						results += "dict['X-Zenmeza-API-Session-Token']: " + apiSessionToken;
				}
				return results;
		}

		/// <summary>
		/// Email and guest sign-in responses are read the same way; both overwrite the user session
		/// token and persist it.
		/// </summary>
		public string parsePostUserSessionEmailResponse (string jsonString)
		{
				string results = string.Empty;

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				if (dict.ContainsKey ("X-Zenmeza-User-Session-Token")) {
						userSessionToken = (string)dict ["X-Zenmeza-User-Session-Token"];
						if (debugLevel > 0) {
								Debug.Log ("dict['X-Zenmeza-User-Session-Token'] received");
						}
						PlayerPrefs.SetString ("ZenmezaUserSessionToken", userSessionToken);
						results += "dict['X-Zenmeza-User-Session-Token']: " + userSessionToken;
				}
				return results;
		}

		public string parsePostUserSessionGuestResponse (string jsonString)
		{
				string results = string.Empty;

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				if (dict.ContainsKey ("X-Zenmeza-User-Session-Token")) {
						userSessionToken = (string)dict ["X-Zenmeza-User-Session-Token"];
						if (debugLevel > 0) {
								Debug.Log ("dict['X-Zenmeza-User-Session-Token'] received");
						}
						PlayerPrefs.SetString ("ZenmezaUserSessionToken", userSessionToken);
						results += "dict['X-Zenmeza-User-Session-Token']: " + userSessionToken;
				}

				return results;
		}

		/// <summary>
		/// A response with an errors array is a failure. Each error is matched by its exact message
		/// text and sets one of the static flags on ZenmezaGui_BaseRewardsPage. Several errors can
		/// set several flags, and none of the flags are cleared here.
		/// </summary>
		public string parsePostUserRewardEmailRedemptionResponse (string jsonString)
		{
				string results = string.Empty;

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				if (dict.ContainsKey ("errors")) {
						List<object> errorsList = (List<object>)dict ["errors"];
						for (int i = 0; i < errorsList.Count; i++) {
								Dictionary<string, object> errorDict = (Dictionary<string, object>)errorsList [i];
								string field = (string)errorDict ["field"];
								string message = (string)errorDict ["message"];
								results += "redemption response: " + field + " : " + message + "\n";
								if (message.CompareTo ("not affordable") == 0) {
										ZenmezaGui_BaseRewardsPage.could_not_afford = true;
								} else if (message.CompareTo ("Redemption Limit reached") == 0) {
										ZenmezaGui_BaseRewardsPage.redemption_maxed = true;
								} else if (message.CompareTo ("invalid") == 0 && field.CompareTo ("email") == 0) {
										ZenmezaGui_BaseRewardsPage.invalid_email = true;
								} else {
										ZenmezaGui_BaseRewardsPage.unknown_error = true;
								}
						}
				} else {
						// With no errors key the redemption succeeded. lp is only logged, while
						// total_lp replaces the overall balance.
						results += "redemption response: successful redemption! ";

						if (dict.ContainsKey ("lp")) {
								results += "lp:" + (long)dict ["lp"];
						}

						if (dict.ContainsKey ("total_lp")) {
								results += "total_lp:" + (long)dict ["total_lp"];
								userLPBalance = (long)dict ["total_lp"];
						}
						results += "\n";
				}

				return results;
		}

		/// <summary>
		/// Replaces userAchievements, updates the two balances and then marks matching app
		/// achievements as reached.
		/// </summary>
		public string parseGetUserAchievements (string jsonString)
		{
				string results = string.Empty;

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (dict == null) {
						return results;
				}
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				if (dict.ContainsKey ("achievements")) {
						userAchievements.Clear ();
						results += "GetUserAchievements: \n";
						List<object> achievementsList = (List<object>)dict ["achievements"];
						for (int i = 0; i < achievementsList.Count; i++) {
								Dictionary<string, object> achievementDict = (Dictionary<string, object>)achievementsList [i];
								Achievement achievementItem = new Achievement ();
								// User achievements carry id, date and lp but no name or
								// description, so they use parseFromUserDict.
								achievementItem.parseFromUserDict (achievementDict);
								if (debugLevel > 0) {
										results += "GetUserAchievements: achievement[" + i + "]:";
										results += achievementItem.printToUserString ();
								}
								userAchievements.Add (achievementItem);
						}
						if (debugLevel > 0) {
								Debug.Log ("userAchievements: " + userAchievements.Count);
						}
						results += "GetUserAchievements: userAchievements: " + userAchievements.Count + "\n";
				}

				if (dict.ContainsKey ("achieved_lp")) {
						results += "GetUserAchievements: achievedLP:" + (long)dict ["achieved_lp"] + "\n";
						// achieved_lp is this app's share, kept apart from the overall total_lp
						// below.
						userLPAppBalance = (long)dict ["achieved_lp"];
				}

				if (dict.ContainsKey ("total_lp")) {
						results += "GetUserAchievements: total_lp:" + (long)dict ["total_lp"] + "\n";
						userLPBalance = (long)dict ["total_lp"];
				}

				// propagate the user's achievements into our app's achievements
				// first hash the app achievements
				Hashtable achievementsTable = new Hashtable ();
				for (int i = 0; i < appAchievements.Count; i++) {
						Achievement appAchievement = appAchievements [i];
						// Hashtable.Add throws ArgumentException if two app achievements share an
						// id.
						achievementsTable.Add (appAchievement.id, appAchievement);
				}

				// Looking up by id gives one pass over each list instead of comparing every pair;
				// user achievements with no app match are ignored.
				for (int i = 0; i < userAchievements.Count; i++) {
						Achievement userAchievement = userAchievements [i];
						// if we find a match, set the 'reached' parameter
						if (achievementsTable.ContainsKey (userAchievement.id)) {
								Achievement theAchievement = (Achievement)achievementsTable [userAchievement.id];
								// Only sets reached. Nothing here clears it, so the flag stays
								// true until parseGetAppResponse rebuilds the app list.
								theAchievement.reached = true;
						}

				}
				
				return results;
		}

		/// <summary>
		/// Copies the fields that are present into the single userAccount object; fields that are
		/// absent keep their earlier values.
		/// </summary>
		public string parseGetUserAccountResponse (string jsonString)
		{
				string results = string.Empty;

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (dict == null) {
						return results;
				}
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				// general account values
				if (dict.ContainsKey ("is_guest")) {
						results += "GetUserAccount: is_guest:" + (bool)dict ["is_guest"] + "\n";
						userAccount.is_guest = (bool)dict ["is_guest"];
				}

				if (dict.ContainsKey ("total_lp")) {
						results += "GetUserAccount: total_lp:" + (long)dict ["total_lp"] + "\n";
						userLPBalance = (long)dict ["total_lp"];
						// userLPBalance keeps the full long, while UserAccount.total_lp is
						// narrowed to int; in the default unchecked context, values above
						// int.MaxValue wrap.
						userAccount.total_lp = (int)(long)dict ["total_lp"];
				}

				// user profile values
				if (dict.ContainsKey ("email")) {
						userAccount.email = (string)dict ["email"];
						results += "GetUserAccount: email:" + userAccount.email + "\n";
				}

				if (dict.ContainsKey ("first_name")) {
						userAccount.first_name = (string)dict ["first_name"];
						results += "GetUserAccount: first_name:" + userAccount.first_name + "\n";
				}

				if (dict.ContainsKey ("last_name")) {
						userAccount.last_name = (string)dict ["last_name"];
						results += "GetUserAccount: last_name:" + userAccount.last_name + "\n";
				}
				if (dict.ContainsKey ("city")) {
						userAccount.city = (string)dict ["city"];
						results += "GetUserAccount: city:" + userAccount.city + "\n";
				}
				// A JSON null zipcode is skipped rather than cast; a number such as 94107 becomes
				// the string "94107".
				if (dict.ContainsKey ("zipcode") && (dict ["zipcode"]) != null) {
						long zip = (long)dict ["zipcode"];
						userAccount.zipcode = (string.Format ("{0}", (int)zip));
						results += "GetUserAccount: zipcode:" + userAccount.zipcode + "\n";
				}
				return results;
		}

		/// <summary>
		/// Rebuilds userRewards from the rewards array when it is present; if the array is absent,
		/// the old list is kept.
		/// </summary>
		public string parseGetUserReward (string jsonString)
		{
				string results = string.Empty;

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (dict == null) {
						return results;
				}
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}

				if (dict.ContainsKey ("rewards")) {
						userRewards.Clear ();
						results += "GetUserReward: rewards:\n";
						List<object> rewardsList = (List<object>)dict ["rewards"];
						for (int i = 0; i < rewardsList.Count; i++) {
								Dictionary<string, object> rewardDict = (Dictionary<string, object>)rewardsList [i];
								Reward rewardItem = new Reward ();
								rewardItem.parseFromDict (rewardDict);
								if (debugLevel > 0) {
										string prefix = "reward[" + i + "]:";
										results += rewardItem.printToStringWithPrefix (prefix);
								}

								userRewards.Add (rewardItem);
						}
						if (debugLevel > 0) {
								Debug.Log ("rewards: " + userRewards.Count);
						}
						results += "GetUserReward: rewards: " + userRewards.Count + "\n";
				}

				return results;
		}

		/// <summary>
		/// Only total_lp is stored; lp is only logged.
		/// </summary>
		public string parsePostUserAchievementsResponse (string jsonString)
		{
				string results = string.Empty;

				Dictionary<string, object> dict = Json.Deserialize (jsonString) as Dictionary<string, object>;
				if (dict == null) {
						return results;
				}
				if (debugLevel > 0) {
						Debug.Log ("deserialized: " + dict.GetType ());
				}
				if (dict.ContainsKey ("total_lp")) {
						results += "total_lp:" + (long)dict ["total_lp"] + "\n";
						userLPBalance = (long)dict ["total_lp"];
				}
				if (dict.ContainsKey ("lp")) {
						results += " lp:" + (long)dict ["lp"] + "\n";
				}

				return results;
		}

		/// <summary>
		/// Defaults shown before GetApp data arrives: a placeholder name, zero points, and black
		/// text on white.
		/// </summary>
		public class ZenmezaApp
		{
				public string appName = "App Name";
				public long appAchievableLP = 0;
				public long appLPEarned = 0;
				public Color textColor = Color.black;
				public Color bgColor = Color.white;
		}

		/// <summary>
		/// One type serves both app and user achievements; the two are matched by id.
		/// </summary>
		public class Achievement
		{
				public string id;
				public string name;
				public string date;
				public int lp;
				public string description;
				public bool reached;

				/// <summary>
				/// App form: reads id, name, lp and description. Every key is required, and a
				/// missing one throws KeyNotFoundException.
				/// </summary>
				public void parseFromDict (Dictionary<string, object> achievementDict)
				{
						if (debugLevel > 0) {
								Debug.Log ("achievement[]: name: " + (string)achievementDict ["name"] + " lp: " + (long)achievementDict ["lp"] + " id: " + (string)achievementDict ["id"] + " description: " + (string)achievementDict ["description"]);
						}

						id = (string)achievementDict ["id"];
						name = (string)achievementDict ["name"];
						// lp arrives as long and is narrowed to int.
						lp = (int)(long)achievementDict ["lp"];
						description = (string)achievementDict ["description"];
				}

				/// <summary>
				/// User form: reads id, date and lp only, leaving name and description null.
				/// </summary>
				public void parseFromUserDict (Dictionary<string, object> achievementDict)
				{
						if (debugLevel > 0) {
								Debug.Log ("achievement[]: date: " + (string)achievementDict ["date"] + " lp: " + (long)achievementDict ["lp"] + " id: " + (string)achievementDict ["id"]);
						}

						id = (string)achievementDict ["id"];
						date = (string)achievementDict ["date"];
						lp = (int)(long)achievementDict ["lp"];
				}


				public string printToString ()
				{
						string results = string.Empty;

						results += " name: " + name;
						results += " lp: " + lp;
						results += " id: " + id;
						results += " description: " + description;
						results += "\n";
						return results;
				}

				public string printToUserString ()
				{
						string results = string.Empty;

						results += " date: " + date;
						results += " lp: " + lp;
						results += " id: " + id;
						results += "\n";
						return results;
				}
		}

		public class Reward
		{
				public string id;
				public string name;
				public string description;
				public int lp;
				public string tos_text;
				public string image_url_small;
				public string image_url_medium;
				public string image_url_large;
				public string brand_name;
				public int redemptions_remaining;
				public bool redeeming;
				public Texture2D tex;
				public Texture2D texSmall;
				public Texture2D texLarge;
				public string message = string.Empty;
			
				/// <summary>
				/// Every key listed here is required, including the nested image_urls object with
				/// S, M and L. The textures, redeeming and message are not set by this method.
				/// </summary>
				public void parseFromDict (Dictionary<string, object> rewardDict)
				{
						if (debugLevel > 0) {
								Debug.Log ("rewardDict[]: id: " + (string)rewardDict ["id"] + " name: " + (string)rewardDict ["name"] + " lp: " + (long)rewardDict ["lp"] + " brand_name: " + (string)rewardDict ["brand_name"] + " redemptions_remaining: " + (long)rewardDict ["redemptions_remaining"]);
						}

						id = (string)rewardDict ["id"];
						name = (string)rewardDict ["name"];
						description = (string)rewardDict ["description"];
						lp = (int)(long)rewardDict ["lp"];
						tos_text = (string)rewardDict ["tos_text"];
						brand_name = (string)rewardDict ["brand_name"];
						redemptions_remaining = (int)(long)rewardDict ["redemptions_remaining"];

						Dictionary<string, object> imageURLDict = (Dictionary<string, object>)rewardDict ["image_urls"];
						image_url_small = (string)imageURLDict ["S"];
						image_url_medium = (string)imageURLDict ["M"];
						image_url_large = (string)imageURLDict ["L"];
				}

				public string printToString ()
				{
						string results = string.Empty;

						results += " name: " + name;
						results += " lp: " + lp;
						results += " id: " + id;
						results += " description: " + description;
						results += " S: " + image_url_small;
						results += " M: " + image_url_medium;
						results += " L: " + image_url_large;
						results += "\n";
						return results;
				}

				public string printToStringWithPrefix (string prefix)
				{
						string results = string.Empty;

						results += prefix + " name: " + name;
						results += "\n";
						results += prefix + " lp: " + lp;
						results += "\n";
						results += prefix + " id: " + id;
						results += "\n";
						results += prefix + " description: " + description;
						results += "\n";
						results += prefix + " S: " + image_url_small;
						results += "\n";
						results += prefix + " M: " + image_url_medium;
						results += "\n";
						results += prefix + " L: " + image_url_large;
						results += "\n";
						return results;
				}
		}

		/// <summary>
		/// Only is_guest, total_lp, email, first_name, last_name, city and zipcode are set in this
		/// file; is_guest starts true.
		/// </summary>
		public class UserAccount
		{
				public bool registered_by_facebook;
				public string last_name;
				public bool accepted_tos;
				public bool partner_optin;
				public int total_lp;
				public string address;
				public string photo_url;
				public string city;
				public string first_name;
				public string gender;
				public int confirmed_age;
				public string zipcode;
				public string home_zipcode;
				public string birthdate;
				public bool zenmeza_optin;
				public string state;
				public string email;
				public bool is_guest = true;
		}
}
