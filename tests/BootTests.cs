/*
 * Each test drives a real boot through TestGame's host commands ("send path Method args",
 * "frames", "key", "show", "net off") and checks printed triggers, shown hierarchies and
 * GameObject states. StoredProfile writes a profile into a fresh data folder before any game
 * starts, and the TestGame given that folder then boots from that profile. PlayTutorial finishes
 * the first-run round by spelling PLAY, which the tests use both to complete the tutorial and to
 * produce a round's results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Data;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 4: boot, main menu, moving between screens, localisation and profile reset, from the start through the host.
public class BootTests
{
	/// <summary>
	/// StoredProfile sets every one of these to 100, and the reset test expects all of them to be
	/// removed.
	/// </summary>
	static readonly string[] UpsellKeys = { "RateGameRated", "LastRateGameTime", "LastDisableAdsUpsellTime", "LastPushNotificationUpsellTime", "LastFacebookConnectUpsellTime" };

	// A data folder holding a stored profile of the given version with these values; the next TestGame on it starts from it.
	static string StoredProfile(int version, int highScore, int gameCount, float playTime, bool wordSpelled, bool advertsDisabled = false)
	{
		string folder = Directory.CreateTempSubdirectory("profile").FullName;
		// Storage is pointed at the new folder's data directory before any value is written, and
		// Flush at the end puts the values on disk so the next TestGame finds them.
		EngineHost.DataPath = Path.Combine(folder, "data");
		Directory.CreateDirectory(EngineHost.DataPath);
		KeyValueStorage.SetValue("Version", version);
		KeyValueStorage.SetValue("NUFComplete", true);
		KeyValueStorage.SetValue("AdvertsDisabled", advertsDisabled);
		KeyValueStorage.SetValue("st:high_score", highScore);
		KeyValueStorage.SetValue("st:game_count", gameCount);
		KeyValueStorage.SetValue("st:play_time", playTime);
		KeyValueStorage.SetValue("a:dictionary_1_u", 5);
		// A spell count of 3 for PLAY stands for a word already spelled. MainMenuRules ties the
		// dictionary's new badge to this value.
		KeyValueStorage.SetDictionary("dw", new Dictionary<string, Value> { { "PLAY", wordSpelled ? 3 : 0 } });
		foreach (string key in UpsellKeys)
		{
			KeyValueStorage.SetValue(key, 100.0f);
		}
		KeyValueStorage.Flush();
		return folder;
	}

	// Plays the tutorial round: spells PLAY on the cross letters.
	static void PlayTutorial(TestGame game)
	{
		game.Run("send UI OnAnimEvent_CreateGameScreen", "send UI OnAnimEvent_StartGameScreenIntro", "send UI/Menu/Game OnAnimEvent_GameStart");
		// The four cross letters are read in button order. Each letter's index in this string is
		// the button to press, so for "YPAL" the presses are 1, 3, 2, 0. Every letter of PLAY must
		// be on the cross, or IndexOf gives -1.
		string letters = string.Concat(Enumerable.Range(0, 4).Select(i => game.Find("UI/Menu/Game/CrossLetters/Letter" + i + "/Idle/Text").GetComponent<Text>().text));
		foreach (char letter in "PLAY")
		{
			game.Run("send UI/Menu/Game OnButtonPress_CrossLetter " + letters.IndexOf(letter));
		}
	}

	[Fact]
	public void FirstStartBootsIntoTheTutorialAndTheNextStartIntoTheMainMenu()
	{
		string folder;
		using (TestGame game = new TestGame())
		{
			folder = game.Folder;
			Assert.Contains("trigger: boot_to_game", game.Output.ToString());
			Assert.True(MelriLor.FenbeLio.CoreObjectManager.ServerConnection.IsReady);
			// The first boot stores profile version 2. StoredProfile(1, ...) is therefore an older
			// profile.
			Assert.Equal(2, (int)KeyValueStorage.GetValue("Version", 0));
			Assert.NotNull(Singleton<DictionaryManager>.Instance.GetSpecificDictionaryEntry("PLAY"));
			Assert.True(Singleton<AchievementsManager>.Instance.GetAchievementState("dictionary_1").IsUnlocked());
			PlayTutorial(game);
			Assert.True(Singleton<ProfileManager>.Instance.GetNUFComplete());
		}
		using (TestGame game = new TestGame(folder))
		{
			Assert.Contains("trigger: boot_to_mainMenu", game.Output.ToString());
			Assert.DoesNotContain("boot_to_game", game.Output.ToString());
		}
	}

	[Fact]
	public void MainMenuShowsHighScoreTopPanelBannerAndNewBadges()
	{
		using (TestGame game = new TestGame(StoredProfile(2, 1234, 5, 600.0f, true)))
		{
			string shown = game.Run("send UI OnWindowEnter_MainMenu", "show UI/Menu/MainMenu");
			Assert.Contains("Value text=\"1234\"", shown);
			Assert.Contains("TopPanel panel_id=2", shown);
			Assert.True(game.Find("UI/Menu/MainMenu/MenuStrip/Holder/RemoveAdvertsButton").activeSelf);
			Assert.True(game.Find("UI/Banner").activeSelf);
			foreach (string badge in new[] { "MoreButton", "LayoutGroup/AchievementsButton", "LayoutGroup/DictionaryButton" })
			{
				Assert.True(game.Find("UI/Menu/MainMenu/MenuStrip/Holder/" + badge + "/NewBadge").activeSelf, badge);
			}

			// Offline: no server, so the title panel, and no banner.
			Assert.Contains("TopPanel panel_id=0", game.Run("net off", "send UI OnWindowEnter_MainMenu", "show UI/Menu/MainMenu"));
			Assert.False(game.Find("UI/Menu/MainMenu/MenuStrip/Holder/RemoveAdvertsButton").activeSelf);
			Assert.False(game.Find("UI/Banner").activeSelf);
		}
	}

	// The top panel by play count and the banner by play time and bought adverts; the dictionary badge by new words.
	[Theory]
	[InlineData(1, 600.0f, false, true, 0, true, true)]
	[InlineData(2, 480.0f, false, false, 2, false, false)]
	[InlineData(2, 481.0f, true, true, 2, false, true)]
	public void MainMenuRules(int gameCount, float playTime, bool advertsDisabled, bool wordSpelled, int panel, bool banner, bool dictionaryBadge)
	{
		// Worked through the rows: 1 game gives panel 0 and 2 games give panel 2. The banner needs
		// more than 480 s of play and adverts not disabled, so 480 s hides it, 481 s with adverts
		// disabled hides it, and 600 s shows it. The dictionary badge follows whether PLAY was
		// spelled.
		using (TestGame game = new TestGame(StoredProfile(2, 0, gameCount, playTime, wordSpelled, advertsDisabled)))
		{
			Assert.Contains("TopPanel panel_id=" + panel, game.Run("send UI OnWindowEnter_MainMenu", "show UI/Menu/MainMenu"));
			Assert.Equal(banner, game.Find("UI/Menu/MainMenu/MenuStrip/Holder/RemoveAdvertsButton").activeSelf);
			Assert.Equal(banner, game.Find("UI/Banner").activeSelf);
			Assert.Equal(dictionaryBadge, game.Find("UI/Menu/MainMenu/MenuStrip/Holder/LayoutGroup/DictionaryButton/NewBadge").activeSelf);
		}
	}

	[Fact]
	public void EveryWindowHandlerRunsEscapeGoesBackAndTheQuitButtonEndsTheProgram()
	{
		TextWriter stderr = Console.Error;
		StringWriter log = new StringWriter();
		try
		{
			using (TestGame game = new TestGame())
			{
				// A round's results give the definition popup and the share screen their entry.
				PlayTutorial(game);
				// Running the game-over screen and its definition button first gives the
				// definition popup and the share screen the round data their handlers need.
				game.Run("send UI OnAnimEvent_CreateGameOverScreen", "send UI/Menu/GameOver OnButtonPress_Definition");
				// Console.Error is only captured from here on, so only the handler calls below are
				// checked. The log must name OnWindowExit_Achievements yet hold no exception or
				// error text.
				Console.SetError(log);
				// Every public enter and exit handler is found by reflection, so a handler added
				// to UIController is covered without changing this test.
				foreach (MethodInfo handler in typeof(UIController).GetMethods().Where(m => m.Name.StartsWith("OnWindowEnter_") || m.Name.StartsWith("OnWindowExit_")))
				{
					game.Run("send UI " + handler.Name, "frames 2");
				}
				Assert.Equal("trigger: mainMenu_to_settings", game.Run("send UI SetMainFlowTrigger mainMenu_to_settings").Trim());

				Assert.Equal("trigger: common_back", game.Run("send UI OnWindowEnter_DictionaryScreen", "key Escape").Trim());
				// While InputShield is active, Escape gives no trigger, even on the main menu.
				game.Find("UI/InputShield").SetActive(true);
				Assert.Equal("", game.Run("key Escape"));
				Assert.Equal("", game.Run("send UI OnWindowEnter_MainMenu", "key Escape"));
				game.Find("UI/InputShield").SetActive(false);
				Assert.Equal("trigger: mainMenu_to_quitPopup", game.Run("key Escape").Trim());

				Assert.Equal("quit", game.Run("send UI/Menu/QuitPopup OnQuit").Trim());
				// Session.Ended shows the quit ended the program rather than only printing.
				Assert.True(game.Session.Ended);
			}
		}
		finally
		{
			Console.SetError(stderr);
		}
		Assert.Contains("UIController.OnWindowExit_Achievements", log.ToString());
		Assert.DoesNotContain("Exception:", log.ToString());
		Assert.DoesNotContain("Error:", log.ToString());
	}

	// The main flow shows one screen at a time, so Escape presses only the shown screen's back button.
	[Fact]
	public void EachScreenIsShownAloneSoEscapeGivesOneTrigger()
	{
		using (TestGame game = new TestGame())
		{
			Assert.Equal("trigger: mainMenu_to_quitPopup", game.Run("send UI OnWindowEnter_MainMenu", "key Escape").Trim());
			// The second Escape comes from the quit popup, which is now the shown screen, and goes
			// back.
			Assert.Equal("trigger: common_back", game.Run("key Escape").Trim());
			string shown = game.Run("send UI OnWindowEnter_MainMenu", "show UI/Menu");
			Assert.Contains("\n  MainMenu\n", shown);
			Assert.Contains("\n  QuitPopup (inactive)\n", shown);
			foreach (string screen in new[] { "Settings", "Statistics", "DictionaryScreen", "Credits" })
			{
				Assert.Equal("trigger: common_back", game.Run("send UI OnWindowEnter_" + screen, "key Escape").Trim());
				// The screen's object name drops "Screen", so OnWindowEnter_DictionaryScreen shows
				// "Dictionary" under UI/Menu.
				Assert.Contains("\n  " + screen.Replace("Screen", "") + "\n", game.Run("show UI/Menu"));
			}
			// The loop ends on Credits, so the main menu is still hidden.
			Assert.Contains("\n  MainMenu (inactive)\n", game.Run("show UI/Menu"));

			game.Run("send UI OnWindowEnter_MainMenu", "send UI/Menu/MainMenu OnButtonPress_GameStart", "send UI OnAnimEvent_CreateGameScreen");
			// During a round Escape gives no trigger.
			Assert.Equal("", game.Run("key Escape"));
			game.Run("send UI OnAnimEvent_CreateGameOverScreen", "send UI/Menu/GameOver OnButtonPress_Definition");
			Assert.Equal("trigger: common_back", game.Run("send UI OnWindowEnter_DefinitionPopup", "key Escape").Trim());
		}
	}

	[Fact]
	public void LabelsShowTheStringTableAndTheDebugLanguageSwitchReloadsIt()
	{
		try
		{
			using (TestGame game = new TestGame())
			{
				game.Run("send UI OnWindowEnter_Settings", "send UI OnWindowEnter_Credits");
				Text removeAds = game.Find("UI/Menu/Settings/ScrollRect/Content/DisableAdvertsButton/Text").GetComponent<Text>();
				Text playerId = game.Find("UI/Menu/Credits/Footer/Text").GetComponent<Text>();
				Assert.Equal("Remove adverts", removeAds.text);
				Assert.Equal("Player ID: " + Singleton<ProfileManager>.Instance.GetUserID(), playerId.text);

				// The next language's table has no rows: every label shows its key (a hidden screen's when it is shown).
				game.Run("send UI ToggleLOCDebugMode", "send UI OnButtonPress_NextLanguage", "send UI OnWindowEnter_Settings");
				Assert.Equal("chinese_simplified", game.Find("UI/Menu/LOCDebug/CurrentLanguage").GetComponent<Text>().text);
				Assert.Equal("ID_COMMON_REMOVE_ADS", removeAds.text);
				Assert.Equal("ID_CREDITS_PLAYER_ID", playerId.text);

				game.Run("send UI OnButtonPress_PreviousLanguage", "send UI OnWindowEnter_Credits");
				Assert.Equal("english", game.Find("UI/Menu/LOCDebug/CurrentLanguage").GetComponent<Text>().text);
				Assert.Equal("Remove adverts", removeAds.text);
				Assert.StartsWith("Player ID: ", playerId.text);
			}
		}
		finally
		{
			// These debug fields are static, so they are reset here or every later test in the
			// process would boot in the override language.
			StringTableData.m_debugUseOverrideLanguage = false;
			StringTableData.m_debugOverrideLanguageIndex = 0;
		}
	}

	// A stored profile of an older version is reset at boot; one of the current version is kept until the debug screen's reset.
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void ProfileResetClearsStatsDictionaryAchievementsAndUpsellKeys(int version)
	{
		using (TestGame game = new TestGame(StoredProfile(version, 500, 9, 600.0f, true)))
		{
			if (version == 2)
			{
				Assert.Equal(500, Singleton<OverallStatsTracker>.Instance.StatHighScore);
				Assert.True(Singleton<AchievementsManager>.Instance.GetAchievementState("dictionary_1").IsComplete());
				game.Run("send UI/Menu/Debug OnButtonClick_ResetProfile");
			}
			else
			{
				// An older version is reset during boot, so the NUF flag is cleared as well and
				// the boot goes into the tutorial again.
				Assert.Contains("trigger: boot_to_game", game.Output.ToString());
			}
			Assert.Equal(0, Singleton<OverallStatsTracker>.Instance.StatHighScore);
			Assert.Equal(0, Singleton<OverallStatsTracker>.Instance.StatGameCount);
			Assert.Equal(0, Singleton<DictionaryManager>.Instance.GetSpecificSingleWord("PLAY").spell_count);
			Assert.False(Singleton<AchievementsManager>.Instance.GetAchievementState("dictionary_1").IsComplete());
			// The default of -1 tells a removed key apart from one rewritten as 0. The reset must
			// write 0.
			Assert.Equal(0, (int)KeyValueStorage.GetValue("st:high_score", -1));
			Assert.Equal(2, (int)KeyValueStorage.GetValue("Version", 0));
			// Unlike the stats, the upsell keys must be deleted entirely rather than zeroed.
			Assert.All(UpsellKeys, key => Assert.False(KeyValueStorage.Contains(key), key));
		}
	}
}
