/*
 * Draws a row for count-based achievements, or for dictionary percentage targets when
 * is_dictionary_completion is set. Refresh sets the stars, badge, title and body, progress bar and
 * value texts, and shows a debug panel for four stat types. The debug buttons change
 * OverallStatsTracker stats directly, then force an achievement recheck and redraw the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementsScreenItem_Simple : AchievementsScreenItem
{
    /// <summary>
    /// Set by AchievementsScreen before Refresh, and only for DictionaryCompletion rows.
    /// </summary>
    public bool is_dictionary_completion;

    public override void Populate()
    {
    }

    public override void Refresh()
    {
        this.SetTierCommon();

        this.SetNewBadgeCommon();

        Text value1_text = this.transform.FindChild( "ValueHolder/Value1" ).gameObject.GetComponent<Text>();
        Text value2_text = this.transform.FindChild( "ValueHolder/Value2" ).gameObject.GetComponent<Text>();

        if( is_dictionary_completion )
        {
            // Progress is compared against integer_data/100. Example: integer_data 25 gives a
            // target of 0.25; a fraction of 0.1 fills the bar to 0.4, and the texts show 10% and
            // /25% with two decimals, in the current culture's percent format.
            float completion_fraction = achievement_state.CompletionFraction;
            float dictionary_proportion = achievement_state.achievement_data.integer_data / 100.0f;
            string key = achievement_state.IsComplete() ? achievement_state.achievement_data.complete_string_id : achievement_state.achievement_data.incomplete_string_id;

            UILocalise title = this.transform.FindChild( "Title" ).gameObject.GetComponent<UILocalise>();
            if( achievement_state.achievement_data.tier <= 1 )
            {
                title.SetKeyWithArgs( achievement_state.achievement_data.name_string_id, string.Empty );
            }
            else
            {
                title.SetKeyWithArgs( achievement_state.achievement_data.name_string_id, achievement_state.achievement_data.tier.ToString() );
            }

            UILocalise body = this.transform.FindChild( "Body" ).gameObject.GetComponent<UILocalise>();
            // The body gets the target proportion itself, not integer_data.
            body.SetKeyWithArgs( key, dictionary_proportion );

            this.SetBarCommon( completion_fraction/dictionary_proportion );

            if( achievement_state.IsComplete() )
            {
                value1_text.text = string.Empty;
                value2_text.text = string.Empty;
            }
            else
            {
                value1_text.text = string.Format( "{0:P2}", completion_fraction );
                value2_text.text = string.Format( "/{0:P2}", dictionary_proportion );
            }
        }
        else
        {
            int current_count = achievement_state.CompletionCount;
            int completion_count = achievement_state.achievement_data.integer_data;
            // AverageScore passes a fixed 5 as the second argument, matching
            // LocalisedAchievementString in AchievementsManager.
            if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.AverageScore )
            {
                this.SetAchievementTextCommon( completion_count.ToString(), 5.ToString() );
            }
            else
            {
                this.SetAchievementTextCommon( completion_count.ToString(), string.Empty );
            }

			// The float cast avoids integer division: 3 of 10 gives 0.3, not 0.
			this.SetBarCommon( current_count/(float)completion_count );


            if( achievement_state.IsComplete() )
            {
                value1_text.text = string.Empty;
                value2_text.text = string.Empty;
            }
            else
            {
                value1_text.text = current_count.ToString();
                value2_text.text = string.Format( "/{0}", completion_count.ToString() );
            }
        }

		// The debug panel appears only in achievement debug mode, only for incomplete rows, and
		// only for the four types that the increment and decrement handlers change.
		if( 
			Singleton<UIController>.Instance.IsAchievementDebugModeEnabled() &&
			!achievement_state.IsComplete() &&
			(
				achievement_state.achievement_data.type == AchievementsManager.AchievementType.SpellSpeed ||
				achievement_state.achievement_data.type == AchievementsManager.AchievementType.TotalWords ||
				achievement_state.achievement_data.type == AchievementsManager.AchievementType.AverageScore ||
				achievement_state.achievement_data.type == AchievementsManager.AchievementType.ConsecutiveDays
			)
		)
		{
			this.transform.FindChild( "Debug" ).gameObject.SetActive( true );
		}
		else
		{
			this.transform.FindChild( "Debug" ).gameObject.SetActive( false );
		}
	}

	// debug only, uses the stats tracker directly instead of via achievement_state
	public void OnDebugButtonPress_Increment( int amount )
	{
		// Adds amount to the tracker stat that matches this row's type; other types change
		// nothing. DebugForceCheck then runs BootCheck, so changes in unlock and completion state
		// show up before Refresh redraws the row.
		if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.SpellSpeed )
		{
			Singleton<OverallStatsTracker>.Instance.StatTotalWordsSpelledUnderOneSecCount += amount;
		}
		else if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.TotalWords )
		{
			Singleton<OverallStatsTracker>.Instance.StatTotalWordsMadeCount += amount;
		}
		else if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.AverageScore )
		{
			float current_average = Singleton<OverallStatsTracker>.Instance.GetRollingAverageScore();
			// The current average is truncated before adding: 4.7 plus 1 gives 5.
			Singleton<OverallStatsTracker>.Instance.DebugOverrideRollingAverageScore( (int)current_average + amount );
		}
		else if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.ConsecutiveDays )
		{
			Singleton<OverallStatsTracker>.Instance.DebugOverrideDaysInARow( Singleton<OverallStatsTracker>.Instance.StatDaysInARowBest + amount );
		}

		Singleton<AchievementsManager>.Instance.DebugForceCheck();
		this.Refresh();
	}

	public void OnDebugButtonPress_Decrement( int amount )
	{
		// Each stat is lowered only when it is at least amount, so it never goes below zero.
		// Example: a count of 3 with amount 5 stays at 3. The recheck and redraw still run.
		if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.SpellSpeed )
		{
			if( Singleton<OverallStatsTracker>.Instance.StatTotalWordsSpelledUnderOneSecCount >= amount )
			{
				Singleton<OverallStatsTracker>.Instance.StatTotalWordsSpelledUnderOneSecCount -= amount;
			}
		}
		else if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.TotalWords )
		{
			if( Singleton<OverallStatsTracker>.Instance.StatTotalWordsMadeCount >= amount )
			{
				Singleton<OverallStatsTracker>.Instance.StatTotalWordsMadeCount -= amount;
			}
		}
		else if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.AverageScore )
		{
			float current_average = Singleton<OverallStatsTracker>.Instance.GetRollingAverageScore();
			if( current_average >= amount )
			{
				Singleton<OverallStatsTracker>.Instance.DebugOverrideRollingAverageScore( (int)current_average - amount );
			}
		}
		else if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.ConsecutiveDays )
		{
			if( Singleton<OverallStatsTracker>.Instance.StatDaysInARowBest >= amount )
			{
				Singleton<OverallStatsTracker>.Instance.DebugOverrideDaysInARow( Singleton<OverallStatsTracker>.Instance.StatDaysInARowBest - amount );
			}
		}

		Singleton<AchievementsManager>.Instance.DebugForceCheck();
		this.Refresh();
	}
}
