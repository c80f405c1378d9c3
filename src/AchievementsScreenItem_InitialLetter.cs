/*
 * Draws an InitialLetter row: body text with no arguments, stars and badge, then a grid of up to
 * 27 slots holding the letters of GameDefines.Alphabet. Each letter is dimmed or bright depending
 * on whether it appears in the state's comma-separated CompletionString; once complete, every
 * letter takes the faint complete colour and the grid switches to its complete look.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsScreenItem_InitialLetter : AchievementsScreenItem
{
    public override void Populate()
    {
    }

    public override void Refresh()
    {
        this.SetAchievementTextCommon( string.Empty, string.Empty );

        this.SetTierCommon();

        this.SetNewBadgeCommon();

        // Built only when incomplete. The complete check below runs first, so the null list is
        // never read.
        List<string> collected_letters = null;
        if( !achievement_state.IsComplete() )
        {
            collected_letters = new List<string>( achievement_state.CompletionString.Split( new char[] { ',' } ) );
        }

        for( int i = 0; i < 3; i++ )
        {
            GameObject line = this.transform.FindChild( "Lines/ValueLine" + i ).gameObject;
            // Rows hold 9 slots each. Example: row 2, slot 3 gives letter index 21; any slot past
            // the alphabet's length is hidden.
            int row_start_letter_index = i * 9;
            for( int j = 0; j < 9; j++ )
            {
                GameObject value_object = line.transform.FindChild( "Value" + j ).gameObject;
                int row_letter_index = row_start_letter_index + j;
                if( row_letter_index < GameDefines.Alphabet.Length )
                {
                    value_object.SetActive( true );
                    Text text = value_object.GetComponent<Text>();
                    string letter = GameDefines.Alphabet.Substring( row_letter_index, 1 );
                    text.text = letter;

                    if( achievement_state.IsComplete() )
                    {
                        text.color = colour_complete;
                    }
                    else if( collected_letters.Contains( letter ) )
                    {
                        text.color = colour_collected;
                    }
                    else
                    {
                        text.color = colour_uncollected;
                    }
                }
                else
                {
                    value_object.SetActive( false );
                }
            }
        }

        // The green background and the Complete overlay are only turned on here, never off.
        if( achievement_state.IsComplete() )
        {
            Image lines_background = this.transform.FindChild( "Lines" ).gameObject.GetComponent<Image>();
            lines_background.color = colour_bg_complete;

            GameObject lines_letters_complete = this.transform.FindChild( "Lines/Complete" ).gameObject;
            lines_letters_complete.SetActive( true );
        }
    }
}
