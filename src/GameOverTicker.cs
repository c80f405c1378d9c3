/*
 * Drives the message strip on the game-over screen. It shows, in order, each newly completed
 * achievement, then a leaderboard notice or a gameplay tip. SetAchievements fills a queue, and
 * StartTicker begins playback. Each achievement plays an Animator "achievement" trigger, and the
 * animation's event calls back into OnAnimEvent_AchievementDisplayed, which shows the next item or
 * fires "end". Leaderboard notices are shown only when the player is Facebook-authenticated and no
 * leaderboard request is in flight; otherwise a tip is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameOverTicker : MonoBehaviour {
	/// <summary>
	/// Set to true whenever achievements are supplied, and cleared only when the player opens the
	/// achievements screen; it drives the "NewBadge" marker on the achievement button.
	/// </summary>
	private bool new_achievement_callout;
	/// <summary>
	/// Used as a FIFO queue: ShowNextAchievement takes from index 0.
	/// </summary>
	private List<AchievementState> newly_complete_achievements = new List<AchievementState>();

	private void Start()
	{

	}

	private void Update()
	{

	}

	public void SetAchievements(List<AchievementState> achievements)
	{
		// Each call replaces the previous queue. The items are copied into this list, so later
		// changes to the caller's list do not alter what the ticker plays.
		newly_complete_achievements.Clear();
		foreach( AchievementState achievement in achievements )
		{
			newly_complete_achievements.Add( achievement );
		}
		new_achievement_callout = true;
	}

	// GUI-CALLBACK-SUB
	public void OnButtonPress_ViewAchievements()
	{
		// Abort ticker
		newly_complete_achievements.Clear();

		// Progress to achievements
		UIController.Instance.SetMainFlowTrigger( "to_achievements" );

		// Reset notification
		new_achievement_callout = false;
		// The callout was just cleared, so this hides the badge.
		GameObject new_badge = transform.FindChild( "AchievementButton/NewBadge" ).gameObject;
		new_badge.SetActive( new_achievement_callout );
	}

	// GUI-CALLBACK-SUB
	public void OnAnimEvent_AchievementDisplayed()
	{
		// Check our achievements queue
		if( newly_complete_achievements.Count > 0 )
		{
			// Have more
			ShowNextAchievement();
		}
		else
		{
			// No more
			GetComponent<Animator>().SetTrigger( "end" );
		}
	}

	/// <summary>
	/// Achievements take priority. When any are queued, leaderboard and tip messages are not shown
	/// from here at all; the achievement chain instead ends on the "end" trigger.
	/// </summary>
	public void StartTicker()
	{
		// Check for achievements
		if( newly_complete_achievements.Count > 0 )
		{
			ShowNextAchievement();
		}
		else
		{
			// Check leaderboard status
			bool leaderboard_idle = !LeaderboardManager.Instance.IsRequestActive();
			bool leaderboard_enabled = ProfileManager.Instance.IsFacebookAuthenticated();

			// Checking idle avoids reading positions and lists while a leaderboard request is
			// still active.
			if( leaderboard_enabled && leaderboard_idle )
			{
				// Perform display based on leaderboard stuff
				if( LeaderboardManager.Instance.LeaderboardPositionChanged() )
				{
					// A change in position wins over the points-gap message. The gap is shown only
					// after a new high score that did not reach first place, since in first place
					// there is no one in front to chase.
					ShowLeaderboardChange();
				}
				else if( GameController.Instance.IsNewHighScore() && !LeaderboardManager.Instance.IsInFirstPlace() )
				{
					ShowLeaderboardDiff();
				}
				else
				{
					// Show tip
					ShowTip();
				}
			}
			else
			{
				// Show tip
				ShowTip();
			}
		}
	}

	private void ShowNextAchievement()
	{
		// Taking the item out before displaying it ensures that the animation callback's Count
		// check sees only the achievements still waiting.
		AchievementState next_achievement = newly_complete_achievements[ 0 ];
		newly_complete_achievements.Remove( next_achievement );

		GameObject obj = transform.FindChild( "Achievement/AchievementName" ).gameObject;
		UILocalise localiser = obj.GetComponent<UILocalise>();
		localiser.SetKey( next_achievement.achievement_data.name_string_id );
		// Tier 1 or below gets an empty argument, so the name shows no tier number; for tier 3,
		// for example, the name is given "3".
		if( next_achievement.achievement_data.tier <= 1 )
		{
			localiser.SetKeyWithArgs( next_achievement.achievement_data.name_string_id, string.Empty );
		}
		else
		{
			localiser.SetKeyWithArgs( next_achievement.achievement_data.name_string_id, next_achievement.achievement_data.tier.ToString() );
		}
		localiser.OnLocalize();

		GameObject star_1 = transform.FindChild( "Achievement/stars/star1" ).gameObject;
		GameObject star_2 = transform.FindChild( "Achievement/stars/star2" ).gameObject;
		GameObject star_3 = transform.FindChild( "Achievement/stars/star3" ).gameObject;
		GameObject star_4 = transform.FindChild( "Achievement/stars/star4" ).gameObject;

		// Stars show the tier: tier 3 lights stars 1 to 3 and hides star 4. Star 1 is always on.
		star_1.SetActive( true );
		star_2.SetActive( next_achievement.achievement_data.tier > 1 );
		star_3.SetActive( next_achievement.achievement_data.tier > 2 );
		star_4.SetActive( next_achievement.achievement_data.tier > 3 );

		GetComponent<Animator>().SetTrigger( "achievement" );

		GameObject new_badge = transform.FindChild( "AchievementButton/NewBadge" ).gameObject;
		new_badge.SetActive( new_achievement_callout );
	}

	private void SetUserOnLeaderboardNode( long user_id )
	{
		// The Backing image is the fallback shown when no profile picture is available for the
		// user.
		Image mask_image = transform.FindChild("Leaderboard/bubble/Mask/Backing").gameObject.GetComponent<Image>();
		Image profile_image = transform.FindChild("Leaderboard/bubble/Mask/ProfilePic").gameObject.GetComponent<Image>();

		Sprite user_sprite = ProfileImageManager.Instance.GetFacebookProfileImage(user_id);

		// Unity object truthiness: a missing or destroyed sprite counts as false.
		if(user_sprite)
		{
			profile_image.sprite = user_sprite;
			profile_image.enabled = true;
			mask_image.enabled = false;
		}
		else
		{
			profile_image.enabled = false;
			mask_image.enabled = true;
		}
	}

	private void ShowLeaderboardChange()
	{
		LeaderboardManager leaderboard = LeaderboardManager.Instance;
		GameObject obj = transform.FindChild( "Leaderboard/bubble/Text" ).gameObject;
		UILocalise localiser = obj.GetComponent<UILocalise>();

		// Are we diplaying a first place notification?
		if( leaderboard.CurrentPlayerPosition == 0 && leaderboard.PreviousPlayerPosition > 0 )
		{
			localiser.SetKey( "ID_LEADERBOARD_NOTICE_FIRST_PLACE" );
			localiser.OnLocalize();
			SetUserOnLeaderboardNode(ProfileManager.Instance.GetUserID());
		}
		else
		{
			// Did we get further up?
			if( leaderboard.NormalPlayersOvertakenByUser.Count > 0 )
			{
				// Show overtake message
				if( leaderboard.NormalPlayersOvertakenByUser.Count == 1 || leaderboard.CurrentPlayerPosition >= leaderboard.PreviousPlayerPosition )
				{
					localiser.SetKeyWithArgs( "ID_LEADERBOARD_NOTICE_OVERTAKEN", leaderboard.NormalPlayersOvertakenByUser[ 0 ].Alias );
					localiser.OnLocalize();
					SetUserOnLeaderboardNode(leaderboard.NormalPlayersOvertakenByUser[ 0 ].UserID);
				}
				else
				{
					// Show placement change message
					int diff = leaderboard.PreviousPlayerPosition - leaderboard.CurrentPlayerPosition;
					if( diff == 1 )
					{
						localiser.SetKeyWithArgs( "ID_LEADERBOARD_NOTICE_UP_PLACE", (leaderboard.CurrentPlayerPosition + 1) );
					}
					else
					{
						localiser.SetKeyWithArgs( "ID_LEADERBOARD_NOTICE_UP_PLACES", diff, (leaderboard.CurrentPlayerPosition + 1) );
					}
					localiser.OnLocalize();
					SetUserOnLeaderboardNode(ProfileManager.Instance.GetUserID());
				}
			}
			else if( leaderboard.NormalPlayersWhoOvertookUser.Count > 0 )
			{
				// Show beaten message
				if( leaderboard.NormalPlayersWhoOvertookUser.Count == 1 || leaderboard.CurrentPlayerPosition <= leaderboard.PreviousPlayerPosition )
				{
					localiser.SetKeyWithArgs( "ID_LEADERBOARD_NOTICE_BEEN_OVERTAKEN", leaderboard.NormalPlayersWhoOvertookUser[ 0 ].Alias );
					localiser.OnLocalize();
					SetUserOnLeaderboardNode(leaderboard.NormalPlayersWhoOvertookUser[ 0 ].UserID);
				}
				else
				{
					// Show placement change message
					int diff = leaderboard.CurrentPlayerPosition - leaderboard.PreviousPlayerPosition;
					if( diff == 1 )
					{
						localiser.SetKeyWithArgs( "ID_LEADERBOARD_NOTICE_DOWN_PLACE", (leaderboard.CurrentPlayerPosition + 1) );
					}
					else
					{
						localiser.SetKeyWithArgs( "ID_LEADERBOARD_NOTICE_DOWN_PLACES", diff, (leaderboard.CurrentPlayerPosition + 1) );
					}
					localiser.OnLocalize();
					SetUserOnLeaderboardNode(ProfileManager.Instance.GetUserID());
				}
			}
		}

		// This trigger fires even when no branch above set new text.
		GetComponent<Animator>().SetTrigger( "leaderboard" );
	}

	private void ShowLeaderboardDiff()
	{
		GameObject obj = transform.FindChild( "Leaderboard/bubble/Text" ).gameObject;
		UILocalise localiser = obj.GetComponent<UILocalise>();
		
		MelriLor.FenbeLio.Services.LeaderboardScore player = LeaderboardManager.Instance.NormalPlayerInFrontOfUser;

		// The gap is the rival's score minus the player's stored high score. For example, 120 -
		// 100 gives 20 and the plural message; a gap of exactly 1 uses the singular key, which
		// takes only the alias.
		int dif = (int)player.Score - OverallStatsTracker.Instance.StatHighScore;
		if( dif == 1 )
		{
			localiser.SetKeyWithArgs( "ID_LEADERBOARD_NOTICE_POINTS_DIFF_SINGULAR", player.Alias );
			localiser.OnLocalize();
		}
		else
		{
			localiser.SetKeyWithArgs( "ID_LEADERBOARD_NOTICE_POINTS_DIFF", dif, player.Alias );
			localiser.OnLocalize();
		}
		
		SetUserOnLeaderboardNode(player.UserID);

		GetComponent<Animator>().SetTrigger( "leaderboard" );
	}

	private void ShowTip()
	{
		GameObject obj = transform.FindChild( "Tip/Bubble/TipText" ).gameObject;
		UILocalise localiser = obj.GetComponent<UILocalise>();
		// The tip index is shifted up by one and zero-padded to three digits. For example, an
		// index of 4 becomes key "ID_TIP_005".
		int tipIndex = UIController.Instance.GetNextTipIndex() + 1;
		localiser.SetKey( string.Format("ID_TIP_{0}", tipIndex.ToString( "000" ) ) );

		GetComponent<Animator>().SetTrigger( "tip" );
	}
}
