/*
 * Drives the results screen for the last word. OnScreenEntry reads the last entry, the score and
 * the newly completed achievements from the game singletons. It fills the four example letters,
 * passes the same data to the share screen, records or discards a reward moment, and then picks
 * the animator's path. From then on the animator calls the OnAnimEvent_ methods in sequence: start
 * the score count-up, end it, then finish the intro. Those methods reuse the fields set on entry,
 * so OnScreenEntry must run first. Continue then picks exactly one next step in a fixed priority.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameOverScreen : UISceneBase
{
	//--------------------------------------------------------------------------
	public static event Action<GameObject> OnGameOverScreenEntryEvent;
	/// <summary>
	/// Raised only when Continue falls through to the main menu.
	/// </summary>
	public static event Action OnUpsellAvailableEvent;

	/// <summary>
	/// Length of the score ramp in seconds; Update divides by it to get the ramp's progress.
	/// </summary>
	private const float m_ScoreCountdownPeriod = 0.3f;

	private Text score_value_text;
	/// <summary>
	/// Positive only while the count-up runs; Update ignores the ramp at zero or below.
	/// </summary>
	private float score_countdown_timer;
	private int target_score;
	private List<AchievementState> newly_complete_achievements;
	private DictionaryManager.DictionaryEntry last_entry;
	private DictionaryManager.SingleWord example_word;

	//--------------------------------------------------------------------------
	// GameOverScreen event handlers.

	//--------------------------------------------------------------------------
	public void OnScreenEntry()
	{
		Input.multiTouchEnabled = false;

		GameController controller = Singleton<GameController>.Instance;

		last_entry = controller.GetLastEntry();

		UILocalise example_word_words_count = transform.FindChild("ExampleWord/LabelBottomMask/LabelBottom").gameObject.GetComponent<UILocalise>();

		// Fill the letters of the example word with any word out of a possible multiple spellings.
		//
		example_word = last_entry.GetLeastObscureWordNonEdgy();
		// Exactly four letters are read, one for each of the children Letter0 to Letter3.
		for (int i=0; i<4; i++)
		{
			Text text = transform.FindChild("ExampleWord/Letter"+i+"/Text").gameObject.GetComponent<Text>();
			text.text = example_word.letters[i].ToString();
		}
		// The label counts the other spellings: one word hides it, two uses fixed text, and three
		// or more pass Count-1 (for example, 4 words gives 3).
		if (last_entry.words.Count == 1)
		{
			example_word_words_count.gameObject.SetActive(false);
			example_word_words_count.SetKey(string.Empty);
		}
		else if (last_entry.words.Count == 2)
		{
			example_word_words_count.gameObject.SetActive(true);
			example_word_words_count.SetKey("ID_GAMEOVER_OR_ONE_OTHER_WORD");
		}
		else
		{
			example_word_words_count.gameObject.SetActive(true);
			example_word_words_count.SetKeyWithArgs("ID_GAMEOVER_OR_OTHER_WORDS", last_entry.words.Count-1);
		}
		// Called after the key is set so the label text updates right away.
		example_word_words_count.OnLocalize();
		
		AchievementsManager achievements_manager = Singleton<AchievementsManager>.Instance;
		newly_complete_achievements = achievements_manager.GetNewlyCompleteAchievements();
		
		// The share screen gets the same achievement list that the ticker receives later in
		// OnAnimEvent_IntroFinished.
		SocialShareScreen social_share_screen = Singleton<UIController>.Instance.transform.FindChild("Menu/SocialShare").gameObject.GetComponent<SocialShareScreen>();
		social_share_screen.SetAchievements(newly_complete_achievements);
		social_share_screen.SetEntry(last_entry, example_word);

		target_score = controller.GetScore();
		bool is_new_highscore = controller.IsNewHighScore();

		score_value_text = transform.FindChild("Score/ScoreMask/Value").gameObject.GetComponent<Text>();
		// Shows zero until the animator starts the count-up.
		score_value_text.text = "0";

		// The Kiip artwork assignment should be free of any interruption by an achievement moment.
		// Check a debug flag for artificiality.
		//
		if (Singleton<ProfileManager>.Instance.ShouldShowKiip()  &&  newly_complete_achievements.Count > 0)
		{
			// The last achievement in the list names the moment.
			AchievementState last_achievement = newly_complete_achievements[newly_complete_achievements.Count-1];
			string localised_achievement_name = Singleton<AchievementsManager>.Instance.LocalisedAchievementString(last_achievement.achievement_data, true);
			
			Singleton<UpsellManager>.Instance.SaveKiipMoment(localised_achievement_name, 0d);
		}
		else if (Singleton<ProfileManager>.Instance.ShouldShowKiip()  &&  Debug.isDebugBuild  &&  Singleton<UpsellManager>.Instance.DebugAlwaysShowKiipPoptart)
		{
			Singleton<UpsellManager>.Instance.SaveKiipMoment("Example Moment", 0d);
		}
		else
		{
			// Neither case applies, so any pending poptart is dropped.
			Singleton<UpsellManager>.Instance.DiscardAnyPoptart();
		}

		// The trigger picks the animation path, and that path later fires the count-up and intro
		// events.
		if (is_new_highscore)
			GetComponent<Animator>().SetTrigger("to_high_score");
		else
			GetComponent<Animator>().SetTrigger("to_score");

		// If a spelling has been made of campaign words, start the new music track for the game over screen.
		//
		GameObject manager_game_object = GameObject.Find("BrandCampaignManager");
		// Music changes only if the manager object exists and at least one campaign word was
		// spelled.
		BrandCampaignManager brand_campaign_manager = (manager_game_object != null) ? manager_game_object.GetComponent<BrandCampaignManager>() : null;
		if (brand_campaign_manager != null)
		{
			if (brand_campaign_manager.NumCampaignWordsSpelled > 0)
			{
				Singleton<AudioController>.Instance.PlayResultsMusic();
			}
		}
	
		if (OnGameOverScreenEntryEvent != null)
			OnGameOverScreenEntryEvent(gameObject);
	}
	
	//--------------------------------------------------------------------------
	public void OnAnimEvent_Suspend()
	{
		Animator animator = GetComponent<Animator>();
		animator.SetTrigger("to_suspended");
	}
	
	//--------------------------------------------------------------------------
	public void OnAnimEvent_Resume()
	{
		Animator animator = GetComponent<Animator>();
		animator.SetTrigger("to_unsuspended");
	}

	//--------------------------------------------------------------------------
	public override void Update()
	{
		if (score_countdown_timer > 0.0f)
		{
			// Counts the timer down with frame time; Update does nothing more once it reaches zero
			// or below.
			score_countdown_timer = score_countdown_timer - Time.deltaTime;
			if (score_countdown_timer <= 0.0f)
			{
				// The last frame writes the exact target, because the ramp's fraction never
				// reaches 1 while the timer is positive.
				score_value_text.text = target_score.ToString();
			}
			else
			{
				// Progress goes from 0 to 1 as the timer falls. For example, with target 200 and
				// the timer at 0.15, the fraction is 0.5 and the display shows 100; the cast
				// truncates toward zero.
				float fraction = 1.0f - (score_countdown_timer / m_ScoreCountdownPeriod);
				int intermediate_score = (int)(target_score * fraction);
				score_value_text.text = intermediate_score.ToString();
			}
		}

		base.Update();
	}

	//--------------------------------------------------------------------------
	public void OnAnimEvent_StartScoreCountUp()
	{
		// Arming the timer is what starts the ramp in Update.
		score_countdown_timer = m_ScoreCountdownPeriod;

		audio_controller.StartCountdownLoop();
	}

	//--------------------------------------------------------------------------
	public void OnAnimEvent_EndScoreCountUp()
	{
		// Writes the final score whether or not the timer has run out, and stops the ramp, so an
		// early end still shows the full value.
		score_value_text.text = target_score.ToString();
		score_countdown_timer = 0.0f;

		audio_controller.EndCountdownLoop();
		// Asks the controller again rather than keeping the flag read on entry.
		if (Singleton<GameController>.Instance.IsNewHighScore())
		{
			audio_controller.PlayGameOverHighScoreClip();
		}
		else
		{
			audio_controller.PlayGameOverScoreClip();
		}
	}

	//--------------------------------------------------------------------------
	public void OnAnimEvent_LetterBubble()
	{
		audio_controller.PlayLetterBubble();
	}

	//--------------------------------------------------------------------------
	public void OnAnimEvent_IntroFinished()
	{
		ui_controller.OnAnimEvent_GameOverIntroFinished();

		// Use a trigger on the last letter only.
		transform.FindChild("ExampleWord/Letter3/DefinitionButton").gameObject.GetComponent<Animator>().SetTrigger("activate");
		audio_controller.PlayLetterBubble();

		// Notify the Achievements Ticker.
		transform.FindChild("Ticker").gameObject.GetComponent<GameOverTicker>().SetAchievements(newly_complete_achievements);
		transform.FindChild("Ticker").gameObject.GetComponent<GameOverTicker>().StartTicker();
	}
	
	//--------------------------------------------------------------------------
	public void OnAnimEvent_OutroFinished()
	{
		// The screen's deactivation is left to ui_controller once the outro animation ends.
		ui_controller.OnAnimEvent_DeactivateGameOverScreen();
	}

	//--------------------------------------------------------------------------
	// Button event handlers.

	//--------------------------------------------------------------------------
	public void OnButtonPress_Definition()
	{
		// Sets the suspend trigger on this screen's animator before the popup opens.
		OnAnimEvent_Suspend();
		
		DefinitionPopup definition_popup = ui_controller.transform.FindChild("Menu/DefinitionPopup").gameObject.GetComponent<DefinitionPopup>();
		// The popup gets the same entry and the same example spelling shown in the letters.
		definition_popup.SetEntry(last_entry, example_word);
		ui_controller.SetMainFlowTrigger("to_definitionPopup");
	}

	//--------------------------------------------------------------------------
	public void OnButtonPress_Continue()
	{
		// Flags are marked before the save so the saved profile includes them.
		Singleton<AchievementsManager>.Instance.SetNewlyCompleteFlagsToNotified();
		Singleton<ProfileManager>.Instance.SaveProfile();

		// The outro starts on every branch; its end later calls OnAnimEvent_OutroFinished.
		GetComponent<Animator>().SetTrigger("to_outro");

		// Upsell order: the upsell if due, else the kiip poptart if available,
		// else the interstitial advert if due, else return to the main menu.
		//
		if (Singleton<UpsellManager>.Instance.ShouldShowUpsell())
		{
			Singleton<UpsellManager>.Instance.ShowUpsell();
		}
		else if (Singleton<ProfileManager>.Instance.ShouldShowKiip()  &&  Singleton<UpsellManager>.Instance.KiipPoptartAvailable())
		{
			// Two triggers in order: first leave the game over screen toward the upsell state,
			// then choose the poptart inside it.
			Singleton<UIController>.Instance.SetMainFlowTrigger("gameOver_to_upsell");
			Singleton<UIController>.Instance.SetMainFlowTrigger("to_kiipPoptart");
		}
		else if (Singleton<ProfileManager>.Instance.ShouldShowInterstitialAdvert())
		{
			Singleton<UIController>.Instance.SetMainFlowTrigger("gameOver_to_upsell");
			Singleton<UIController>.Instance.SetMainFlowTrigger("to_interstitialAdvert");
		}
		else
		{
			Singleton<UIController>.Instance.SetMainFlowTrigger("gameOver_to_mainMenu");

			// The event fires only on the main menu path, after the trigger is set.
			if (OnUpsellAvailableEvent != null)
				OnUpsellAvailableEvent();
		}
	}
}
