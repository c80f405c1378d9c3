// Stands in for the maker's backend server: the data it keeps, saved as one JSON file (snake_case keys).
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Stubs.Servers
{
	/// <summary>
	/// Public fields hold the whole state so that a serializer set to include fields can write and
	/// read it. CreateDefault builds a fresh state: a remote-config resource named Settings whose
	/// Data is filled from the pairs array read two at a time, key then value, and a catalogue file
	/// under BackendServer.CatalogueFile listing a single non-consumable product. Both id counters
	/// start at 1.
	/// </summary>
	internal class BackendState
	{
		public long NextUserId = 1;
		public int NextMessageId = 1;
		public string MinAppVersion;
		public List<UserRecord> Users = new List<UserRecord>();
		public Dictionary<string, SessionRecord> Sessions = new Dictionary<string, SessionRecord>();
		public Dictionary<string, List<string>> FacebookFriends = new Dictionary<string, List<string>>();
		public Dictionary<string, List<ScoreRecord>> Leaderboards = new Dictionary<string, List<ScoreRecord>>();
		public List<MessageRecord> Inbox = new List<MessageRecord>();
		public Dictionary<string, RewardRecord> Rewards = new Dictionary<string, RewardRecord>();
		public Dictionary<string, ResourceRecord> RemoteConfig = new Dictionary<string, ResourceRecord>();
		public Dictionary<string, string> Files = new Dictionary<string, string>();

		public static BackendState CreateDefault()
		{
			BackendState state = new BackendState();
			ResourceRecord settings = new ResourceRecord();
			string[] pairs = {
				"BeforeShowBannersTime", "480", "BeforeShowInterstitialsTime", "720", "BetweenInterstitialMinTime", "360",
				"BeforeFacebookMinPlayCount", "2", "BeforeShowRateGameUpsellTime", "360", "BetweenRateGameUpsellsTime", "5400",
				"BeforeDisableAdsUpsellTime", "840", "BetweenDisableAdsUpsellsTime", "1800", "BeforePushNotificationUpsellTime", "600",
				"BetweenPushNotificationUpsellsTime", "3600", "BeforeFacebookConnectUpsellTime", "720", "BetweenFacebookConnectUpsellsTime", "3300",
				"InitialTimeRemaining", "15", "TimerDecayBounds1", "40", "TimerDecayBounds2", "80", "TimeBonusForCorrectAnswer", "5",
				"TimeDecayScaleInitial", "1", "TimeDecayIncreasePerWordEarly", "0.025", "TimeDecayIncreasePerWordMid", "0.02",
				"TimeDecayIncreasePerWordLate", "0.015", "MaxBonus", "10", "DifficultyWordBounds1", "10", "DifficultyWordBounds2", "20",
				"DifficultyWordBounds3", "30", "DifficultyWordBounds4", "50", "DifficultyPoolBoundsPercentage1", "0.05",
				"DifficultyPoolBoundsPercentage2", "0.1", "DifficultyPoolBoundsPercentage3", "0.25", "DifficultyPoolBoundsPercentage4", "0.5",
				"SpeedBonusTime", "1.45", "MelriLorPointsEnabled", "1", "NumGamesBetweenMelriLorPointsUpsell", "6",
				"NumGamesTillFirstMelriLorPointsUpsell", "2", "MelriLorPointsPerWord", "2"
			};
			for (int i = 0; i < pairs.Length; i += 2)
			{
				settings.Data[pairs[i]] = pairs[i + 1];
			}
			state.RemoteConfig["Settings"] = settings;
			state.Files[BackendServer.CatalogueFile] = "{\"products\": [{\"product_id\": \"com.melrilor.fl.disableads\", " +
				"\"googleplay_product_id\": \"com.melrilor.fl.disableads\", \"name\": \"Remove Adverts\", \"category\": \"upgrades\", " +
				"\"category_order\": 0, \"description\": \"Removes all adverts\", \"price_value\": 0.99, \"localised_price\": \"$0.99\", " +
				"\"currency_code\": \"USD\", \"is_new\": false, \"is_purchased\": false, \"is_consumable\": false, " +
				"\"is_download_only\": false, \"is_discontinued\": false}]}";
			return state;
		}
	}

	internal class UserRecord
	{
		public long Id;
		public string Alias = "";
		public string Name = "";
		public List<AuthRecord> Auth = new List<AuthRecord>();
	}

	// The first auth service of a user is its primary one; for facebook and google the id is the token.
	internal class AuthRecord
	{
		public string Type;
		public string Id;
		public string Token;
	}

	internal class SessionRecord
	{
		public long UserId;
		public long Expires;
	}

	internal class ScoreRecord
	{
		public long UserId;
		public long Score;
		public string ScoreMetadata;
		public long Time;
	}

	internal class MessageRecord
	{
		public int MsgId;
		public string Guid;
		public long ToUser;
		public long FromUser;
		public int Type;
		public long Expires;
		public bool Read;
		public JsonNode Data;
		public JsonNode PushNotification;
	}

	internal class RewardRecord
	{
		public long User;
		public long FromUser;
		public int Amount;
		public int Item;
		public JsonNode Data;
		public bool Claimed;
	}

	// Payload names a file in Files; the server describes it (url, hash, crc) when the config is asked for.
	internal class ResourceRecord
	{
		public int Version = 1;
		public Dictionary<string, string> Data = new Dictionary<string, string>();
		public string Payload = null;
	}
}
