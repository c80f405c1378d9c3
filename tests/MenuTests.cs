/*
 * Tests of the menu screens, purchases, adverts, upsells, Facebook and sharing, each driven by
 * text commands through the host. Started waits for the backend login. WithSettings writes remote
 * config values in a first game, then restarts on its folder and waits until the config version
 * shows they were fetched. Commands such as send, show, frames and net return text that the tests
 * search, including trigger lines and dumps of the object tree. Printed adds what reaches the
 * console, and SeedFriends rewrites the backend's saved state before a sign-in. Several tests
 * restart on the same folder to prove a choice was saved, and the static GoogleIAB.PaidForTests
 * flag is set only around a paid purchase.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu screens, purchases, adverts, upsells, Facebook and sharing (issue 6), each run from the start through the host.
public class MenuTests
{
	/// <summary>
	/// The test player's own login token: SeedFriends uses it as a facebook auth id and token and
	/// as the key of the friends list.
	/// </summary>
	const string Me = "local-test-player-token";

	// A game restarted after its first start set these remote config values (key, value, ...), which a start fetches at boot.
	static TestGame WithSettings(params string[] pairs)
	{
		string folder;
		using (TestGame first = new TestGame())
		{
			folder = first.Folder;
			// The arguments are read as key, value pairs, so their count must be even.
			for (int i = 0; i < pairs.Length; i += 2)
			{
				first.Scene.Backend.SetRemoteConfigValue("Settings", pairs[i], pairs[i + 1]);
			}
		}
		TestGame game = Started(folder);
		// The wait expects the config version to read one more than the number of values set:
		// three pairs give 1 + 3 = "4".
		game.RunUntil(() => Singleton<RemoteConfigSettings>.Instance.CurrentRemoteConfigResourceVersion == (1 + pairs.Length / 2).ToString());
		return game;
	}

	// A game started (again, given its folder) once the backend has logged its player in.
	static TestGame Started(string folder = null)
	{
		TestGame game = new TestGame(folder);
		// No frame limit is passed; the game runs until the profile reports a login.
		game.RunUntil(() => Singleton<ProfileManager>.Instance.IsLoggedIn());
		return game;
	}

	// The first round (PLAY, then the timer runs out), its results and Continue.
	static string PlayRound(TestGame game)
	{
		// Cross letters 0, 1, 3 and 2 are pressed in that order; the statistics test expects them
		// to have spelled PLAY. The returned text holds the trigger lines the upsell tests look
		// for.
		return game.Run("send UI OnAnimEvent_CreateGameScreen", "send UI OnAnimEvent_StartGameScreenIntro", "send UI/Menu/Game OnAnimEvent_GameStart",
			"send UI/Menu/Game OnButtonPress_CrossLetter 0", "send UI/Menu/Game OnButtonPress_CrossLetter 1", "send UI/Menu/Game OnButtonPress_CrossLetter 3",
			"send UI/Menu/Game OnButtonPress_CrossLetter 2", "frames 250 1", "send UI/Menu/Game OnAnimEvent_FinaliseGame",
			"send UI OnAnimEvent_CreateGameOverScreen", "send UI/Menu/GameOver OnButtonPress_Continue");
	}

	// What the commands printed, with standard output and error (OpenURL, the plug-in stand-ins, the game's logs).
	static string Printed(TestGame game, params string[] commands)
	{
		// Output and error both go to one synchronised StringWriter, so lines from the two streams
		// land together in the order written. The text Run returns comes first, then the captured
		// text, and the real writers are restored in finally.
		TextWriter output = Console.Out, error = Console.Error;
		StringWriter all = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(all));
		Console.SetError(TextWriter.Synchronized(all));
		try
		{
			return game.Run(commands) + all;
		}
		finally
		{
			Console.SetOut(output);
			Console.SetError(error);
		}
	}

	// Players with facebook logins and scores 1000, 999, ... on the normal board, friends of the test player, whose own login has
	// the score at index 'mine' (none when -1).
	static void SeedFriends(TestGame game, int count, int mine)
	{
		// backend.json in the game folder is edited directly: count players are appended, the
		// FL_Normal board and the test player's friends entry are replaced, and the file is
		// written back. With count 3 and mine 1 the players are fb0, the test player and fb2,
		// scoring 1000, 999 and 998, and the friends list is fb0 and fb2.
		string file = Path.Combine(game.Folder, "backend.json");
		JsonObject state = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		JsonArray board = new JsonArray(), friends = new JsonArray();
		for (int i = 0; i < count; i++)
		{
			string login = i == mine ? Me : "fb" + i;
			state["users"].AsArray().Add(new JsonObject { ["id"] = 1000 + i, ["alias"] = "P" + i, ["auth"] = new JsonArray(new JsonObject { ["type"] = "facebook", ["id"] = login, ["token"] = login }) });
			board.Add(new JsonObject { ["user_id"] = 1000 + i, ["score"] = 1000 - i, ["time"] = 1 });
			if (i != mine)
			{
				friends.Add(login);
			}
		}
		state["leaderboards"]["FL_Normal"] = board;
		state["facebook_friends"][Me] = friends;
		File.WriteAllText(file, state.ToJsonString());
	}

	static T Get<T>(string path)
	{
		// Looks the object up through HostSession rather than a given game, so it reads the scene
		// of the game now running.
		return HostSession.Find(path).GetComponent<T>();
	}

	[Fact]
	public void SettingsSaveTheTogglesGreyNetworkButtonsOfflineAndRunTheirActions()
	{
		string folder;
		using (TestGame game = Started())
		{
			folder = game.Folder;
			// Music and sound effects are each toggled once from their starting state, and the
			// dump of the screen is searched for their off states.
			string screen = game.Run("send UI OnWindowEnter_Settings", "send UI/Menu/Settings OnButtonClick_ToggleMusicEnabled",
				"send UI/Menu/Settings OnButtonClick_ToggleSFXEnabled", "show UI/Menu/Settings");
			Assert.Contains("SFXToggleButton on=False", screen);
			Assert.Contains("MusicToggleButton on=False", screen);
			// Carriage returns are removed so the line break between the button and its text
			// matches on either newline style.
			Assert.Contains("DisableAdvertsButton\n        Text text=\"Remove adverts\"", screen.Replace("\r", ""));
			Assert.False(Singleton<AudioController>.Instance.IsSFXEnabled());
			// Offline, network buttons are greyed: More Games has its Button disabled and Restore
			// Purchases' text drops to half alpha.
			game.Run("net off");
			Assert.False(Get<Button>("UI/Menu/Settings/ScrollRect/Content/MoreGamesButton").enabled);
			Assert.Equal(0.5f, Get<Text>("UI/Menu/Settings/ScrollRect/Content/RestorePurchasesButton/Text").color.a);
			game.Run("net on");
			Assert.True(Get<Button>("UI/Menu/Settings/ScrollRect/Content/DisableAdvertsButton").enabled);

			// Contact, More Games, Restore Purchases and Google Play Games run in one capture; the
			// support link carries the OS, the facebook state and the user id.
			string printed = Printed(game, "send UI/Menu/Settings OnButtonClick_ContactUs", "send UI/Menu/Settings OnButtonClick_MoreGames",
				"send UI/Menu/Settings OnButtonClick_RestorePurchases", "frames 2", "send UI/Menu/Settings OnButtonClick_GooglePlayGames");
			Assert.Contains("OpenURL: http://support.example?os=Android&osversion=", printed);
			Assert.Contains("&facebook_connected=false&currentid=" + Singleton<ProfileManager>.Instance.GetUserID(), printed);
			Assert.Contains(": loading http://moregames.example/moregames/play?games=FL", printed);
			Assert.Contains("Social: achievements ", printed);
			Assert.True(Get<Animator>("UI/Menu/Settings").GetBool("purchases_restored"));
			// The web view listener is a root object named WebViewListener_ plus a suffix; after
			// its close message and a frame, Unity's bool conversion reports it destroyed.
			GameObject webView = EngineHost.Roots.Single(g => g.name.StartsWith("WebViewListener_"));
			game.Run("send " + webView.name + " OnWebViewClosed", "frames 1");
			Assert.False(webView);

			// The flag is static and cleared in finally, so a failing purchase command cannot
			// leave purchases paid for later tests.
			GoogleIAB.PaidForTests = true;
			try
			{
				game.Run("send UI OnWindowEnter_MainMenu", "send UI/Menu/MainMenu OnButtonPress_PurchaseDisableAds", "frames 2");
			}
			finally
			{
				GoogleIAB.PaidForTests = false;
			}
			// The rewards toggle is pressed once, turning rewards on, and the settings list now
			// shows adverts removed with the remove button disabled.
			screen = game.Run("send UI/Menu/Settings OnButtonClick_ToggleKiipEnabled", "show UI/Menu/Settings/ScrollRect/Content");
			Assert.Contains("Text text=\"Adverts removed\"", screen);
			Assert.Contains("Text text=\"Rewards: on\"", screen);
			Assert.False(Get<Button>("UI/Menu/Settings/ScrollRect/Content/DisableAdvertsButton").enabled);
		}
		// A restart on the same folder shows the music, sound and rewards choices were saved.
		using (TestGame game = Started(folder))
		{
			Assert.Contains("MusicToggleButton on=False", game.Run("send UI OnWindowEnter_Settings", "show UI/Menu/Settings"));
			Assert.False(Singleton<AudioController>.Instance.IsSFXEnabled());
			Assert.False(Singleton<ProfileManager>.Instance.GetKiipDisabled());
		}
	}

	[Fact]
	public void StatisticsListTheRowsOfEachFilterFromTheTrackers()
	{
		using (TestGame game = Started())
		{
			PlayRound(game);
			// The Last Game filter shows the round's play time in seconds, PLAY among the new
			// words, and the watch button hidden.
			string last = game.Run("send UI OnWindowEnter_Statistics", "send UI/Menu/Statistics OnButtonPress_FilterLastGame", "show UI/Menu/Statistics");
			Assert.Matches("Label text=\"Play time\"\\s+Value text=\"\\d+(\\.\\d+)?s\"", last);
			Assert.Matches("Label text=\"New words\"\\s+ValueLine0\\s+Value0 text=\"PLAY\"", last);
			Assert.Contains("WatchButton (inactive)", last);
			string overall = game.Run("send UI/Menu/Statistics OnButtonPress_FilterOverall", "show UI/Menu/Statistics/ScrollRect");
			Assert.Matches("Label text=\"Games played\"\\s+Value text=\"1\"", overall);
			// One of the dictionary's 159 words found: 1 / 159 is about 0.0063, shown as 0.63%.
			Assert.Contains("Value text=\"0.63% (1/159)\"", overall);
			// The debug screen adds and processes one watch game, which the Watch filter then
			// reports, its best score matching WatchStatsTracker.
			game.Run("send UI OnWindowExit_Statistics", "send UI OnWindowEnter_Debug", "send UI/Menu/Debug OnButtonClick_AddWatchGame", "send UI/Menu/Debug OnButtonClick_ProcessWatchGames");
			string watch = game.Run("send UI OnWindowEnter_Statistics", "send UI/Menu/Statistics OnButtonPress_FilterWatch", "show UI/Menu/Statistics");
			Assert.Contains("WatchButton on=True", watch);
			Assert.Matches("Label text=\"Total play time\"\\s+Value text=\"\\d[^\"]*s\"", watch);
			Assert.Matches("Label text=\"Best score\"\\s+Value text=\"" + Singleton<WatchStatsTracker>.Instance.StatHighScore + "\"", watch);
		}
	}

	[Fact]
	public void AchievementsShowEachItemsProgressAndLeavingClearsTheNewFlags()
	{
		string folder;
		using (TestGame game = Started())
		{
			folder = game.Folder;
			// Collecting every word completes Collector 3 and the word-set items such as Beat It,
			// which then show their new badges.
			game.Run("send UI OnWindowEnter_Debug", "send UI/Menu/Debug OnButtonClick_CollectAllWords");
			string normal = game.Run("send UI OnWindowEnter_AchievementsScreen", "show UI/Menu/Achievements/ScrollRect/Content").Replace("\r", "");
			// Stayer has no progress yet: 0 of 60 seconds, an empty bar and no completion mark.
			Assert.Matches("Value1 text=\"0\"\\s+Value2 text=\"/60\"\\s+Title text=\"Stayer \"\\s+Body text=\"Keep a game going for 60 seconds\"\\s+Bar\\s+fill fill=0\\s+CompleteHolder \\(inactive\\)", normal);
			Assert.Matches("star3\\s+off \\(inactive\\)\\s+on\\s+star4 \\(inactive\\)\\s+NewBadge\\s+ValueHolder\\s+Value1 text=\"\"\\s+Value2 text=\"\"\\s+Title text=\"Collector 3\"\\s+Body text=\"Collected 100 % of the dictionary\"\\s+Bar\\s+fill\\s+bkg\\s+CompleteHolder\n", normal);
			Assert.Matches("Value0 text=\"ABET\"\\s+Value1 text=\"BEAT\"\\s+Value2 text=\"BETA\"\\s+Value3 \\(inactive\\)\\s+Complete\\s+Title text=\"Beat It\"", normal);
			Assert.Matches("NewBadge\n", normal);
			// The Secret filter lists only secret items, so Stayer drops out.
			string secret = game.Run("send UI/Menu/Achievements OnButtonPress_FilterSecret", "show UI/Menu/Achievements");
			Assert.Contains("Title text=\"Animal Magic\"", secret);
			Assert.DoesNotContain("Stayer", secret);
			Assert.Contains("SecretButton on=True", secret);
			// Leaving the screen is what clears the new flags; the restart below finds no badge
			// showing.
			game.Run("send UI OnWindowExit_Achievements");
		}
		using (TestGame game = Started(folder))
		{
			string again = game.Run("send UI OnWindowEnter_AchievementsScreen", "show UI/Menu/Achievements/ScrollRect/Content").Replace("\r", "");
			Assert.DoesNotMatch("NewBadge\n", again);
			Assert.Contains("NewBadge (inactive)", again);
		}
	}

	[Fact]
	public void DictionaryPagesFiltersAndOpensTheDefinitionOfACollectedWord()
	{
		using (TestGame game = Started())
		{
			// Twenty random words are collected out of the dictionary's 159.
			game.Run("send UI OnWindowEnter_Debug", "send UI/Menu/Debug OnButtonClick_CollectRandomWords 20");
			// After 70 frames and a press of the previous page button, the list is on page 3 of 3
			// with 39 entries.
			string all = game.Run("send UI OnWindowEnter_DictionaryScreen", "frames 70", "send UI/Menu/Dictionary OnButton_PrevPage", "show UI/Menu/Dictionary");
			Assert.Contains("completed_amount text=\"20/159\"", all);
			Assert.Contains("PageInfo text=\"3/3\"", all);
			Assert.Equal(39, Regex.Matches(all, "dictionaryEntry\\(Clone\\)\\r?\\n").Count);
			// The collected filter lists only the 20 collected words, each with WordOn showing,
			// and empties the page info.
			string collected = game.Run("send UI/Menu/Dictionary OnButton_ApplyCollectedFilter", "show UI/Menu/Dictionary");
			Assert.Contains("CollectedFilterButton on=True", collected);
			Assert.Contains("PageInfo text=\"\"", collected);
			Assert.Equal(20, Regex.Matches(collected, "\\(Clone\\)\\s+WordOff \\(inactive\\)\\s+WordOn\\s").Count);
			Assert.Equal(20, Regex.Matches(collected, "dictionaryEntry\\(Clone\\)\\r?\\n").Count);

			// With all words collected and the A filter, the first entry opens the definition
			// popup, whose dump names ABET, its example sentence and BETA.
			game.Run("send UI/Menu/Debug OnButtonClick_CollectAllWords", "send UI/Menu/Dictionary OnButton_ApplyLetterFilter A");
			string printed = game.Run("send UI/Menu/Dictionary/ScrollRect/Content/prefab_dictionaryEntry(Clone) OnClick", "send UI OnWindowEnter_DefinitionPopup",
				"show UI/Menu/DefinitionPopup", "send UI/Menu/Dictionary OnButton_ApplyNewFilter", "show UI/Menu/Dictionary/ScrollRect/Content");
			Assert.Contains("trigger: to_definitionPopup", printed);
			Assert.Contains("Word text=\"ABET\"", printed);
			Assert.Contains("Example text=\"He was charged with helping to <color=black>abet</color> the escape.\"", printed);
			Assert.Matches("Full\\s+Word text=\"BEAT\"\\s+NewBadge\\s", printed);
			Assert.Contains("Word text=\"BETA\"", printed);
			// The last Content dump is the list under the New filter: ABET, whose definition was
			// just opened, is gone while ACRE remains.
			Assert.DoesNotContain("Text text=\"ABET\"", printed.Substring(printed.LastIndexOf("Content")));
			Assert.Contains("Text text=\"ACRE\"", printed.Substring(printed.LastIndexOf("Content")));
		}
	}

	[Fact]
	public void CreditsListTheRowsWithTheVersionAndPlayerIdAndScrollRound()
	{
		using (TestGame game = Started())
		{
			string credits = game.Run("send UI OnWindowEnter_Credits", "show UI/Menu/Credits");
			Assert.Matches("m_startElement\\(Clone\\)\\s+m_titleElement\\(Clone\\)\\s+Text text=\"Word Game\"\\s+m_entryElement\\(Clone\\)\\s+Text text=\"A game by MelriLor\"\\s+m_spaceElement", credits);
			Assert.Matches("m_copyrightElement\\(Clone\\)\\s+Text text=\"\\(c\\) MelriLor. All rights reserved.\"\\s+m_entryElement\\(Clone\\)\\s+Text text=\"v1.0.0\"\\s+m_endElement", credits);
			Assert.Matches("Footer\\s+Text text=\"Player ID: " + Singleton<ProfileManager>.Instance.GetUserID() + "\"", credits);
			ScrollRect scroll = Get<ScrollRect>("UI/Menu/Credits/ScrollRect");
			// Fifteen frames scroll the credits down by half the normalised range; the next 20
			// frames only need to keep the position between start - 0.5 and 1.0, which allows it
			// to have wrapped back toward the top.
			float start = scroll.verticalNormalizedPosition;
			game.Run("frames 15");
			Assert.Equal(start - 0.5f, scroll.verticalNormalizedPosition, 3);
			game.Run("frames 20");
			Assert.InRange(scroll.verticalNormalizedPosition, start - 0.5f, 1.0f);
		}
	}

	[Fact]
	public void DebugScreenFlipsEachFlagWithItsToggleAndRunsItsActions()
	{
		using (TestGame game = Started())
		{
			// Six toggle commands and a final show, so one Run flips every flag and returns the
			// dump; running the same array again flips them all back.
			string[] toggles = { "send UI/Menu/Debug OnButtonClick_ToggleSlowGameTimer", "send UI/Menu/Debug OnButtonClick_ToggleEasyBonuses",
				"send UI/Menu/Debug OnButtonClick_ToggleLOCDebug", "send UI/Menu/Debug OnButtonClick_ToggleAchievementsDebug",
				"send UI/Menu/Debug OnButtonClick_ToggleAllWordsBrandCampaign", "send UI/Menu/Debug OnButtonClick_ToggleAllWordsZenmeza", "show UI/Menu/Debug" };
			game.Run("send UI OnWindowEnter_Debug");
			Assert.Equal(6, Regex.Matches(game.Run(toggles), "ToggleButton on=True").Count);
			GameController controller = Singleton<GameController>.Instance;
			UIController ui = Singleton<UIController>.Instance;
			Assert.True(controller.m_DebugSlowTimer && controller.m_DebugEasyBonuses && ui.IsLOCDebugModeEnabled() && ui.IsAchievementDebugModeEnabled());
			Assert.True(UnityEngine.Object.FindObjectOfType<BrandCampaignManager>().debug_all_words_are_sponsored && UnityEngine.Object.FindObjectOfType<ZenmezaManager>().debug_all_words_earn_points);
			Assert.Contains("CurrentLanguage text=\"Data/strings_english\"", game.Run("show UI/Menu/LOCDebug"));
			Assert.Equal(6, Regex.Matches(game.Run(toggles), "ToggleButton on=False").Count);
			Assert.False(controller.m_DebugSlowTimer || ui.IsLOCDebugModeEnabled() || UnityEngine.Object.FindObjectOfType<ZenmezaManager>().debug_all_words_earn_points);

			// GetOverallStats gives the counts of dictionary words found and still missing.
			int found, missing;
			game.Run("send UI/Menu/Debug OnButtonClick_CollectRandomWords 5");
			Singleton<DictionaryManager>.Instance.GetOverallStats(out found, out missing);
			Assert.Equal(5, found);
			game.Run("send UI/Menu/Debug OnButtonClick_CollectAllWords", "send UI/Menu/Debug OnButtonClick_AddWatchGame", "send UI/Menu/Debug OnButtonClick_ProcessWatchGames");
			Singleton<DictionaryManager>.Instance.GetOverallStats(out found, out missing);
			Assert.Equal(0, missing);
			Assert.Equal(1, Singleton<WatchStatsTracker>.Instance.StatGameCount);
			// Resetting the profile empties the collection, and GetNUFComplete reads false again.
			game.Run("send UI/Menu/Debug OnButtonClick_ResetProfile");
			Singleton<DictionaryManager>.Instance.GetOverallStats(out found, out missing);
			Assert.Equal(0, found);
			Assert.False(Singleton<ProfileManager>.Instance.GetNUFComplete());
		}
	}

	[Fact]
	public void RemovingAdvertsGoesThroughTheStoreAndOnlyAPaidPurchaseTurnsThemOff()
	{
		string folder;
		// Banners, interstitials and the remove adverts upsell are all due after a play time of 5.
		using (TestGame game = WithSettings("BeforeShowBannersTime", "5", "BeforeShowInterstitialsTime", "5", "BeforeDisableAdsUpsellTime", "5"))
		{
			folder = game.Folder;
			Assert.Contains("trigger: to_disableAdsUpsell", PlayRound(game));
			string upsell = game.Run("send UI OnWindowEnter_DisableAdvertsUpsell", "show UI/Menu/DisableAdvertsUpsell/Panel");
			Assert.Contains("price_text text=\"Enjoying Word Game? Remove all adverts for $0.99.\"", upsell);
			// Without the paid flag, the store purchase goes back with common_back, the activity
			// indicator is hidden again and banners stay on.
			string popup = game.Run("send UI/Menu/DisableAdvertsUpsell OnDisableAds", "send UI OnWindowEnter_DisableAdvertsPopup", "show UI/Menu/DisableAdvertsPopup",
				"send UI/Menu/DisableAdvertsPopup OnDisableAdverts", "frames 2", "send UI OnWindowEnter_MainMenu", "send UI/Menu/MainMenu OnButtonPress_PurchaseDisableAds", "frames 2");
			Assert.Contains("price_text text=\"$0.99\"", popup);
			Assert.Contains("trigger: common_back", popup);
			Assert.False(Handheld.ActivityIndicatorShown);
			Assert.True(Singleton<ProfileManager>.Instance.ShouldShowBannerAdverts());
			// Only with PaidForTests set does the purchase succeed, showing the thanks panel and
			// hiding the banner and the remove button.
			GoogleIAB.PaidForTests = true;
			try
			{
				popup = game.Run("send UI OnWindowEnter_DisableAdvertsPopup", "send UI/Menu/DisableAdvertsPopup OnDisableAdverts", "frames 2", "show UI");
			}
			finally
			{
				GoogleIAB.PaidForTests = false;
			}
			Assert.Matches("PanelThanks\\r?\\n", popup);
			Assert.Contains("\n  Banner (inactive)", popup);
			Assert.Contains("RemoveAdvertsButton (inactive)", popup);
			Assert.False(Singleton<ProfileManager>.Instance.ShouldShowInterstitialAdvert());
			Assert.False(Singleton<UpsellManager>.Instance.ShouldShowUpsell());
		}
		// After a restart, banners and upsells stay off, so the purchase was saved.
		using (TestGame game = Started(folder))
		{
			Assert.False(Singleton<ProfileManager>.Instance.ShouldShowBannerAdverts());
			Assert.False(Singleton<UpsellManager>.Instance.ShouldShowUpsell());
		}
	}

	[Fact]
	public void BannerShowsPastItsPlayTimeAndAnInterstitialAfterARoundReturnsWithCommonBack()
	{
		using (TestGame game = WithSettings("BeforeShowBannersTime", "10", "BeforeShowInterstitialsTime", "10"))
		{
			// Before any play the banner is inactive and the menu keeps its full height,
			// sizeDelta.y 0.
			Assert.Contains("\n  Banner (inactive)", game.Run("send UI OnWindowEnter_MainMenu", "show UI"));
			Assert.Equal(0f, Get<RectTransform>("UI/Menu").sizeDelta.y);
			// After the round the results screen goes to the upsell check and then to the
			// interstitial advert.
			Assert.Matches("trigger: gameOver_to_upsell\\r?\\ntrigger: to_interstitialAdvert", PlayRound(game));
			// The interstitial shows and closes at once and returns with common_back.
			string advert = Printed(game, "send UI OnWindowTransitionInEnd_InterstitialAdvert");
			Assert.Contains("AdNetwork: interstitial shown and closed", advert);
			Assert.Contains("trigger: common_back", advert);
			string menu = Printed(game, "send UI OnWindowEnter_MainMenu", "show UI");
			Assert.Contains("AdNetwork: banner shown at TopCenter", menu);
			Assert.Matches("\n  Banner\r?\n", menu);
			// With the banner at the top the menu shrinks by 80; offline, the banner is hidden
			// again.
			Assert.Equal(-80f, Get<RectTransform>("UI/Menu").sizeDelta.y);
			Assert.Contains("\n  Banner (inactive)", game.Run("net off", "send UI OnWindowEnter_MainMenu", "show UI"));
			game.Run("net on");
		}
	}

	/// <summary>
	/// Each row gives the remote config value that makes one upsell due after the round, the
	/// trigger expected, the screen commands separated by ';', text expected in their output or the
	/// screen dump, and the storage key the answer saves, null when none.
	/// </summary>
	[Theory]
	[InlineData("BeforeShowRateGameUpsellTime", "10", "to_rateGameUpsell", "send UI OnWindowEnter_RateGameUpsell;send UI/Menu/RateGameUpsell OnRateGame", "OpenURL: http://links.example/play/fl", "RateGameRated")]
	[InlineData("BeforeDisableAdsUpsellTime", "10", "to_disableAdsUpsell", "send UI OnWindowEnter_DisableAdvertsUpsell", "Remove all adverts for $0.99.", "LastDisableAdsUpsellTime")]
	[InlineData("BeforeFacebookConnectUpsellTime", "10", "to_facebookConnectUpsell", "send UI OnWindowEnter_FacebookConnectUpsell;send UI/Menu/FacebookConnectUpsell OnSignIn;frames 20", "Upsell (inactive)", "LastFacebookConnectUpsellTime")]
	[InlineData("BeforePushNotificationUpsellTime", "10", "gameOver_to_mainMenu", "send UI OnWindowEnter_PushNotificationUpsell;send UI/Menu/PushNotificationUpsell OnEnablePushNotifications", "Push notifications: device registered", "LastPushNotificationUpsellTime")]
	[InlineData("InitialTimeRemaining", "200", "to_kiipPoptart", "send UI OnWindowTransitionInEnd_KiipPoptart", "trigger: common_back", null)]
	public void PostGameUpsellsFollowTheirRulesAndSaveTheAnswer(string setting, string value, string trigger, string commands, string shown, string saved)
	{
		using (TestGame game = WithSettings(setting, value))
		{
			Assert.Contains("trigger: " + trigger, PlayRound(game));
			// The screen to dump is the first command with its send UI OnWindowEnter_ prefix cut
			// off: RateGameUpsell gives show UI/Menu/RateGameUpsell.
			string screen = commands.Split(';')[0].Substring("send UI OnWindowEnter_".Length);
			Assert.Contains(shown, Printed(game, commands.Split(';').Concat(new[] { "show UI/Menu/" + screen }).ToArray()));
			// A null key passes; otherwise the answer must be stored in KeyValueStorage.
			Assert.True(saved == null || KeyValueStorage.Contains(saved));
			// Once answered, no further upsell is due.
			Assert.False(Singleton<UpsellManager>.Instance.ShouldShowUpsell());
			// Only the Facebook row signs in, so only it ends authenticated.
			Assert.Equal(setting == "BeforeFacebookConnectUpsellTime", Singleton<ProfileManager>.Instance.IsFacebookAuthenticated());
		}
	}

	[Fact]
	public void FacebookSignInInvitesFriendsAndGivesLeaderboardRowsTheirPictures()
	{
		using (TestGame game = Started())
		{
			// Three friends, none of them the test player.
			SeedFriends(game, 3, -1);
			game.Run("send UI OnWindowEnter_MainMenu", "send UI/Menu/MainMenu OnButtonPress_ConnectToFacebook");
			game.RunUntil(() => Singleton<ProfileManager>.Instance.IsFacebookAuthenticated());
			Image picture = Get<Image>("UI/Menu/MainMenu/TopPanel/Online/Leaderboard/Header/LeaderboardEntry_Leader/Active/profileImage");
			// Invites are sent from the main menu button and from the upsell row at the end of the
			// leaderboard, each printing one app request.
			string printed = Printed(game, "send UI/Menu/MainMenu OnButtonPress_InviteFriends", "send UI OnWindowEnter_MainMenu");
			// Waits until the leader's profile picture has arrived before sending the second
			// invite.
			game.RunUntil(() => picture.sprite != null);
			printed += Printed(game, "send UI/Menu/MainMenu/TopPanel/Online/Leaderboard/ScrollRect/Content/LeaderboardUpsell(Clone) OnButtonPress_InviteFriends");
			Assert.Equal(2, Regex.Matches(printed, "FB: app request \"Invite friends\": Come and play Word Game with me!").Count);
			Assert.True(picture.enabled && picture.sprite != null);
			// With a picture loaded, the empty placeholder image is disabled.
			Assert.False(Get<Image>("UI/Menu/MainMenu/TopPanel/Online/Leaderboard/Header/LeaderboardEntry_Leader/Active/profileImageEmpty").enabled);
		}
	}

	/// <summary>
	/// Rows give the friends count, the player's index, the first rank of the window, its row
	/// count, the count of inactive rows, and the expected scroll position.
	/// </summary>
	[Theory]
	[InlineData(30, 29, 11, 20, 0, 0.0)]
	[InlineData(30, 25, 8, 20, 0, 0.0)]
	[InlineData(3, 1, 2, 2, 2, 1.0)]
	public void MainMenuLeaderboardShowsAWindowOfAtMostTwentyRowsAroundThePlayer(int count, int mine, int firstRank, int rows, int empty, double target)
	{
		using (TestGame game = Started())
		{
			SeedFriends(game, count, mine);
			game.Run("send UI OnWindowEnter_MainMenu", "send UI/Menu/MainMenu OnButtonPress_ConnectToFacebook");
			game.RunUntil(() => Singleton<ProfileManager>.Instance.IsFacebookAuthenticated());
			game.Run("send UI OnWindowEnter_MainMenu");
			// The header leader showing rank 1 marks the board as loaded.
			game.RunUntil(() => Get<Text>("UI/Menu/MainMenu/TopPanel/Online/Leaderboard/Header/LeaderboardEntry_Leader/Active/rankText").text == "1");
			string panel = game.Run("frames 1", "show UI/Menu/MainMenu/TopPanel");
			Assert.Contains("TopPanel panel_id=1", panel);
			int[] ranks = Regex.Matches(panel, "rankText text=\"(\\d+)\"").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
			// The header's rank 1 comes first, then the window's ranks. With 30 players and the
			// player at index 29, rank 30, the window is ranks 11 to 30 scrolled to 0. At index
			// 25, rank 26, it is 8 to 27. With 3 players and index 1 it is ranks 2 and 3, with two
			// inactive rows and scroll 1.
			Assert.Equal(new[] { 1 }.Concat(Enumerable.Range(firstRank, rows)), ranks);
			Assert.Equal(empty, Regex.Matches(panel, "Active \\(inactive\\)").Count);
			Transform content = HostSession.Find("UI/Menu/MainMenu/TopPanel/Online/Leaderboard/ScrollRect/Content").transform;
			// The invite upsell row is the last child of the list.
			Assert.Equal("LeaderboardUpsell(Clone)", content.GetChild(content.childCount - 1).name);
			Assert.Equal(target, Get<ScrollRect>("UI/Menu/MainMenu/TopPanel/Online/Leaderboard/ScrollRect").verticalNormalizedPosition, 0.001);
		}
	}

	[Fact]
	public void SocialShareShowsTheRoundsCardsAndSharesAScreenshot()
	{
		using (TestGame game = WithSettings("InitialTimeRemaining", "200"))
		{
			PlayRound(game);
			// With InitialTimeRemaining at 200 the round reaches Stayer, shown on the first card
			// with the fifth of five dots full.
			string cards = game.Run("send UI OnWindowEnter_SocialShare", "show UI/Menu/SocialShare");
			Assert.Matches("Achievement\\s+RightBox\\s+AchievementName text=\"Stayer \"", cards);
			Assert.Contains("FindTheWord (inactive)", cards);
			Assert.Contains("SecretAchievement (inactive)", cards);
			Assert.Matches("HadleyDots(\\s+prefab_hadleyDot\\(Clone\\)\\s+Full \\(inactive\\)){4}\\s+prefab_hadleyDot\\(Clone\\)\\s+Full\\s", cards);
			// Next moves to Stayer 2, Next again to the find-the-word card with the high score
			// hidden, and Prev returns to Stayer 2.
			Assert.Contains("AchievementName text=\"Stayer 2\"", game.Run("send UI/Menu/SocialShare OnButtonPress_Next", "show UI/Menu/SocialShare/ScreenshotZone"));
			string next = game.Run("send UI/Menu/SocialShare OnButtonPress_Next", "show UI/Menu/SocialShare/ScreenshotZone");
			Assert.Matches("FindTheWord\\r?\\n", next);
			Assert.Contains("Achievement (inactive)", next);
			Assert.Matches("HighScore \\(inactive\\)\\s+RightBox\\s+Value text=\"0\"", next);
			Assert.Matches("Achievement\\s+RightBox\\s+AchievementName text=\"Stayer 2\"", game.Run("send UI/Menu/SocialShare OnButtonPress_Prev", "show UI/Menu/SocialShare/ScreenshotZone"));

			// Only Android calls made after this count are searched, so earlier calls cannot
			// satisfy the checks.
			int calls = AndroidJavaObject.Calls.Count;
			string printed = Printed(game, "send UI/Menu/SocialShare OnButtonPress_Share", "frames 1");
			Assert.Contains("Sharing text - , #FourLetters", printed);
			// Sharing writes a single PNG screenshot into the game's cache folder and passes its
			// file URI to the Android activity.
			string screenshot = Directory.GetFiles(Path.Combine(game.Folder, "cache"), "*-*.png").Single();
			Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(screenshot).Take(4));
			Assert.Contains("file://" + screenshot, string.Join("\n", AndroidJavaObject.Calls.Skip(calls)));
			Assert.Contains("currentActivity.startActivity", string.Join("\n", AndroidJavaObject.Calls.Skip(calls)));
			// The share listener's OnPostSent logs a Social Share event carrying the channel.
			game.Run("send SocialShareListener OnPostSent twitter");
			Assert.Contains("\"name\":\"Social Share\",\"attributes\":{\"channel\":\"twitter\"}", File.ReadAllText(Path.Combine(game.Folder, "data", "analytics_events.jsonl")));
		}
	}
}
