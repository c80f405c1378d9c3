/*
 * Plain data for one watch game: score, play time, bonus points and best speed combo, plus one
 * entry per spelled word with its spell time. The parameterless constructors let XmlSerializer
 * create both types.
 */
using System.Collections.Generic;

public class WatchGameRecordEntry
{
	public string word;
	public float spell_time;
	
	public WatchGameRecordEntry()
	{
		word = string.Empty;
		spell_time = 0.0f;
	}
	
	public WatchGameRecordEntry(string new_word, float new_spell_time)
	{
		word = new_word;
		spell_time = new_spell_time;
	}
}

public class WatchGameRecord
{
	public int score;
	public float play_time;
	public int bonus_points;
	public int best_speed_combo;
	public List<WatchGameRecordEntry> entries = new List<WatchGameRecordEntry>();
	
	public WatchGameRecord()
	{
		score = 0;
		play_time = 0.0f;
		bonus_points = 0;
		best_speed_combo = 0;
		entries = new List<WatchGameRecordEntry>();
	}
}
