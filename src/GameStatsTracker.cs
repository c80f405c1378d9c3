/*
 * Collects one entry per word played during a game and derives the end-of-game statistics from
 * them. Callers add entries through AddEntry while Update advances a timer between StartGame and
 * EndGame; FinaliseGame then updates spell and fail counts on the dictionary data and gathers
 * words spelled for the first time. The Get methods only scan the entry list, and every timing
 * statistic skips entries whose time_elapsed is -1. Reset clears entries and new words but leaves
 * the timer as it was.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class GameStatsTracker : Singleton<GameStatsTracker>
{
	//-----------------------------------------------------------------------
	// Member Classes

	private class GameStatEntry
	{
		/// <summary>
		/// The last element of attempts is taken as the successful spelling, so earlier elements of
		/// a solved entry count as misspells.
		/// </summary>
		public DictionaryManager.DictionaryEntry dictionary_entry;
		public float time_elapsed;
		public List<string> attempts;
		public bool success;

		public string GetSuccessfulAttempt()
		{
			// An entry with no attempts yields an empty string instead of indexing at -1.
			if(attempts.Count == 0)
				return string.Empty;
			return attempts[attempts.Count - 1];
		}
	}

	public class WordTiming
	{
		public string word;
		public float time;
	}


	//-----------------------------------------------------------------------
	// Member Variables

	private bool game_active;
	private float game_timer;

	private List<GameStatEntry> game_stat_entries;
	private List<DictionaryManager.SingleWord> new_words;
	

	public void Reset()
	{
		MelriLor.Core.Log.Debug("GameStatsTracker Reset");

		game_active = false;
		game_stat_entries = new List<GameStatEntry>();
		new_words = new List<DictionaryManager.SingleWord>();

	}

	public void StartGame()
	{
		MelriLor.Core.Log.Debug("GameStatsTracker StartGame");
		game_active = true;
		// EndGame only stops accumulation, so GetGameTime keeps the last game's length until the
		// next StartGame.
		game_timer = 0f;
	}

	public void EndGame()
	{
		MelriLor.Core.Log.Debug("FinaliseGame EndGame");
		game_active = false;
	}

	/// <summary>
	/// Each call increments spell_count or fail_count again for every entry, so it belongs once per
	/// game. A solved word whose spell_count was 0 before the increment goes into new_words.
	/// </summary>
	public void FinaliseGame()
	{
		MelriLor.Core.Log.Debug("FinaliseGame EndGame");
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			if(stat_entry.success)
			{
				DictionaryManager.SingleWord word = stat_entry.dictionary_entry.GetWord(stat_entry.GetSuccessfulAttempt());
				if(word.spell_count == 0)
				{
					new_words.Add(word);
				}
				word.spell_count++;
			}
			else
				stat_entry.dictionary_entry.fail_count++;
		}
	}

	public void AddEntry(DictionaryManager.DictionaryEntry dictionary_entry, float time_elapsed, List<string> attempts, bool success)
	{
		GameStatsTracker.GameStatEntry game_stat_entry = new GameStatsTracker.GameStatEntry();
		game_stat_entry.dictionary_entry = dictionary_entry;
		game_stat_entry.time_elapsed = time_elapsed;
		// Stores the caller's list reference, so later changes to that list show up in every
		// statistic.
		game_stat_entry.attempts = attempts;
		game_stat_entry.success = success;
		game_stat_entries.Add(game_stat_entry);
	}

	//-----------------------------------------------------------------------
	// MonoBehaviour

	void Start()
	{
		// Creates the lists so AddEntry and the Get methods have non-null collections.
		Reset();
	}

	void Update()
	{
		if(game_active)
		{
			game_timer += Time.deltaTime;
		}
	}

	//-----------------------------------------------------------------------
	// Stats Scoring

	public float GetGameTime()
	{
		return game_timer;
	}

	public int GetWordsSolvedCount()
	{
		if(game_stat_entries.Count > 0)
			return game_stat_entries.Count - 1;
		return 0;
	}

	public int GetWordsSpelledQuicklyCount()
	{
		int count = 0;
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			// A quick spell is a timed success under one second: 0.9 counts, 1.0 does not.
			if(stat_entry.success && stat_entry.time_elapsed != -1f && stat_entry.time_elapsed < 1f)
				++count;
		}
		return count;
	}

	public float GetAverageSolveTime()
	{
		float total_time = 0f;
		int count = 0;
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			if(stat_entry.success && stat_entry.time_elapsed != -1f)
			{
				++count;
				total_time += stat_entry.time_elapsed;
			}
		}
		// Timed successes of 2 and 4 seconds average to 3; with none the result is 0, unlike the
		// fastest and slowest queries, which report -1.
		if(count != 0)
			return total_time / count;
		return 0f;
	}

	public List<string> GetWordsSolved()
	{
		List<string> word_list = new List<string>();
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			if(stat_entry.success)
				word_list.Add(stat_entry.GetSuccessfulAttempt());
		}
		return word_list;
	}

	public List<string> GetNewWordsSolved()
	{
		List<string> word_list = new List<string>();
		foreach(DictionaryManager.SingleWord word in new_words)
		{
			word_list.Add(word.letters);
		}
		return word_list;
	}

	public int GetNewWordsSolvedCount()
	{
		if(new_words == null)
			return 0;
		return new_words.Count;
	}

	public void GetFastestSolveTime(out string word_out, out float time_out)
	{
		time_out = -1f;
		word_out = null;
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			if(stat_entry.success && stat_entry.time_elapsed != -1f)
			{
				// -1 marks "nothing yet", so the first timed success seeds the result; on equal
				// times the earlier entry stays because the comparison is strict.
				if(time_out == -1f || stat_entry.time_elapsed < time_out)
				{
					word_out = stat_entry.GetSuccessfulAttempt();
					time_out = stat_entry.time_elapsed;
				}
			}
		}
	}

	public void GetSlowestSolveTime(out string word_out, out float time_out)
	{
		time_out = -1f;
		word_out = null;
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			if(stat_entry.success && stat_entry.time_elapsed != -1f)
			{
				if(time_out == -1f || stat_entry.time_elapsed > time_out)
				{
					word_out = stat_entry.GetSuccessfulAttempt();
					time_out = stat_entry.time_elapsed;
				}
			}
		}
	}

	public int GetMisspells()
	{
		int misspells = 0;
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			if(stat_entry.success)
			{
				// A solved entry with three attempts adds 2; an unsolved entry with two attempts
				// adds 2, since none of its attempts succeeded.
				if(stat_entry.attempts.Count != 1)
					misspells += stat_entry.attempts.Count - 1;
			}
			else
				misspells += stat_entry.attempts.Count;
		}
		return misspells;
	}

	public List<string> GetMisspellsList(int return_number)
	{
		List<string> out_list = new List<string>();
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			int attempt_number = stat_entry.attempts.Count;
			if(stat_entry.success)
				--attempt_number;
			for(int i = 0; i < attempt_number; ++i)
			{
				out_list.Add(stat_entry.attempts[i]);
				// A return_number of -1 means no limit; otherwise the scan stops once the list
				// reaches that size.
				if(return_number != -1 && out_list.Count >= return_number)
				{
					return out_list;
				}
			}
		}
		return out_list;
	}

	public List<WordTiming> GetWorstWords(int return_number)
	{
		List<WordTiming> words_and_time = new List<WordTiming>();
		if(game_stat_entries.Count == 0)
			return words_and_time;
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			if(!stat_entry.success || stat_entry.time_elapsed == -1f)
				continue;
			GameStatsTracker.WordTiming word_and_time = new GameStatsTracker.WordTiming();
			word_and_time.word = stat_entry.GetSuccessfulAttempt();
			word_and_time.time = stat_entry.time_elapsed;
			words_and_time.Add(word_and_time);
		}
		// OrderByDescending is stable, so equal times keep entry order before the list is cut to
		// return_number items.
		List<WordTiming> worst_list = words_and_time.OrderByDescending(x => x.time).ToList();
		if(worst_list.Count > return_number)
		{
			worst_list.RemoveRange(return_number, worst_list.Count - return_number);
		}
		return worst_list;
	}

	public List<WordTiming> GetRandomWords(int return_number)
	{
		List<WordTiming> words_and_time = new List<WordTiming>();
		foreach(GameStatsTracker.GameStatEntry stat_entry in game_stat_entries)
		{
			if(!stat_entry.success || stat_entry.time_elapsed == -1f)
				continue;
			GameStatsTracker.WordTiming word_and_time = new GameStatsTracker.WordTiming();
			word_and_time.word = stat_entry.GetSuccessfulAttempt();
			word_and_time.time = stat_entry.time_elapsed;
			words_and_time.Add(word_and_time);
		}
		// With no more candidates than requested, all are returned in entry order, unshuffled.
		if(words_and_time.Count <= return_number)
			return words_and_time;
		// Random pick return_number stats
		List<WordTiming> randomised_list = new List<WordTiming>();
		for(int i = 0; i < return_number; ++i)
		{
			// Integer Random.Range excludes the upper bound, so the index stays valid; removing
			// each pick means no entry is chosen twice.
			WordTiming random_word = words_and_time[UnityEngine.Random.Range(0, words_and_time.Count)];
			randomised_list.Add(random_word);
			words_and_time.Remove(random_word);
		}
		return randomised_list;
	}
}
