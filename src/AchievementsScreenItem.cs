/*
 * Base component for one achievement row. Subclasses override Populate and Refresh, then call
 * shared helpers that find named children (Title, Body, stars/starN, Bar, CompleteHolder,
 * NewBadge) and fill them from achievement_state. The state must be assigned before any helper
 * runs, and the prefab child names must match these paths.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsScreenItem : MonoBehaviour
{
	/// <summary>
	/// Matches the prefab's star1 to star4 children.
	/// </summary>
	private const int max_display_stars = 4;

    public AchievementState achievement_state;

    /// <summary>
    /// These colours differ only in alpha, apart from the green completed-bar background.
    /// </summary>
    protected Color colour_collected = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
    protected Color colour_uncollected = new Color( 1.0f, 1.0f, 1.0f, 0.4f );
    protected Color colour_complete = new Color( 1.0f, 1.0f, 1.0f, 0.2f );
    protected Color colour_bg_complete = new Color( 157.0f/255.0f, 214.0f/255.0f, 61.0f/255.0f, 1.0f );

    public virtual void Populate()
    {
    }

    public virtual void Refresh()
    {
    }

    /// <summary>
    /// The title gets the tier number as its argument only when tier is above 1. The body takes two
    /// arguments when both values are non-empty, one when only value_0 is, and none otherwise. A
    /// value_1 without value_0 is never shown.
    /// </summary>
    protected void SetAchievementTextCommon( string value_0, string value_1 )
    {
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
		string key = achievement_state.IsComplete() ? achievement_state.achievement_data.complete_string_id : achievement_state.achievement_data.incomplete_string_id;
		if( value_0 != string.Empty && value_1 != string.Empty )
		{
			body.SetKeyWithArgs( key, value_0, value_1 );
		}
		else if( value_0 != string.Empty )
		{
			body.SetKeyWithArgs( key, value_0 );
		}
		else
		{
			body.SetKey( key );
		}
    }

    /// <summary>
    /// For a non-zero tier, stars up to max_tier are shown; star i is lit when tier &gt; i, or when
    /// tier == i and the state is complete. Example: tier 2 of max_tier 3, incomplete, gives star1
    /// on, star2 off, star3 off and star4 hidden. Tier 0 shows only star1, lit once complete.
    /// </summary>
    protected void SetTierCommon()
    {
         List<GameObject> stars = new List<GameObject>();
        for( int i = 0; i < max_display_stars; i++ )
        {
            stars.Add( this.transform.FindChild( string.Format( "stars/star{0}", i + 1 ) ).gameObject );
        }

        if( achievement_state.achievement_data.tier != 0 )
        {
            for( int i = 1; i < max_display_stars + 1; i++ )
            {
                GameObject star = stars[i-1];
                if( i > achievement_state.achievement_data.max_tier )
                {
                    star.SetActive( false );
                }
                else
                {
                    star.SetActive( true );

                    if( achievement_state.achievement_data.tier > i || ( achievement_state.achievement_data.tier == i && achievement_state.IsComplete() ) )
                    {
                        star.transform.FindChild( "off" ).gameObject.SetActive( false );
                        star.transform.FindChild( "on" ).gameObject.SetActive( true );
                    }
                    else
                    {
                        star.transform.FindChild( "off" ).gameObject.SetActive( true );
                        star.transform.FindChild( "on" ).gameObject.SetActive( false );
                    }
                }
            }
        }
        else
        {
            for( int i = 1; i < max_display_stars; i++ )
            {
                stars[i].SetActive( false );
            }
            stars[0].SetActive( true );
            stars[0].transform.FindChild( "off" ).gameObject.SetActive( !achievement_state.IsComplete() );
            stars[0].transform.FindChild( "on" ).gameObject.SetActive( achievement_state.IsComplete() );
        }
    }

    protected void SetBarCommon( float fill_amount )
    {
        Image bar_fill = this.transform.FindChild( "Bar/fill" ).gameObject.GetComponent<Image>();
        // Callers pass raw ratios that can exceed 1, such as a count past its target, so the fill
        // is clamped into 0 to 1.
        fill_amount = Mathf.Clamp( fill_amount, 0.0f, 1.0f );
        bar_fill.fillAmount = fill_amount;

        GameObject container_complete = this.transform.FindChild( "CompleteHolder" ).gameObject;
        container_complete.SetActive( achievement_state.IsComplete() );
        // The bar background turns green only when complete. No other colour is set here.
        if( achievement_state.IsComplete() )
        {
            Image bar_bkg = this.transform.FindChild( "Bar/bkg" ).gameObject.GetComponent<Image>();
            bar_bkg.color = this.colour_bg_complete;
        }
    }

    protected void SetNewBadgeCommon()
    {
        GameObject new_badge = this.transform.FindChild("NewBadge").gameObject;
        // The badge shows while the state is newly unlocked or newly complete, until
        // AchievementsScreen clears those flags on exit.
        new_badge.SetActive( achievement_state.IsNewlyUnlocked() || achievement_state.IsNewlyComplete() );
    }
}
