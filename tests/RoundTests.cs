/*
 * Drives whole rounds of the game through TestGame, which runs text commands ("send <path>
 * <method> [arg]", "frames N", "pointer x y", "pointer up", "key ...") and returns their output,
 * which tests search for "trigger: ..." lines. The helpers build those commands: StartRound plays
 * the intro events, Spell turns a word into cross-letter slot presses, and EndRound drains the
 * timer up to the results screen. Results are read back from UI Text, Animator triggers, timer
 * fill, the managers' singleton instances, the analytics log file and the platform's score table.
 * The first round in a new folder is a tutorial whose word is PLAY, so most tests spell PLAY
 * before any scored word. Tests that pass a saved folder to a new TestGame restart on the data the
 * first one wrote.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Serialization;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A round from the game screen's intro to the results screen, its stats, achievements and watch games.
public class RoundTests
{
	/// <summary>
	/// Path prefix of the game screen, used both as the target of "send" commands and as the root
	/// of Find paths.
	/// </summary>
	const string Screen = "UI/Menu/Game";

	// The game screen's intro events as its animations send them; the last one starts play.
	static string StartRound(TestGame game)
	{
		// Run executes the commands in order and returns their output; the first test looks for
		// the game_setup_complete trigger in it. The four CrossLetterIntro events take the slot
		// numbers 0 to 3, one for each cross letter.
		return game.Run("send UI OnAnimEvent_CreateGameScreen", "send UI OnAnimEvent_StartGameScreenIntro",
			"send " + Screen + " OnAnimEvent_TriggerCrossLetterIntro 0", "send " + Screen + " OnAnimEvent_TriggerCrossLetterIntro 1",
			"send " + Screen + " OnAnimEvent_TriggerCrossLetterIntro 2", "send " + Screen + " OnAnimEvent_TriggerCrossLetterIntro 3",
			"send " + Screen + " OnAnimEvent_GameStart");
	}

	// Lets the timer run out, then sends the game over's animation events up to the results screen.
	static string EndRound(TestGame game)
	{
		// At 30 frames a second (the rate the fill checks use), 1800 frames are 60 s, four times
		// the 15 s a full timer holds, so the timer empties whatever its fill.
		return game.Run("frames 1800", "send " + Screen + " OnAnimEvent_FinaliseGame", "send " + Screen + " OnAnimEvent_StartGameOverIntroAnim",
			"send UI OnAnimEvent_CreateGameOverScreen");
	}

	/// <summary>
	/// Every on-screen value the tests check is read as the text of the Text component at a scene
	/// path.
	/// </summary>
	static string Text(TestGame game, string path)
	{
		return game.Find(path).GetComponent<Text>().text;
	}

	static string Letters(TestGame game)
	{
		// Joins the four cross letters' labels in slot order, so a character's index in the result
		// is the slot number that OnButtonPress_CrossLetter takes.
		return string.Concat(Enumerable.Range(0, 4).Select(i => Text(game, Screen + "/CrossLetters/Letter" + i + "/Idle/Text")));
	}

	// The cross letters, in the order that spells the word.
	static IEnumerable<int> LetterIndices(TestGame game, string word)
	{
		// free holds the slots not yet used, so a letter that appears twice maps to two different
		// slots. With "PLYA" shown, "PLAY" yields 0, 1, 3, 2. First throws if no free slot shows
		// the letter.
		List<int> free = new List<int> { 0, 1, 2, 3 };
		foreach (char letter in word)
		{
			int i = free.First(n => Letters(game)[n] == letter);
			free.Remove(i);
			yield return i;
		}
	}

	static void Spell(TestGame game, string word)
	{
		// ToList works out every slot from the letters shown before any press; the enumeration is
		// lazy and rereads Letters for each character, and a completed word brings new letters, as
		// the first test checks.
		foreach (int i in LetterIndices(game, word).ToList())
		{
			game.Run("send " + Screen + " OnButtonPress_CrossLetter " + i);
		}
	}

	static string Answer()
	{
		// The first listed word of the current entry; an entry may have several words (the results
		// test checks this), and any one of them solves it.
		return GameController.Instance.GetLastEntry().words[0].letters;
	}

	static string LastTrigger(TestGame game, string path)
	{
		// The most recent trigger the test Animator at the path has received.
		return game.Find(path).GetComponent<Animator>().Triggers.Last();
	}

	static float Fill(TestGame game, string image)
	{
		// fillAmount runs from 0 to 1 over a 15 s timer, so the tests multiply by 15 to get
		// seconds. "Timer" is the live bar; "TimerChange" shows the value after a time bonus.
		return game.Find(Screen + "/CrossLetters/Timer/" + image).GetComponent<Image>().fillAmount;
	}

	// The sign-in platform's leaderboards, kept for the whole process as the platform keeps them.
	static Dictionary<string, long> PlatformScores()
	{
		// Scores is keyed by leaderboard id; because it outlives each TestGame, tests that check
		// it clear it first.
		return ((UnityEngine.SocialPlatforms.Local)Social.Active).Scores;
	}

	static List<string> Events(TestGame game, string name)
	{
		// Each line of analytics_events.jsonl is one event, matched by its name field's text; the
		// match expects the field written with no space after the colon.
		return File.ReadAllLines(Path.Combine(game.Folder, "data", "analytics_events.jsonl")).Where(line => line.Contains("\"name\":\"" + name + "\"")).ToList();
	}

	static string Attribute(string analyticsEvent, string name)
	{
		// Skips the name plus four characters (the two quotes, the colon and the value's opening
		// quote) and reads up to the next quote; for "ac:id" the value starts nine characters
		// after the match. Only string values are found, since the pattern needs the opening
		// quote.
		int start = analyticsEvent.IndexOf("\"" + name + "\":\"") + name.Length + 4;
		return analyticsEvent.Substring(start, analyticsEvent.IndexOf('"', start) - start);
	}

	[Fact]
	public void TheTutorialRoundShowsPlayWithAStillTimerAndSpellingItEndsTheNewUserFlow()
	{
		using (TestGame game = new TestGame())
		{
			Assert.Contains("trigger: game_setup_complete", StartRound(game));
			Assert.Equal("PLYA", Letters(game));
			Assert.Equal("1 possible word", Text(game, Screen + "/Hint/Text"));
			// 300 frames are 10 s; a running timer would have lost two thirds of its fill.
			game.Run("frames 300");
			Assert.Equal(1.0f, Fill(game, "Timer"));
			Assert.False(ProfileManager.Instance.GetNUFComplete());

			Spell(game, "PLAY");
			Assert.True(ProfileManager.Instance.GetNUFComplete());
			Assert.Equal("correct", LastTrigger(game, Screen));
			// The tutorial word scores nothing, so later tests that spell PLAY first start their
			// scored words from 0.
			Assert.Equal("0", Text(game, Screen + "/Score/Value"));
			Assert.NotEqual("PLYA", Letters(game));
		}
	}

	[Fact]
	public void ANormalRoundFromTheMainMenuTakesTapsTapsBackClearsAndDrags()
	{
		using (TestGame game = new TestGame())
		{
			StartRound(game);
			Spell(game, "PLAY");
			// NUF is complete after the tutorial word, so the round started from the main menu is
			// a normal one.
			game.Run("send " + Screen + " OnButtonPress_Quit", "send " + Screen + " OnButtonPress_QuitConfirm", "send UI OnWindowEnter_MainMenu",
				"send UI/Menu/MainMenu OnButtonPress_GameStart");
			StartRound(game);
			string shown = Letters(game);
			// The entry's letters equal the shown letters sorted, so the round shows its entry's
			// letters in a shuffled order.
			Assert.Equal(GameController.Instance.GetLastEntry().letters, string.Concat(shown.OrderBy(c => c)));

			game.Run("send " + Screen + " OnButtonPress_CrossLetter 2", "send " + Screen + " OnButtonPress_CrossLetter 0");
			Assert.Equal(new string(new[] { shown[2], shown[0] }), Text(game, Screen + "/Word/Letter0/Filled/Text") + Text(game, Screen + "/Word/Letter1/Filled/Text"));
			// Tapping filled word letter 0 takes it back and the later letter moves up: the word
			// was shown[2] then shown[0], and afterwards shown[0] sits in slot 0.
			game.Run("send " + Screen + " OnButtonPress_WordLetter 0");
			Assert.Equal(shown[0].ToString(), Text(game, Screen + "/Word/Letter0/Filled/Text"));
			// Clear empties the word, so the drag that follows spells the whole answer from
			// nothing.
			game.Run("send " + Screen + " OnButtonPress_CrossLetter 1", "send " + Screen + " OnButtonPress_Clear");

			// The touch goes down on the word's first letter, the drag starts there and the touch moves over the other three.
			string word = Answer();
			List<int> path = LetterIndices(game, word).ToList();
			foreach (int i in path)
			{
				Vector3 zone = game.Find(Screen + "/CrossLetters/Letter" + i + "/DragZone").transform.position;
				// The invariant culture writes the coordinates with a period whatever the
				// machine's culture.
				game.Run(string.Format(CultureInfo.InvariantCulture, "pointer {0} {1}", zone.x, zone.y));
				if (i == path[0])
				{
					game.Run("send " + Screen + " OnButtonDrag_CrossLetter " + i);
				}
			}
			// Releasing the pointer ends the drag and submits the letters the drag passed over.
			game.Run("pointer up");
			Assert.Equal(new[] { word }, GameStatsTracker.Instance.GetWordsSolved());
			// A word made right after the round starts scores 1 plus a speed bonus of 1, giving 2.
			Assert.Equal("2", Text(game, Screen + "/Score/Value"));
		}
	}

	[Fact]
	public void ARightWordScoresAndRefillsTheTimerAndAWrongOneResetsTheCombo()
	{
		using (TestGame game = new TestGame())
		{
			StartRound(game);
			Spell(game, "PLAY");
			// 240 frames are 8 s, long enough that the next word misses the speed bonus and scores
			// only 1.
			game.Run("frames 240");
			float before = Fill(game, "Timer");
			string entry = GameController.Instance.GetLastEntry().letters;
			Spell(game, Answer());
			Assert.Equal("1", Text(game, Screen + "/Score/Value"));
			Assert.Equal("correct", LastTrigger(game, Screen));
			// TimeBonusForCorrectAnswer (5 s of 15) less the four frames of spelling.
			Assert.Equal(before + (5.0f - 4.0f / 30) / 15, Fill(game, "TimerChange"), 0.002f);
			// A right word brings a new entry.
			Assert.NotEqual(entry, GameController.Instance.GetLastEntry().letters);

			Spell(game, Answer());
			Spell(game, Answer());
			// Two quick words score 1 + 1 and 1 + 2 on top of the first word's 1, giving 6; the
			// bonus label shows the combo's points.
			Assert.Equal("6", Text(game, Screen + "/Score/Value"));
			Assert.Equal("bonus", LastTrigger(game, Screen));
			Assert.Equal("+2", Text(game, Screen + "/Word/Bonus/Multiplier"));
			Assert.Equal("Speed bonus x2!", Text(game, Screen + "/Word/Bonus/Text"));

			DictionaryManager.DictionaryEntry current = GameController.Instance.GetLastEntry();
			// Takes the first ordering of the entry's letters that is none of its words, so the
			// entry stays and the submission counts as wrong.
			string wrong = Permutations(current.letters).First(p => current.words.All(w => w.letters != p));
			List<string> triggers = new List<string>();
			for (int i = 0; i < 5; i++)
			{
				Spell(game, wrong);
				triggers.Add(LastTrigger(game, Screen));
			}
			// Wrong words in a row play "wrong"; the fifth plays "wrong_long", and the entry does
			// not change.
			Assert.Equal(new[] { "wrong", "wrong", "wrong", "wrong", "wrong_long" }, triggers);
			Assert.Same(current, GameController.Instance.GetLastEntry());
			Spell(game, Answer());
			// The wrong words reset the combo, so the next quick word scores 1 + 1 (6 + 2 = 8) and
			// the text drops the count.
			Assert.Equal("8", Text(game, Screen + "/Score/Value"));
			Assert.Equal("Speed bonus!", Text(game, Screen + "/Word/Bonus/Text"));
		}
	}

	static IEnumerable<string> Permutations(string letters)
	{
		// Each letter in turn goes before every ordering of the remaining letters; one letter is
		// the base case. Four letters give 24 orderings, with repeats when letters repeat, and an
		// empty string gives none.
		return letters.Length == 1 ? new[] { letters } : letters.SelectMany((c, i) => Permutations(letters.Remove(i, 1)).Select(rest => c + rest));
	}

	[Fact]
	public void TheSpeedBonusGrowsWithTheComboUpToMaxBonus()
	{
		using (TestGame game = new TestGame())
		{
			StartRound(game);
			Spell(game, "PLAY");
			for (int i = 0; i < 12; i++)
			{
				Spell(game, Answer());
			}
			// Words 1 to 12 score 1 + combo, the combo's points capped at MaxBonus 10.
			Assert.Equal(12 + 55 + 10 + 10, GameController.Instance.GetScore());
			// The multiplier shows the capped 10 points, while the text keeps the uncapped combo
			// of 12. Traced: 12 base points, combos 1 to 10 sum to 55, and words 11 and 12 add 10
			// each, for 87.
			Assert.Equal("+10", Text(game, Screen + "/Word/Bonus/Multiplier"));
			Assert.Equal("Speed bonus x12!", Text(game, Screen + "/Word/Bonus/Text"));
		}
	}

	[Fact]
	public void TheTimerPausesAndAtZeroEndsTheRoundWhileAConfirmedQuitEndsItWithoutStats()
	{
		using (TestGame game = new TestGame())
		{
			List<string> ended = new List<string>();
			Action onEnd = () => ended.Add("game end");
			LeaderboardManager.LeaderboardScorePostedEvent onPosted = board => ended.Add("posted " + board);
			// Records the order of the game-end and score-posted events; both handlers are removed
			// at the end of the test.
			GameController.Instance.OnGameEndEvent += onEnd;
			LeaderboardManager.Instance.EventLeaderboardScorePosted += onPosted;
			StartRound(game);
			Spell(game, "PLAY");
			game.Run("send " + Screen + " OnButtonPress_Quit");
			// The first Quit only asks for confirmation on the quit button.
			Assert.Equal("show_confirm", LastTrigger(game, Screen + "/Score/QuitButton"));
			Assert.Contains("trigger: game_to_mainMenu", game.Run("send " + Screen + " OnButtonPress_QuitConfirm"));
			Assert.Equal("quit", LastTrigger(game, Screen));
			// A confirmed quit leaves the game count at 0 and raises neither the game-end nor the
			// score-posted event.
			Assert.Equal(0, OverallStatsTracker.Instance.StatGameCount);
			Assert.Empty(ended);

			game.Run("send UI OnWindowEnter_MainMenu", "send UI/Menu/MainMenu OnButtonPress_GameStart");
			StartRound(game);
			game.Run("frames 30");
			// 30 frames after the start the fill shows 31 frames gone: (15 − 31/30) / 15 ≈ 0.931.
			Assert.Equal((15.0f - 31.0f / 30) / 15, Fill(game, "Timer"), 0.002f);
			game.Run("send " + Screen + " OnButtonPress_Pause");
			float paused = Fill(game, "Timer");
			game.Run("frames 300");
			// 300 paused frames leave the fill exactly as it was.
			Assert.Equal(paused, Fill(game, "Timer"));
			game.Run("send " + Screen + " OnButtonPress_Pause");
			Spell(game, Answer());
			// 600 frames are 20 s, more than a full 15 s timer, so the round ends by time and runs
			// the whole end path: stats, game end, then the Normal leaderboard post.
			game.Run("frames 600");
			Assert.Equal(0.0f, Fill(game, "Timer"));
			Assert.Equal("game_over", LastTrigger(game, Screen));
			Assert.True(GameController.Instance.IsNewHighScore());
			Assert.Equal(new[] { "game end", "posted Normal" }, ended);
			GameController.Instance.OnGameEndEvent -= onEnd;
			LeaderboardManager.Instance.EventLeaderboardScorePosted -= onPosted;
		}
	}

	// The decay scale: TimeDecayScaleInitial 1, then 0.025 a word up to 40 words, 0.02 up to 80 and 0.015 beyond.
	[Theory]
	[InlineData(0, 0, 1.0f)]
	[InlineData(1, 0, 1.25f)]
	[InlineData(4, 1, 2.1f)]
	[InlineData(9, 0, 2.95f)]
	public void TheTimerDrainsFasterAsMoreWordsAreSpelled(int bigAdvances, int advances, float scale)
	{
		using (TestGame game = new TestGame())
		{
			StartRound(game);
			Spell(game, "PLAY");
			for (int i = 0; i < bigAdvances + advances; i++)
			{
				// The cases fit a big advance of ten words and a plain one of five: (1,0) gives 1
				// + 10 × 0.025 = 1.25; (4,1) gives 1 + 40 × 0.025 + 5 × 0.02 = 2.1; and (9,0)
				// gives 1 + 1.0 + 40 × 0.02 + 10 × 0.015 = 2.95.
				game.Run("send " + Screen + (i < bigAdvances ? " OnButtonPress_DebugAdvanceBig" : " OnButtonPress_DebugAdvance"));
			}
			float before = Fill(game, "Timer");
			game.Run("frames 30");
			// The fill lost over 30 frames (1 s), times 15, is the seconds drained per second,
			// which is the decay scale.
			Assert.Equal(scale, (before - Fill(game, "Timer")) * 15, 0.01f);
		}
	}

	// A hard slot past the last word bound asks for pools 2 to 4; once those entries are used up, the hardest ones left come.
	[Fact]
	public void HardSlotsGoOnOnceTheHardPoolsAreUsedUp()
	{
		using (TestGame game = new TestGame())
		{
			DictionaryManager dictionary = DictionaryManager.Instance;
			dictionary.StartGameMode(GameDefines.EGameMode.Normal);
			int pool;
			// Draws one fewer entry than there are non-edgy ones, asking for pools 2 to 4 each
			// time; the pool returned through out is not checked.
			List<DictionaryManager.DictionaryEntry> entries = Enumerable.Range(1, dictionary.Dictionary.Count(entry => !entry.OnlyContainsEdgy()) - 1)
				.Select(i => dictionary.GetDictionaryEntry(2, 4, out pool)).ToList();
			Assert.Equal(entries.Count, entries.Distinct().Count());
			List<int> last = entries.Skip(entries.Count - 5).Select(entry => entry.difficulty).ToList();
			// The last five draws must come in non-increasing difficulty, the hardest entries left
			// first.
			Assert.Equal(last.OrderByDescending(difficulty => difficulty), last);
		}
	}

	[Fact]
	public void FinalisingARoundCountsItsWordsAndSavesTheStatsAndTheGameEndEvent()
	{
		List<string> words = new List<string> { "PLAY" };
		string folder;
		using (TestGame game = new TestGame())
		{
			folder = game.Folder;
			// Cleared because the platform's scores persist across tests in the same process.
			PlatformScores().Clear();
			StartRound(game);
			Spell(game, "PLAY");
			for (int i = 0; i < 2; i++)
			{
				// Waiting 2 s before each word keeps it from a speed bonus, so each scores 1, and
				// keeps the average solve time above the foul-play limit, so the score of 2
				// reaches the platform.
				game.Run("frames 60");
				words.Add(Answer());
				Spell(game, words.Last());
			}
			DictionaryManager.DictionaryEntry last = GameController.Instance.GetLastEntry();
			// The entry still on screen when time runs out is counted as failed once, and each
			// spelled word's spell count is counted once.
			game.Run("frames 1800", "send " + Screen + " OnAnimEvent_FinaliseGame");
			Assert.All(words, word => Assert.Equal(1, DictionaryManager.Instance.GetSpecificSingleWord(word).spell_count));
			Assert.Equal(1, last.fail_count);
			Assert.Equal(2, OverallStatsTracker.Instance.StatHighScore);
			Assert.Equal(words, GameStatsRecorder.Instance.GetBestGameStats().stat_words_made_list);
			Assert.Equal(2L, PlatformScores()["YOUR_LEADERBOARD_ID"]);
			string end = Assert.Single(Events(game, "Game End"));
			Assert.Contains("\"gm:score\":\"2\",", end);
			Assert.Contains("\"gm:final_entry\":\"" + last.letters + "\"", end);
		}
		using (TestGame game = new TestGame(folder))
		{
			// The restarted game reads back the game count, the last game's word list and the
			// spell counts the first game saved.
			Assert.Equal(1, OverallStatsTracker.Instance.StatGameCount);
			Assert.Equal(words, GameStatsRecorder.Instance.GetLastGameStats().stat_words_made_list);
			Assert.Equal(1, DictionaryManager.Instance.GetSpecificSingleWord(words[1]).spell_count);
		}
	}

	// Words solved faster than 0.3 s on average are foul play: the score is not reported to the platform's leaderboard.
	[Fact]
	public void FoulPlayKeepsTheScoreFromThePlatformLeaderboard()
	{
		using (TestGame game = new TestGame())
		{
			PlatformScores().Clear();
			StartRound(game);
			Spell(game, "PLAY");
			// No frames run between words, so each word takes only the frames its four presses
			// use, far under 0.3 s on average.
			for (int i = 0; i < 3; i++)
			{
				Spell(game, Answer());
			}
			game.Run("frames 1800", "send " + Screen + " OnAnimEvent_FinaliseGame");
			Assert.False(PlatformScores().ContainsKey("YOUR_LEADERBOARD_ID"));
		}
	}

	[Fact]
	public void TheResultsScreenShowsTheLastEntryCountsTheScoreUpListsNewAchievementsAndContinues()
	{
		const string Results = "UI/Menu/GameOver";
		using (TestGame game = new TestGame())
		{
			StartRound(game);
			Spell(game, "PLAY");
			for (int i = 0; i < 4; i++)
			{
				Spell(game, Answer());
			}
			DictionaryManager.DictionaryEntry last = GameController.Instance.GetLastEntry();
			Assert.Contains("trigger: game_to_gameOver", EndRound(game));
			string example = string.Concat(Enumerable.Range(0, 4).Select(i => Text(game, Results + "/ExampleWord/Letter" + i + "/Text")));
			// The results screen shows one of the last, unsolved entry's words as its example.
			Assert.Contains(last.words, word => word.letters == example);
			GameObject others = game.Find(Results + "/ExampleWord/LabelBottomMask/LabelBottom");
			Assert.Equal(last.words.Count > 1, others.activeSelf);
			// One word hides the label and leaves it empty; two give "or 1 other word"; n words
			// give "or n−1 other words".
			Assert.Equal(last.words.Count == 1 ? "" : last.words.Count == 2 ? "or 1 other word" : "or " + (last.words.Count - 1) + " other words", others.GetComponent<Text>().text);
			Assert.Equal("to_high_score", LastTrigger(game, Results));

			// A score of 2 + 3 + 4 + 5 counts up over 0.3 s: a ninth of it after one frame.
			game.Run("send " + Results + " OnAnimEvent_StartScoreCountUp");
			// After one frame of 0.3 s the count has reached 14/9 ≈ 1.56, shown as 1.
			Assert.Equal("1", Text(game, Results + "/Score/ScoreMask/Value"));
			game.Run("frames 10", "send " + Results + " OnAnimEvent_EndScoreCountUp");
			// Ending the count-up shows the full score of 14.
			Assert.Equal("14", Text(game, Results + "/Score/ScoreMask/Value"));

			Assert.Contains("trigger: gameOver_setup_complete", game.Run("send " + Results + " OnAnimEvent_IntroFinished"));
			List<string> ticker = new List<string>();
			for (int i = 0; i < 3; i++)
			{
				ticker.Add(LastTrigger(game, Results + "/Ticker") + " " + Text(game, Results + "/Ticker/Achievement/AchievementName"));
				// Each AchievementDisplayed moves the ticker to the next newly completed
				// achievement; after the last it plays "end" and keeps that name.
				game.Run("send " + Results + "/Ticker OnAnimEvent_AchievementDisplayed");
			}
			Assert.Equal(new[] { "achievement Quick Fire ", "achievement Steady ", "end Steady " }, ticker);

			Assert.Contains("trigger: to_definitionPopup", game.Run("send " + Results + " OnButtonPress_Definition", "send UI OnWindowEnter_DefinitionPopup"));
			Assert.Equal(example, Text(game, "UI/Menu/DefinitionPopup/Panel/Word"));
			// Continue from the results screen yields only the gameOver_to_mainMenu trigger, and
			// afterwards the newly completed list is empty.
			Assert.Equal("trigger: gameOver_to_mainMenu", game.Run("send UI OnWindowExit_DefinitionPopup", "send " + Results + " OnButtonPress_Continue").Trim());
			Assert.Empty(AchievementsManager.Instance.GetNewlyCompleteAchievements());
		}
	}

	[Fact]
	public void TheDebugScreensWatchGamesReachTheWatchStatsLeaderboardDictionaryAndAnalytics()
	{
		using (TestGame game = new TestGame())
		{
			List<GameDefines.ELeaderboard> posted = new List<GameDefines.ELeaderboard>();
			LeaderboardManager.LeaderboardScorePostedEvent onPosted = posted.Add;
			LeaderboardManager.Instance.EventLeaderboardScorePosted += onPosted;
			// The total of all spell counts before the watch games, so the growth can be compared
			// with the records' entries.
			int spells = DictionaryManager.Instance.Dictionary.Sum(entry => entry.words.Sum(word => word.spell_count));
			game.Run("send UI OnWindowEnter_Debug", "send UI/Menu/Debug OnButtonClick_AddWatchGame", "send UI/Menu/Debug OnButtonClick_AddWatchGame", "send UI/Menu/Debug OnButtonClick_AddWatchGame");
			string folder = Path.Combine(game.Folder, "data", "WatchGames");
			XmlSerializer serializer = new XmlSerializer(typeof(WatchGameRecord));
			List<WatchGameRecord> records = new List<WatchGameRecord>();
			int[] scores = { 12, 1, 25 };
			for (int i = 0; i < scores.Length; i++)
			{
				string file = Path.Combine(folder, "watch_game_" + i + ".xml");
				using (Stream stream = File.OpenRead(file))
				{
					records.Add((WatchGameRecord)serializer.Deserialize(stream));
				}
				// Each record is read back, given a known score and written again, so processing
				// sees scores 12, 1 and 25.
				records[i].score = scores[i];
				using (Stream stream = File.Create(file))
				{
					serializer.Serialize(stream, records[i]);
				}
			}
			Assert.Equal(3, Directory.GetFiles(folder).Length);

			// On a device whose decimal separator is a comma; the watch writes its times with a period.
			CultureInfo culture = CultureInfo.CurrentCulture;
			// The current culture is switched to a comma-decimal one while the games are
			// processed, then restored.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			game.Run("send UI/Menu/Debug OnButtonClick_ProcessWatchGames", "frames 10");
			CultureInfo.CurrentCulture = culture;
			LeaderboardManager.Instance.EventLeaderboardScorePosted -= onPosted;
			WatchStatsTracker watch = WatchStatsTracker.Instance;
			Assert.Equal(3, watch.StatGameCount);
			// Rolling-average slots 0 to 2 hold the three scores in file order; slots 3 and 4 were
			// never written and read the default −1.
			Assert.Equal(new[] { 12, 1, 25, -1, -1 }, Enumerable.Range(0, 5).Select(i => (int)KeyValueStorage.GetValue("w:rolling_average_score_" + i, -1)));
			Assert.Equal(records.Max(r => r.score), watch.StatHighScore);
			Assert.Equal(records.Sum(r => r.entries.Count), watch.StatTotalWordsMadeCount);
			Assert.Equal(records.Sum(r => r.play_time), watch.StatPlayTime, 0.01);
			Assert.Equal(records.Average(r => r.score), watch.GetRollingAverageScore(), 0.001);
			Assert.Equal(spells + records.Sum(r => r.entries.Count), DictionaryManager.Instance.Dictionary.Sum(entry => entry.words.Sum(word => word.spell_count)));
			// The Watch leaderboard gets a post only if some record scored above zero.
			Assert.Equal(records.Any(r => r.score > 0), posted.Contains(GameDefines.ELeaderboard.Watch));
			// One Watch Game End event is logged for each record, in file order, carrying its
			// score and word count.
			Assert.Equal(records.Select(r => r.score + " words " + r.entries.Count), Events(game, "Watch Game End").Select(e => Attribute(e, "wgm:score") + " words " + Attribute(e, "wgm:word_count")));
			// Processed watch game files are deleted.
			Assert.Empty(Directory.GetFiles(folder));
		}
	}

	// A player who played on the two days before today and has made 95 words: a 120 s round of ten fast words, then collecting
	// every word from the debug screen (the check made at boot).
	[Fact]
	public void EachAchievementTypeCompletesByItsRuleAndUnlocksTheNextTier()
	{
		string folder;
		using (TestGame game = new TestGame())
		{
			folder = game.Folder;
			DateTime yesterday = DateTime.Now.AddDays(-1);
			// Two days in a row ending yesterday make today the third, and with 95 words made, a
			// few more reach the next word total; Flush writes the values before this game is
			// disposed, so the restart loads them.
			KeyValueStorage.SetValue("st:days_in_a_row_current", 2);
			KeyValueStorage.SetValue("st:last_measured_year", yesterday.Year);
			KeyValueStorage.SetValue("st:last_measured_day", yesterday.DayOfYear);
			KeyValueStorage.SetValue("st:total_words_made_count", 95);
			KeyValueStorage.Flush();
		}
		using (TestGame game = new TestGame(folder))
		{
			AchievementsManager achievements = AchievementsManager.Instance;
			List<string> ids = System.Xml.Linq.XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "achievements.xml")).Descendants("id").Select(id => id.Value).ToList();
			Func<Func<AchievementState, bool>, IEnumerable<string>> where = test => ids.Where(id => test(achievements.GetAchievementState(id)));
			StartRound(game);
			// The tutorial round's timer stands still, so these 3600 frames (120 s) pass without
			// ending the round.
			game.Run("frames 3600");
			Spell(game, "PLAY");
			for (int i = 0; i < 10; i++)
			{
				Spell(game, Answer());
			}
			EndRound(game);
			// Results come in achievements.xml order, because where filters the id list in file
			// order.
			Assert.Equal(new[] { "words_in_game_1", "last_seconds_1", "last_seconds_2", "speed_bonus_1", "speed_bonus_2", "speed_bonus_3", "spell_speed_1",
				"total_words_1", "average_score_1", "average_score_2", "days_1" }, where(a => a.IsComplete()));
			Assert.Equal(new[] { "words_in_game_2", "dictionary_1", "spell_speed_2", "total_words_2", "days_2", "initial_letters", "word_beat",
				"secret_animals", "secret_colours" }, where(a => a.IsUnlocked()));

			game.Run("send UI OnWindowEnter_Debug", "send UI/Menu/Debug OnButtonClick_CollectAllWords");
			// Collecting every word completes the dictionary, initial-letter, word-beat and secret
			// achievements, leaving these four unlocked but incomplete.
			Assert.Equal(new[] { "words_in_game_2", "spell_speed_2", "total_words_2", "days_2" }, where(a => a.IsUnlocked()));
			// Only these two tiers stay locked, since the tiers before them are not yet complete.
			Assert.Equal(new[] { "words_in_game_3", "total_words_3" }, where(a => !a.IsUnlocked() && !a.IsComplete()));
			// Each completed achievement logs exactly one Achievement event; both lists are sorted
			// before comparing.
			Assert.Equal(where(a => a.IsComplete()).OrderBy(id => id), Events(game, "Achievement").Select(e => Attribute(e, "ac:id")).OrderBy(id => id));
		}
	}

	// The last five scores are averaged, the slots filling one game at a time.
	[Theory]
	[InlineData(new[] { 10 }, 10.0f)]
	[InlineData(new[] { 10, 20 }, 15.0f)]
	[InlineData(new[] { 10, 20, 30, 40, 50, 60 }, 40.0f)]
	public void TheRollingAverageIsOfTheLastFiveScores(int[] scores, float average)
	{
		using (TestGame game = new TestGame())
		{
			foreach (int score in scores)
			{
				// Both trackers get the same scores, the overall one through FinaliseGame and the
				// watch one through a record carrying only a score. Six games leave the last five,
				// 20 to 60, averaging 40.
				OverallStatsTracker.Instance.FinaliseGame(score, 0.0f, 0, 0, 0, true);
				WatchStatsTracker.Instance.ApplyWatchGameRecord(new WatchGameRecord { score = score });
			}
			Assert.Equal(average, OverallStatsTracker.Instance.GetRollingAverageScore());
			Assert.Equal(average, WatchStatsTracker.Instance.GetRollingAverageScore());
		}
	}

	// A restart loads the empty word lists saved at the first start; a round ended at once by Return leaves its tutorial
	// entry and its unsolved entry out of the quick spells; an initial-letter achievement first updated after it counts P.
	[Fact]
	public void TheStatsLeaveOutEmptyTutorialAndUnsolvedEntries()
	{
		string folder;
		using (TestGame game = new TestGame())
		{
			folder = game.Folder;
		}
		using (TestGame game = new TestGame(folder))
		{
			// A fresh folder saves empty word lists at the first start, and the restart loads them
			// without error.
			Assert.Empty(GameStatsRecorder.Instance.GetLastGameStats().stat_words_made_list);
			Assert.Empty(GameStatsRecorder.Instance.GetBestGameStats().stat_new_words_made_list);
			StartRound(game);
			Spell(game, "PLAY");
			game.Run("key Return", "send " + Screen + " OnAnimEvent_FinaliseGame");
			Assert.Equal("game_over", LastTrigger(game, Screen));
			// The tutorial word, though spelled quickly, is not counted as a word spelled under a
			// second.
			Assert.Equal(0, OverallStatsTracker.Instance.StatTotalWordsSpelledUnderOneSecCount);
			AchievementState initialLetters = new AchievementState { achievement_data = AchievementsManager.Instance.GetAchievement("initial_letters") };
			// UpdateCompletion returns false, meaning not complete, and the completion string
			// shows only the initial P.
			Assert.False(initialLetters.UpdateCompletion(true));
			Assert.Equal("P", initialLetters.CompletionString);
		}
	}

	// A first round without new achievements, played past the leaderboard's first 120 s: a Facebook player behind a friend
	// sees the points to beat; a guest sees a tip.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TheTickerShowsAFacebookPlayerTheLeaderboardElseATip(bool facebook)
	{
		using (TestGame game = new TestGame())
		{
			game.Run("frames 3600");
			if (facebook)
			{
				ProfileManager.Instance.SignInWithFacebook();
				JsonObject login = new JsonObject { ["type"] = "facebook", ["token"] = "ann-token" };
				// The object is cloned because a System.Text.Json node can have only one parent,
				// and the login is reused for the next request.
				Post(game, "/user/login/create", new JsonObject { ["login"] = login.DeepClone() });
				string session = (string)Post(game, "/user/login/login", new JsonObject { ["login"] = login })["login"]["session_id"];
				Post(game, "/user/alias", new JsonObject { ["session_id"] = session, ["alias"] = "Ann" });
				// A friend posts 300 to FL_Normal; this round scores 1 (the tutorial 0 plus one
				// word made after 2 s), so the ticker shows 300 − 1 = 299 points to beat.
				Post(game, "/leaderboards/post", new JsonObject { ["session_id"] = session, ["leaderboards"] = new JsonObject { ["name"] = "FL_Normal", ["score"] = 300 } });
				game.Scene.Backend.AddFriends(Facebook.FB.AccessToken, "ann-token");
			}
			StartRound(game);
			Spell(game, "PLAY");
			game.Run("frames 60");
			Spell(game, Answer());
			EndRound(game);
			game.Run("send UI/Menu/GameOver OnAnimEvent_IntroFinished");
			string ticker = LastTrigger(game, "UI/Menu/GameOver/Ticker") + " " + Text(game, "UI/Menu/GameOver/Ticker/" + (facebook ? "Leaderboard/bubble/Text" : "Tip/Bubble/TipText"));
			Assert.Matches(facebook ? "^leaderboard 299 points to beat Ann!$" : "^tip .+", ticker);
		}
	}

	static JsonNode Post(TestGame game, string path, JsonObject body)
	{
		using (HttpClient client = new HttpClient())
		{
			// Posts the body as UTF-8 JSON to the backend's base URL plus the path, blocks on the
			// response and parses its body.
			return JsonNode.Parse(client.PostAsync(game.Scene.Backend.BaseUrl + path, new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
		}
	}
}
