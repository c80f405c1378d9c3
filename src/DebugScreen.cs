/*
 * Drives a hidden debug menu. Each button either flips a flag or runs a debug action. The flags
 * live in GameController, UIController and two scene objects found by name, so the screen keeps no
 * state of its own. RefreshButtonStates is the only place that copies those flags into each
 * toggle's Animator "on" bool. Every handler that changes a flag calls it afterwards, and
 * OnScreenEntry calls it so the lights match when the screen opens.
 */
using UnityEngine;
using Prime31;

public class DebugScreen : UISceneBase
{
	public void OnScreenEntry()
	{
		RefreshButtonStates();
	}
	
	public void OnButtonClick_ToggleSlowGameTimer()
	{
		// The flag is flipped on the GameController singleton, and the refresh below reads it back
		// from there to light the toggle.
		Singleton<GameController>.Instance.m_DebugSlowTimer = !Singleton<GameController>.Instance.m_DebugSlowTimer;
		RefreshButtonStates();
	}
  
	public void OnButtonClick_ToggleEasyBonuses()
	{
		Singleton<GameController>.Instance.m_DebugEasyBonuses = !Singleton<GameController>.Instance.m_DebugEasyBonuses;
		RefreshButtonStates();
	}

	public void OnButtonClick_ToggleLOCDebug()
	{
		// UIController owns this mode, so the refresh asks it through IsLOCDebugModeEnabled rather
		// than tracking the value here.
		Singleton<UIController>.Instance.ToggleLOCDebugMode();
		RefreshButtonStates();
	}

	public void OnButtonClick_ToggleAchievementsDebug()
	{
		Singleton<UIController>.Instance.ToggleAchievementDebugMode();
		RefreshButtonStates();
	}
  
	public void OnButtonClick_ResetProfile()
	{
		profile_manager.ResetProfile();
		// Re-running the entry logic redraws every toggle from the state left after the reset.
		OnScreenEntry();
		Singleton<UIController>.Instance.RefreshBannerAdSizing();
	}
  
	public void OnButtonClick_ResetAchievements()
	{
	}
  
	public void OnButtonClick_CollectAllWords()
	{
		Singleton<DictionaryManager>.Instance.DebugCollectAllWords();
		// Both collect handlers run the achievement check straight after adding words.
		Singleton<AchievementsManager>.Instance.DebugForceCheck();
	}
  
	public void OnButtonClick_CollectRandomWords(int amount)
	{
		// The amount comes from the button's click event and is passed on unchanged.
		Singleton<DictionaryManager>.Instance.DebugCollectRandomWords(amount);
		Singleton<AchievementsManager>.Instance.DebugForceCheck();
	}
    
	public void OnButtonClick_AddWatchGame()
	{
		// Records created here are handled only when the process button calls
		// ProcessWatchGameRecords.
		Singleton<WatchStatsTracker>.Instance.DebugCreateDebugWatchGameRecord();
	}
  
	public void OnButtonClick_ProcessWatchGames()
	{
		Singleton<WatchStatsTracker>.Instance.ProcessWatchGameRecords();
	}

	public void OnButtonClick_ToggleAllWordsBrandCampaign()
	{
		// The manager is looked up by name on every click. If the object or its component is
		// missing, nothing flips and the refresh shows the toggle off.
		GameObject brandCampaignManagerObj = GameObject.Find("BrandCampaignManager");
		if (brandCampaignManagerObj != null)
		{
			BrandCampaignManager brandCampaignManager = brandCampaignManagerObj.GetComponent<BrandCampaignManager>();
			if (brandCampaignManager != null)
			{
				brandCampaignManager.debug_all_words_are_sponsored = !brandCampaignManager.debug_all_words_are_sponsored;
			}
		}

		RefreshButtonStates();
	}

	public void OnButtonClick_ToggleAllWordsZenmeza()
	{
		GameObject zenmezaManagerObj = GameObject.Find("ZenmezaManager");
		if (zenmezaManagerObj != null)
		{
			ZenmezaManager zenmezaManager = zenmezaManagerObj.GetComponent<ZenmezaManager>();
			if (zenmezaManager != null)
			{
				zenmezaManager.debug_all_words_earn_points = !zenmezaManager.debug_all_words_earn_points;
			}
		}

		RefreshButtonStates();
	}

	private void RefreshButtonStates()
	{
		// Each child path must match the scene hierarchy exactly, because the result of FindChild
		// is used without a null check.
		Animator slowTimerAnimator = transform.FindChild("ScrollRect/Content/SlowGameTimerItem/ToggleButton").gameObject.GetComponent<Animator>();
		slowTimerAnimator.SetBool("on", Singleton<GameController>.Instance.m_DebugSlowTimer);

		Animator easyBonusesAnimator = transform.FindChild("ScrollRect/Content/EasyBonusesItem/ToggleButton").gameObject.GetComponent<Animator>();
		easyBonusesAnimator.SetBool("on", Singleton<GameController>.Instance.m_DebugEasyBonuses);
    
		Animator locDebugAnimator = transform.FindChild("ScrollRect/Content/LOCDebugItem/ToggleButton").gameObject.GetComponent<Animator>();
		locDebugAnimator.SetBool("on", Singleton<UIController>.Instance.IsLOCDebugModeEnabled());

		Animator achievementsDebugAnimator = transform.FindChild("ScrollRect/Content/AchievementsDebugItem/ToggleButton").gameObject.GetComponent<Animator>();
		achievementsDebugAnimator.SetBool("on", Singleton<UIController>.Instance.IsAchievementDebugModeEnabled());

		// This starts false, so the brand toggle shows off when no BrandCampaignManager is in the
		// scene.
		bool debugAllWordsBrandCampaign = false;
		GameObject brandCampaignManagerObj = GameObject.Find("BrandCampaignManager");
		if (brandCampaignManagerObj != null)
		{
			BrandCampaignManager brandCampaignManager = brandCampaignManagerObj.GetComponent<BrandCampaignManager>();
			if (brandCampaignManager != null)
			{
				debugAllWordsBrandCampaign = brandCampaignManager.debug_all_words_are_sponsored;
			}
		}

		Animator brandCampaignDebugAnimator = transform.FindChild("ScrollRect/Content/BrandDebugItem/ToggleButton").gameObject.GetComponent<Animator>();
		brandCampaignDebugAnimator.SetBool("on", debugAllWordsBrandCampaign);

		// The same rule holds for the reward-point toggle: with no manager found, its light stays
		// off.
		bool debugAllWordsZenmeza = false;
		GameObject zenmezaManagerObj = GameObject.Find("ZenmezaManager");
		if (zenmezaManagerObj != null)
		{
			ZenmezaManager zenmezaManager = zenmezaManagerObj.GetComponent<ZenmezaManager>();
			if (zenmezaManager != null)
			{
				debugAllWordsZenmeza = zenmezaManager.debug_all_words_earn_points;
			}
		}

		Animator zenmezaDebugAnimator = transform.FindChild("ScrollRect/Content/ZenmezaDebugItem/ToggleButton").gameObject.GetComponent<Animator>();
		zenmezaDebugAnimator.SetBool("on", debugAllWordsZenmeza);
	}
}
