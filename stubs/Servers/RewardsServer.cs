// Stands in for the outside rewards service that the rewards module (Zenmeza*) calls: API and user sessions, settings,
// the app and its achievements, points with daily caps, the account, rewards with their images, e-mail registration
// and redemption (and the geo-IP lookup it makes at start), as JSON over HTTP on 127.0.0.1,
// state kept in a file. Errors answer 4xx with {"errors":[{field,message}]}.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Stubs.Servers
{
	/// <summary>
	/// Handle reads the whole body and parses it as JSON; unparsable text fails with 400 before the
	/// lock is taken. Under m_lock, a GET under images/ is drawn by Image, and every other request
	/// goes to Dispatch; the state is then saved in a finally block, so changes made before a later
	/// failure are still written. Dispatch checks in order: the empty path echoes, geoip needs no
	/// header, then the app secret is checked, then four routes need a known API session token,
	/// guest sign-in creates a user, and the remaining routes need a user session token that names
	/// an existing user, else 401, with unmatched routes answering 404. Achieve cuts awarded points
	/// to what is left of today's caps, counted from UTC midnight. Redeem checks per-reward stock,
	/// the app's daily redemption count and the user's points before it changes anything. Any
	/// exception other than Failure becomes a 500 carrying its message.
	/// </summary>
	public class RewardsServer : JsonServer
	{
		public const string DefaultAppSecret = "rewards-app-secret";
		private const string c_appSecretHeader = "X-Zenmeza-App-Secret";
		private const string c_apiTokenHeader = "X-Zenmeza-API-Session-Token";
		private const string c_userTokenHeader = "X-Zenmeza-User-Session-Token";
		private static readonly Regex s_email = new Regex(@"^[^@\s""]+@[^@\s""]+\.[A-Za-z]{2,}$");

		private class Failure : Exception
		{
			public int Status;
			public string Field;
			public Failure(int status, string field, string message) : base(message)
			{
				Status = status;
				Field = field;
			}
		}

		private RewardsState m_state;

		// The secret the app sends in X-Zenmeza-App-Secret (the scene's ZenmezaManager.androidAppID); others are refused.
		public string AppSecret { get; set; } = DefaultAppSecret;

		protected override object State { get { return m_state; } }

		protected override void Load(string text)
		{
			m_state = text != null ? JsonSerializer.Deserialize<RewardsState>(text, s_json) : RewardsState.CreateDefault();
		}

		// Daily caps: points per user ("LP maxed"), points for the whole app and redemptions for the whole app
		// (both "Redemption Limit reached").
		public void SetLimits(long userDailyLp, long appDailyLp, int appDailyRedemptions)
		{
			lock (m_lock)
			{
				m_state.DailyUserLp = userDailyLp;
				m_state.DailyAppLp = appDailyLp;
				m_state.DailyAppRedemptions = appDailyRedemptions;
				Save();
			}
		}

		protected override void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath.Trim('/');
			int status = 200;
			string type = "application/json";
			byte[] bytes;
			try
			{
				string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
				JsonNode parsed;
				try
				{
					parsed = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);
				}
				catch (JsonException)
				{
					throw new Failure(400, "body", "invalid");
				}
				lock (m_lock)
				{
					try
					{
						if (request.HttpMethod == "GET" && path.StartsWith("images/"))
						{
							bytes = Image(path.Substring(7));
							type = "image/png";
						}
						else
						{
							bytes = Encoding.UTF8.GetBytes(Dispatch(request, path, parsed as JsonObject ?? new JsonObject(), parsed).ToJsonString());
						}
					}
					finally
					{
						Save();
					}
				}
			}
			catch (Exception exception)
			{
				Failure failure = exception as Failure ?? new Failure(500, "server", exception.Message);
				status = failure.Status;
				JsonObject error = new JsonObject { ["field"] = failure.Field, ["message"] = failure.Message };
				bytes = Encoding.UTF8.GetBytes(new JsonObject { ["errors"] = new JsonArray(error) }.ToJsonString());
			}
			Respond(context, status, type, bytes);
		}

		private JsonNode Dispatch(HttpListenerRequest request, string path, JsonObject args, JsonNode body)
		{
			string route = request.HttpMethod + " " + path;
			if (path == "")
			{
				return Echo(request, body);
			}
			if (route == "GET geoip")
			{
				// The geo-IP lookup the module makes at start: the caller's address, with no location known for it here.
				return new JsonObject { ["ip"] = request.RemoteEndPoint.Address.ToString() };
			}
			if (request.Headers[c_appSecretHeader] != AppSecret)
			{
				throw new Failure(401, c_appSecretHeader, "invalid");
			}
			switch (route)
			{
				case "POST api/session":
					return ApiSession(request.QueryString);
				case "GET settings":
					return new JsonObject { ["settings"] = new JsonObject { ["sdk.enabled"] = m_state.SdkEnabled ? "true" : "false" } };
				case "GET app":
					return App();
				case "POST user/session/email":
					return EmailLogin(args);
			}
			if (route == "POST user/session/guest" || route == "POST user/achievements" || route == "POST user/session/emailonly" || route == "POST user/reward/email_redemption")
			{
				if (!m_state.ApiSessions.ContainsKey(request.Headers[c_apiTokenHeader] ?? ""))
				{
					throw new Failure(401, c_apiTokenHeader, "invalid");
				}
			}
			if (route == "POST user/session/guest")
			{
				RewardsState.User guest = new RewardsState.User { Id = m_state.NextUserId++ };
				m_state.Users.Add(guest);
				return new JsonObject { [c_userTokenHeader] = NewSession(guest) };
			}
			long userId;
			RewardsState.User user = m_state.UserSessions.TryGetValue(request.Headers[c_userTokenHeader] ?? "", out userId) ? m_state.Users.FirstOrDefault(u => u.Id == userId) : null;
			if (user == null)
			{
				throw new Failure(401, c_userTokenHeader, "invalid");
			}
			switch (route)
			{
				case "GET user/achievements":
					return UserAchievements(user);
				case "POST user/achievements":
					return Achieve(user, args["achievement_ids"] as JsonArray);
				case "POST user/location":
					return Locate(user, Str(args, "latlng"));
				case "GET user/account":
					return Account(user);
				case "PUT user/account":
					return UpdateAccount(user, args);
				case "GET user/reward":
					return new JsonObject { ["rewards"] = new JsonArray(m_state.Rewards.Select(r => (JsonNode)RewardJson(r)).ToArray()) };
				case "POST user/session/emailonly":
					return EmailOnly(request.Headers[c_userTokenHeader], user, Str(args, "email"));
				case "POST user/reward/email_redemption":
					return Redeem(user, args["reward_ids"] as JsonArray, Str(args, "email"));
			}
			throw new Failure(404, "path", "unknown request " + route);
		}

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		private static long DayStart()
		{
			return new DateTimeOffset(DateTime.UtcNow.Date, TimeSpan.Zero).ToUnixTimeSeconds();
		}

		private static string Str(JsonObject o, string key)
		{
			JsonValue value = o[key] as JsonValue;
			string text;
			return value != null && value.TryGetValue(out text) ? text : (value != null ? value.ToJsonString() : null);
		}

		private static string NewToken()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
		}

		private string NewSession(RewardsState.User user)
		{
			string token = NewToken();
			m_state.UserSessions[token] = user.Id;
			return token;
		}

		private static string CheckEmail(string email)
		{
			if (email == null || !s_email.IsMatch(email.Trim()))
			{
				throw new Failure(400, "email", "invalid");
			}
			return email.Trim().ToLowerInvariant();
		}

		private RewardsState.User FindByEmail(string email)
		{
			return m_state.Users.FirstOrDefault(u => u.Email == email);
		}

		private static JsonObject Color(int[] rgb)
		{
			return new JsonObject { ["R"] = rgb[0], ["G"] = rgb[1], ["B"] = rgb[2] };
		}

		// The test page's request: what arrived, and whether its user token names a session.
		private JsonObject Echo(HttpListenerRequest request, JsonNode body)
		{
			JsonObject headers = new JsonObject();
			foreach (string name in request.Headers.AllKeys.Where(k => k.StartsWith("X-Zenmeza-", StringComparison.OrdinalIgnoreCase)))
			{
				headers[name] = request.Headers[name];
			}
			bool known = m_state.UserSessions.ContainsKey(request.Headers[c_userTokenHeader] ?? "");
			return new JsonObject { ["method"] = request.HttpMethod, ["headers"] = headers, ["body"] = body != null ? body.DeepClone() : null, ["user_session_valid"] = known };
		}

		private JsonObject ApiSession(NameValueCollection query)
		{
			Dictionary<string, string> device = new Dictionary<string, string> { ["created"] = Now().ToString() };
			foreach (string key in query.AllKeys.Where(k => k != null))
			{
				device[key] = query[key];
			}
			string token = NewToken();
			m_state.ApiSessions[token] = device;
			return new JsonObject { [c_apiTokenHeader] = token };
		}

		private JsonObject App()
		{
			JsonArray achievements = new JsonArray();
			foreach (RewardsState.Achievement a in m_state.Achievements)
			{
				achievements.Add(new JsonObject { ["id"] = a.Id, ["name"] = a.Name, ["lp"] = a.Lp, ["description"] = a.Description });
			}
			return new JsonObject
			{
				["name"] = m_state.AppName, ["achievements"] = achievements, ["achievable_lp"] = m_state.DailyUserLp.ToString(),
				["total_lp_earned"] = m_state.Awards.Sum(a => a.Lp), ["text_color"] = Color(m_state.TextColor), ["background_color"] = Color(m_state.BackgroundColor),
			};
		}

		private JsonObject UserAchievements(RewardsState.User user)
		{
			JsonArray list = new JsonArray();
			List<RewardsState.Award> awards = m_state.Awards.Where(a => a.UserId == user.Id).ToList();
			foreach (RewardsState.Award a in awards)
			{
				string date = DateTimeOffset.FromUnixTimeSeconds(a.Time).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				list.Add(new JsonObject { ["id"] = a.AchievementId, ["date"] = date, ["lp"] = a.Lp });
			}
			return new JsonObject { ["achievements"] = list, ["achieved_lp"] = awards.Sum(a => a.Lp), ["total_lp"] = user.TotalLp };
		}

		// Awards each achievement, cut to what is left of today's caps; none left answers the cap's error.
		private JsonObject Achieve(RewardsState.User user, JsonArray ids)
		{
			List<RewardsState.Achievement> achieved = new List<RewardsState.Achievement>();
			foreach (JsonNode id in ids ?? new JsonArray())
			{
				RewardsState.Achievement a = m_state.Achievements.FirstOrDefault(x => id is JsonValue && x.Id == id.ToString());
				if (a == null)
				{
					throw new Failure(400, "achievement_ids", "invalid");
				}
				achieved.Add(a);
			}
			if (achieved.Count == 0)
			{
				throw new Failure(400, "achievement_ids", "invalid");
			}
			long today = DayStart();
			long userLeft = m_state.DailyUserLp - m_state.Awards.Where(a => a.UserId == user.Id && a.Time >= today).Sum(a => a.Lp);
			long appLeft = m_state.DailyAppLp - m_state.Awards.Where(a => a.Time >= today).Sum(a => a.Lp);
			if (userLeft <= 0)
			{
				throw new Failure(400, "lp", "LP maxed");
			}
			if (appLeft <= 0)
			{
				throw new Failure(400, "lp", "Redemption Limit reached");
			}
			long total = 0;
			foreach (RewardsState.Achievement a in achieved)
			{
				long lp = Math.Min(a.Lp, Math.Min(userLeft, appLeft));
				if (lp > 0)
				{
					m_state.Awards.Add(new RewardsState.Award { UserId = user.Id, AchievementId = a.Id, Lp = lp, Time = Now() });
					user.TotalLp += lp;
					userLeft -= lp;
					appLeft -= lp;
					total += lp;
				}
			}
			return new JsonObject { ["lp"] = total, ["total_lp"] = user.TotalLp };
		}

		private static JsonObject Locate(RewardsState.User user, string latlng)
		{
			string[] parts = (latlng ?? "").Split(',');
			double lat, lng;
			if (parts.Length != 2 || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
				|| !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lng) || Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
			{
				throw new Failure(400, "latlng", "invalid");
			}
			user.Latlng = lat.ToString(CultureInfo.InvariantCulture) + "," + lng.ToString(CultureInfo.InvariantCulture);
			return new JsonObject { ["latlng"] = user.Latlng };
		}

		private static JsonObject Account(RewardsState.User user)
		{
			JsonObject account = new JsonObject { ["is_guest"] = user.Email == null, ["total_lp"] = user.TotalLp, ["email"] = user.Email, ["zipcode"] = user.Zipcode };
			foreach (KeyValuePair<string, string> pair in user.Profile)
			{
				account[pair.Key] = pair.Value;
			}
			return account;
		}

		// Stores the profile values sent; an e-mail (when sent) must be valid and not another user's; zipcode is digits or empty.
		private JsonObject UpdateAccount(RewardsState.User user, JsonObject args)
		{
			string email = Str(args, "email");
			if (!string.IsNullOrEmpty(email))
			{
				email = CheckEmail(email);
				RewardsState.User owner = FindByEmail(email);
				if (owner != null && owner != user)
				{
					throw new Failure(400, "email", "taken");
				}
			}
			string zip = Str(args, "zipcode");
			int zipcode = 0;
			if (!string.IsNullOrEmpty(zip) && !int.TryParse(zip.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out zipcode))
			{
				throw new Failure(400, "zipcode", "invalid");
			}
			if (args.ContainsKey("zipcode"))
			{
				user.Zipcode = string.IsNullOrEmpty(zip) ? (int?)null : zipcode;
			}
			if (!string.IsNullOrEmpty(email))
			{
				user.Email = email;
			}
			foreach (KeyValuePair<string, JsonNode> pair in args.Where(p => p.Key != "email" && p.Key != "zipcode" && p.Key != "total_lp" && p.Key != "is_guest"))
			{
				user.Profile[pair.Key] = Str(args, pair.Key);
			}
			return Account(user);
		}

		// A guest takes the e-mail, or, when a user already has it, its points and achievements move to that user and
		// its sessions now name that user.
		private JsonObject EmailOnly(string token, RewardsState.User user, string email)
		{
			email = CheckEmail(email);
			RewardsState.User owner = FindByEmail(email);
			if (user.Email != null && user.Email != email)
			{
				throw new Failure(400, "email", "already registered");
			}
			if (user.Email == null && owner == null)
			{
				user.Email = email;
			}
			else if (user.Email == null)
			{
				owner.TotalLp += user.TotalLp;
				m_state.Awards.Where(a => a.UserId == user.Id).ToList().ForEach(a => a.UserId = owner.Id);
				m_state.Redemptions.Where(r => r.UserId == user.Id).ToList().ForEach(r => r.UserId = owner.Id);
				foreach (string key in m_state.UserSessions.Where(p => p.Value == user.Id).Select(p => p.Key).ToList())
				{
					m_state.UserSessions[key] = owner.Id;
				}
				m_state.Users.Remove(user);
				user = owner;
			}
			return new JsonObject { [c_userTokenHeader] = token, ["email"] = user.Email, ["is_guest"] = false, ["total_lp"] = user.TotalLp };
		}

		// Signs in a registered e-mail; the first sign-in sets the password, later ones must match it.
		private JsonObject EmailLogin(JsonObject args)
		{
			RewardsState.User user = FindByEmail(CheckEmail(Str(args, "email")));
			string password = Str(args, "password");
			if (user == null)
			{
				throw new Failure(400, "email", "not found");
			}
			if (string.IsNullOrEmpty(password))
			{
				throw new Failure(400, "password", "invalid");
			}
			string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(user.Id + ":" + password)));
			if (user.PasswordHash != null && user.PasswordHash != hash)
			{
				throw new Failure(400, "password", "invalid");
			}
			user.PasswordHash = hash;
			return new JsonObject { [c_userTokenHeader] = NewSession(user), ["email"] = user.Email, ["total_lp"] = user.TotalLp };
		}

		private JsonObject RewardJson(RewardsState.Reward r)
		{
			JsonObject images = new JsonObject();
			foreach (string size in new[] { "S", "M", "L" })
			{
				images[size] = BaseUrl + "/images/" + Uri.EscapeDataString(r.Id) + "_" + size + ".png";
			}
			return new JsonObject
			{
				["id"] = r.Id, ["name"] = r.Name, ["description"] = r.Description, ["lp"] = r.Lp, ["tos_text"] = r.TosText,
				["brand_name"] = r.BrandName, ["redemptions_remaining"] = r.RedemptionsRemaining, ["image_urls"] = images,
			};
		}

		private JsonObject Redeem(RewardsState.User user, JsonArray ids, string email)
		{
			List<RewardsState.Reward> rewards = new List<RewardsState.Reward>();
			foreach (JsonNode id in ids ?? new JsonArray())
			{
				RewardsState.Reward r = m_state.Rewards.FirstOrDefault(x => id is JsonValue && x.Id == id.ToString());
				if (r == null)
				{
					throw new Failure(400, "reward_ids", "invalid");
				}
				rewards.Add(r);
			}
			if (rewards.Count == 0)
			{
				throw new Failure(400, "reward_ids", "invalid");
			}
			email = CheckEmail(email);
			long today = DayStart();
			if (rewards.Any(r => r.RedemptionsRemaining < rewards.Count(x => x == r))
				|| m_state.Redemptions.Count(x => x.Time >= today) + rewards.Count > m_state.DailyAppRedemptions)
			{
				throw new Failure(400, "reward_ids", "Redemption Limit reached");
			}
			long cost = rewards.Sum(r => r.Lp);
			if (cost > user.TotalLp)
			{
				throw new Failure(400, "lp", "not affordable");
			}
			foreach (RewardsState.Reward r in rewards)
			{
				r.RedemptionsRemaining--;
				m_state.Redemptions.Add(new RewardsState.Redemption { UserId = user.Id, RewardId = r.Id, Email = email, Lp = r.Lp, Time = Now() });
			}
			user.TotalLp -= cost;
			return new JsonObject { ["lp"] = cost, ["total_lp"] = user.TotalLp };
		}

		// A solid PNG in the reward's colour: S 32, M 64, L 128 pixels square.
		private byte[] Image(string name)
		{
			int cut = name.LastIndexOf('_');
			RewardsState.Reward reward = cut > 0 && name.EndsWith(".png") ? m_state.Rewards.FirstOrDefault(r => r.Id == Uri.UnescapeDataString(name.Substring(0, cut))) : null;
			int size = reward == null ? 0 : Array.IndexOf(new[] { "S.png", "M.png", "L.png" }, name.Substring(cut + 1));
			if (size < 0 || reward == null)
			{
				throw new Failure(404, "image", "unknown image " + name);
			}
			int side = 32 << size;
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + side * 3];
				for (int x = 0; x < side; ++x)
				{
					row[1 + x * 3] = (byte)reward.Color[0];
					row[2 + x * 3] = (byte)reward.Color[1];
					row[3 + x * 3] = (byte)reward.Color[2];
				}
				for (int y = 0; y < side; ++y)
				{
					z.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = { 0, 0, 0, 0, 0, 0, 0, 0, 8, 2, 0, 0, 0 };
			BinaryPrimitives.WriteInt32BigEndian(header, side);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), side);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", packed.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			BinaryPrimitives.WriteInt32BigEndian(chunk.AsSpan(0), data.Length);
			Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
			data.CopyTo(chunk, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; ++i)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; ++k)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), ~crc);
			s.Write(chunk, 0, chunk.Length);
		}
	}
}
