/*
 * Tests of the brand campaign, each run from a fresh game folder. ServeCampaign puts a campaign
 * bundle on the backend; the bundle is read from a JSON file beside the test binaries and
 * optionally edited. StartWithCampaign then restarts on that folder so the campaign is fetched at
 * boot. StartRound, Spell and EndRound drive a round through UI commands, and PlayRound chains
 * them up to the results banner. Assertions read the campaign manager in the scene, text
 * components by path, console output captured by Printed, and the campaign events that
 * CampaignEvents reads back from the game's analytics file. Static state spans tests: the word
 * list, the console writer and GoogleIAB.PaidForTests, the last two restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CampaignTests
{
	// Every word of the game's dictionary.
	static readonly string[] s_words = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "dictionary_built.json")))["Entries"].AsArray()
		.SelectMany(e => e["words"].AsArray().Select(w => (string)w["letters"])).ToArray();

	/// <summary>
	/// Looked up on each access, so it names the manager of the game now running rather than one
	/// from a game already disposed.
	/// </summary>
	static BrandCampaignManager Campaign { get { return UnityEngine.Object.FindObjectOfType<BrandCampaignManager>(); } }

	// The host's sample campaign (host/BrandCampaign.json), changed by 'edit', served by the backend stand-in.
	static void ServeCampaign(TestGame game, Action<JsonObject> edit = null)
	{
		// Parsed afresh on every call, so one test's edits never reach the next; only the
		// BrandCampaignData object inside the bundle is handed to the edit.
		JsonObject bundle = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "BrandCampaign.json"))).AsObject();
		if (edit != null)
		{
			edit(bundle["BrandCampaignData"].AsObject());
		}
		// The whole edited bundle goes to the backend as one serialised string, under the names
		// BrandCampaign and BrandCampaign.bundle.
		game.Scene.Backend.SetRemoteConfigPayload("BrandCampaign", "BrandCampaign.bundle", bundle.ToJsonString());
	}

	// A second start with the campaign on the backend, on the main menu.
	static TestGame StartWithCampaign(Action<JsonObject> edit = null)
	{
		string folder;
		// The first game is disposed before the second opens the same folder, so the second start
		// boots with what the first left there, the served campaign included.
		using (TestGame first = new TestGame())
		{
			folder = first.Folder;
			ServeCampaign(first, edit);
		}
		TestGame game = new TestGame(folder);
		// Entering the main menu after the boot frames is what activates a fetched campaign; the
		// first test shows the data present but the results music unset until such an entry.
		game.Run("frames 10", "send UI OnWindowEnter_MainMenu");
		return game;
	}

	static void AllWordsSponsored(JsonObject campaign)
	{
		// Every dictionary word becomes a campaign word, so whichever word Spell finds counts as
		// sponsored.
		campaign["campaign_words"] = new JsonArray(s_words.Select(w => JsonValue.Create(w)).ToArray());
	}

	static string Text(TestGame game, string path)
	{
		return game.Find(path).GetComponent<Text>().text;
	}

	// Spells a word of the entry on the game screen by pressing its cross letters.
	static string Spell(TestGame game)
	{
		// The four cross letters, Letter0 to Letter3, joined in tile order.
		string letters = string.Concat(Enumerable.Range(0, 4).Select(i => Text(game, "UI/Menu/Game/CrossLetters/Letter" + i + "/Idle/Text")));
		// An anagram check on sorted letters: tiles O, C, T, A sort to ACOT, as does TACO. First
		// throws when no dictionary word matches.
		string word = s_words.First(w => string.Concat(w.OrderBy(c => c)) == string.Concat(letters.OrderBy(c => c)));
		bool[] used = new bool[4];
		foreach (char c in word)
		{
			// Each letter maps to the first tile not yet pressed that holds it, so repeated
			// letters press different tiles: MEET on tiles T, E, E, M presses 3, 1, 2, 0.
			int i = Enumerable.Range(0, 4).First(k => !used[k] && letters[k] == c);
			used[i] = true;
			game.Run("send UI/Menu/Game OnButtonPress_CrossLetter " + i);
		}
		game.Run("frames 2");
		return word;
	}

	static void StartRound(TestGame game)
	{
		// The animation events are sent directly and in this order, so the round starts without
		// waiting on any animation.
		game.Run("send UI OnWindowEnter_MainMenu", "send UI/Menu/MainMenu OnButtonPress_GameStart", "send UI OnAnimEvent_CreateGameScreen",
			"send UI OnAnimEvent_StartGameScreenIntro", "send UI/Menu/Game OnAnimEvent_GameStart");
	}

	// Ends the round and enters the results screen.
	static void EndRound(TestGame game)
	{
		game.Run("key Return", "send UI/Menu/Game OnAnimEvent_FinaliseGame", "send UI OnAnimEvent_CreateGameOverScreen");
	}

	// A first round: the tutorial word, then one more word (sponsored when every word is), then the results with the banner.
	static string PlayRound(TestGame game)
	{
		StartRound(game);
		Spell(game);
		string word = Spell(game);
		EndRound(game);
		// RunUntil, with a limit of 30, polls until the banner object is active; the banner tests
		// read it straight after.
		game.RunUntil(30, () => game.Find("UI/Menu/GameOver/MelriLorPointsBanner").activeSelf);
		return word;
	}

	// What a command printed to standard output (the engine's OpenURL prints there).
	static string Printed(TestGame game, string command)
	{
		// Standard output is swapped for a StringWriter only while the command runs and is
		// restored in finally, so a throwing command still leaves later output on the real
		// console.
		TextWriter original = System.Console.Out;
		StringWriter console = new StringWriter();
		System.Console.SetOut(console);
		try
		{
			game.Run(command);
		}
		finally
		{
			System.Console.SetOut(original);
		}
		return console.ToString();
	}

	static List<JsonObject> CampaignEvents(TestGame game)
	{
		// One JSON object per line; only events named Ad Campaign Event are kept, and their
		// attributes are returned in the order they were written.
		return File.ReadAllLines(Path.Combine(game.Folder, "data", "analytics_events.jsonl")).Select(l => JsonNode.Parse(l).AsObject())
			.Where(e => (string)e["name"] == "Ad Campaign Event").Select(e => e["attributes"].AsObject()).ToList();
	}

	static JsonObject Event(TestGame game, string impression)
	{
		// Last gives the newest event of that impression type and throws when there is none.
		return CampaignEvents(game).Last(e => (string)e["Impression Type"] == impression);
	}

	[Fact]
	public void TheCampaignIsFetchedAtStartAndOnARefreshActivatedOnTheMainMenuAndDroppedByNoAds()
	{
		string folder;
		using (TestGame game = new TestGame())
		{
			folder = game.Folder;
			game.Run("frames 10", "send UI OnWindowEnter_MainMenu");
			// Nothing is served before this first start, so the boot leaves no campaign.
			Assert.Null(Campaign.CampaignData);
			ServeCampaign(game);
			// After the campaign is served mid-run and the main menu entered, the data is loaded
			// but the results music stays unset until the next main menu entry.
			game.Run("frames 1 700", "send UI OnWindowEnter_MainMenu", "frames 10");
			Assert.Equal("moonbake-001", Campaign.CampaignData.analytics_campaign_id);
			Assert.Null(Singleton<AudioController>.Instance.brand_campaign_results_music);
			game.Run("send UI OnWindowEnter_MainMenu");
			Assert.Equal(new[] { "CAKE", "TACO", "MEAL", "OVEN", "HEAT", "SALE", "GIFT", "MOON", "SNOW", "TREE", "STAR" }, Campaign.CampaignData.campaign_words);
			Assert.Equal("moonbake_jingle", Singleton<AudioController>.Instance.brand_campaign_results_music.name);
			Assert.Equal("moonbake_chime", Campaign.GetComponent<AudioSource>().clip.name);
			Assert.Equal("Moonbake thanks you!", Data.Database.Instance.GetData<Data.StringTableData>().Translate("ID_MOONBAKE_BANNER_TITLE"));
		}
		// A restart on the same folder finds the campaign data at boot, before any main menu
		// entry.
		using (TestGame game = new TestGame(folder))
		{
			game.Run("frames 10");
			Assert.NotNull(Campaign.CampaignData);
			game.Run("send UI OnWindowEnter_MainMenu");
			Assert.NotNull(Singleton<AudioController>.Instance.brand_campaign_results_music);
			// The flag is static, so it is set only around the purchase and cleared in finally to
			// keep it out of other tests.
			GoogleIAB.PaidForTests = true;
			try
			{
				game.Run("send UI/Menu/MainMenu OnButtonPress_PurchaseDisableAds", "frames 2");
			}
			finally
			{
				GoogleIAB.PaidForTests = false;
			}
			// A paid no-ads purchase drops both the campaign data and its results music at once.
			Assert.Null(Campaign.CampaignData);
			Assert.Null(Singleton<AudioController>.Instance.brand_campaign_results_music);
		}
		using (TestGame game = new TestGame(folder))
		{
			// After a further restart the data comes back from the backend, yet entering the main
			// menu no longer sets the results music.
			game.Run("frames 10", "send UI OnWindowEnter_MainMenu");
			Assert.NotNull(Campaign.CampaignData);
			Assert.Null(Singleton<AudioController>.Instance.brand_campaign_results_music);
		}
	}

	[Fact]
	public void ASponsoredWordIsCountedWithItsSoundAndTheResultsMusicIsTimed()
	{
		using (TestGame game = StartWithCampaign(AllWordsSponsored))
		{
			StartRound(game);
			Spell(game);
			string word = Spell(game);
			EndRound(game);
			// Time.time before and after the 60 frames gives how long the results music could have
			// played; the event logged on leaving to the main menu must report that span, at most
			// 0.1 seconds above it.
			float start = Time.time;
			game.Run("frames 60");
			float played = Time.time - start;
			Assert.Equal(1, Campaign.NumCampaignWordsSpelled);
			Assert.True(Campaign.GetComponent<AudioSource>().isPlaying);
			Assert.Equal(word, (string)Event(game, "Brand Word Spelled")["Spelled Word"]);
			game.Run("send UI OnWindowEnter_MainMenu");
			Assert.InRange(float.Parse((string)Event(game, "Brand Results Music")["Impression Seconds"]), played, played + 0.1f);
		}
	}

	[Fact]
	public void TheResultsBannerShowsTheCampaignAndItsLinkOpensTheAddress()
	{
		using (TestGame game = StartWithCampaign(AllWordsSponsored))
		{
			PlayRound(game);
			const string banner = "UI/Menu/GameOver/MelriLorPointsBanner";
			Assert.True(game.Find(banner).activeSelf);
			Assert.Equal("Moonbake thanks you!", Text(game, banner + "/CongratulationsPlusLink"));
			Assert.Equal("You spelled 1 Moonbake words.", Text(game, banner + "/CongratulationsPlusLink/SubText"));
			Assert.Equal("moonbake.example.com", Text(game, banner + "/CongratulationsPlusLink/ProductLink/LinkText"));
			Assert.Equal("moonbake_logo", game.Find(banner + "/ProductLogo/Image").GetComponent<Image>().sprite.name);
			// Pressing the banner link prints an OpenURL line, and the event for the press carries
			// Converted set to 1.
			Assert.Contains("OpenURL: https://moonbake.example.com/", Printed(game, "send " + banner + " OnBrandCampaignURLPressed"));
			Assert.Equal("1", (string)Event(game, "Results Banner URL")["Converted"]);
		}
	}

	[Fact]
	public void TheCampaignPopupShowsByItsPacingAndItsPictureOpensTheAddress()
	{
		using (TestGame game = StartWithCampaign())
		{
			List<int> launches = new List<int>();
			// Four rounds with the sample's own pacing; after each Continue the running count of
			// Large Logo events is taken, and 1, 1, 1, 2 means the popup's second showing comes
			// after the fourth round.
			for (int round = 0; round < 4; round++)
			{
				StartRound(game);
				EndRound(game);
				game.Run("frames 10", "send UI/Menu/GameOver OnButtonPress_Continue", "frames 2");
				launches.Add(CampaignEvents(game).Count(e => (string)e["Impression Type"] == "Large Logo"));
			}
			Assert.Equal(new[] { 1, 1, 1, 2 }, launches);
			const string popup = "UI/Menu/CampaignPopup";
			Assert.True(game.Find(popup).activeSelf);
			Assert.Equal("Spell a Moonbake word!", Text(game, popup + "/Title"));
			Assert.Equal("moonbake_popup", game.Find(popup + "/LargeImage").GetComponent<Image>().sprite.name);
			Assert.Equal("Look out for sponsored words.", Text(game, popup + "/SmallBubble/Text"));
			// The sample has 11 campaign words and one is shown as the example, leaving 11 - 1 =
			// 10.
			Assert.Equal("and 10 more sponsored words", Text(game, popup + "/ClueHolder/SubText"));
			// The example's four letter texts, joined, must form one of the campaign words.
			Assert.Contains(string.Concat(Enumerable.Range(1, 4).Select(i => Text(game, popup + "/ClueHolder/LetterHolder/Letter0" + i + "/Text"))), Campaign.CampaignData.campaign_words);
			Assert.Contains("OpenURL: https://moonbake.example.com/offer", Printed(game, "send BrandCampaignManager OnUpsellImagePressed"));
			Assert.Equal("1", (string)Event(game, "Image URL")["Converted"]);
		}
	}

	[Fact]
	public void AdCampaignEventsCarryTheBrandIdPlacementAndScreen()
	{
		using (TestGame game = StartWithCampaign(AllWordsSponsored))
		{
			PlayRound(game);
			List<JsonObject> events = CampaignEvents(game);
			Assert.All(events, e => Assert.Equal("Moonbake moonbake-001 " + Application.version, e["Brand"] + " " + e["Campaign ID"] + " " + e["App Version"]));
			// With every word sponsored, one round logs exactly these four events in this order:
			// the spelled word and its sound on the game screen, then the banner URL and logo on
			// the results.
			Assert.Equal(new[] { "Game Middle Brand Word Spelled", "Game Audio Brand Word Spelled SFX", "Results Bottom Middle Results Banner URL", "Results Bottom Left Results Banner Logo" },
				events.Select(e => e["Screen"] + " " + e["Placement"] + " " + e["Impression Type"]));
		}
	}

	// Each popup's example word is drawn from its whole word list, the last word too.
	[Theory]
	[InlineData("BrandCampaignManager", "LaunchCampaignUpsell", "UI/Menu/CampaignPopup", "campaign_words")]
	[InlineData("ZenmezaManager", "LaunchUpsell", "UI/Menu/ZenmezaPointsPopup", "current_zenmeza_words")]
	public void APopupsExampleWordCanBeAnyOfItsWords(string manager, string launch, string popup, string wordsField)
	{
		// Both data rows use the same campaign edit: the list is cut to two words and
		// num_games_between_campaign_upsell is set to -1.
		using (TestGame game = StartWithCampaign(c => { c["campaign_words"] = new JsonArray("CAKE", "MOON"); c["num_games_between_campaign_upsell"] = -1; }))
		{
			// The manager component is picked by its type name and its private word list read by
			// reflection, so the test compares against the list the game itself holds.
			MonoBehaviour component = game.Find(manager).GetComponents<MonoBehaviour>().First(c => c.GetType().Name == manager);
			List<string> words = (List<string>)component.GetType().GetField(wordsField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(component);
			HashSet<string> examples = new HashSet<string>();
			// 300 launches collect the distinct example words; equal sorted sets show every word,
			// the last one included, was drawn at least once.
			for (int i = 0; i < 300; i++)
			{
				game.Run("send " + manager + " " + launch);
				examples.Add(string.Concat(Enumerable.Range(1, 4).Select(k => Text(game, popup + "/ClueHolder/LetterHolder/Letter0" + k + "/Text"))));
			}
			Assert.Equal(words.OrderBy(w => w), examples.OrderBy(w => w));
		}
	}

	// The campaign banner without its link when it has no address; the points banner, without the campaign's logo, when the
	// campaign leaves the banner to the rewards module while its points are sent.
	[Theory]
	[InlineData("results_banner_url", "", "CongratulationsText", true)]
	[InlineData("override_zenmeza_achievement_banner", false, "ZenmezaRewardsButton", false)]
	public void TheResultsBannerFollowsItsRules(string field, object value, string shown, bool logo)
	{
		// JsonValue.Create takes the object from the data row, giving an empty string for the URL
		// row and false for the override row.
		using (TestGame game = StartWithCampaign(c => { AllWordsSponsored(c); c[field] = JsonValue.Create(value); }))
		{
			// Waits until the profile reports Zenmeza available before the round is played.
			game.RunUntil(30, () => Singleton<ProfileManager>.Instance.GetZenmezaAvailable());
			PlayRound(game);
			const string banner = "UI/Menu/GameOver/MelriLorPointsBanner";
			Assert.True(game.Find(banner + "/" + shown).activeSelf);
			Assert.False(game.Find(banner + "/CongratulationsPlusLink").activeSelf);
			// The logo image and its Results Banner Logo event go together: both present in the
			// URL row, both absent in the override row.
			Assert.Equal(logo, game.Find(banner + "/ProductLogo/Image").activeSelf);
			Assert.Equal(logo, CampaignEvents(game).Any(e => (string)e["Impression Type"] == "Results Banner Logo"));
		}
	}

	// A results banner manager destroyed (as on a scene reload) no longer fills the banner of a later results screen.
	[Fact]
	public void ADestroyedResultsBannerManagerLeavesTheBannerAlone()
	{
		using (TestGame game = StartWithCampaign(c => { AllWordsSponsored(c); c["results_banner_url"] = ""; }))
		{
			// With the banner manager destroyed and no banner URL, a round of sponsored words must
			// still log no Results Banner Logo event.
			UnityEngine.Object.Destroy(game.Find("ResultsBannerManager"));
			StartRound(game);
			Spell(game);
			Spell(game);
			EndRound(game);
			Assert.DoesNotContain(CampaignEvents(game), e => (string)e["Impression Type"] == "Results Banner Logo");
		}
	}
}
