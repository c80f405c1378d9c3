/*
 * Keeps lifetime play statistics for the local profile in memory, loads them from KeyValueStorage
 * in Awake and writes them back only when Save is called. FinaliseGame folds one finished game
 * into the totals, bests, average, a five-slot rolling score window and a consecutive-days streak,
 * and may report the score through the platform Social API. The rolling window and the streak
 * depend on sentinel values: -1 for an empty slot and year 0 for a streak never measured. Reset,
 * Load and the debug overrides must keep these sentinels consistent. Callers must call Save after
 * FinaliseGame for the results to persist.
 */
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;

public class OverallStatsTracker : Singleton<OverallStatsTracker>
{
	/// <summary>
	/// Size of the rolling score window; Save and Load use one storage key per slot, so changing it
	/// changes which keys are read and written.
	/// </summary>
	private const int NumRollingAverageGames = 5;

	//profile keys
	private const string ProfileKey_HighScore = "st:high_score";
	private const string ProfileKey_GameCount = "st:game_count";
	private const string ProfileKey_PlayTime = "st:play_time";
	private const string ProfileKey_TotalPoints = "st:total_points";
	private const string ProfileKey_BestSpeedBonusCombo = "st:best_speed_bonus_combo";
	private const string ProfileKey_TotalWordsMadeCount = "st:total_words_made_count";
	private const string ProfileKey_TotalWordsSpelledUnderOneSecCount = "st:total_words_quick_spell";
	private const string ProfileKey_AverageScore = "st:average_score";
	/// <summary>
	/// Prefix only; the slot index is appended, giving keys ending _0 to _4 for five slots.
	/// </summary>
	private const string ProfileKey_RollingAverageScore = "st:rolling_average_score_";
	private const string ProfileKey_DaysInARowCurrent = "st:days_in_a_row_current";
	private const string ProfileKey_DaysInARowBest = "st:days_in_a_row_best";
	private const string ProfileKey_LastMeasuredYear = "st:last_measured_year";
	private const string ProfileKey_LastMeasuredDay = "st:last_measured_day";

	int stat_high_score = 0;
	int stat_game_count = 0;
	float stat_play_time = 0.0f;
	int stat_total_points = 0;
	int stat_best_speed_bonus_combo = 0;
	int stat_total_words_made_count = 0;
	int stat_total_words_spelled_under_one_sec_count = 0;
	float stat_average_score = 0.0f;
	/// <summary>
	/// Each slot holds one game score or -1 for empty; slots fill from index 0 and, once full, the
	/// oldest is at 0 and the newest at the end.
	/// </summary>
	int[] stat_rolling_average_scores = new int[NumRollingAverageGames];
	int stat_days_in_a_row_best = 0;
	int stat_days_in_a_row_current = 0;
	/// <summary>
	/// Year 0 marks a streak that has never been measured, and FinaliseGame starts the streak at 1
	/// in that case.
	/// </summary>
	int stat_last_measured_year = 0;
	int stat_last_measured_day = 0;


	
	public int StatHighScore
	{	
		get { return stat_high_score; }
		set { stat_high_score = value; }
	}

	
	public int StatGameCount
	{		
		get { return stat_game_count; }
		set { stat_game_count = value; }
	}

	
	public float StatPlayTime
	{	
		get { return stat_play_time; }
		set { stat_play_time = value; }
	}

	
	public int StatTotalWordsMadeCount
	{
		get { return stat_total_words_made_count; }
		set { stat_total_words_made_count = value; }
	}

	
	public int StatTotalWordsSpelledUnderOneSecCount
	{
		get { return stat_total_words_spelled_under_one_sec_count; }
		set { stat_total_words_spelled_under_one_sec_count = value; }
	}

	
	public int StatBestSpeedBonusCombo
	{	
		get { return stat_best_speed_bonus_combo; }
		set { stat_best_speed_bonus_combo = value; }
	}

	
	public float StatAverageScore
	{
		get { return stat_average_score; }
		set { stat_average_score = value; }
	}

	
	public int StatDaysInARowBest
	{
		get { return stat_days_in_a_row_best; }
		set { stat_days_in_a_row_best = value; }
	}

	
	public int StatDaysInARowCurrent
	{
		get { return stat_days_in_a_row_current; }
		set { stat_days_in_a_row_current = value; }
	}

	
	// Use this for initialization
	void Awake ()
	{

        // Loading in Awake puts the stored stats in place before other components' Start methods
        // can read them.
        Load();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	
	/// <summary>
	/// Resets in memory only, and stored values stay until Save runs. Rolling slots become -1 so
	/// they count as empty rather than as scores of zero.
	/// </summary>
	public void Reset()
	{
		stat_high_score = 0;
		stat_game_count = 0;
		stat_play_time = 0;
		stat_total_points = 0;
		stat_best_speed_bonus_combo = 0;
		stat_total_words_made_count = 0;
		stat_total_words_spelled_under_one_sec_count = 0;
		stat_average_score = 0;
		for (int index = 0; index < OverallStatsTracker.NumRollingAverageGames; index++)
		    stat_rolling_average_scores[index] = -1;
		
		stat_days_in_a_row_best = 0;
		stat_days_in_a_row_current = 0;
		stat_last_measured_year = 0;
		stat_last_measured_day = 0;
	}


	
	public void Save()
	{		
		KeyValueStorage.SetValue(ProfileKey_HighScore, stat_high_score);
		KeyValueStorage.SetValue(ProfileKey_GameCount, stat_game_count);
		KeyValueStorage.SetValue(ProfileKey_PlayTime, stat_play_time);
		KeyValueStorage.SetValue(ProfileKey_TotalPoints, stat_total_points);
		KeyValueStorage.SetValue(ProfileKey_BestSpeedBonusCombo, stat_best_speed_bonus_combo);
		KeyValueStorage.SetValue(ProfileKey_TotalWordsMadeCount, stat_total_words_made_count);
		KeyValueStorage.SetValue(ProfileKey_TotalWordsSpelledUnderOneSecCount, stat_total_words_spelled_under_one_sec_count);
		KeyValueStorage.SetValue(ProfileKey_AverageScore, stat_average_score);
		for (int index = 0; index < OverallStatsTracker.NumRollingAverageGames; index++)
            KeyValueStorage.SetValue(ProfileKey_RollingAverageScore + index.ToString(), stat_rolling_average_scores[index]);

		KeyValueStorage.SetValue(ProfileKey_DaysInARowBest, stat_days_in_a_row_best);
		KeyValueStorage.SetValue(ProfileKey_DaysInARowCurrent, stat_days_in_a_row_current);
		KeyValueStorage.SetValue(ProfileKey_LastMeasuredYear, stat_last_measured_year);
		KeyValueStorage.SetValue(ProfileKey_LastMeasuredDay, stat_last_measured_day);
	}


	
	public void Load()
	{	
		Log.Debug("OverallStatsTracker Load");

		// Reset first puts the fields in a known state. Each read's default matches Reset's value,
		// so a key missing from storage leaves the fresh-profile value, such as -1 for a rolling
		// slot that was never saved.
		Reset();
		
		stat_high_score = (int)KeyValueStorage.GetValue(ProfileKey_HighScore, 0);
		stat_game_count = (int)KeyValueStorage.GetValue(ProfileKey_GameCount, 0);
		stat_play_time = (float)KeyValueStorage.GetValue(ProfileKey_PlayTime, 0.0f);
		stat_total_points = (int)KeyValueStorage.GetValue(ProfileKey_TotalPoints, 0);
		stat_best_speed_bonus_combo = (int)KeyValueStorage.GetValue(ProfileKey_BestSpeedBonusCombo, 0);
		stat_total_words_made_count = (int)KeyValueStorage.GetValue(ProfileKey_TotalWordsMadeCount, 0);
		stat_total_words_spelled_under_one_sec_count = (int)KeyValueStorage.GetValue(ProfileKey_TotalWordsSpelledUnderOneSecCount, 0);
		stat_average_score = (float)KeyValueStorage.GetValue(ProfileKey_AverageScore, 0.0f);
		for (int index = 0; index < OverallStatsTracker.NumRollingAverageGames; index++)
			stat_rolling_average_scores[index] = (int)KeyValueStorage.GetValue(ProfileKey_RollingAverageScore + index.ToString(), -1);
		
		stat_days_in_a_row_best = (int)KeyValueStorage.GetValue(ProfileKey_DaysInARowBest, 0);
		stat_days_in_a_row_current = (int)KeyValueStorage.GetValue(ProfileKey_DaysInARowCurrent, 0);
		stat_last_measured_year = (int)KeyValueStorage.GetValue(ProfileKey_LastMeasuredYear, 0);
		stat_last_measured_day = (int)KeyValueStorage.GetValue(ProfileKey_LastMeasuredDay, 0);
	}


	//word_count - number of words this game
	//quick_spell_word_count - number of words this game spelt quickly (less than 1 sec)
	//best_speed_combo - highest combo level achieved this game
	public void FinaliseGame(int score, float game_time, int word_count, int quick_spell_word_count, int best_speed_combo, bool foul_play_suspected)
	{
		//total game ct
		stat_game_count++;
		
		//high score
		if (score > stat_high_score)
			StatHighScore = score;
		
		// Don't upload latest score for leaderboards if foul play is suspected
		if (foul_play_suspected == false)
		{
			// Reporting happens only when foul play is not suspected and the local user is signed
			// in to the platform Social API; the callback is null, so the outcome is not checked.
			if(UnityEngine.Social.localUser.authenticated)
				UnityEngine.Social.ReportScore(score, "YOUR_LEADERBOARD_ID", null);
		}
		
		//points
		stat_total_points += score;
		// The average below is recomputed from these totals each game as total points over game
		// count, e.g. 300 points over 4 games gives 75.0.
		stat_play_time += game_time;
		
		//total words made
		stat_total_words_made_count += word_count;
		stat_total_words_spelled_under_one_sec_count += quick_spell_word_count;
		
		//best speed combo
		if (best_speed_combo > stat_best_speed_bonus_combo)
			stat_best_speed_bonus_combo = best_speed_combo;
		
		//average score
		if (stat_game_count > 0)
			stat_average_score = (float)stat_total_points / stat_game_count;
		
		//rolling average score
		for (int index = 0; index < OverallStatsTracker.NumRollingAverageGames; index++)
		{
			// The first empty slot takes the score and the loop stops, e.g. [10,20,-1,-1,-1] with
			// 30 becomes [10,20,30,-1,-1], the filled slots being passed by the continue branch.
			// Once all slots are full, each slot takes its right neighbour's value and the last
			// slot takes the new score, e.g. [10,20,30,40,50] with 60 becomes [20,30,40,50,60].
			if (stat_rolling_average_scores[index] == -1)	//empty slot
			{
				stat_rolling_average_scores[index] = score;
				break;
			}
			else if (stat_rolling_average_scores[OverallStatsTracker.NumRollingAverageGames-1] == -1)	//slots not all filled yet, keep this score
			{
				continue;
			}
			else if (index < (OverallStatsTracker.NumRollingAverageGames-1))	//this score isnt the last one
			{
				stat_rolling_average_scores[index] = stat_rolling_average_scores[index + 1];
			}
			else	//this is the last score, add new score
			{
				stat_rolling_average_scores[index] = score;
			}
		}
		
		//days in a row
		System.DateTime time_now = System.DateTime.Now;
		// The streak uses local calendar year and day-of-year. A game on the same day as the last
		// one leaves the current streak unchanged, and a lower day number in the same year changes
		// nothing either.
		int year_now = time_now.Year;
		int day_now = time_now.DayOfYear;
		
		if (stat_last_measured_year == 0) //very first check
		{
			stat_days_in_a_row_current = 1;
		}
		else if (stat_last_measured_year != year_now)	//increase if the last day was Dec 31 of the year before, else restart
		{
			// Across a year boundary, AddDays(-1) gives the previous calendar day, so day 1
			// continues the streak only if the last measured day was the final day of the prior
			// year; any larger gap resets it to 1.
			stat_days_in_a_row_current = (time_now.AddDays(-1).Year == stat_last_measured_year && time_now.AddDays(-1).DayOfYear == stat_last_measured_day) ? stat_days_in_a_row_current + 1 : 1;
		}
		else if (day_now > stat_last_measured_day)	//different day
		{
			// e.g. with last measured day 40, playing on day 41 adds one to the streak, while
			// playing on day 43 resets it to 1.
			if (day_now == (stat_last_measured_day + 1))	//day after the last one
			{
				stat_days_in_a_row_current = stat_days_in_a_row_current + 1;
			}
			else	//skipped some days
			{
				stat_days_in_a_row_current = 1;
			}
		}
		//if same day then dont need to do anything
		
		stat_last_measured_year = year_now;
		stat_last_measured_day = day_now;
		
		// The best streak only rises here; Reset and DebugOverrideDaysInARow are the only ways it
		// goes down.
		if (stat_days_in_a_row_current > stat_days_in_a_row_best)
			stat_days_in_a_row_best = stat_days_in_a_row_current;
	}


	//get the average of the last 5 games
	public float GetRollingAverageScore()
	{
		int total_added = 0;
		int num_games = 0;
		
		for (int index = 0; index < OverallStatsTracker.NumRollingAverageGames; index++)
		{
			// Only non-empty slots count, e.g. [10,20,30,-1,-1] averages to 20; with every slot
			// empty the method returns 0.
			if (stat_rolling_average_scores[index] != -1)
			{
				num_games++;
				total_added += stat_rolling_average_scores[index];
			}
		}
		
		if (num_games > 0)
			return ((float)total_added / num_games);
		
		return 0;
	}


	public void DebugOverrideRollingAverageScore(int new_rolling_average)
	{
		for (int index = 0; index < OverallStatsTracker.NumRollingAverageGames; index++)
		{
			// Every slot gets the same value, so passing -1 empties the window and any other value
			// makes the rolling average equal it.
			stat_rolling_average_scores[index] = new_rolling_average;
		}
	}


	public void DebugOverrideDaysInARow(int new_days_in_a_row)
	{
		stat_days_in_a_row_best = new_days_in_a_row;
		stat_days_in_a_row_current = new_days_in_a_row;
		
		System.DateTime time_now = System.DateTime.Now;
		stat_last_measured_year = time_now.Year;
		// With the last measured date set to today, a game later today keeps the overridden streak
		// and a game tomorrow extends it by one.
		stat_last_measured_day = time_now.DayOfYear;
	}
}
