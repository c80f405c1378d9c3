/*
 * Tracks one achievement's lifecycle and progress. Init looks up dictionary data for word-based
 * types, and Load/Save move only the lifecycle state through key-value storage. Count, fraction
 * and string are never saved here and are rebuilt by UpdateCompletion. UpdateUnlockState moves
 * Locked to NewlyUnlocked once any prerequisite is complete. UpdateCompletion picks a calculation
 * by achievement type and calls SetNewlyComplete when the target is reached. The UI then steps the
 * state through NewlyComplete, NewlyCompleteNotified and Complete, and PushToSocial reports
 * progress as a percentage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using MelriLor.Core;
using MelriLor.Core.Storage;

public class AchievementState {
	/// <summary>
	/// The achievement id fills the placeholder, so each achievement gets its own storage key.
	/// </summary>
	private const string ProfileKey_AchievementUnlockState = "a:{0}_u";

	public AchievementsManager.AchievementData achievement_data;
	/// <summary>
	/// Saved and loaded as the enum's int value, so reordering UnlockState would change the meaning
	/// of stored states.
	/// </summary>
	private UnlockState unlock_state;
	private float completion_fraction;
	private int completion_int;
	/// <summary>
	/// Starts empty; UpdateCompletionInitialLetter reads an empty string as "no letters collected
	/// yet".
	/// </summary>
	private string completion_string = string.Empty;

	//Extra data
	public DictionaryManager.DictionaryEntry dictionary_entry;
	public List<DictionaryManager.SingleWord> dictionary_words;
	
	string GetProfileKey_UnlockState()
	{
        return String.Format(ProfileKey_AchievementUnlockState, achievement_data.id);
	}

	public int CompletionCount {
		get { return completion_int; }
	}

	public float CompletionFraction {
		get { return completion_fraction; }
	}

	public string CompletionString {
		get { return completion_string; }
	}

	/// <summary>
	/// Only the lifecycle state is reset and nothing is saved; call Save to persist it.
	/// </summary>
	public void Reset()
	{
		unlock_state = UnlockState.Locked;
	}

	/// <summary>
	/// Must run before UpdateCompletion for WordCompletion or SecretCollection, because those loop
	/// over dictionary_entry or dictionary_words.
	/// </summary>
	public void Init()
	{
		dictionary_entry = null;

		if (achievement_data.type == AchievementsManager.AchievementType.WordCompletion)
		{
			dictionary_entry = DictionaryManager.Instance.GetSpecificDictionaryEntry(achievement_data.string_data);
		}
		else if (achievement_data.type == AchievementsManager.AchievementType.SecretCollection)
		{
			dictionary_words = DictionaryManager.Instance.GetAllWordsInCategory(achievement_data.string_data);
		}
	}
	public void Load()
	{
		// Falls back to Locked when no value is stored under this achievement's key.
		unlock_state = (UnlockState)(int)KeyValueStorage.GetValue( GetProfileKey_UnlockState(), (int) UnlockState.Locked);
	}

	public void Save()
	{
		KeyValueStorage.SetValue( GetProfileKey_UnlockState(), (int) unlock_state);
	}

	public void PushToSocial()
	{
		// Nothing is reported or queued unless the local user is already signed in.
		if (Social.localUser.authenticated) {
			string achievementID = achievement_data.gpg_id;

			if (IsComplete())
			{
				Social.ReportProgress(achievementID, 100.0f, null);
			}
			else
			{
				// Progress is sent as a percentage, so a fraction of 0.4 is reported as 40.
				Social.ReportProgress(achievementID, CompletionFraction * 100.0, null);
			}
		}
	}

	public bool IsComplete() {
		return unlock_state == UnlockState.NewlyComplete || unlock_state == UnlockState.NewlyCompleteNotified || unlock_state == UnlockState.Complete;
	}

	/// <summary>
	/// Completed states are not counted as unlocked, so this is false once the achievement
	/// completes.
	/// </summary>
	public bool IsUnlocked() {
		return unlock_state == UnlockState.NewlyUnlocked || unlock_state == UnlockState.Unlocked;
	}

	public void Unlock() {
		unlock_state = UnlockState.NewlyUnlocked;
	}

	public bool IsNewlyUnlocked() {
		return unlock_state == UnlockState.NewlyUnlocked;
	}

	public bool IsNewlyComplete() {
		return unlock_state == UnlockState.NewlyComplete || unlock_state == UnlockState.NewlyCompleteNotified;
	}

	public bool ShouldShowNewlyCompleteNotification() {
		return unlock_state == UnlockState.NewlyComplete;
	}

	public void ClearNewlyUnlocked() {
		unlock_state = UnlockState.Unlocked;
	}

	/// <summary>
	/// Overwrites whatever the state was and sends an analytics event, so callers should call it
	/// only once per completion.
	/// </summary>
	public void SetNewlyComplete() {
		Log.Debug(string.Format("Achievement {0} is now newly complete", achievement_data.id));
		unlock_state = UnlockState.NewlyComplete;

		OverallStatsTracker overall_stats_tracker = OverallStatsTracker.Instance;
		RemoteConfigSettings remote_config_settings = RemoteConfigSettings.Instance;

		MelriLor.Analytics.Analytics e = MelriLor.Analytics.Analytics.Event("Achievement")
			.AddString("ac:id", achievement_data.id)
			.AddString("ov:game_count", overall_stats_tracker.StatGameCount.ToString())
			.AddString("ov:play_time", overall_stats_tracker.StatPlayTime.ToString())
			.AddString("ov:remote_config_version", remote_config_settings.CurrentRemoteConfigResourceVersion);

		e.EndEvent();
	}

	public void SetNewlyCompleteNotified() {
		unlock_state = UnlockState.NewlyCompleteNotified;
	}

	public void ClearNewlyComplete() {
		unlock_state = UnlockState.Complete;
	}

   public bool UpdateUnlockState()
    {
        // Only a Locked achievement can unlock, so the method returns true just on the call that
        // makes the change.
        if (unlock_state != UnlockState.Locked)
        {
            return false;
        }

        // An empty prerequisite means there is none; otherwise the prerequisite must already be
        // complete.
        if (achievement_data.prerequisite != string.Empty && !(AchievementsManager.Instance.GetAchievementState(achievement_data.prerequisite).IsComplete()))
        {
            return false;
        }

        Log.Debug(string.Format("Achievement {0} is now unlocked", achievement_data.id));
        unlock_state = UnlockState.NewlyUnlocked;
        return true;
    }

	//Only used for certain achievement types
	public bool UpdateCompletionSimple( int new_value )
	{
		completion_int = new_value;
		// The fraction is not clamped; with integer_data 50, a value of 20 gives 0.4 and a value
		// of 60 gives 1.2 and completes.
		completion_fraction = (float)completion_int / achievement_data.integer_data;
		
		if (completion_int >= achievement_data.integer_data)
		{
			// We've completed this achievement
			SetNewlyComplete();
			return true;
		}

		return false;
	}
		
	/// <summary>
	/// When after_match is true, the letters saved in completion_string are extended with this
	/// game's new words. Otherwise the set is rebuilt from every dictionary word spelled at least
	/// once. Thirty-six letters are not needed: 26 distinct first letters completes it.
	/// </summary>
	public bool UpdateCompletionInitialLetter(bool after_match)
	{
		if (after_match)
		{
			List<string> first_letter_string;
			// Splitting an empty string gives one empty element, and indexing [0] on it would
			// throw, so this case starts an empty list.
			if (completion_string == string.Empty)
			{
				first_letter_string = new List<string>();
			}
			else
			{
				first_letter_string = new List<string>(completion_string.Split(','));
			}
			
			List<char> first_letter_chars = new List<char>();
			foreach (string first_letter_str in first_letter_string)
			{
				first_letter_chars.Add(first_letter_str[0]);
			}

			//Calculate from words solved
			List<string> words_solved = GameStatsTracker.Instance.GetNewWordsSolved();
			foreach (string word in words_solved)
			{
			    // Letters are compared as exact chars, so upper and lower case count separately.
			    char letter = word[0];
			    if (!first_letter_chars.Contains(letter))
			    {
			        first_letter_chars.Add(letter);
                    first_letter_string.Add(letter.ToString());
			    }
			}

			// Example: a saved "a,b" plus new words "apple" and "cat" gives "a,b,c", a count of 3
			// and a fraction of 3/26, about 0.115.
			completion_string = string.Join(",", first_letter_string.ToArray());
			completion_int = first_letter_chars.Count;
			// Dividing by 26.0f keeps the division in floating point rather than integer division.
			completion_fraction = completion_int / 26.0f;
			
			if (completion_int >= 26)
			{
                // We've completed this achievement
                SetNewlyComplete();
                return true;
			}
		}
		else
		{
		    List<char> first_letter_chars = new List<char>();

			//Loop through dictionary instead since we can
		    List<DictionaryManager.DictionaryEntry> dict = DictionaryManager.Instance.Dictionary;
		    foreach (DictionaryManager.DictionaryEntry dictionary_entry in dict)
		    {
		        foreach (DictionaryManager.SingleWord word in dictionary_entry.words)
		        {
		            if (word.spell_count > 0)
		            {
		                char letter = word.letters[0];
						if (!first_letter_chars.Contains(letter))
						{
							first_letter_chars.Add(letter);
						}
		            }
		        }
		    }

			List<string> first_letter_string = new List<string>();

			foreach (char letter in first_letter_chars)
			{
				first_letter_string.Add(letter.ToString());
			}

			completion_string = string.Join(",", first_letter_string.ToArray());
			completion_int = first_letter_chars.Count;
			completion_fraction = completion_int / 26.0f;
			
			if (completion_int >= 26)
			{
                // We've completed this achievement
                SetNewlyComplete();
                return true;
			}
		}

        return false;
    }

	/// <summary>
	/// Only Normal words in the entry count. If the entry has none, nothing is missing, so it
	/// completes at once and the fraction divides zero by zero.
	/// </summary>
	public bool UpdateCompletionWordCompletion()
	{
		int num_spelled = 0;
		int num_missing = 0;

		List<string> words_spelled = new List<string>();

        foreach (DictionaryManager.SingleWord single_word in dictionary_entry.words)
        {
            if (single_word.classification == DictionaryManager.WordClassification.Normal)
            {
                if (single_word.spell_count > 0)
                {
                    num_spelled++;
					words_spelled.Add(single_word.letters);
                }
                else
                {
                    num_missing++;
                }
            }
        }

		completion_int = num_spelled;
		completion_string = string.Join(",", words_spelled.ToArray());

        completion_fraction = (float)num_spelled / (num_spelled + num_missing);

        if(num_missing == 0)
        {
            SetNewlyComplete();
            return true;
        }

        return false;
    }

	public bool UpdateCompletionSecretCollection(bool after_match)
	{
		int num_spelled = 0;
		int num_missing = 0;

		List<string> words_spelled = new List<string>();
        
		// The achievement with this id also counts Hidden words; every other collection counts
		// only Normal ones.
		bool is_secret_edgy = achievement_data.id == AchievementsManager.EdgyAchievementID;

        foreach(DictionaryManager.SingleWord single_word in dictionary_words)
        {
			if (single_word.classification == DictionaryManager.WordClassification.Normal
					|| (single_word.classification == DictionaryManager.WordClassification.Hidden && is_secret_edgy))
			{
                if (single_word.spell_count > 0)
                {
                    num_spelled++;
                    words_spelled.Add(single_word.letters);
                }
                else
                {
                    num_missing++;
                }
            }
        }
        
		completion_int = num_spelled;
		completion_string = string.Join(",", words_spelled.ToArray());

        completion_fraction = (float)num_spelled / (num_spelled + num_missing);

        if (num_missing == 0)
        {
            SetNewlyComplete();
            return true;
        }

        return false;
    }

	/// <summary>
	/// Lifecycle order: Locked, then NewlyUnlocked and Unlocked, then NewlyComplete,
	/// NewlyCompleteNotified and finally Complete.
	/// </summary>
	enum UnlockState
	{
		Locked, 
		NewlyUnlocked,
		Unlocked,
		NewlyComplete,
		NewlyCompleteNotified,
		Complete
	}
	
	//Completion methods
	public bool UpdateCompletion(bool after_match)
	{
		// Once complete, values are no longer recalculated, and true is returned only on the call
		// that completes the achievement.
		if (IsComplete())
		{
			return false;
		}

		switch (achievement_data.type)
		{
		case AchievementsManager.AchievementType.MakeWordsInGame:
			return UpdateCompletionSimple(GameStatsTracker.Instance.GetWordsSolvedCount());

		case AchievementsManager.AchievementType.LastSeconds:
			// Game time is floored to whole seconds, so 59.9 counts as 59.
			return UpdateCompletionSimple((int)Mathf.Floor(GameStatsTracker.Instance.GetGameTime()));

		case AchievementsManager.AchievementType.DictionaryCompletion:
			// Here integer_data is a percentage: with 75, a dictionary completion of 0.75 or more
			// completes it. The count is left unchanged.
			completion_fraction = DictionaryManager.Instance.GetCompletion();
			
			if (completion_fraction >= achievement_data.integer_data / 100.0f)
			{
				// We've completed this achievement
				SetNewlyComplete();
				return true;
			}
			
			return false;

        case AchievementsManager.AchievementType.MaxSpeedBonus:
            return UpdateCompletionSimple(OverallStatsTracker.Instance.StatBestSpeedBonusCombo);

        case AchievementsManager.AchievementType.SpellSpeed:
            return UpdateCompletionSimple(OverallStatsTracker.Instance.StatTotalWordsSpelledUnderOneSecCount);

        case AchievementsManager.AchievementType.TotalWords:
            return UpdateCompletionSimple(OverallStatsTracker.Instance.StatTotalWordsMadeCount);

        case AchievementsManager.AchievementType.AverageScore:
            return UpdateCompletionSimple((int)Mathf.Floor(OverallStatsTracker.Instance.GetRollingAverageScore()));

        case AchievementsManager.AchievementType.ConsecutiveDays:
            return UpdateCompletionSimple(OverallStatsTracker.Instance.StatDaysInARowCurrent);

        case AchievementsManager.AchievementType.InitialLetter:
            return UpdateCompletionInitialLetter(after_match);

        case AchievementsManager.AchievementType.WordCompletion:
            return UpdateCompletionWordCompletion();

        case AchievementsManager.AchievementType.SecretCollection:
			return UpdateCompletionSecretCollection(after_match);
		}

		// Types with no case here report no progress.
		return false;
	}
}
