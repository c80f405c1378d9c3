/*
 * Each test boots the game through TestGame, advances it with host commands such as "frames",
 * "send" and "net off", and reads the results back from the game's singletons and services. It
 * also checks the local backend that serves the game, both by posting JSON to it directly (Call,
 * OtherPlayer) and by reading its stored state from backend.json in the game folder (ServerUsers).
 * Several tests dispose one TestGame and start another on the same folder, which acts as a restart
 * on the same device, so stored keys and server data carry over. Singletons are read while the
 * current TestGame is alive, because the assertions are about that run's state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Facebook;
using MelriLor.Core.Storage;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.FenbeLio.Tasks;
using Xunit;

// The backend jobs: guest login, remote config, leaderboards, Facebook sign-in, the calls no screen makes yet, forced upgrade.
public class BackendTests
{
	/// <summary>
	/// Looked up on every use rather than cached, so a test that starts a second TestGame reads
	/// whatever instance is current at that point.
	/// </summary>
	private static ProfileManager Profile { get { return Singleton<ProfileManager>.Instance; } }

	/// <summary>
	/// Resolved through CoreObjectManager at call time, for the same reason as Profile.
	/// </summary>
	private static T Service<T>() where T : OnlineService
	{
		return CoreObjectManager.ServiceManager.GetService<T>();
	}

	// Another player's device talking to the same server: a Facebook user with an alias and, above 0, a score.
	private static string OtherPlayer(TestGame game, string token, string alias, long score)
	{
		JsonObject login = new JsonObject { ["type"] = "facebook", ["token"] = token };
		// The login object is cloned because a JsonNode can belong to only one parent in
		// System.Text.Json; adding the same node to a second JsonObject would throw.
		Call(game, "/user/login/create", new JsonObject { ["login"] = login.DeepClone() });
		string session = (string)Call(game, "/user/login/login", new JsonObject { ["login"] = login })["login"]["session_id"];
		Call(game, "/user/alias", new JsonObject { ["session_id"] = session, ["alias"] = alias });
		// A score of 0 skips the post, which leaves the player on the server with an alias but
		// absent from the FL_Normal board.
		if (score > 0)
		{
			Call(game, "/leaderboards/post", new JsonObject { ["session_id"] = session, ["leaderboards"] = new JsonObject { ["name"] = "FL_Normal", ["score"] = score } });
		}
		return session;
	}

	/// <summary>
	/// Blocks on .Result, and any status other than 200 fails the test inside the call, so callers
	/// only ever see a successful body. A new HttpClient is created for each call.
	/// </summary>
	private static JsonNode Call(TestGame game, string path, JsonObject body)
	{
		using (HttpClient client = new HttpClient())
		{
			HttpResponseMessage response = client.PostAsync(game.Scene.Backend.BaseUrl + path, new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")).Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
		}
	}

	private static JsonArray ServerUsers(TestGame game)
	{
		// The backend keeps its users in this file inside the game folder, so tests can count
		// users and inspect their auth entries directly.
		return JsonNode.Parse(File.ReadAllText(Path.Combine(game.Folder, "backend.json")))["users"].AsArray();
	}

	[Fact]
	public void TheFirstStartCreatesAGuestAndTheNextLogsTheStoredOneIn()
	{
		string folder;
		long id;
		using (TestGame game = new TestGame())
		{
			folder = game.Folder;
			game.Run("frames 5");
			// The auth id is read back because the guest's default alias is built from it, as
			// "Player" followed by the auth id.
			string authId = (string)KeyValueStorage.GetValue("FenbeLio.User.AuthID", string.Empty);
			long storedId;
			Assert.True(Profile.IsLoggedIn());
			Assert.True(KeyValueStorage.TryGetValue<long>("FenbeLio.User.ID", out storedId));
			id = Profile.GetUserID();
			Assert.Equal(id, storedId);
			Assert.Equal("guid", (string)KeyValueStorage.GetValue("FenbeLio.User.Type", string.Empty));
			// A guest's stored token is expected to be 32 characters long.
			Assert.Equal(32, ((string)KeyValueStorage.GetValue("FenbeLio.User.Token", string.Empty)).Length);
			Assert.Equal("Player" + authId, Profile.GetUserAlias());
			Assert.Equal("Player" + authId, (string)ServerUsers(game)[0]["alias"]);
			// Analytics events are appended one JSON object per line, so a substring match is
			// enough to find the User Info event and its two ids.
			string events = File.ReadAllText(Path.Combine(folder, "data", "analytics_events.jsonl"));
			Assert.Contains("{\"name\":\"User Info\"", events);
			Assert.Contains("\"FenbeLio ID\":\"" + id + "\",\"FenbeLio Auth ID\":\"" + authId + "\"", events);
		}
		// A second boot on the same folder must reuse the stored guest. Single on the server's
		// users shows that no second guest was created.
		using (TestGame game = new TestGame(folder))
		{
			game.Run("frames 5");
			Assert.True(Profile.IsLoggedIn());
			Assert.Equal(id, Service<UserService>().CurrentUser.FenbeLioID);
			Assert.Single(ServerUsers(game));
		}
	}

	// LeaderboardManager runs its next command only once the last one called back.
	[Theory]
	[InlineData("success")]
	[InlineData("error answer")]
	[InlineData("no server")]
	[InlineData("timeout")]
	public void EveryRequestCallsBackAndAnInvalidSessionLogsInAgain(string answer)
	{
		using (TestGame game = new TestGame())
		{
			game.Run("frames 5");
			LeaderboardManager leaderboards = Singleton<LeaderboardManager>.Instance;
			HttpRequestManager connection = CoreObjectManager.ServerConnection;
			string session = Service<UserService>().CurrentUser.SessionID;
			int callbacks = 0;
			leaderboards.EventLeaderboardScorePosted += board => callbacks++;
			// Port 0 lets the OS pick a free port. The listener is only started in the timeout
			// case, where it accepts connections but never answers, so the request can only end
			// through the 0.5 s RequestTimeout.
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			try
			{
				if (answer == "error answer")
				{
					// After this the stored session is no longer accepted, and the assertions
					// further down expect a fresh login with a different session id.
					game.Scene.Backend.EndSessions();
				}
				else if (answer == "no server")
				{
					game.Scene.Backend.Stop();
				}
				else if (answer == "timeout")
				{
					silent.Start();
					connection.RequestTimeout = 0.5f;
					connection.Connect(new ConnectionConfig { ServerURL = "http://" + silent.LocalEndpoint });
				}
				leaderboards.PostHighScoreToLeaderboard(GameDefines.ELeaderboard.Normal, 50);
				// Runs at most 60 frames and stops at the first callback. The 5 frames after it
				// give a duplicate callback time to arrive, which the Equal(1, callbacks) check
				// would then catch.
				for (int frame = 0; frame < 60 && callbacks == 0; frame++)
				{
					game.Run("frames 1");
				}
				game.Run("frames 5");
			}
			finally
			{
				// Runs even if a frame throws, so the shortened timeout and the listener do not
				// outlive this test.
				connection.RequestTimeout = 30.0f;
				silent.Stop();
			}
			Assert.Equal(1, callbacks);
			// A request still marked active would block every later leaderboard command, since
			// commands run only after the previous one has called back.
			Assert.False(leaderboards.IsRequestActive());
			if (answer == "error answer")
			{
				Assert.True(Profile.IsLoggedIn());
				Assert.NotEqual(session, Service<UserService>().CurrentUser.SessionID);
			}
		}
	}

	[Fact]
	public void ARemoteConfigChangeReachesTheSettingsAtBootAndOnAMenuEntryAtMostEvery600s()
	{
		string folder;
		using (TestGame game = new TestGame())
		{
			folder = game.Folder;
			// The value is set on the server while the first game is still open. The next boot in
			// this folder then fetches it from that server.
			game.Scene.Backend.SetRemoteConfigValue("Settings", "InitialTimeRemaining", "20.5");
		}
		// Booting on a device whose decimal separator is a comma.
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The comma culture is in force only while the second TestGame is being constructed, which
		// is the boot, so 20.5 must be parsed independently of the current culture. It is restored
		// right after construction.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		using (TestGame game = new TestGame(folder))
		{
			CultureInfo.CurrentCulture = culture;
			RemoteConfigSettings settings = Singleton<RemoteConfigSettings>.Instance;
			Assert.Equal(20.5f, settings.InitialTimeRemaining);
			game.Scene.Backend.SetRemoteConfigValue("Settings", "InitialTimeRemaining", "25");
			// Reading "frames N 1" as N frames of one second each: 500 s is still under the 600 s
			// interval, so entering the main menu keeps 20.5. The 110 more frames below bring the
			// total to 610 s, so the next entry fetches 25.
			game.Run("frames 500 1", "send UI OnWindowEnter_MainMenu", "frames 5");
			Assert.Equal(20.5f, settings.InitialTimeRemaining);
			game.Run("frames 110 1", "send UI OnWindowEnter_MainMenu", "frames 5");
			Assert.Equal(25.0f, settings.InitialTimeRemaining);
		}
	}

	[Fact]
	public void TheFriendsBoardRanksThePlayerAndFriendsAndTheOvertakenFriendGetsAMessage()
	{
		using (TestGame game = new TestGame())
		{
			// Pressing the Facebook button signs the player in, so this player has a Facebook
			// token to make friends with.
			game.Run("send UI OnWindowEnter_MainMenu", "send UI/Menu/MainMenu OnButtonPress_ConnectToFacebook", "frames 5");
			Assert.True(Profile.IsFacebookAuthenticated());
			string ann = OtherPlayer(game, "ann-token", "Ann", 300);
			// Stranger has the top score but is never made a friend, so it must not appear on the
			// friends board.
			OtherPlayer(game, "stranger-token", "Stranger", 900);
			// Links the player's Facebook token to Ann's token. With Ann at 300 and the player at
			// 200, the board reads Ann #1 and the player #2.
			game.Scene.Backend.AddFriends(FB.AccessToken, "ann-token");
			LeaderboardManager leaderboards = Singleton<LeaderboardManager>.Instance;
			leaderboards.PostHighScoreToLeaderboard(GameDefines.ELeaderboard.Normal, 200);
			game.Run("frames 10");
			Assert.Equal(new[] { "Ann 300 #1", Profile.GetUserAlias() + " 200 #2" }, leaderboards.GetLeaderboardResult(GameDefines.ELeaderboard.Normal).Scores.Select(s => s.Alias + " " + s.Score + " #" + s.Rank));

			// At 500 the player passes Ann. Ann then becomes the single overtaken player, and a
			// message is posted to her inbox.
			leaderboards.PostHighScoreToLeaderboard(GameDefines.ELeaderboard.Normal, 500);
			game.Run("frames 10");
			LeaderboardReadResult board = leaderboards.GetLeaderboardResult(GameDefines.ELeaderboard.Normal);
			Assert.Equal(new[] { Profile.GetUserAlias() + " 500 #1", "Ann 300 #2" }, board.Scores.Select(s => s.Alias + " " + s.Score + " #" + s.Rank));
			Assert.Equal(Profile.GetUserID(), board.Scores[0].UserID);
			Assert.Equal(board.Scores[1].UserID, leaderboards.NormalPlayersOvertakenByUser.Single().UserID);
			// Ann's inbox is read with her own session id, as her device would read it.
			JsonNode message = Call(game, "/inbox/get", new JsonObject { ["session_id"] = ann })["messages"].AsArray().Single();
			Assert.Equal(MessageTypes.MessageTypeInbox, (int)message["type"]);
			Assert.NotEmpty((string)message["push_notification"]["title"]);
			Assert.Equal("Local Test Player just beat your score with 500 points!", (string)message["push_notification"]["message"]);
		}
	}

	[Theory]
	[InlineData("upgrade")]
	[InlineData("login")]
	[InlineData("create")]
	[InlineData("fail")]
	public void SignInWithFacebookLogsInElseUpgradesTheGuestElseCreatesAUser(string branch)
	{
		// Not in a using block, because the login and create branches dispose this game and
		// replace it. The using further down owns whichever game is current at that point.
		TestGame game = new TestGame();
		long earlierId = Profile.GetUserID();
		if (branch == "login" || branch == "create")
		{
			if (branch == "login")
			{
				// In the login branch the first device signs in with Facebook first, so a Facebook
				// user already exists on the server.
				Profile.SignInWithFacebook();
				game.Run("frames 5");
				earlierId = Profile.GetUserID();
			}
			game.Dispose();
			// Another device on the same server, or a server that has lost the stored guest.
			string folder = branch == "login" ? Directory.CreateTempSubdirectory("device").FullName : game.Folder;
			// For login, backend.json moves to a fresh folder, so a second device with no stored
			// user talks to the same server. It boots as a new guest, and the Facebook sign-in
			// then logs into the existing user, which makes 2 users. For create, the file is
			// renamed inside the same folder, so the server starts without the stored guest.
			File.Move(Path.Combine(game.Folder, "backend.json"), Path.Combine(folder, branch == "login" ? "backend.json" : "lost.json"));
			game = new TestGame(folder);
		}
		using (game)
		{
			// "net off" makes the sign-in fail. The callback must then report false, and
			// AuthFailed must be set.
			game.Run(branch == "fail" ? "net off" : "frames 1");
			bool? signedIn = null;
			Profile.SignInWithFacebook(success => signedIn = success);
			game.Run("frames 5");
			Assert.Equal(branch != "fail", signedIn);
			Assert.Equal(branch == "fail", Profile.AuthFailed);
			Assert.Equal(branch != "fail", Profile.IsFacebookAuthenticated());
			JsonArray users = ServerUsers(game);
			switch (branch)
			{
			case "upgrade":
				Assert.Equal(earlierId, Profile.GetUserID());
				// An upgrade keeps the guest's id and adds the facebook auth in front of the guid
				// auth on the same server user.
				Assert.Equal(new[] { "facebook", "guid" }, users.Single()["auth"].AsArray().Select(a => (string)a["type"]));
				break;
			case "login":
				Assert.Equal(earlierId, Profile.GetUserID());
				// The second device's own guest plus the Facebook user from the first device.
				Assert.Equal(2, users.Count);
				break;
			case "create":
				Assert.Equal("facebook", (string)users.Single()["auth"][0]["type"]);
				Assert.Equal((long)users.Single()["id"], Profile.GetUserID());
				break;
			}
		}
	}

	[Fact]
	public void TheCallsNoScreenMakesYetAnswerTheirCallers()
	{
		using (TestGame game = new TestGame())
		{
			// The alias change goes through the host's send command, the way a message from the
			// scene would arrive.
			game.Run("send ProfileManager ChangeUserAlias Zed", "frames 2");
			Assert.Equal("Zed", Profile.GetUserAlias());

			Profile.SignInWithFacebook();
			game.Run("frames 5");
			OtherPlayer(game, "ann-token", "Ann", 0);
			game.Scene.Backend.AddFriends(FB.AccessToken, "ann-token");
			IList<User> friends = null;
			Service<UserService>().UpdateCurrentFriends((success, users, status) => friends = users);
			game.Run("frames 2");
			// Each friend is checked by alias and by the type and id of its primary auth, which is
			// the token Ann registered with.
			Assert.Equal("Ann facebook ann-token", friends.Select(f => f.Alias + " " + f.PrimaryAuthService.Type + " " + f.PrimaryAuthService.ID).Single());
			bool attached = false;
			Service<UserService>().AttachService((success, user, status) => attached = success, "google", "zed-google");
			game.Run("frames 2");
			Assert.True(attached);

			// An alias change answered after a logout renames the user it was sent for.
			User signedIn = Service<UserService>().CurrentUser;
			bool? renamed = null;
			// The callback must report the user the request was sent for. It is compared by
			// reference with the user that was signed in before Logout.
			Service<UserService>().ChangeCurrentUserAlias("Zoe", (success, user, status) => renamed = success && user == signedIn);
			Service<UserService>().Logout();
			game.RunUntil(() => renamed != null);
			Assert.True(renamed);
			Assert.Equal("Zoe", signedIn.Alias);
			// A stored Facebook user without its token signs in to Facebook again, then logs in.
			ServerTaskMachine autoLogin = UserLoginTaskMachineFactory.CreateAutoLogin();
			autoLogin.Begin(null, new Dictionary<string, object> { { "user", new User("facebook", FB.AccessToken, string.Empty) } });
			// RunUntil advances frames until the machine leaves Undetermined. Success plus the
			// same FenbeLio id shows the stored Facebook user was logged back in.
			game.RunUntil(() => autoLogin.TaskResult != ServerTaskMachine.Result.Undetermined);
			Assert.Equal(ServerTaskMachine.Result.Success, autoLogin.TaskResult);
			Assert.Equal(signedIn.FenbeLioID, Service<UserService>().CurrentUser.FenbeLioID);

			long me = Profile.GetUserID();
			MessagingService messaging = Service<MessagingService>();
			// The player sends a message to their own id, so a refresh should list exactly this
			// one message.
			messaging.SendUserMessage(me, new Dictionary<string, object> { { "text", "hi" } }, MessageTypes.MessageTypeInbox, 7);
			game.Run("frames 2");
			messaging.RefreshMessages();
			game.Run("frames 2");
			Message message = messaging.Messages.Single();
			Assert.Equal("hi", message.Data["text"]);
			Assert.False(message.IsRead);
			bool marked = false;
			message.MarkMessageRead((success, id) => marked = success);
			game.Run("frames 2");
			// A second refresh is needed because the read flag is checked on the list as fetched
			// from the server again.
			messaging.RefreshMessages();
			game.Run("frames 2");
			Assert.True(marked);
			Assert.True(messaging.Messages.Single().IsRead);

			List<string> rewards = new List<string>();
			string guid = null;
			// The reward is 5 of item type 2 with data "coins", which the callback below formats
			// as "5 2 coins". The key returned is the guid used to claim it.
			Service<RewardService>().CreateReward(me, 5, 2, "coins", (success, key) => guid = key);
			game.Run("frames 2");
			// When no reward comes back, the status's FenbeLio error name is recorded instead. The
			// second claim of the same guid is therefore expected to give "RewardAlreadyClaimed".
			Action<RequestStatus, Reward> claimed = (status, reward) => rewards.Add(reward != null ? reward.Amount + " " + reward.ItemType + " " + reward.Data : status.FenbeLioError.ToString());
			Service<RewardService>().ClaimReward(guid, claimed);
			game.Run("frames 2");
			Service<RewardService>().ClaimReward(guid, claimed);
			game.Run("frames 2");
			Assert.Equal(new[] { "5 2 coins", "RewardAlreadyClaimed" }, rewards);

			TimeService time = Service<TimeService>();
			long synchronised = 0;
			time.Synchronised += (success, utc) => synchronised = utc;
			time.Synchronise(true);
			game.Run("frames 2");
			// The server time may lag the test clock by up to 5 seconds but must not be ahead of
			// it.
			Assert.InRange(synchronised, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			Assert.Equal(TimeService.Reliability.TimeReliable, time.ServerTimeReliability);
		}
	}

	[Fact]
	public void AnOldAppVersionAnswerShowsTheLocalisedUpgradeAlertThatOpensTheStorePage()
	{
		// Console output is captured for the whole test, because the alert and the opened URL are
		// only visible as printed lines. The original writer is restored in finally.
		StringWriter console = new StringWriter();
		TextWriter original = Console.Out;
		Console.SetOut(console);
		try
		{
			string folder;
			using (TestGame game = new TestGame())
			{
				folder = game.Folder;
				// Any minimum above the app's version makes the next boot's version check fail.
				game.Scene.Backend.SetMinAppVersion("99.0");
			}
			using (TestGame game = new TestGame(folder))
			{
				// The alert's listener name is captured in group 1 so the response can be sent
				// back to it.
				Match alert = Regex.Match(console.ToString(), @"Alert (\S+) \(always\): Update needed: A new version of Word Game is available\. Please update to keep playing\. \[0\] Update");
				Assert.True(alert.Success, console.ToString());
				game.Run("send " + alert.Groups[1].Value + " OnAlertResponse 0");
				Assert.Contains("OpenURL: http://link.example/play/FL", console.ToString());
				// The alert is printed a second time after the Update response, so it does not go
				// away after the store page opens.
				Assert.Equal(2, Regex.Matches(console.ToString(), "Update needed").Count);
			}
		}
		finally
		{
			Console.SetOut(original);
		}
	}
}
