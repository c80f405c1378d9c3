/*
 * Builds a scrollable statistics list for one of four views: last game, best game, overall totals
 * or watch stats. It clears the content container and instantiates a row prefab for each value.
 * Screen entry and the filter buttons drive the same path. The filter is stored in current_filter,
 * the header button animators are set to match, and PopulateScreen reads the filter to pick which
 * tracker to query. Rows get localisation keys for their labels and preformatted strings for their
 * values, with times and counts passed through the formatting helpers, and screen exit strips
 * every row again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Logging=MelriLor.Core.Log;

public class StatisticsScreen : UISceneBase
{
	/// <summary>
	/// Selects which data source PopulateScreen reads; each value matches one header button.
	/// </summary>
	public enum StatsFilter
	{
		LastGame,
		Overall,
		BestGame,
		Watch
	};

	/// <summary>
	/// Row prefabs: a label and value pair, a word list with LabelHolder/Label and a ValueLine0
	/// holding Value0 to Value3, and a dictionary row whose lines hold Value0 to Value5.
	/// </summary>
	public GameObject prefab_simpleStat;
	public GameObject prefab_listStat;
	public GameObject prefab_dictionaryStat;
	
	private GameObject container_object;
	private GameObject filter_lastGame;
	private GameObject filter_overall;
	private GameObject filter_bestGame;
	private GameObject filter_watch;
	/// <summary>
	/// Starts at Overall, so the first visit shows overall totals; nothing here resets it on exit,
	/// so later visits reopen on the last chosen filter.
	/// </summary>
	private StatsFilter current_filter = StatsFilter.Overall;
	
    /// <summary>
    /// Caches the content container and the four header buttons by hierarchy path; if a child is
    /// renamed, FindChild returns null and the .gameObject access throws here.
    /// </summary>
    public void Awake()
	{
		// Find object handles
        container_object = transform.FindChild("ScrollRect/Content").gameObject;
		filter_lastGame = transform.FindChild("Header/ButtonHolder/LastGameButton").gameObject;
		filter_overall = transform.FindChild("Header/ButtonHolder/OverallButton").gameObject;
		filter_bestGame = transform.FindChild("Header/ButtonHolder/BestGameButton").gameObject;
		filter_watch = transform.FindChild("Header/ButtonHolder/WatchButton").gameObject;
	}

	/// <summary>
	/// Removes every stat row, scrolls back to the top and forces a canvas rebuild; it resolves the
	/// container itself if it has not been cached yet.
	/// </summary>
	private void StripList()
	{
		if (container_object == null)
		{
			container_object = transform.FindChild("ScrollRect/Content").gameObject;
		}
		
		// Clean up existing children
        List< GameObject > children = new List< GameObject >();

        for (int idx = 0; idx < container_object.transform.childCount; ++idx)
        {
            children.Add( container_object.transform.GetChild( idx ).gameObject );
        }
		
        foreach( GameObject child in children )
        {
            // Unity destroys objects at the end of the frame, so the old rows are still children
            // when ForceUpdateCanvases runs below.
            Destroy( child );
        }
		
        GameObject scroll_rect = transform.FindChild( "ScrollRect" ).gameObject;
        ScrollRect scroll_rect_control = scroll_rect.GetComponent< ScrollRect >();
        // A vertical normalized position of 1 is the top of the scroll view, so each rebuilt list
        // starts scrolled up.
        scroll_rect_control.verticalNormalizedPosition = 1.0f;
		
		// Refresh
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Rebuilds the rows for the remembered filter, syncs the button highlight animators, then
	/// shows the watch button only when the watch tracker allows it; hiding the button does not
	/// change current_filter.
	/// </summary>
	public void OnScreenEntry()
	{
		Logging.Debug("Stats OnScreenEntry");
		PopulateScreen();
		
		filter_lastGame.GetComponent<Animator>().SetBool("on", current_filter == StatsFilter.LastGame);
		filter_overall.GetComponent<Animator>().SetBool("on", current_filter == StatsFilter.Overall);
		filter_bestGame.GetComponent<Animator>().SetBool("on", current_filter == StatsFilter.BestGame);
		filter_watch.GetComponent<Animator>().SetBool("on", current_filter == StatsFilter.Watch);
		
		if (Singleton<WatchStatsTracker>.Instance.ShouldShowWatchStats() == true)
		{
			filter_watch.SetActive(true);
		}
		else
		{
			filter_watch.SetActive(false);
		}
	}

	public void OnScreenExit()
	{
		Logging.Debug("Stats OnScreenExit");
		StripList();
	}
	
	/// <summary>
	/// Sets each header button's "on" animator flag so only the button matching current_filter is
	/// highlighted; Unity's object bool test skips handles that are unassigned or destroyed.
	/// </summary>
	private void ApplyFilter()
	{
		if (filter_lastGame)
		{
			filter_lastGame.GetComponent<Animator>().SetBool("on", current_filter == StatsFilter.LastGame);
		}
		if (filter_overall)
		{
			filter_overall.GetComponent<Animator>().SetBool("on", current_filter == StatsFilter.Overall);
		}
		if (filter_bestGame)
		{
			filter_bestGame.GetComponent<Animator>().SetBool("on", current_filter == StatsFilter.BestGame);
		}
		if (filter_watch)
		{
			filter_watch.GetComponent<Animator>().SetBool("on", current_filter == StatsFilter.Watch);
		}
	}

	/// <summary>
	/// Only records the filter and updates the highlights; the rows change only when PopulateScreen
	/// is called afterwards, as the button handlers do.
	/// </summary>
	public void SetFilter(StatsFilter new_filter)
	{
		current_filter = new_filter;
		ApplyFilter();
	}
	
	/// <summary>
	/// Clears the list, then adds rows for the data source chosen by current_filter; the string
	/// table is fetched up front for the dictionary completion format.
	/// </summary>
	private void PopulateScreen()
	{
		StripList();

		Data.StringTableData strings = Data.Database.Instance.GetData< Data.StringTableData >();
		
        //
        // Populate stats entries

		switch(current_filter)
		{
		// Both per-game views share one layout and differ only in which record is fetched.
		case StatsFilter.LastGame:
		case StatsFilter.BestGame:
			// Get game stats and populate UI
			GameStatsRecorder.GameStatRecord game_stat = (current_filter == StatsFilter.LastGame) ? GameStatsRecorder.Instance.GetLastGameStats() : GameStatsRecorder.Instance.GetBestGameStats();
			// A play time of zero means the record holds no game, and the list stays empty.
			if (game_stat.stat_play_time > 0.0f)
			{
				AddSimpleEntry("ID_STATS_TOTAL_SCORE", FormatQuantity(game_stat.stat_total_score));
				AddSimpleEntry("ID_STATS_WORDS_MADE_COUNT", FormatQuantity(game_stat.stat_words_made_count));
				// Speed bonus rows appear only when the game earned bonus points.
				if (game_stat.stat_bonus_points > 0)
				{
					AddSimpleEntry("ID_STATS_SPEED_BONUS_POINTS", FormatQuantity(game_stat.stat_bonus_points));
					AddSimpleEntry("ID_STATS_HIGHEST_SPEED_BONUS", FormatQuantity(game_stat.stat_highest_bonus));
				}
				AddSimpleEntry("ID_STATS_PLAY_TIME", FormatTime(game_stat.stat_play_time));
				
				// A value of -1 means that solve time was not recorded, and its row is left out;
				// fastest and slowest rows add the word in brackets after the time.
				if (game_stat.stat_average_solve_time != -1)
				{
					AddSimpleEntry("ID_STATS_AVERAGE_SOLVE_TIME", FormatTime(game_stat.stat_average_solve_time));
				}
				if (game_stat.stat_fastest_solve_time != -1)
				{
					AddSimpleEntry("ID_STATS_FASTEST_SOLVE_TIME", string.Format("{0} ({1})", FormatTime(game_stat.stat_fastest_solve_time), game_stat.stat_fastest_solve_word));
				}
				if (game_stat.stat_slowest_solve_time != -1)
				{
					AddSimpleEntry("ID_STATS_SLOWEST_SOLVE_TIME", string.Format("{0} ({1})", FormatTime(game_stat.stat_slowest_solve_time), game_stat.stat_slowest_solve_word));
				}
				// List rows are added only for non-empty lists.
				if (game_stat.stat_words_made_list.Count > 0)
				{
					AddListEntry("ID_STATS_WORDS_MADE_LIST", game_stat.stat_words_made_list);
				}
				if (game_stat.stat_new_words_made_list.Count > 0)
				{
					AddListEntry("ID_STATS_NEW_WORDS_MADE", game_stat.stat_new_words_made_list);
				}
			}
			break;
		case StatsFilter.Overall:
			// Get overall stats and populate UI
			OverallStatsTracker overall_stats = OverallStatsTracker.Instance;
			AddSimpleEntry("ID_STATS_GAMES_PLAYED", FormatQuantity(overall_stats.StatGameCount));
			AddSimpleEntry("ID_STATS_TOTAL_PLAY_TIME", FormatTime(overall_stats.StatPlayTime));
			AddSimpleEntry("ID_STATS_TOTAL_WORDS_MADE", FormatQuantity(overall_stats.StatTotalWordsMadeCount));
			AddSimpleEntry("ID_STATS_HIGHEST_SPEED_BONUS", FormatQuantity(overall_stats.StatBestSpeedBonusCombo));		
			AddSimpleEntry("ID_STATS_AVERAGE_SCORE", overall_stats.StatAverageScore.ToString("0.##"));
			AddSimpleEntry("ID_STATS_AVERAGE_SCORE_5_GAMES", overall_stats.GetRollingAverageScore().ToString("0.##"));
			{
				DictionaryManager dictionary_manager = DictionaryManager.Instance;
				int unlocked;
				int lockedOrMissing;
				dictionary_manager.GetOverallStats(out unlocked, out lockedOrMissing);
				// max is the whole dictionary size; 250 unlocked and 750 locked give max 1000 and
				// percent 0.25.
				int max = unlocked + lockedOrMissing;
	            float percent = (float)unlocked / (float)max;
				
				AddSimpleEntry("ID_STATS_UNIQUE_WORDS_MADE", FormatQuantity(unlocked));
	            // A fresh NumberFormatInfo uses invariant symbols, and pattern 1 puts the percent
	            // sign right after the number, so 0.25 with "P2" becomes "25.00%".
	            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
	            nfi.PercentPositivePattern = 1;
				// The translated format receives the percentage, the unlocked count and the total
				// as arguments 0, 1 and 2.
				AddSimpleEntry("ID_STATS_DICTIONARY_COMPLETION", string.Format(strings.Translate("ID_STATS_DICTIONARY_COMPLETION_FORMAT"), percent.ToString("P2", nfi), FormatQuantity(unlocked), FormatQuantity(max)));				
			}
			break;
		case StatsFilter.Watch:
			WatchStatsTracker watch_stats = WatchStatsTracker.Instance;
			// The high score row is labelled with the leaderboard name key.
			AddSimpleEntry("ID_LEADERBOARD_NAME", FormatQuantity(watch_stats.StatHighScore));
			AddSimpleEntry("ID_STATS_GAMES_PLAYED", FormatQuantity(watch_stats.StatGameCount));
			AddSimpleEntry("ID_STATS_TOTAL_PLAY_TIME", FormatTime(watch_stats.StatPlayTime));
			AddSimpleEntry("ID_STATS_TOTAL_WORDS_MADE", FormatQuantity(watch_stats.StatTotalWordsMadeCount));
			AddSimpleEntry("ID_STATS_HIGHEST_SPEED_BONUS", FormatQuantity(watch_stats.StatBestSpeedBonusCombo));		
			AddSimpleEntry("ID_STATS_AVERAGE_SCORE", watch_stats.StatAverageScore.ToString("0.##"));
			AddSimpleEntry("ID_STATS_AVERAGE_SCORE_5_GAMES", watch_stats.GetRollingAverageScore().ToString("0.##"));		
			break;
		}
	}

	/// <summary>
	/// Each filter handler sets the filter before PopulateScreen, because the rebuild reads
	/// current_filter.
	/// </summary>
	public void OnButtonPress_FilterLastGame()
	{
		Logging.Debug("Stats OnButtonPress_FilterLastGame");
		SetFilter(StatsFilter.LastGame);
		PopulateScreen();
	}
	
	public void OnButtonPress_FilterOverall()
	{
		Logging.Debug("Stats OnButtonPress_FilterOverall");
		SetFilter(StatsFilter.Overall);
		PopulateScreen();
	}

	public void OnButtonPress_FilterBestGame()
	{
		Logging.Debug("Stats OnButtonPress_FilterBestGame");
		SetFilter(StatsFilter.BestGame);
		PopulateScreen();
	}

	public void OnButtonPress_FilterWatch()
	{
		Logging.Debug("Stats OnButtonPress_FilterWatch");
		SetFilter(StatsFilter.Watch);
		PopulateScreen();
	}

	/// <summary>
	/// Clones the simple row, sets the label by localisation key and the value as literal text,
	/// then parents it under the scroll content. The scale reset undoes the local scale change that
	/// SetParent makes when it keeps world transforms.
	/// </summary>
	private void AddSimpleEntry(string label, string value)
	{
        GameObject entry = GameObject.Instantiate(prefab_simpleStat);
        UILocalise entry_label = entry.transform.FindChild( "Label" ).gameObject.GetComponent< UILocalise >();
        entry_label.SetKey( label );
		Text entry_value = entry.transform.FindChild( "Value" ).gameObject.GetComponent< Text >();
		entry_value.text = value;
        entry.transform.SetParent(container_object.transform);
        entry.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
	}
	
	/// <summary>
	/// Lays the words out four per line inside one list row, growing the row's layout height with
	/// the line count.
	/// </summary>
	private void AddListEntry(string label, List<string> values)
	{
        GameObject entry = GameObject.Instantiate(prefab_listStat);
        UILocalise entry_label = entry.transform.FindChild( "LabelHolder/Label" ).gameObject.GetComponent< UILocalise >();
        entry_label.SetKey( label );
		GameObject text_line_prefab = entry.transform.FindChild( "ValueLine0" ).gameObject;
		
		// Expand based on list of parameters we have to show
		int total_lines = (int)Mathf.Ceil(values.Count / 4.0f);
		List<GameObject> lines = new List<GameObject>();
		
		for(int line_count = 0; line_count < total_lines; ++line_count)
		{
			GameObject new_line;
			if (line_count == 0)
			{
				// The first line reuses the line already in the prefab and later lines clone it;
				// SetParent moves each line to the end of the entry, so the lines stack in order.
				new_line = text_line_prefab;
			}
			else
			{
				new_line = GameObject.Instantiate(text_line_prefab);
			}
			lines.Add(new_line);
	        new_line.transform.SetParent(entry.transform);

			// Line n shows values 4n to 4n+3; with 9 words the third line shows word 8 in Value0
			// and hides Value1 to Value3.
			int base_idx = line_count * 4;
			for(int line_idx = 0; line_idx < 4; ++line_idx)
			{
				GameObject subresults = new_line.transform.FindChild( "Value" + line_idx ).gameObject;
				int value_idx = base_idx + line_idx;
				if (value_idx < values.Count)
				{
					subresults.SetActive(true);
					Text subresults_control = subresults.GetComponent< Text >();
					subresults_control.text = values[value_idx];
				}
				else
				{
					// Not used
					subresults.SetActive (false);
				}
			}				
		}
		
		// Expand list height
		float minHeight = 110 + (total_lines - 1) * 50;
		// Height is 110 for the first line plus 50 for each extra line, so 3 lines give 210; min
		// and preferred are both set so the layout gives the row exactly that room.
		entry.GetComponent< LayoutElement >().minHeight = minHeight;
		entry.GetComponent< LayoutElement >().preferredHeight = minHeight;
        entry.transform.SetParent(container_object.transform);
        entry.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
	}
	
	/// <summary>
	/// Same layout as AddListEntry but six words per line. The first line's label shows the group's
	/// letters, or "????" when none of its words are unlocked, and any word with a spell count of
	/// zero is shown as "????".
	/// </summary>
	private void AddDictionaryEntry(DictionaryManager.DictionaryEntry dictionary_entry)
	{
        GameObject entry = GameObject.Instantiate(prefab_dictionaryStat);
		GameObject text_line_prefab = entry.transform.FindChild( "ValueLine0" ).gameObject;
		
		// Expand based on list of parameters we have to show
		int total_lines = (int)Mathf.Ceil(dictionary_entry.words.Count / 6.0f);
		List<GameObject> lines = new List<GameObject>();
		
		for(int line_count = 0; line_count < total_lines; ++line_count)
		{
			GameObject new_line;
			if (line_count == 0)
			{
				new_line = text_line_prefab;
				Text entry_label = new_line.transform.FindChild( "Label" ).gameObject.GetComponent< Text >();
				entry_label.text = dictionary_entry.ContainsUnlocked() ? dictionary_entry.letters : "????";
			}
			else
			{
				new_line = GameObject.Instantiate(text_line_prefab);
			}
			lines.Add(new_line);
	        new_line.transform.SetParent(entry.transform);

			// 7 words give 2 lines; the second line shows word 6 in Value0 and hides Value1 to
			// Value5.
			int base_idx = line_count * 6;
			for(int line_idx = 0; line_idx < 6; ++line_idx)
			{
				GameObject subresults = new_line.transform.FindChild( "Value" + line_idx ).gameObject;
				int value_idx = base_idx + line_idx;
				if (value_idx < dictionary_entry.words.Count)
				{
					subresults.SetActive(true);
					Text subresults_control = subresults.GetComponent< Text >();
					if (dictionary_entry.words[value_idx].spell_count > 0)
					{
						subresults_control.text = dictionary_entry.words[value_idx].letters;
					}
					else
					{
						subresults_control.text = "????";
					}
				}
				else
				{
					// Not used
					subresults.SetActive (false);
				}
			}				
		}
		
		// Expand list height
		float minHeight = 45 + (total_lines - 1) * 33;
		// 45 for one line plus 33 for each extra line, so 2 lines give 78.
		entry.GetComponent< LayoutElement >().minHeight = minHeight;
		entry.GetComponent< LayoutElement >().preferredHeight = minHeight;
        entry.transform.SetParent(container_object.transform);
        entry.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
	}

	/// <summary>
	/// Splits seconds into days, hours and minutes by repeated subtraction, then picks the
	/// translated format for the largest non-zero unit; 3725 seconds becomes 1 hour, 2 minutes and
	/// 5 seconds and uses the hours format.
	/// </summary>
	private string FormatTime(float time_seconds)
	{
		int days, hours, minutes;
		days = 0;
		hours = 0;
		minutes = 0;
		const float seconds_in_a_day = 60.0f * 60.0f * 24.0f;
		const float seconds_in_an_hour = 60.0f * 60.0f;
		const float seconds_in_a_minute = 60.0f;
		while(time_seconds > seconds_in_a_day)
		{
			time_seconds -= seconds_in_a_day;
			++days;
		}
		while(time_seconds > seconds_in_an_hour)
		{
			time_seconds -= seconds_in_an_hour;
			++hours;
		}
		while(time_seconds > seconds_in_a_minute)
		{
			time_seconds -= seconds_in_a_minute;
			++minutes;
		}
		// The larger formats truncate the remaining seconds to a whole number.
		int seconds_int = (int)time_seconds;
		
		Data.StringTableData strings = Data.Database.Instance.GetData< Data.StringTableData >();
		if (days != 0)
		{
			return string.Format(strings.Translate("ID_STATS_TIME_FORMAT_DAYS"), days.ToString("0"), hours.ToString("0"), minutes.ToString("0"), seconds_int.ToString("0"));
		}
		if (hours != 0)
		{
			return string.Format(strings.Translate("ID_STATS_TIME_FORMAT_HOURS"), hours.ToString("0"), minutes.ToString("0"), seconds_int.ToString("0"));
		}
		if (minutes != 0)
		{
			return string.Format(strings.Translate("ID_STATS_TIME_FORMAT_MINUTES"), minutes.ToString("0"), seconds_int.ToString("0"));
		}
		// Under a minute the fractional seconds are kept to two decimals, so 45.5 prints as 45.5.
		return string.Format(strings.Translate("ID_STATS_TIME_FORMAT_SECONDS"), time_seconds.ToString("0.##"));
	}
	
	/// <summary>
	/// "N0" uses the current culture's group separator with no decimals; 1234567 becomes 1,234,567
	/// under an English culture.
	/// </summary>
	private string FormatQuantity(int quantity)
	{
		return quantity.ToString("N0");
	}
}
