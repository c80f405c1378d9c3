/*
 * Keeps two stat records in memory, one for the most recently finished game and one for the
 * highest-scoring game, and stores both through KeyValueStorage under keys prefixed "lg" and "bg".
 * FinaliseGame pulls the finished game's numbers from GameController and GameStatsTracker into the
 * last-game record, then copies it over the best-game record when its total score is strictly
 * higher. Load and Save walk the same two records with the same key templates, so what Save writes
 * is read back field for field by Load. Nothing reaches storage until Save is called.
 */
using System;
using System.Collections.Generic;


public class GameStatsRecorder : Singleton<GameStatsRecorder>
{
    //-----------------------------------------------------------------------
    // Member Classes


	public class GameStatRecord
    {
		/// <summary>
		/// One game's figures, used for both records. Fastest and slowest times start at -1 with
		/// empty words, the same pair GameStatsTracker reports when no successful entry had a
		/// timing; average solve time also starts at -1 here, although the tracker reports 0 for
		/// that case.
		/// </summary>
		public int stat_total_score;
		public int stat_words_made_count;
		public int stat_bonus_points;
		public int stat_highest_bonus;
		public float stat_play_time;
		public float stat_average_solve_time = -1f;
		public float stat_fastest_solve_time = -1.0f;
		public string stat_fastest_solve_word = string.Empty;
		public float stat_slowest_solve_time = -1.0f;
		public string stat_slowest_solve_word = string.Empty;
		/// <summary>
		/// Word lists are stored as one comma-joined string; an empty list saves as an empty string
		/// and loads back empty because Load drops empty entries.
		/// </summary>
		public List<string> stat_words_made_list = new List<string>();
		public List<string> stat_new_words_made_list = new List<string>();
	}

	//-----------------------------------------------------------------------
	// Constants

	private const string ProfileKey_TotalScore = "{0}:total_score";
	/// <summary>
	/// Each template takes a record prefix in {0}, e.g. ProfileKey_TotalScore with the best-game
	/// prefix formats to "bg:total_score", so the two records never share a key.
	/// </summary>
	private const string ProfileKey_WordsMadeCount = "{0}:words_made_count";
	private const string ProfileKey_BonusPoints = "{0}:bonus_points";
	private const string ProfileKey_HighestBonus = "{0}:highest_speed_bonus";
	private const string ProfileKey_PlayTime = "{0}:play_time";
	private const string ProfileKey_AverageSolveTime = "{0}:average_solve_time";
	private const string ProfileKey_FastestSolveTime = "{0}:fastest_solve_time";
	private const string ProfileKey_FastestSolveWord = "{0}:fastest_solve_word";
	private const string ProfileKey_SlowestSolveTime = "{0}:slowest_solve_time";
	private const string ProfileKey_SlowestSolveWord = "{0}:slowest_solve_word";
	private const string ProfileKey_WordsMadeList = "{0}:words_made_list";
	private const string ProfileKey_NewWordsMadeList = "{0}:new_words_made_list";
	/// <summary>
	/// In Load and Save, loop index 0 pairs this prefix with record_last_game and index 1 pairs the
	/// next one with record_best_game.
	/// </summary>
	private const string ProfilePrefix_LastGame = "lg";
	private const string ProfilePrefix_BestGame = "bg";


	//-----------------------------------------------------------------------
	// Member Variables

	private GameStatRecord record_last_game = new GameStatRecord();
	/// <summary>
	/// FinaliseGame overwrites the last-game record every game, but the best-game record only on a
	/// new high score.
	/// </summary>
	private GameStatRecord record_best_game = new GameStatRecord();


	/// <summary>
	/// Loads saved values so a best score from earlier sessions is in place before the first
	/// FinaliseGame compares against it.
	/// </summary>
	void Start()
    {
		Load();
	}

	/// <summary>
	/// Replaces the records in memory only; stored values stay until Save runs, and a later Load
	/// would bring them back.
	/// </summary>
	public void Reset()
    {
		record_last_game = new GameStatRecord();
		record_best_game = new GameStatRecord();
    }

	/// <summary>
	/// Scalar fields are written into the existing record objects, so references handed out earlier
	/// by the getters see the new values, while the two word lists are replaced with new List
	/// instances.
	/// </summary>
	public void Load()
	{
		for (int i = 0; i < 2; ++i)
		{
			GameStatRecord cur_record = (i == 0 ? record_last_game : record_best_game);
			string profile_prefix = (i == 0 ? ProfilePrefix_LastGame : ProfilePrefix_BestGame);

			string key_total_score = string.Format(ProfileKey_TotalScore, profile_prefix);
			// The second argument is the default passed to storage: 0 for counts and play time, -1
			// for solve times and an empty string for words, matching the GameStatRecord initial
			// values.
			cur_record.stat_total_score = (int)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_total_score, 0);
			string key_words_made_count = string.Format(ProfileKey_WordsMadeCount, profile_prefix);
			cur_record.stat_words_made_count = (int)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_words_made_count, 0);
			string key_bonus_points = string.Format(ProfileKey_BonusPoints, profile_prefix);
			cur_record.stat_bonus_points = (int)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_bonus_points, 0);
			string key_highest_bonus = string.Format(ProfileKey_HighestBonus, profile_prefix);
			cur_record.stat_highest_bonus = (int)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_highest_bonus, 0);
			string key_play_time = string.Format(ProfileKey_PlayTime, profile_prefix);
			cur_record.stat_play_time = (float)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_play_time, 0f);
			string key_average_solve_time = string.Format(ProfileKey_AverageSolveTime, profile_prefix);
			cur_record.stat_average_solve_time = (float)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_average_solve_time, -1f);
			string key_fastest_solve_time = string.Format(ProfileKey_FastestSolveTime, profile_prefix);
			cur_record.stat_fastest_solve_time = (float)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_fastest_solve_time, -1f);
			string key_fastest_solve_word = string.Format(ProfileKey_FastestSolveWord, profile_prefix);
			cur_record.stat_fastest_solve_word = (string)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_fastest_solve_word, string.Empty);
			string key_slowest_solve_time = string.Format(ProfileKey_SlowestSolveTime, profile_prefix);
			cur_record.stat_slowest_solve_time = (float)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_slowest_solve_time, -1f);
			string key_slowest_solve_word = string.Format(ProfileKey_SlowestSolveWord, profile_prefix);
			cur_record.stat_slowest_solve_word = (string)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_slowest_solve_word, string.Empty);
			string key_words_made_list = string.Format(ProfileKey_WordsMadeList, profile_prefix);
			string read_data_words_made_list = (string)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_words_made_list, string.Empty);
			// Splits the comma-joined string written by Save; RemoveEmptyEntries turns an empty
			// stored string into an empty list rather than a list holding one empty word.
			cur_record.stat_words_made_list = new List<string>(read_data_words_made_list.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			string key_new_words_made_list = string.Format(ProfileKey_NewWordsMadeList, profile_prefix);
			string read_data_new_words_made_list = (string)MelriLor.Core.Storage.KeyValueStorage.GetValue(key_new_words_made_list, string.Empty);
			cur_record.stat_new_words_made_list = new List<string>(read_data_new_words_made_list.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}

	/// <summary>
	/// Writes every field of both records under the same keys Load reads, last game first, then
	/// best game.
	/// </summary>
	public void Save()
	{
		for (int i = 0; i < 2; ++i)
		{
			GameStatRecord cur_record = (i == 0 ? record_last_game : record_best_game);
			string profile_prefix = (i == 0 ? ProfilePrefix_LastGame : ProfilePrefix_BestGame);
			string key_total_score = string.Format(ProfileKey_TotalScore, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_total_score, cur_record.stat_total_score);
			string key_words_made_count = string.Format(ProfileKey_WordsMadeCount, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_words_made_count, cur_record.stat_words_made_count);
			string key_bonus_points = string.Format(ProfileKey_BonusPoints, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_bonus_points, cur_record.stat_bonus_points);
			string key_highest_bonus = string.Format(ProfileKey_HighestBonus, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_highest_bonus, cur_record.stat_highest_bonus);
			string key_play_time = string.Format(ProfileKey_PlayTime, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_play_time, cur_record.stat_play_time);
			string key_average_solve_time = string.Format(ProfileKey_AverageSolveTime, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_average_solve_time, cur_record.stat_average_solve_time);
			string key_fastest_solve_time = string.Format(ProfileKey_FastestSolveTime, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_fastest_solve_time, cur_record.stat_fastest_solve_time);
			string key_fastest_solve_word = string.Format(ProfileKey_FastestSolveWord, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_fastest_solve_word, cur_record.stat_fastest_solve_word);
			string key_slowest_solve_time = string.Format(ProfileKey_SlowestSolveTime, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_slowest_solve_time, cur_record.stat_slowest_solve_time);
			string key_slowest_solve_word = string.Format(ProfileKey_SlowestSolveWord, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_slowest_solve_word, cur_record.stat_slowest_solve_word);
			string key_words_made_list = string.Format(ProfileKey_WordsMadeList, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_words_made_list, string.Join(",", cur_record.stat_words_made_list.ToArray()));
			string key_new_words_made_list = string.Format(ProfileKey_NewWordsMadeList, profile_prefix);
			MelriLor.Core.Storage.KeyValueStorage.SetValue(key_new_words_made_list, string.Join(",", cur_record.stat_new_words_made_list.ToArray()));
		}
	}

	/// <summary>
	/// Needs GameStatsTracker.FinaliseGame to have run for the game just ended, since the new-words
	/// list read below is only filled by that method. Score and bonus values come from
	/// GameController; timing and word data come from GameStatsTracker.
	/// </summary>
	public void FinaliseGame()
	{
		GameStatsTracker game_stats_tracker = GameStatsTracker.Instance;
		GameController game_controller = GameController.Instance;

		record_last_game.stat_total_score = game_controller.GetScore();
		record_last_game.stat_words_made_count = game_stats_tracker.GetWordsSolvedCount();
		record_last_game.stat_bonus_points = game_controller.GetBonusPoints();
		record_last_game.stat_highest_bonus = game_controller.GetMaxBonusCombo();
		record_last_game.stat_play_time = game_stats_tracker.GetGameTime();
		record_last_game.stat_average_solve_time = game_stats_tracker.GetAverageSolveTime();
		string fastest_solve_time_word_out; float fastest_solve_time_time_out;
		game_stats_tracker.GetFastestSolveTime(out fastest_solve_time_word_out, out fastest_solve_time_time_out);
		record_last_game.stat_fastest_solve_time = fastest_solve_time_time_out;
		// The tracker leaves the word null when there is no timed success (time -1), so null
		// becomes an empty string to match the record's default.
		record_last_game.stat_fastest_solve_word = fastest_solve_time_word_out ?? string.Empty;
		string slowest_solve_time_word_out; float slowest_solve_time_time_out;
		game_stats_tracker.GetSlowestSolveTime(out slowest_solve_time_word_out, out slowest_solve_time_time_out);
		record_last_game.stat_slowest_solve_time = slowest_solve_time_time_out;
		record_last_game.stat_slowest_solve_word = slowest_solve_time_word_out ?? string.Empty;

		List<string> words_solved_list = game_stats_tracker.GetWordsSolved();
		// Copied into a fresh list, so the record does not hold the list object the tracker
		// returned.
		record_last_game.stat_words_made_list = new List<string>();
		foreach(string word in words_solved_list)
		{
			record_last_game.stat_words_made_list.Add(word);
		}
		List<string> new_words_solved_list = game_stats_tracker.GetNewWordsSolved();
		record_last_game.stat_new_words_made_list = new List<string>();
		foreach(string word in new_words_solved_list)
		{
			record_last_game.stat_new_words_made_list.Add(word);
		}

		// Only a strictly higher total replaces the best record: with a stored best of 120, a game
		// scoring 120 leaves it unchanged and one scoring 121 replaces every field. A loaded or
		// reset best starts at 0, so a game scoring 0 never becomes the best.
		if(record_best_game.stat_total_score < record_last_game.stat_total_score)
		{
			record_best_game.stat_total_score = record_last_game.stat_total_score;
			record_best_game.stat_words_made_count = record_last_game.stat_words_made_count;
			record_best_game.stat_bonus_points = record_last_game.stat_bonus_points;
			record_best_game.stat_highest_bonus = record_last_game.stat_highest_bonus;
			record_best_game.stat_play_time = record_last_game.stat_play_time;
			record_best_game.stat_average_solve_time = record_last_game.stat_average_solve_time;
			record_best_game.stat_fastest_solve_time = record_last_game.stat_fastest_solve_time;
			record_best_game.stat_fastest_solve_word = record_last_game.stat_fastest_solve_word;
			record_best_game.stat_slowest_solve_time = record_last_game.stat_slowest_solve_time;
			record_best_game.stat_slowest_solve_word = record_last_game.stat_slowest_solve_word;
			// New lists filled element by element, so the best record never shares a list object
			// with the last-game record.
			record_best_game.stat_words_made_list = new List<string>();
			record_best_game.stat_new_words_made_list = new List<string>();
			foreach(string word in record_last_game.stat_words_made_list)
			{
				record_best_game.stat_words_made_list.Add(word);
			}
			foreach(string word in record_last_game.stat_new_words_made_list)
			{
				record_best_game.stat_new_words_made_list.Add(word);
			}
		}
	}

	/// <summary>
	/// Returns the live record, not a copy; changes made through it are what Save writes.
	/// </summary>
	public GameStatRecord GetLastGameStats()
	{
		return record_last_game;
	}

	public GameStatRecord GetBestGameStats()
	{
		return record_best_game;
	}
}
