/*
 * Keeps lifetime stats for watch games. Start loads them from key-value storage, and they are
 * written back only when Save is called. ProcessWatchGameRecords parses each comma-separated
 * record string from WatchInterop into a WatchGameRecord and hands it to ApplyWatchGameRecord. It
 * then clears the watch queue and, if any records arrived, rechecks achievements and saves the
 * profile. ApplyWatchGameRecord updates the totals, the rolling score window and per-word spell
 * counts, then posts an analytics event. Raising StatHighScore above its old value posts it to the
 * watch leaderboard.
 */
using UnityEngine;
using MelriLor.Core.Storage;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

public class WatchStatsTracker : Singleton<WatchStatsTracker>
{
	/// <summary>
	/// Size of the rolling score window. A slot holding -1 is empty and is skipped when averaging.
	/// </summary>
	private const int NumRollingAverageGames = 5;
	
	int stat_high_score = 0;
	int stat_game_count = 0;
	float stat_play_time = 0.0f;
	/// <summary>
	/// Running sum of every game's score. It has no property and is used only to derive
	/// StatAverageScore.
	/// </summary>
	int stat_total_points = 0;
	int stat_best_speed_bonus_combo = 0;
	int stat_total_words_made_count = 0;
	float stat_average_score = 0.0f;
	/// <summary>
	/// Until Reset or Load runs, these slots are zero rather than -1, so they count as filled.
	/// </summary>
	int[] stat_rolling_average_scores = new int[NumRollingAverageGames];
	
	const string ProfileKey_WatchHighScore = "w:high_score";
	const string ProfileKey_WatchGameCount = "w:game_count";
	const string ProfileKey_WatchPlayTime = "w:play_time";
	const string ProfileKey_WatchTotalPoints = "w:total_points";
	const string ProfileKey_WatchBestSpeedBonusCombo = "w:best_speed_bonus_combo";
	const string ProfileKey_WatchTotalWordsMadeCount = "w:total_words_made_count";
	const string ProfileKey_WatchTotalWordsSpelledUnderOneSecCount = "w:total_words_quick_spell";
	const string ProfileKey_WatchAverageScore = "w:average_score";
	/// <summary>
	/// Prefix only: slot i is stored under this key with i appended, giving keys ending 0 to 4.
	/// </summary>
	const string ProfileKey_WatchRollingAverageScore = "w:rolling_average_score_";

	public int StatHighScore
	{
		get
		{
			return stat_high_score;
		}
		set
		{
			// Any value is stored, including a lower one. Only an increase over the previous value
			// posts to the watch leaderboard, even when the setter is called from outside
			// ApplyWatchGameRecord.
			int old_high_score = stat_high_score;
			stat_high_score = value;
			
			if(stat_high_score > old_high_score)
			{
				Singleton<LeaderboardManager>.Instance.PostHighScoreToLeaderboard(GameDefines.ELeaderboard.Watch, stat_high_score);
			}
		}
	}
	
	public int StatGameCount
	{
		get
		{
			return stat_game_count;
		}
		set
		{
			stat_game_count = value;
		}
	}
	
	public float StatPlayTime
	{
		get
		{
			return stat_play_time;
		}
		set
		{
			stat_play_time = value;
		}
	}
	
	public int StatTotalWordsMadeCount
	{
		get
		{
			return stat_total_words_made_count;
		}
		set
		{
			stat_total_words_made_count = value;
		}
	}
	
	public int StatBestSpeedBonusCombo
	{
		get
		{
			return stat_best_speed_bonus_combo;
		}
		set
		{
			stat_best_speed_bonus_combo = value;
		}
	}
	
	public float StatAverageScore
	{
		get
		{
			return stat_average_score;
		}
		set
		{
			stat_average_score = value;
		}
	}
	
	/// <summary>
	/// Averages only the non-empty slots. For example, slots 10, 20, -1, -1, -1 give 30 / 2 = 15.
	/// If every slot is empty, the result is 0.
	/// </summary>
	public float GetRollingAverageScore()
	{
		int sum = 0;
		int count = 0;
		
		for(int i=0; i<NumRollingAverageGames; ++i)
		{
			if(stat_rolling_average_scores[i] != -1)
			{
				count++;
				sum += stat_rolling_average_scores[i];
			}
		}
		
		if(count > 0)
		{
			return (float)sum/count;
		}
		
		return 0.0f;
	}
	
	void Start()
	{
		Load();
	}
	
    public void Reset()
    {
		// Changes memory only; stored values stay until Save writes over them.
		stat_high_score = 0;
		stat_game_count = 0;
		stat_play_time = 0.0f;
		stat_total_points = 0;
		stat_best_speed_bonus_combo = 0;
		stat_total_words_made_count = 0;
		stat_average_score = 0.0f;
		
		for(int i=0; i<NumRollingAverageGames; ++i)
		{
			stat_rolling_average_scores[i] = -1;
		}
	}

	public void Load()
	{		
		MelriLor.Core.Log.Debug("WatchStatsTracker Load");
		
		Reset();

		// Each read passes the same zero default that Reset uses, and casts to the type Save
		// writes under that key.
		stat_high_score = (int)KeyValueStorage.GetValue(ProfileKey_WatchHighScore, 0);
		stat_game_count = (int)KeyValueStorage.GetValue(ProfileKey_WatchGameCount, 0);
		stat_play_time = (float)KeyValueStorage.GetValue(ProfileKey_WatchPlayTime, 0.0f);
		stat_total_points = (int)KeyValueStorage.GetValue(ProfileKey_WatchTotalPoints, 0);
		stat_best_speed_bonus_combo = (int)KeyValueStorage.GetValue(ProfileKey_WatchBestSpeedBonusCombo, 0);
		stat_total_words_made_count = (int)KeyValueStorage.GetValue(ProfileKey_WatchTotalWordsMadeCount, 0);
		stat_average_score = (float)KeyValueStorage.GetValue(ProfileKey_WatchAverageScore, 0.0f);

		for(int i=0; i<NumRollingAverageGames; ++i)
		{
			string key = ProfileKey_WatchRollingAverageScore + i.ToString();
			// The -1 default keeps slots that were never saved marked as empty.
			stat_rolling_average_scores[i] = (int)KeyValueStorage.GetValue(key, -1);
		}
	}

	/// <summary>
	/// Writes every stat under the keys Load reads, including the running point total and each
	/// rolling slot.
	/// </summary>
	public void Save()
	{		
		MelriLor.Core.Log.Debug("WatchStatsTracker Save");

		KeyValueStorage.SetValue(ProfileKey_WatchHighScore, stat_high_score);
		KeyValueStorage.SetValue(ProfileKey_WatchGameCount, stat_game_count);
		KeyValueStorage.SetValue(ProfileKey_WatchPlayTime, stat_play_time);
		KeyValueStorage.SetValue(ProfileKey_WatchTotalPoints, stat_total_points);
		KeyValueStorage.SetValue(ProfileKey_WatchBestSpeedBonusCombo, stat_best_speed_bonus_combo);
		KeyValueStorage.SetValue(ProfileKey_WatchTotalWordsMadeCount, stat_total_words_made_count);
		KeyValueStorage.SetValue(ProfileKey_WatchAverageScore, stat_average_score);

		for(int i=0; i<NumRollingAverageGames; ++i)
		{
			string key = ProfileKey_WatchRollingAverageScore + i.ToString();
			KeyValueStorage.SetValue(key, stat_rolling_average_scores[i]);
		}
	}
	
	//
	// For test only
	//
	public void DebugCreateDebugWatchGameRecord()
	{
		// Builds a random test game of 0 to 49 words, because the int Range excludes 50. Each word
		// has a spell time between 1 and 10 seconds and adds one score point. The game is written
		// as indented XML.
		WatchGameRecord watch_game_record = new WatchGameRecord();
		
		watch_game_record.score = 0;
		watch_game_record.play_time = 0.0f;
		watch_game_record.bonus_points = 0;
		watch_game_record.best_speed_combo = 0;
		
		int num_random_words = Random.Range(0, 50);

		DictionaryManager dictionary_manager = Singleton<DictionaryManager>.Instance;

		for(int i=0; i<num_random_words; ++i)
		{
			float random_spell_time = Random.Range(1.0f, 10.0f);

			watch_game_record.score++;
			watch_game_record.play_time += random_spell_time;
			
			// A spell under 1.5 seconds adds a bonus point. The combo is only ever set to 1 here.
			if(random_spell_time < 1.5f)
			{
				watch_game_record.bonus_points++;
				watch_game_record.best_speed_combo = 1;
			}
			
			watch_game_record.entries.Add(new WatchGameRecordEntry(dictionary_manager.GetRandomWord().letters, random_spell_time));
		}
				
		System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(watch_game_record.GetType());
		
		int file_suffix = 0;
		string filename = string.Format("WatchGames/watch_game_{0}.xml", file_suffix);
		
		// Probes watch_game_0.xml, watch_game_1.xml and so on until a name is free, so earlier
		// test files are kept. The WatchGames folder must already exist for FileStream to create
		// the file.
		while(File.Exists(filename))
		{
			file_suffix++;
			filename = string.Format("WatchGames/watch_game_{0}.xml", file_suffix);
		}
		
		Stream stream = new FileStream(filename, FileMode.Create);
		
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		
		XmlWriter writer = XmlWriter.Create(stream, settings);
		serializer.Serialize(writer, watch_game_record);
		
		writer.Close();
		stream.Close();
	}
	
	public void ProcessWatchGameRecords()
	{
		MelriLor.Core.Log.Debug("ProcessWatchGameRecords");
		
		int num_watch_game_records = Singleton<WatchInterop>.Instance.GetNumWatchGames();
		
		MelriLor.Core.Log.Debug(string.Format("Records {0}", num_watch_game_records));
		
		for(int i=0; i<num_watch_game_records; ++i)
		{
			string record_string = Singleton<WatchInterop>.Instance.GetWatchGameString(i);
			
			MelriLor.Core.Log.Debug("Processing entry " + record_string);
			
			// Field 0 is not read. Fields 1 to 4 are score, bonus points, best speed combo and
			// play time, followed by word and spell-time pairs. For example,
			// "x,12,3,2,45.5,cat,1.2,dog,2.0" has 9 fields, so (9 - 5) / 2 = 2 words; an odd
			// trailing field is ignored. Times are read with a period as the decimal point.
			string[] split_record_string = record_string.Split(',');
			
			WatchGameRecord watch_game_record = new WatchGameRecord();
			watch_game_record.score = System.Convert.ToInt32(split_record_string[1]);
			watch_game_record.bonus_points = System.Convert.ToInt32(split_record_string[2]);	
			watch_game_record.best_speed_combo = System.Convert.ToInt32(split_record_string[3]);
			watch_game_record.play_time = (float)System.Convert.ToDouble(split_record_string[4], System.Globalization.CultureInfo.InvariantCulture);
			
			int num_words = (split_record_string.Length - 5) / 2;
			
			for(int record_parse_index=0; record_parse_index<num_words; ++record_parse_index)
			{
				string word = split_record_string[5 + (record_parse_index*2)];
				float spell_time = (float)System.Convert.ToDouble(split_record_string[5 + (record_parse_index*2) + 1], System.Globalization.CultureInfo.InvariantCulture);
									
				watch_game_record.entries.Add(new WatchGameRecordEntry(word, spell_time));
			}
			
			ApplyWatchGameRecord(watch_game_record);
		}
		
		// Runs after the loop, so the watch queue is cleared only once every record has been
		// applied.
		Singleton<WatchInterop>.Instance.ClearWatchGames();
		
		// The achievement recheck and profile save run once per batch, and only when at least one
		// record was read.
		if(num_watch_game_records > 0)
		{
			Singleton<AchievementsManager>.Instance.Recheck();
			Singleton<ProfileManager>.Instance.SaveProfile();
		}
	}
	
	public void ApplyWatchGameRecord(WatchGameRecord record)
	{
		MelriLor.Core.Log.Debug("Applying watch game record");
		
		//
		// Apply to stats
		//
		StatGameCount++;
		// Going through the setter means a new best score is also posted to the leaderboard.
		if(record.score > StatHighScore )
		{
			StatHighScore = record.score;	
		}
		// Every entry counts, including repeated words.
		StatTotalWordsMadeCount += record.entries.Count;
		if(record.best_speed_combo > StatBestSpeedBonusCombo)
		{
			StatBestSpeedBonusCombo = record.best_speed_combo;
		}
		
		StatPlayTime += record.play_time;
		stat_total_points += record.score;
		
		// Always true after the increment above. The average covers all games; for example, 90
		// total points over 3 games gives 30.
		if(StatGameCount > 0)
		{
			StatAverageScore = (float)stat_total_points/StatGameCount;
		}
		
		//
		// Shuffle down the rolling average for scores
		//
		for(int i=0; i<NumRollingAverageGames; ++i)
		{
			// The new score fills the first empty slot. Once the slots are filled, each slot takes
			// its right neighbour and the last slot takes the new score. For example, after scores
			// 10 and then 20 the slots hold 10, 20, -1, -1, -1.
			if(stat_rolling_average_scores[i] == -1)
			{
				stat_rolling_average_scores[i] = record.score;
				break;
			}
			else if(stat_rolling_average_scores[NumRollingAverageGames-1] == -1)
			{
				continue;
			}
			else
			{
				if(i < (NumRollingAverageGames-1))
				{
					stat_rolling_average_scores[i] = stat_rolling_average_scores[i+1];
				}
				else
				{
					stat_rolling_average_scores[i] = record.score;
				}
			}
		}
		
		//
		// Apply to profile
		//
		DictionaryManager dictionary_manager = Singleton<DictionaryManager>.Instance;
		
		foreach(WatchGameRecordEntry entry in record.entries)
		{
			//
			// Count spells
			//
			DictionaryManager.SingleWord word = dictionary_manager.GetSpecificSingleWord(entry.word);
			// Adds one per entry, so a word spelled twice in a game is counted twice.
			word.spell_count++;
		}
		
		// Analytics are posted per record, before the caller's achievement recheck and profile
		// save.
		PostWatchGameAnalytics(record);
	}
	
	public bool ShouldShowWatchStats()
	{
		return StatGameCount > 0;
	}
	
	private void PostWatchGameAnalytics(WatchGameRecord record)
	{
		// No event is built when the analytics singleton is absent.
		if(Singleton<MelriLor.Analytics.Analytics>.Instance == null)
		{
			return;
		}
		
		// Zero means not yet set, so an entry with a spell time of 0 is replaced by the next
		// entry. With no entries, both values stay 0.
		float shortest_time = 0.0f;
		float longest_time = 0.0f;
		
		foreach(WatchGameRecordEntry entry in record.entries)
		{
			if((shortest_time == 0.0f)
			|| (entry.spell_time < shortest_time))
			{
				shortest_time = entry.spell_time;
			}
			
			if((longest_time == 0.0f)
			|| (entry.spell_time > longest_time))
			{
				longest_time = entry.spell_time;
			}
		}
		
		// Every value is sent as a string formatted by ToString under the current culture.
		var ev = MelriLor.Analytics.Analytics.Event("Watch Game End")  
		    .AddString("wgm:length", record.play_time.ToString())
     		.AddString("wgm:word_count", record.entries.Count.ToString())
     		.AddString("wgm:score", record.score.ToString())
     		.AddString("wgm:bonus", record.bonus_points.ToString())
     		.AddString("wgm:max_bonus", record.best_speed_combo.ToString())
     		.AddString("wgm:fastest_spell", shortest_time.ToString())
     		.AddString("wgm:slowest_spell", longest_time.ToString())
		;
		
		// Every watch game event also carries the current remote config version.
		ev.AddString("wov:remote_config_version", Singleton<RemoteConfigSettings>.Instance.CurrentRemoteConfigResourceVersion);
		ev.EndEvent();
	}
}
