/*
 * The bridge to the watch: each watch game waits as a WatchGameRecord XML file in the WatchGames
 * folder (where the debug screen's add-watch-game action writes too) and is handed on as the
 * comma-separated record string that WatchStatsTracker parses, times with a period as the watch
 * writes them, in the order of the number in watch_game_N.xml; clearing deletes the files.
 */
using UnityEngine;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

public class WatchInterop : Singleton<WatchInterop>
{
	private const string RecordFolder = "WatchGames";

	void Awake()
	{
		Directory.CreateDirectory(RecordFolder);
	}

	public int GetNumWatchGames()
	{
		return Directory.GetFiles(RecordFolder, "*.xml").Length;
	}
	
	public string GetWatchGameString(int index)
	{
		WatchGameRecord record;
		using (Stream stream = File.OpenRead(Directory.GetFiles(RecordFolder, "*.xml").OrderBy(file => int.Parse(Regex.Match(Path.GetFileName(file), "\\d+").Value)).ElementAt(index)))
		{
			record = (WatchGameRecord)new XmlSerializer(typeof(WatchGameRecord)).Deserialize(stream);
		}
		string record_string = string.Join(",", "watch", record.score, record.bonus_points, record.best_speed_combo, record.play_time.ToString(CultureInfo.InvariantCulture));
		foreach (WatchGameRecordEntry entry in record.entries)
		{
			record_string += "," + entry.word + "," + entry.spell_time.ToString(CultureInfo.InvariantCulture);
		}
		return record_string;
	}
	
	public void ClearWatchGames()
	{
		foreach (string file in Directory.GetFiles(RecordFolder, "*.xml"))
		{
			File.Delete(file);
		}
	}
}
