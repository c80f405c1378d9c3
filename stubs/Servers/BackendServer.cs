// Stands in for the maker's backend server: users, sessions, aliases, friends, leaderboards, inbox, rewards, time,
// remote config with its payloads and the product catalogue, as plain JSON over HTTP on 127.0.0.1, state kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.Servers
{
	/// <summary>
	/// Answers each HTTP request in Handle. A GET returns a stored file by its path. Any other
	/// method parses the body as a JSON object, checks the X-App-Version header against the minimum
	/// version, routes by path through Dispatch, and calls Save even when the request fails. Paths
	/// other than time, user creation, login and remote config need a live session_id, which
	/// SessionUser turns into the user. A Failure becomes a JSON error carrying its code and HTTP
	/// status; a JSON parse error gives 400, and any other exception gives 500. The host's setters
	/// run through Change, which, under the same lock, rereads a hand-edited state file, applies
	/// the change and calls Save.
	/// </summary>
	public class BackendServer : JsonServer
	{
		public const string CatalogueFile = "staticProductList.json";
		private const long c_sessionSeconds = 24 * 3600;

		// The client's error codes (MelriLor.FenbeLio.Error) that this server answers with.
		private enum Error
		{
			Unknown = 1000,
			InvalidSession = 1100,
			ExpiredSession = 1101,
			OldAppVersion = 1150,
			InvalidFacebookToken = 1201,
			InvalidGoogleToken = 1210,
			RewardNotValid = 30010,
			RewardAlreadyClaimed = 30011,
			LoginFailed = 50001,
			BindFailed = 50002,
			CreateAccountFailed = 50003,
			UpgradeAccountFailed = 50004,
			LeaderboardScoreNotANumber = 100001,
		}

		private class Failure : Exception
		{
			public int Status;
			public Error Code;
			public Failure(int status, Error code, string message) : base(message)
			{
				Status = status;
				Code = code;
			}
		}

		private BackendState m_state;

		// A real backend learns a facebook player's name from the social network: the host links this to its stand-in (token to name).
		public Func<string, string> FacebookNameOf;

		public string CatalogueUrl { get { return BaseUrl + "/" + CatalogueFile; } }

		protected override object State { get { return m_state; } }

		protected override void Load(string text)
		{
			m_state = text != null ? JsonSerializer.Deserialize<BackendState>(text, s_json) : BackendState.CreateDefault();
		}

		// Sets one value of a remote config resource (created if missing) and raises its version.
		public void SetRemoteConfigValue(string resource, string key, string value)
		{
			Change(() =>
			{
				ChangedResource(resource).Data[key] = value;
			});
		}

		// Serves content at BaseUrl + "/" + path as the payload of a remote config resource (created if missing) and raises its version.
		public void SetRemoteConfigPayload(string resource, string path, string content)
		{
			Change(() =>
			{
				ChangedResource(resource).Payload = path;
				m_state.Files[path] = content;
			});
		}

		// Requests from an app version below this one answer OldAppVersion; null lets every version in.
		public void SetMinAppVersion(string version)
		{
			Change(() => m_state.MinAppVersion = version);
		}

		// Makes two facebook ids friends of each other.
		public void AddFriends(string facebookId, string friendFacebookId)
		{
			Change(() =>
			{
				AddFriend(facebookId, friendFacebookId);
				AddFriend(friendFacebookId, facebookId);
			});
		}

		// The friends of a facebook id (friend's facebook id to alias), for the social network stand-in.
		public Dictionary<string, string> FacebookFriends(string facebookId)
		{
			Dictionary<string, string> friends = new Dictionary<string, string>();
			lock (m_lock)
			{
				ReadEditedState();
				List<string> ids;
				foreach (string id in facebookId != null && m_state.FacebookFriends.TryGetValue(facebookId, out ids) ? ids : new List<string>())
				{
					UserRecord user = m_state.Users.FirstOrDefault(u => u.Auth.Any(a => a.Type == "facebook" && a.Id == id));
					friends[id] = user != null ? user.Alias : id;
				}
			}
			return friends;
		}

		// Serves content at BaseUrl + "/" + path (the product catalogue, config payloads).
		public void SetFile(string path, string content)
		{
			Change(() => m_state.Files[path] = content);
		}

		// Ends every session, so the next request with one answers InvalidSession.
		public void EndSessions()
		{
			Change(() => m_state.Sessions.Clear());
		}

		private void AddFriend(string id, string friend)
		{
			List<string> list;
			if (!m_state.FacebookFriends.TryGetValue(id, out list))
			{
				m_state.FacebookFriends[id] = list = new List<string>();
			}
			if (!list.Contains(friend))
			{
				list.Add(friend);
			}
		}

		// The remote config resource, created if missing, else with its version raised.
		private ResourceRecord ChangedResource(string resource)
		{
			ResourceRecord record;
			if (!m_state.RemoteConfig.TryGetValue(resource, out record))
			{
				m_state.RemoteConfig[resource] = record = new ResourceRecord();
			}
			else
			{
				record.Version++;
			}
			return record;
		}

		private void Change(Action change)
		{
			lock (m_lock)
			{
				ReadEditedState();
				change();
				Save();
			}
		}

		// The state file edited by hand while the server runs is read again before the next request.
		private void ReadEditedState()
		{
			string text = File.Exists(m_stateFile) ? File.ReadAllText(m_stateFile) : m_savedText;
			if (text != m_savedText)
			{
				Load(text);
				m_savedText = text;
			}
		}

		protected override void Handle(HttpListenerContext context)
		{
			int status = 200;
			string text;
			string path = context.Request.Url.AbsolutePath;
			try
			{
				if (context.Request.HttpMethod == "GET")
				{
					lock (m_lock)
					{
						ReadEditedState();
						if (!m_state.Files.TryGetValue(path.TrimStart('/'), out text))
						{
							throw new Failure(404, Error.Unknown, "No file " + path);
						}
					}
				}
				else
				{
					string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					JsonObject args = (string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject) ?? new JsonObject();
					lock (m_lock)
					{
						try
						{
							ReadEditedState();
							CheckAppVersion(context.Request.Headers["X-App-Version"]);
							text = Dispatch(path, args).ToJsonString();
						}
						finally
						{
							Save();
						}
					}
				}
			}
			catch (Failure failure)
			{
				status = failure.Status;
				text = new JsonObject { ["error"] = (int)failure.Code, ["message"] = failure.Message }.ToJsonString();
			}
			catch (Exception exception)
			{
				status = exception is JsonException ? 400 : 500;
				text = new JsonObject { ["error"] = (int)Error.Unknown, ["message"] = exception.Message }.ToJsonString();
			}
			Respond(context, status, "application/json", Encoding.UTF8.GetBytes(text));
		}

		private void CheckAppVersion(string appVersion)
		{
			if (string.IsNullOrEmpty(m_state.MinAppVersion))
			{
				return;
			}
			Version have, need;
			bool old = Version.TryParse(appVersion ?? "0.0", out have) && Version.TryParse(m_state.MinAppVersion, out need)
				? have < need : string.CompareOrdinal(appVersion ?? "", m_state.MinAppVersion) < 0;
			if (old)
			{
				throw new Failure(426, Error.OldAppVersion, "App version " + appVersion + " is below " + m_state.MinAppVersion);
			}
		}

		private JsonObject Dispatch(string path, JsonObject args)
		{
			switch (path)
			{
				case "/time":
					return new JsonObject { ["utc"] = Now() };
				case "/user/login/create":
					return CreateUser(args);
				case "/user/login/login":
					return Login(args);
				case "/remote_config/get":
					return RemoteConfig();
			}
			if (!path.StartsWith("/user/") && !path.StartsWith("/leaderboards/") && !path.StartsWith("/inbox/") && !path.StartsWith("/reward/"))
			{
				throw new Failure(404, Error.Unknown, "No such request " + path);
			}
			UserRecord user = SessionUser(args);
			switch (path)
			{
				case "/user/login/upgrade":
					return AddAuth(user, args, true);
				case "/user/login/attach":
					return AddAuth(user, args, false);
				case "/user/login/friendslist":
					return new JsonObject { ["friends"] = new JsonArray(Friends(user).Select(f => (JsonNode)UserJson(f, false)).ToArray()) };
				case "/user/alias":
					return SetAlias(user, args);
				case "/leaderboards/post":
					return PostScores(user, args);
				case "/leaderboards/get":
					return GetLeaderboard(user, args["leaderboards"] as JsonObject ?? new JsonObject());
				case "/inbox/get":
					return GetInbox(user);
				case "/inbox/set_message_read":
					return SetMessageRead(user, args);
				case "/inbox/user_send_user_message":
					return SendMessage(user, args);
				case "/reward/create":
					return CreateReward(user, args["reward"] as JsonObject ?? new JsonObject());
				case "/reward/award":
					return AwardReward(user, Str(args, "guid"));
			}
			throw new Failure(404, Error.Unknown, "No such request " + path);
		}

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		private static string Str(JsonObject o, string key)
		{
			JsonValue value = o[key] as JsonValue;
			string text;
			return value != null && value.TryGetValue(out text) ? text : (value != null ? value.ToJsonString() : null);
		}

		private static long? Num(JsonObject o, string key)
		{
			JsonValue value = o[key] as JsonValue;
			long l;
			double d;
			string s;
			if (value == null)
			{
				return null;
			}
			if (value.TryGetValue(out l))
			{
				return l;
			}
			if (value.TryGetValue(out d))
			{
				return (long)d;
			}
			return value.TryGetValue(out s) && long.TryParse(s, out l) ? l : (long?)null;
		}

		private static bool Flag(JsonObject o, string key)
		{
			bool b;
			JsonValue value = o[key] as JsonValue;
			return value != null && (value.TryGetValue(out b) ? b : Num(o, key).GetValueOrDefault() != 0);
		}

		private static string NewGuid()
		{
			return Guid.NewGuid().ToString("N");
		}

		// A user as the client reads it: its primary auth service under "auth" (the token only for the user itself).
		private static JsonObject UserJson(UserRecord user, bool withToken)
		{
			JsonObject auth = new JsonObject { ["type"] = user.Auth[0].Type, ["id"] = user.Auth[0].Id };
			if (withToken)
			{
				auth["token"] = user.Auth[0].Token;
			}
			return new JsonObject { ["id"] = user.Id, ["alias"] = user.Alias, ["name"] = user.Name, ["auth"] = auth };
		}

		private JsonObject LoginJson(UserRecord user, string sessionId)
		{
			return new JsonObject { ["user"] = UserJson(user, true), ["session_id"] = sessionId };
		}

		private UserRecord FindUser(long id)
		{
			return m_state.Users.FirstOrDefault(u => u.Id == id);
		}

		private UserRecord FindByAuth(string type, string token)
		{
			return m_state.Users.FirstOrDefault(u => u.Auth.Any(a => a.Type == type && a.Token == token));
		}

		private UserRecord SessionUser(JsonObject args)
		{
			string id = Str(args, "session_id");
			SessionRecord session;
			if (string.IsNullOrEmpty(id) || !m_state.Sessions.TryGetValue(id, out session) || FindUser(session.UserId) == null)
			{
				throw new Failure(401, Error.InvalidSession, "Invalid session");
			}
			if (session.Expires <= Now())
			{
				m_state.Sessions.Remove(id);
				throw new Failure(401, Error.ExpiredSession, "Session expired");
			}
			return FindUser(session.UserId);
		}

		// Reads the "login" argument; a facebook or google token names its player, so it is also the auth id.
		private static AuthRecord ReadAuth(JsonObject args, Error failure)
		{
			JsonObject login = args["login"] as JsonObject ?? new JsonObject();
			AuthRecord auth = new AuthRecord { Type = Str(login, "type"), Token = Str(login, "token") };
			if (auth.Type == "facebook" || auth.Type == "google")
			{
				if (string.IsNullOrEmpty(auth.Token))
				{
					throw new Failure(400, auth.Type == "facebook" ? Error.InvalidFacebookToken : Error.InvalidGoogleToken, "Invalid " + auth.Type + " token");
				}
				auth.Id = auth.Token;
			}
			else if (auth.Type != "guid")
			{
				throw new Failure(400, failure, "Unknown login type " + auth.Type);
			}
			return auth;
		}

		private JsonObject CreateUser(JsonObject args)
		{
			AuthRecord auth = ReadAuth(args, Error.CreateAccountFailed);
			if (auth.Type == "guid")
			{
				do
				{
					auth.Id = NewGuid().Substring(0, 8);
				}
				while (m_state.Users.Any(u => u.Auth.Any(a => a.Type == "guid" && a.Id == auth.Id)));
				auth.Token = NewGuid();
			}
			else if (FindByAuth(auth.Type, auth.Token) != null)
			{
				throw new Failure(400, Error.CreateAccountFailed, "A user with this " + auth.Type + " login exists");
			}
			UserRecord user = new UserRecord { Id = m_state.NextUserId++ };
			user.Auth.Add(auth);
			NameFromFacebook(user, auth);
			m_state.Users.Add(user);
			return new JsonObject { ["user"] = UserJson(user, true) };
		}

		private JsonObject Login(JsonObject args)
		{
			AuthRecord auth = ReadAuth(args, Error.LoginFailed);
			UserRecord user = string.IsNullOrEmpty(auth.Token) ? null : FindByAuth(auth.Type, auth.Token);
			if (user == null)
			{
				throw new Failure(400, Error.LoginFailed, "No user with this " + auth.Type + " login");
			}
			NameFromFacebook(user, auth);
			string sessionId = NewGuid();
			m_state.Sessions[sessionId] = new SessionRecord { UserId = user.Id, Expires = Now() + c_sessionSeconds };
			return new JsonObject { ["login"] = LoginJson(user, sessionId) };
		}

		// Upgrade makes the new login the user's primary one (a guest user only); attach adds it after the others.
		private JsonObject AddAuth(UserRecord user, JsonObject args, bool upgrade)
		{
			Error failure = upgrade ? Error.UpgradeAccountFailed : Error.BindFailed;
			AuthRecord auth = ReadAuth(args, failure);
			if (auth.Type == "guid" || FindByAuth(auth.Type, auth.Token) != null || user.Auth.Any(a => a.Type == auth.Type)
				|| (upgrade && user.Auth[0].Type != "guid"))
			{
				throw new Failure(400, failure, "Cannot add this " + auth.Type + " login to user " + user.Id);
			}
			user.Auth.Insert(upgrade ? 0 : user.Auth.Count, auth);
			NameFromFacebook(user, auth);
			return new JsonObject { [upgrade ? "login" : "bind"] = LoginJson(user, Str(args, "session_id")) };
		}

		private void NameFromFacebook(UserRecord user, AuthRecord auth)
		{
			if (auth.Type == "facebook" && FacebookNameOf != null)
			{
				user.Name = FacebookNameOf(auth.Token) ?? user.Name;
			}
		}

		private List<UserRecord> Friends(UserRecord user)
		{
			HashSet<string> ids = new HashSet<string>();
			foreach (AuthRecord a in user.Auth.Where(a => a.Type == "facebook"))
			{
				List<string> list;
				if (m_state.FacebookFriends.TryGetValue(a.Id, out list))
				{
					ids.UnionWith(list);
				}
			}
			return m_state.Users.Where(u => u != user && u.Auth.Any(a => a.Type == "facebook" && ids.Contains(a.Id))).ToList();
		}

		private JsonObject SetAlias(UserRecord user, JsonObject args)
		{
			string alias = Str(args, "alias");
			if (string.IsNullOrWhiteSpace(alias))
			{
				throw new Failure(400, Error.Unknown, "Empty alias");
			}
			user.Alias = alias;
			return new JsonObject { ["alias"] = alias };
		}

		private List<ScoreRecord> Board(string name)
		{
			List<ScoreRecord> board;
			if (!m_state.Leaderboards.TryGetValue(name ?? "", out board))
			{
				board = new List<ScoreRecord>();
			}
			return board.OrderByDescending(s => s.Score).ThenBy(s => s.Time).ToList();
		}

		private JsonObject PostScores(UserRecord user, JsonObject args)
		{
			JsonNode node = args["leaderboards"];
			List<JsonObject> posts = node is JsonArray ? node.AsArray().OfType<JsonObject>().ToList() : new List<JsonObject> { node as JsonObject ?? new JsonObject() };
			JsonArray submissions = new JsonArray();
			foreach (JsonObject post in posts)
			{
				string name = Str(post, "name");
				long? score = Num(post, "score");
				if (score == null)
				{
					throw new Failure(400, Error.LeaderboardScoreNotANumber, "Score is not a number");
				}
				List<ScoreRecord> board;
				if (!m_state.Leaderboards.TryGetValue(name ?? "", out board))
				{
					m_state.Leaderboards[name ?? ""] = board = new List<ScoreRecord>();
				}
				ScoreRecord mine = board.FirstOrDefault(s => s.UserId == user.Id);
				bool high = mine == null || score.Value > mine.Score;
				if (mine == null)
				{
					board.Add(mine = new ScoreRecord { UserId = user.Id });
				}
				if (high)
				{
					mine.Score = score.Value;
					mine.ScoreMetadata = Str(post, "score_metadata");
					mine.Time = Now();
				}
				int rank = Board(name).FindIndex(s => s.UserId == user.Id) + 1;
				submissions.Add(new JsonObject { ["name"] = name, ["rank"] = rank, ["highscore"] = high, ["score"] = mine.Score });
			}
			return new JsonObject { ["submissions"] = submissions };
		}

		// "user_and_friends" ranks the user and friends among themselves; "all" and "all_top" rank everyone.
		private JsonObject GetLeaderboard(UserRecord user, JsonObject query)
		{
			string type = Str(query, "type");
			List<ScoreRecord> scores = Board(Str(query, "name"));
			if (type == "user_and_friends")
			{
				HashSet<long> ids = new HashSet<long>(Friends(user).Select(f => f.Id)) { user.Id };
				scores = scores.Where(s => ids.Contains(s.UserId)).ToList();
			}
			else if (type != "all" && type != "all_top")
			{
				throw new Failure(400, Error.Unknown, "Unknown leaderboard type " + type);
			}
			long max = Num(query, "max_results") ?? 0;
			JsonArray list = new JsonArray();
			for (int i = 0; i < scores.Count && (max <= 0 || i < max); ++i)
			{
				UserRecord owner = FindUser(scores[i].UserId);
				JsonObject entry = new JsonObject { ["user_id"] = scores[i].UserId, ["score"] = scores[i].Score, ["alias"] = owner != null ? owner.Alias : "", ["rank"] = i + 1 };
				if (Flag(query, "score_metadata") && scores[i].ScoreMetadata != null)
				{
					entry["score_metadata"] = scores[i].ScoreMetadata;
				}
				list.Add(entry);
			}
			return new JsonObject { ["leaderboard"] = list };
		}

		private JsonObject GetInbox(UserRecord user)
		{
			JsonArray list = new JsonArray();
			foreach (MessageRecord m in m_state.Inbox.Where(m => m.ToUser == user.Id && (m.Expires == 0 || m.Expires > Now())))
			{
				JsonObject message = new JsonObject { ["guid"] = m.Guid, ["type"] = m.Type, ["expires"] = m.Expires, ["read"] = m.Read, ["msg_id"] = m.MsgId, ["from"] = m.FromUser };
				if (m.Data != null)
				{
					message["data"] = m.Data.DeepClone();
				}
				if (m.PushNotification != null)
				{
					message["push_notification"] = m.PushNotification.DeepClone();
				}
				list.Add(message);
			}
			return new JsonObject { ["messages"] = list };
		}

		private JsonObject SetMessageRead(UserRecord user, JsonObject args)
		{
			long id = Num(args, "id") ?? 0;
			MessageRecord message = m_state.Inbox.FirstOrDefault(m => m.MsgId == id && m.ToUser == user.Id);
			if (message == null)
			{
				throw new Failure(404, Error.Unknown, "No message " + id);
			}
			message.Read = true;
			return new JsonObject { ["id"] = id };
		}

		private JsonObject SendMessage(UserRecord user, JsonObject args)
		{
			long to = Num(args, "user_id") ?? 0;
			if (FindUser(to) == null)
			{
				throw new Failure(404, Error.Unknown, "No user " + to);
			}
			long days = Num(args, "expiry_days") ?? 0;
			MessageRecord message = new MessageRecord
			{
				MsgId = m_state.NextMessageId++, Guid = NewGuid(), ToUser = to, FromUser = user.Id, Type = (int)(Num(args, "type") ?? 0),
				Expires = days > 0 ? Now() + days * 86400 : 0, Data = args["content"] != null ? args["content"].DeepClone() : null,
				PushNotification = args["push_notification"] != null ? args["push_notification"].DeepClone() : null,
			};
			m_state.Inbox.Add(message);
			return new JsonObject { ["msg_id"] = message.MsgId, ["guid"] = message.Guid };
		}

		private JsonObject CreateReward(UserRecord user, JsonObject reward)
		{
			long to = Num(reward, "user") ?? 0;
			if (FindUser(to) == null)
			{
				throw new Failure(400, Error.RewardNotValid, "No user " + to);
			}
			string guid = NewGuid();
			m_state.Rewards[guid] = new RewardRecord
			{
				User = to, FromUser = user.Id, Amount = (int)(Num(reward, "amount") ?? 0), Item = (int)(Num(reward, "item") ?? 0),
				Data = reward["data"] != null ? reward["data"].DeepClone() : null,
			};
			return new JsonObject { ["guid"] = guid };
		}

		private JsonObject AwardReward(UserRecord user, string guid)
		{
			RewardRecord reward;
			if (guid == null || !m_state.Rewards.TryGetValue(guid, out reward) || reward.User != user.Id)
			{
				throw new Failure(400, Error.RewardNotValid, "No reward " + guid + " for user " + user.Id);
			}
			if (reward.Claimed)
			{
				throw new Failure(400, Error.RewardAlreadyClaimed, "Reward " + guid + " already claimed");
			}
			reward.Claimed = true;
			return new JsonObject
			{
				["guid"] = guid, ["user"] = reward.User, ["amount"] = reward.Amount, ["item"] = reward.Item, ["from"] = reward.FromUser,
				["data"] = reward.Data != null ? reward.Data.DeepClone() : null,
			};
		}

		private JsonObject RemoteConfig()
		{
			JsonObject resources = new JsonObject();
			int index = 0;
			foreach (KeyValuePair<string, ResourceRecord> pair in m_state.RemoteConfig)
			{
				++index;
				JsonObject data = new JsonObject();
				foreach (KeyValuePair<string, string> value in pair.Value.Data)
				{
					data[value.Key] = value.Value;
				}
				JsonObject resource = new JsonObject { ["version"] = pair.Value.Version.ToString(), ["data"] = data };
				string content;
				if (pair.Value.Payload != null && m_state.Files.TryGetValue(pair.Value.Payload, out content))
				{
					byte[] bytes = Encoding.UTF8.GetBytes(content);
					resource["payload"] = new JsonObject
					{
						["guid"] = pair.Key + "-" + pair.Value.Version, ["id"] = index, ["url"] = BaseUrl + "/" + pair.Value.Payload,
						["hash"] = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(), ["alias"] = pair.Key,
						["crc"] = Crc32(bytes), ["version"] = pair.Value.Version,
					};
				}
				resources[pair.Key] = resource;
			}
			return new JsonObject { ["resources"] = resources };
		}

		private static long Crc32(byte[] bytes)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in bytes)
			{
				crc ^= b;
				for (int k = 0; k < 8; ++k)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return ~crc;
		}
	}
}
