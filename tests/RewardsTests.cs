/*
 * Drives the rewards module end to end through the host, then checks its UI, its data manager and
 * PlayerPrefs. Each test starts a TestGame and waits for the module's start-up to finish, either
 * through Started or by hand. It then sends host commands ("send", "type", "click", "key", "net
 * off", "frames") and waits on conditions with RunUntil. ResetProgress clears the module's static
 * completion flags before a start, so earlier tests cannot satisfy the waits. Field reads the
 * ZenmezaManager's non-public fields by reflection, and PlayRound with Spell plays words through
 * the cross-letter buttons. Tests that set Scene.RewardsSample or redirect the console restore
 * them in finally blocks so later tests start unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rewards module (Zenmeza*) against the rewards service stand-in, each job run from the start through the host.
public class RewardsTests
{
	// The game started (or restarted on a folder) with the module's start-up finished. The module keeps its progress in
	// statics, which are fresh in each run of the app.
	private static TestGame Started(string folder = null)
	{
		// The flags must be cleared before the game is built; a flag still true from an earlier
		// test would end the wait below at once, before this game's start-up has run.
		ResetProgress();
		TestGame game = new TestGame(folder);
		// Both conditions are needed: the rewards fetch flag and the profile's availability flag
		// are separate, and tests read rewards and the settings button right after this returns.
		game.RunUntil(30, () => Zenmeza.getUserRewardComplete && Singleton<ProfileManager>.Instance.GetZenmezaAvailable());
		return game;
	}

	private static void ResetProgress()
	{
		// The flags are static, so one test's start-up leaves them set for the next; chained
		// assignment sets all four listed here to false.
		Zenmeza.getSessionComplete = Zenmeza.getSettingsComplete = Zenmeza.postUserSessionGuestComplete = Zenmeza.getLocationComplete = false;
		Zenmeza.getUserAccountComplete = Zenmeza.getCountryCodeComplete = Zenmeza.getUserRewardComplete = Zenmeza.getAppComplete = false;
		Zenmeza.getUserAchievementsComplete = Zenmeza.getLatLongAndCountryCodeFropIPAddress = false;
	}

	/// <summary>
	/// Looks up an instance field by name, public or not, and casts its value. A misspelt name
	/// makes GetField return null, so GetValue throws; a wrong T throws InvalidCastException.
	/// </summary>
	private static T Field<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	private static ZenmezaManager Manager
	{
		// The object is looked up on each access, so after a restart the property reaches the new
		// game's manager, not a stale one.
		get { return HostSession.Find("ZenmezaManager").GetComponent<ZenmezaManager>(); }
	}

	private static string TextAt(string path)
	{
		// The Text component's current string is returned, so the value is read at call time and
		// changes as the UI updates.
		return HostSession.Find(path).GetComponent<Text>().text;
	}

	// Answers the word by pressing its letters among the four cross letters.
	private static void Spell(TestGame game, string word)
	{
		// Indexes already pressed are skipped, so a repeated letter takes the next matching tile;
		// for "NOON" with N on tiles 0 and 2 and O on 1 and 3, the presses are 0, 1, 3, 2.
		List<int> used = new List<int>();
		foreach (char letter in word)
		{
			int i = 0;
			// The search has no upper bound; it relies on every letter of the word being on an
			// unused tile.
			while (used.Contains(i) || TextAt("UI/Menu/Game/CrossLetters/Letter" + i + "/Idle/Text") != letter.ToString())
			{
				i++;
			}
			used.Add(i);
			// The press goes to the game screen by tile index, the same index that was matched by
			// the tile's text.
			game.Run("send UI/Menu/Game OnButtonPress_CrossLetter " + i);
		}
	}

	// Plays a round: the tutorial word first in a first game, then the given number of dealt words (the last weekWords of
	// them first put in the week's list), then Return ends it and the results screen opens. Gives the words answered.
	private static List<string> PlayRound(TestGame game, int words, int weekWords)
	{
		// The three animation events are sent in the order the screen needs them, creating the
		// screen, starting its intro and starting play, without waiting on animations.
		game.Run("send UI OnAnimEvent_CreateGameScreen", "send UI OnAnimEvent_StartGameScreenIntro", "send UI/Menu/Game OnAnimEvent_GameStart");
		List<string> answered = new List<string>();
		while (answered.Count < words)
		{
			// The target is the first word of the most recent entry, so each pass spells whatever
			// word the game has just dealt.
			string word = Singleton<GameController>.Instance.GetLastEntry().words[0].letters;
			// Until the tutorial flag is set, the dealt word is the tutorial word: it is spelled
			// but not counted, so the loop runs one extra time.
			if (Singleton<ProfileManager>.Instance.GetNUFComplete())
			{
				answered.Add(word);
				// Only the last weekWords answers are added; with words 2 and weekWords 1 the
				// counts are 1 then 2, and only 2 > 1 holds, so just the second word joins the
				// list.
				if (answered.Count > words - weekWords)
				{
					// The word is added to the manager's private week list before it is spelled,
					// so the game counts it as a week word when it is answered.
					Field<List<string>>(Manager, "current_zenmeza_words").Add(word);
				}
			}
			Spell(game, word);
		}
		// Return ends the round; the two events then finalise the game and build the results
		// screen, where the points banner appears.
		game.Run("key Return", "send UI/Menu/Game OnAnimEvent_FinaliseGame", "send UI OnAnimEvent_CreateGameOverScreen");
		return answered;
	}

	/// <summary>
	/// Path prefix of the results screen's points banner, shared by the round tests.
	/// </summary>
	private const string c_banner = "UI/Menu/GameOver/MelriLorPointsBanner/";

	[Fact]
	public void StartUpFetchesEverythingSavesTheTokensAndChoosesTheWeeksWords()
	{
		string folder;
		string userToken;
		// The first start uses a new folder; its name is kept so the second start can reuse the
		// saved state.
		using (TestGame game = Started())
		{
			folder = game.Folder;
			ZenmezaDataManager data = Zenmeza.instance.getDataManager();
			// These counts and the achievable total come from the rewards service's data, fetched
			// during start-up.
			Assert.Equal(100, data.getAppAchievements().Count);
			Assert.Equal(300, data.getAppAchievableLP());
			Assert.True(data.getUserAccount().is_guest);
			Assert.Equal(5, data.getUserRewards().Count);
			// Both session tokens must be saved to PlayerPrefs, and the user token is kept to
			// compare after the restart.
			Assert.Equal(data.apiSessionToken, PlayerPrefs.GetString("ZenmezaAPISessionToken"));
			userToken = PlayerPrefs.GetString("ZenmezaUserSessionToken");
			Assert.Equal(data.userSessionToken, userToken);
			Assert.True(Manager.IsZenmezaSDKEnabled());
			Assert.True(HostSession.Find("UI/Menu/Settings/ZenmezaButton").activeSelf);
			string[] lists = { "CLOTHES", "HORROR", "FAIRY TALE", "MUSIC", "FOOT", "GAME", "SLEEPING", "TIME", "SAILING", "FOOD", "CHURCH", "BODY", "TITLE",
				"GADGET", "SUPERHERO", "FILM NOIR", "SPORT", "HORSE" };
			// The week is counted in whole days since DateTime.MinValue in UTC, divided by 7 and
			// wrapped over the 18 lists; for example, 140 days gives 20 % 18 = 2, which is "FAIRY
			// TALE".
			Assert.Equal(lists[(DateTime.UtcNow - DateTime.MinValue).Days / 7 % lists.Length], Field<string>(Manager, "current_zenmeza_words_desc"));
			// The manager picks 12 words from the week's list.
			Assert.Equal(12, Field<List<string>>(Manager, "current_zenmeza_words").Count);
		}
		// A restart on the same folder must reuse the saved user token rather than open a new
		// guest session, and must still fetch the five rewards.
		using (TestGame game = Started(folder))
		{
			Assert.Equal(userToken, Zenmeza.instance.getDataManager().userSessionToken);
			Assert.Equal(5, Zenmeza.instance.getDataManager().getUserRewards().Count);
		}
	}

	[Fact]
	public void StartUpEndsWhenTheRewardsServiceStopsAnsweringAfterTheGuestSession()
	{
		// Started is not used here, so the flags are cleared by hand before the game is built.
		ResetProgress();
		using (TestGame game = new TestGame())
		{
			// Waiting for the guest session flag first means the service is stopped only after
			// that request has been answered.
			game.RunUntil(() => Zenmeza.postUserSessionGuestComplete);
			game.Scene.Rewards.Stop();
			// Start-up must still reach availability with no further answers, leaving the settings
			// button shown and the reward list empty.
			game.RunUntil(30, () => Singleton<ProfileManager>.Instance.GetZenmezaAvailable());
			Assert.True(HostSession.Find("UI/Menu/Settings/ZenmezaButton").activeSelf);
			Assert.Empty(Zenmeza.instance.getDataManager().getUserRewards());
		}
	}

	[Fact]
	public void ARedemptionWhoseEmailIsRefusedKeepsTheGuestLoggedOut()
	{
		using (TestGame game = Started())
		{
			// The card index after "#" picks the fifth card; an address without a dotted domain
			// must be refused before the player stops being a guest.
			game.Run("send ZenmezaManager LaunchRewardsPage", "type " + c_cards + "4/RedeemSection/Email/InputField player@mail", "send " + c_cards + "4 OnRedeemRewardButtonClick");
			game.RunUntil(30, () => HostSession.Find("UI/Menu/ZenmezaFeedbackPopup").activeSelf);
			Assert.Equal("Please enter a valid e-mail address.", TextAt("UI/Menu/ZenmezaFeedbackPopup/Text"));
			Assert.True(Zenmeza.instance.getDataManager().getUserAccount().is_guest);
			// The account page is opened afterwards, and 30 frames are run so it can lay out
			// before the login section is checked.
			game.Run("send ZenmezaManager LaunchUserAccountScreen", "frames 30");
			Assert.True(HostSession.Find("UI/Menu/ZenmezaAccount/LoginSection").activeSelf);
		}
	}

	[Fact]
	public void AnAccountUpdateThatTheServiceRefusesIsShownAsAFailure()
	{
		// The sample flag must be set before Started builds the game, and it is reset in finally
		// so a failing test does not leave it on.
		Scene.RewardsSample = true;
		try
		{
			using (TestGame game = Started())
			{
				const string info = c_sample + "AccountPanel/ScrollView/MultiAccountPanel/AccountInfoPanel/";
				// A zip code containing letters is sent with a valid e-mail, and the service's
				// refusal must appear in the sample's message panel.
				game.Run("send ZenmezaSample ShowAccountPage", "type " + info + "InputFieldEmail player@mail.example", "type " + info + "InputFieldZipcode 12ab",
					"click " + info + "UpdateInfoButton");
				game.RunUntil(30, () => HostSession.Find(c_sample + "AccountPanel/MessagePanel").activeSelf);
				Assert.Equal("Account update failure: PutUserAccount !", TextAt(c_sample + "AccountPanel/MessagePanel/MessageText"));
			}
		}
		finally
		{
			Scene.RewardsSample = false;
		}
	}

	[Fact]
	public void TheWeeksWordsOfARoundAreSentAsPointsAndTheResultsBannerShowsThem()
	{
		using (TestGame game = Started())
		{
			// Two words are played, and only the second is put in the week list.
			List<string> answered = PlayRound(game, 2, 1);
			// The count is taken from the list itself, because the first dealt word may already be
			// a week word; counted is then 1 or 2.
			int counted = answered.FindAll(Field<List<string>>(Manager, "current_zenmeza_words").Contains).Count;
			int points = counted * Manager.ZenmezaPointsPerWord;
			Assert.Equal(counted, Manager.NumZenmezaWordsSpelled);
			game.RunUntil(30, () => HostSession.Find(c_banner).activeSelf);
			Assert.Equal("You earned " + points + " points!", TextAt(c_banner + "LayoutBox/PPPText"));
			Assert.False(HostSession.Find(c_banner + "ErrorText").activeSelf);
			// The balance must equal the banner's total, so the points reached the service as well
			// as the screen.
			Assert.Equal(points, Zenmeza.instance.getDataManager().getUserLPBalance());
			// Fetching achievements again must return exactly one, named by the points in three
			// digits; for example, 10 points gives "pts_010".
			Zenmeza_Sequences_InitSequence.GetUserAchievements();
			game.RunUntil(30, () => Zenmeza.instance.getDataManager().getUserAchievements().Count == 1);
			Assert.Equal(string.Format("pts_{0:000}", points), Zenmeza.instance.getDataManager().getUserAchievements()[0].id);
		}
	}

	[Theory]
	[InlineData("user cap", "LayoutBox/DailyLimitText", null)]
	[InlineData("app cap", "LayoutBox/GLobalLimitText", null)]
	[InlineData("offline", "ErrorText", "You are offline, so no points were sent.")]
	[InlineData("refused", "ErrorText", "Your points could not be sent.")]
	[InlineData("service down", "ErrorText", "Your points could not be sent.")]
	public void TheResultsBannerTellsWhyNoPointsCame(string cause, string shown, string text)
	{
		using (TestGame game = Started())
		{
			switch (cause)
			{
				// Each case changes the service or the network before the round, and the data row
				// names the banner child that must appear.
				case "user cap": game.Scene.Rewards.SetLimits(0, 1000, 1000); break;
				case "app cap": game.Scene.Rewards.SetLimits(300, 0, 1000); break;
				case "offline": game.Run("net off"); break;
				// A different app secret makes the service refuse the points.
				case "refused": game.Scene.Rewards.AppSecret = "another app"; break;
				case "service down": game.Scene.Rewards.Stop(); break;
			}
			PlayRound(game, 1, 1);
			game.RunUntil(30, () => HostSession.Find(c_banner).activeSelf);
			Assert.True(HostSession.Find(c_banner + shown).activeSelf);
			// The points line stays hidden in every case, and the balance stays at 0.
			Assert.False(HostSession.Find(c_banner + "LayoutBox/PPPText").activeSelf);
			if (text != null)
			{
				Assert.Equal(text, TextAt(c_banner + shown));
			}
			Assert.Equal(0, Zenmeza.instance.getDataManager().getUserLPBalance());
		}
	}

	[Fact]
	public void ThePointsUpsellComesAfterTheRemoteConfigsNumberOfGames()
	{
		using (TestGame game = Started())
		{
			const string popup = "UI/Menu/ZenmezaPointsPopup/";
			// With zero words the answer loop never runs, so each round ends straight away and no
			// words are spelled.
			PlayRound(game, 0, 0);
			game.Run("send UI/Menu/GameOver OnButtonPress_Continue");
			// No popup after the first round's Continue; it must appear after the second.
			Assert.False(HostSession.Find(popup).activeSelf);
			PlayRound(game, 0, 0);
			game.Run("send UI/Menu/GameOver OnButtonPress_Continue");
			Assert.True(HostSession.Find(popup).activeSelf);
			Assert.Equal("Earn points!", TextAt(popup + "Title"));
			Assert.Equal("This week, spell " + Field<string>(Manager, "current_zenmeza_words_desc") + " words to earn points.", TextAt(popup + "LargeBubble/Text"));
			// The four clue tiles joined in order must spell one of the week's words.
			Assert.Contains(TextAt(popup + "ClueHolder/LetterHolder/Letter01/Text") + TextAt(popup + "ClueHolder/LetterHolder/Letter02/Text")
				+ TextAt(popup + "ClueHolder/LetterHolder/Letter03/Text") + TextAt(popup + "ClueHolder/LetterHolder/Letter04/Text"), Field<List<string>>(Manager, "current_zenmeza_words"));
			// Once the popup is shown, the countdown holds the remote config's number of games
			// again.
			Assert.Equal(Singleton<RemoteConfigSettings>.Instance.NumGamesBetweenMelriLorPointsUpsell, Field<int>(Manager, "show_upsell_countdown"));
		}
	}

	[Fact]
	public void TheMarketplaceListsTheRewardsByCostWithTheirPicturesAndTogglesEachCardsSections()
	{
		using (TestGame game = Started())
		{
			const string market = "UI/Menu/ZenmezaMarketplace/";
			game.Run("send ZenmezaManager LaunchRewardsPage");
			Transform cards = HostSession.Find(market + "ScrollRect/Content").transform;
			// The test waits until every reward has its picture loaded before reading the cards.
			game.RunUntil(30, () => Zenmeza.instance.getDataManager().getUserRewards().TrueForAll(r => r.tex != null));
			List<string> costs = new List<string>();
			for (int i = 0; i < cards.childCount; i++)
			{
				costs.Add(cards.GetChild(i).FindChild("ProductImage/CostText").gameObject.GetComponent<Text>().text);
				// Each card's picture must be a 64-pixel-wide texture.
				Assert.Equal(64, ((Texture2D)cards.GetChild(i).FindChild("ProductImage/ProductSpace").gameObject.GetComponent<RawImage>().texture).width);
			}
			// The cards must be ordered from the highest cost to the lowest.
			Assert.Equal(new[] { "600 points", "400 points", "250 points", "100 points", "10 points" }, costs);
			Assert.Equal("1 Month Music Pass", TextAt(market + "ScrollRect/Content/ZenmezaReward(Clone)/ProductImage/ProductText"));
			Assert.Equal("0 points", TextAt(market + "PointsText"));
			Assert.False(HostSession.Find(market + "UserEmail").activeSelf);
			Assert.True(HostSession.Find(market + "AccountNotification").activeSelf);

			string card = market + "ScrollRect/Content/ZenmezaReward(Clone)";
			// Builds a string from the sections that are open, so each check shows exactly which
			// ones are showing.
			Func<string> open = () => (HostSession.Find(card + "/DescriptionSection").activeSelf ? "details " : "") + (HostSession.Find(card + "/RedeemSection").activeSelf ? "redeem " : "")
				+ (HostSession.Find(card + "/TermsOfService").activeSelf ? "terms" : "");
			// Each button opens only its own section and closes the others; pressing terms a
			// second time closes it, leaving none open.
			game.Run("send " + card + " OnDetailsButtonClick");
			Assert.Equal("details ", open());
			game.Run("send " + card + " OnRedeemButtonClick");
			Assert.Equal("redeem ", open());
			game.Run("send " + card + " OnToSButtonClick");
			Assert.Equal("terms", open());
			game.Run("send " + card + " OnToSButtonClick");
			Assert.Equal("", open());

			// Closing the page must destroy its cards, not just hide them.
			game.Run("send ZenmezaManager CloseRewardsPage");
			Assert.Equal(0, cards.childCount);
		}
	}

	[Theory]
	[InlineData(false, "Connect to the internet to see the rewards.")]
	[InlineData(true, "Rewards are not available right now.")]
	public void TheMarketplaceOfflineOrDisabledShowsTheFeedbackPopup(bool disabled, string text)
	{
		// The disabled case sets the remote config and then restarts on the same folder, so the
		// setting is read at start-up; game.Folder is read from the disposed game.
		TestGame game = Started();
		if (disabled)
		{
			game.Scene.Backend.SetRemoteConfigValue("Settings", "MelriLorPointsEnabled", "0");
			game.Dispose();
			game = new TestGame(game.Folder);
		}
		using (game)
		{
			// The restarted game does not go through Started, so 300 frames give it time to start;
			// the offline case turns the network off before the page opens.
			game.Run(disabled ? "frames 300" : "net off", "send ZenmezaManager LaunchRewardsPage");
			Assert.True(HostSession.Find("UI/Menu/ZenmezaFeedbackPopup").activeSelf);
			Assert.Equal(text, TextAt("UI/Menu/ZenmezaFeedbackPopup/Text"));
			// No cards may be built in either case.
			Assert.Equal(0, HostSession.Find("UI/Menu/ZenmezaMarketplace/ScrollRect/Content").transform.childCount);
		}
	}

	/// <summary>
	/// Card path with a trailing "#"; the index appended after it picks that card.
	/// </summary>
	private const string c_cards = "UI/Menu/ZenmezaMarketplace/ScrollRect/Content/ZenmezaReward(Clone)#";

	// Earns the points the way a round's end sends them, then opens the marketplace.
	private static void EarnAndOpenMarketplace(TestGame game, int points)
	{
		// Sends the achievement named by the points in three digits, as a round's end does; for
		// example, 12 becomes "pts_012". The wait ends only when the balance shows exactly that
		// amount.
		Zenmeza.AchievementReached(string.Format("pts_{0:000}", points));
		game.RunUntil(30, () => Zenmeza.instance.getDataManager().getUserLPBalance() == points);
		game.Run("send ZenmezaManager LaunchRewardsPage");
	}

	[Fact]
	public void RedeemingARewardByEmailLowersTheBalanceAndShowsTheSuccessPopup()
	{
		using (TestGame game = Started())
		{
			// The fifth card costs 10 points, so redeeming it from 12 leaves the 2 checked below.
			EarnAndOpenMarketplace(game, 12);
			Assert.Equal("12 points", TextAt("UI/Menu/ZenmezaMarketplace/PointsText"));
			Assert.Equal("Wallpaper Pack", TextAt(c_cards + "4/ProductImage/ProductText"));
			game.Run("send " + c_cards + "4 OnRedeemButtonClick", "type " + c_cards + "4/RedeemSection/Email/InputField player@mail.example",
				"send " + c_cards + "4 OnRedeemRewardButtonClick");
			// The input shield must be up while the request is pending, and down once the reply is
			// shown.
			Assert.True(HostSession.Find("UI/ZenmezaInputShield").activeSelf);
			game.RunUntil(30, () => HostSession.Find("UI/Menu/ZenmezaFeedbackPopup").activeSelf);
			Assert.Equal("Reward redeemed! Check your e-mail.", TextAt("UI/Menu/ZenmezaFeedbackPopup/Text"));
			Assert.False(HostSession.Find("UI/ZenmezaInputShield").activeSelf);
			Assert.Equal("2 points", TextAt("UI/Menu/ZenmezaMarketplace/PointsText"));
			// After a redemption by e-mail, the marketplace shows the player's e-mail.
			Assert.True(HostSession.Find("UI/Menu/ZenmezaMarketplace/UserEmail").activeSelf);
		}
	}

	[Theory]
	[InlineData("too dear", "player@mail.example", "You do not have enough points for this reward.")]
	[InlineData("cheap", "player@mail", "Please enter a valid e-mail address.")]
	[InlineData("limit", "player@mail.example", "This reward has reached its redemption limit.")]
	[InlineData("offline", "player@mail.example", "Connect to the internet to redeem rewards.")]
	[InlineData("service down", "player@mail.example", "The reward could not be redeemed.")]
	public void ARedemptionThatFailsShowsWhyAndKeepsThePoints(string cause, string email, string text)
	{
		using (TestGame game = Started())
		{
			// The service is stopped only after login and earning, so just the redemption finds it
			// gone.
			if (cause == "service down")
			{
				// A logged-in player's redemption goes straight to the service.
				game.Run("send ZenmezaManager LaunchUserAccountScreen", "type UI/Menu/ZenmezaAccount/LoginSection/EmailInputField " + email, "send ZenmezaManager OnUpdateAccountClicked");
				game.RunUntil(30, () => !Zenmeza.instance.getDataManager().getUserAccount().is_guest);
			}
			EarnAndOpenMarketplace(game, 12);
			if (cause == "service down")
			{
				game.Scene.Rewards.Stop();
			}
			// The first card costs 600 points, more than the 12 earned, for the "too dear" case.
			string card = c_cards + (cause == "too dear" ? "0" : "4");
			// A third limit of 0 gives the "limit" case; the other cases leave the limits high
			// enough not to matter.
			game.Scene.Rewards.SetLimits(300, 1000000, cause == "limit" ? 0 : 1000);
			// "frames 1" fills the step where the offline case turns the network off, so every
			// case runs the same three commands.
			game.Run("type " + card + "/RedeemSection/Email/InputField " + email, cause == "offline" ? "net off" : "frames 1", "send " + card + " OnRedeemRewardButtonClick");
			game.RunUntil(30, () => HostSession.Find("UI/Menu/ZenmezaFeedbackPopup").activeSelf);
			// Extra frames let any later change to the popup text land before it is read.
			game.Run("frames 30");
			Assert.Equal(text, TextAt("UI/Menu/ZenmezaFeedbackPopup/Text"));
			Assert.False(HostSession.Find("UI/ZenmezaInputShield").activeSelf);
			// The balance and the page must both still show 12, so a failed redemption takes no
			// points.
			Assert.Equal(12, Zenmeza.instance.getDataManager().getUserLPBalance());
			Assert.Equal("12 points", TextAt("UI/Menu/ZenmezaMarketplace/PointsText"));
		}
	}

	[Fact]
	public void LoggingInOnTheAccountPageRegistersTheGuestAndThePageShowsTheEmail()
	{
		using (TestGame game = Started())
		{
			const string page = "UI/Menu/ZenmezaAccount/";
			game.Run("send ZenmezaManager LaunchUserAccountScreen");
			Assert.True(HostSession.Find(page + "LoginSection").activeSelf);
			Assert.False(HostSession.Find(page + "LoggedInSection").activeSelf);
			// Sending the e-mail from the login section must raise the input shield until the
			// service answers.
			game.Run("type " + page + "LoginSection/EmailInputField player@mail.example", "send ZenmezaManager OnUpdateAccountClicked");
			Assert.True(HostSession.Find("UI/ZenmezaInputShield").activeSelf);
			game.RunUntil(30, () => HostSession.Find(page + "LoggedInSection").activeSelf);
			Assert.False(HostSession.Find(page + "LoginSection").activeSelf);
			Assert.Equal("player@mail.example", TextAt(page + "LoggedInSection/EmailText"));
			Assert.False(HostSession.Find("UI/ZenmezaInputShield").activeSelf);
			// A successful login ends the guest state.
			Assert.False(Zenmeza.instance.getDataManager().getUserAccount().is_guest);
		}
	}

	[Theory]
	[InlineData("player@", "Please enter a valid e-mail address.")]
	[InlineData("offline", "Connect to the internet to log in.")]
	public void ALoginThatFailsShowsWhyAndKeepsTheLoginSection(string email, string text)
	{
		using (TestGame game = Started())
		{
			const string page = "UI/Menu/ZenmezaAccount/";
			// The offline row's value is used only to pick "net off"; it is also what gets typed
			// in as the e-mail.
			game.Run("send ZenmezaManager LaunchUserAccountScreen", "type " + page + "LoginSection/EmailInputField " + email, email == "offline" ? "net off" : "frames 1",
				"send ZenmezaManager OnUpdateAccountClicked");
			game.RunUntil(30, () => HostSession.Find("UI/Menu/ZenmezaFeedbackPopup").activeSelf);
			Assert.Equal(text, TextAt("UI/Menu/ZenmezaFeedbackPopup/Text"));
			Assert.False(HostSession.Find("UI/ZenmezaInputShield").activeSelf);
			// After a failure the login section stays shown and the player is still a guest.
			Assert.True(HostSession.Find(page + "LoginSection").activeSelf);
			Assert.True(Zenmeza.instance.getDataManager().getUserAccount().is_guest);
		}
	}

	[Fact]
	public void TheSupportTermsAndPrivacyLinksOpenAndTheDebugFlagMakesEveryWordEarn()
	{
		// The host writes each opened link to standard output, so the test captures it and
		// restores the original writer in finally.
		TextWriter console = Console.Out;
		using (TestGame game = Started())
		{
			StringWriter opened = new StringWriter();
			Console.SetOut(opened);
			try
			{
				game.Run("send ZenmezaManager OnZenmezaSupportClicked", "send ZenmezaManager OnZenmezaToSClicked", "send ZenmezaManager OnZenmezaPrivacyPolicyClicked");
				// The links must be opened in the order of the three calls, one line each.
				Assert.Equal(new[] { "OpenURL: mailto:customersupport@zenmeza.com?subject=FourLetters%20Zenmeza%20Support", "OpenURL: http://www.zenmeza.com/terms-service/",
					"OpenURL: http://www.zenmeza.com/privacy-policy/" }, opened.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));

				// The debug toggle makes every answered word earn points, so both words count even
				// though none was added to the week list.
				game.Run("send UI/Menu/Debug OnButtonClick_ToggleAllWordsZenmeza");
				Assert.True(Manager.debug_all_words_earn_points);
				PlayRound(game, 2, 0);
				Assert.Equal(2, Manager.NumZenmezaWordsSpelled);
				game.RunUntil(30, () => HostSession.Find(c_banner).activeSelf);
				Assert.Equal("You earned " + 2 * Manager.ZenmezaPointsPerWord + " points!", TextAt(c_banner + "LayoutBox/PPPText"));
			}
			finally
			{
				Console.SetOut(console);
			}
		}
	}

	/// <summary>
	/// Path prefix of the sample menu panel, shown only when Scene.RewardsSample is set.
	/// </summary>
	private const string c_sample = "ZenmezaMenuPanelCanvas(Clone)/ZenmezaMenuPanel/";

	[Fact]
	public void TheModulesSamplePagesListTheRewardsMergePointsUpdateTheAccountAndRedeem()
	{
		Scene.RewardsSample = true;
		try
		{
			using (TestGame game = Started())
			{
				const string account = c_sample + "AccountPanel/ScrollView/MultiAccountPanel/";
				const string list = c_sample + "RewardsPanel/ScrollView/MultiRewardPanel/";
				// Points are earned before the sample pages open, so the merge and the page show
				// 12.
				Zenmeza.AchievementReached("pts_012");
				game.RunUntil(30, () => Zenmeza.instance.getDataManager().getUserLPBalance() == 12);

				// Merging points by e-mail must set the account's e-mail and keep the 12 points.
				game.Run("send ZenmezaSample ShowAccountPage", "type " + account + "AccountPanel/MergePointsEmailInputField player@mail.example",
					"click " + account + "AccountPanel/MergePointsButton");
				game.RunUntil(30, () => HostSession.Find(c_sample + "AccountPanel/MessagePanel").activeSelf);
				Assert.Equal("Account merge success!", TextAt(c_sample + "AccountPanel/MessagePanel/MessageText"));
				Assert.Equal("player@mail.example", Zenmeza.instance.getDataManager().getUserAccount().email);
				Assert.Equal("12 LP", TextAt(c_sample + "AccountPanel/PointsText"));
				game.Run("type " + account + "AccountInfoPanel/InputFieldCity Leeds", "type " + account + "AccountInfoPanel/InputFieldZipcode 12345",
					"click " + account + "AccountInfoPanel/UpdateInfoButton");
				// The test waits on the message text, not on the panel, because the panel is
				// already showing from the merge.
				game.RunUntil(30, () => TextAt(c_sample + "AccountPanel/MessagePanel/MessageText") == "Account update success!");
				Assert.Equal("Leeds", Zenmeza.instance.getDataManager().getUserAccount().city);
				Assert.Equal("12345", Zenmeza.instance.getDataManager().getUserAccount().zipcode);

				game.Run("send ZenmezaSample ShowMenuRewardsPage");
				Assert.False(HostSession.Find(c_sample + "AccountPanel").activeSelf);
				Assert.Equal("Wallpaper Pack", TextAt(list + "rewardEntry4/RewardTitleText"));
				Assert.Equal("10 LP", TextAt(list + "rewardEntry4/RewardPointsText"));
				Assert.Equal("600 LP", TextAt(list + "rewardEntry0/RewardPointsText"));
				// Pictures load as their entries scroll into view: the first two are in view, the last once scrolled to.
				game.RunUntil(30, () => HostSession.Find(list + "rewardEntry1/RawImage").GetComponent<RawImage>().texture != null);
				Assert.NotNull(HostSession.Find(list + "rewardEntry0/RawImage").GetComponent<RawImage>().texture);
				Assert.Null(HostSession.Find(list + "rewardEntry4/RawImage").GetComponent<RawImage>().texture);
				// Moving the list by 400 brings the last entry into view, which starts loading its
				// picture.
				HostSession.Find(list).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 400);
				game.RunUntil(30, () => HostSession.Find(list + "rewardEntry4/RawImage").GetComponent<RawImage>().texture != null);
				// Redeem opens a separate duplicate entry, where the e-mail is typed and sent.
				game.Run("click " + list + "rewardEntry4/ButtonRedeem", "type " + list + "rewardEntryRedeemDuplicate4/EmailInputField player@mail.example",
					"click " + list + "rewardEntryRedeemDuplicate4/SendRewardButton");
				game.RunUntil(30, () => HostSession.Find(c_sample + "RewardsPanel/MessagePanel").activeSelf);
				// The service's reply is shown exactly as sent, newline included; the 10 points
				// taken leave 2.
				Assert.Equal("redemption response: successful redemption! lp:10total_lp:2\n", TextAt(c_sample + "RewardsPanel/MessagePanel/MessageText"));
				Assert.Equal(2, Zenmeza.instance.getDataManager().getUserLPBalance());
			}
		}
		finally
		{
			Scene.RewardsSample = false;
		}
	}

	[Fact]
	public void TheTestRequestsReachTheStandInAndLogItsAnswers()
	{
		// The module logs its test requests to standard error, so the test captures it and
		// restores the original writer in finally.
		StringWriter log = new StringWriter();
		TextWriter console = Console.Error;
		Console.SetError(log);
		Scene.RewardsSample = true;
		try
		{
			using (TestGame game = new TestGame())
			{
				// The wait holds until both test requests have logged that they finished,
				// whichever ends first.
				game.RunUntil(30, () => log.ToString().Contains("Coroutine PostTest: finish") && log.ToString().Contains("Coroutine GetTest: finish"));
				// The POST echo must match exactly, headers and body included.
				Assert.Contains("Coroutine PostTest: response: {\"method\":\"POST\",\"headers\":{\"X-Zenmeza-App-Secret\":\"\",\"X-Zenmeza-User-Session-Token\":\"XXXX\"},"
					+ "\"body\":{\"latlng\":\"-1.0, -1.0\"},\"user_session_valid\":false}", log.ToString());
				Assert.Contains("Coroutine GetTest: response: {\"method\":\"GET\",", log.ToString());
			}
		}
		finally
		{
			Scene.RewardsSample = false;
			Console.SetError(console);
		}
	}

	[Fact]
	public void FetchingTheAppAgainKeepsOneOfEachAchievementAndAFetchWithNoAnswerEnds()
	{
		using (TestGame game = Started())
		{
			// Each fetch clears the flag, asks for the app again and waits for the flag, then
			// checks that the list still holds exactly 100 achievements.
			Action fetch = () =>
			{
				Zenmeza.getAppComplete = false;
				Zenmeza_Sequences_InitSequence.GetApp();
				game.RunUntil(30, () => Zenmeza.getAppComplete);
				Assert.Equal(100, Zenmeza.instance.getDataManager().getAppAchievements().Count);
			};
			fetch();
			// The service gone: the fetch gets no answer, ends and keeps what it had.
			game.Scene.Rewards.Stop();
			// With the service stopped, the fetch must still set its flag within the wait and keep
			// the 100 achievements it already had.
			fetch();
		}
	}

	[Fact]
	public void AnEmailLoginUsesThePlayersOwnAccountAndNothingGoesOutWhileTheModuleIsOffOrNotReady()
	{
		using (TestGame game = Started())
		{
			const string page = "UI/Menu/ZenmezaAccount/";
			// The player first logs in through the account page, so the e-mail login below is for
			// a registered account.
			game.Run("send ZenmezaManager LaunchUserAccountScreen", "type " + page + "LoginSection/EmailInputField player@mail.example", "send ZenmezaManager OnUpdateAccountClicked");
			game.RunUntil(30, () => HostSession.Find(page + "LoggedInSection").activeSelf);
			ZenmezaDataManager data = Zenmeza.instance.getDataManager();
			string guestToken = data.userSessionToken;
			Zenmeza.PostUserSessionEmail("player@mail.example", "secret");
			// A direct e-mail login must replace the session token; its new value is kept for the
			// checks below.
			game.RunUntil(30, () => data.userSessionToken != guestToken);
			string token = data.userSessionToken;
			// Neither a login sent while off (a new session) nor an achievement sent while not ready (more points) goes out.
			Zenmeza.instance.setsdkEnabled(false);
			Zenmeza.PostUserSessionEmail("player@mail.example", "secret");
			Zenmeza.instance.setsdkEnabled(true);
			Zenmeza.instance.setsdkInitialized(false);
			Zenmeza.PostUserAchievements();
			Zenmeza.instance.setsdkInitialized(true);
			// Two frames let anything that was started run before the points are earned.
			game.Run("frames 2");
			EarnAndOpenMarketplace(game, 12);
			// The balance must be exactly 12, with nothing added by the blocked achievement, and
			// the session token must be unchanged by the blocked login.
			Assert.Equal("12 points", TextAt("UI/Menu/ZenmezaMarketplace/PointsText"));
			Assert.Equal(token, data.userSessionToken);
		}
	}
}
