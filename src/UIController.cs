/*
 * Drives the menu flow through one Animator: triggers move between windows, and animation events
 * call back into the public methods here to set up each screen as it enters or leaves. Start
 * caches the child nodes and subscribes to store, advert and upsell events, each of which ends in
 * a trigger or a layout refresh. The boot sequence waits for remote configuration within a time
 * budget, initialises the managers that depend on it, and then picks the first window. Game and
 * game-over screens are rebuilt from prefabs under Menu on each entry, while other screens are
 * found by child path on every call.
 */
using UnityEngine;
using System.Collections;

using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;


public class UIController : Singleton<UIController>
{
	/// <summary>
	/// State machine for the menu flow; every trigger set in this class is set on it.
	/// </summary>
	Animator m_animator;
	BackgroundScript m_background;
	GameController m_game_controller;
	GameObject m_menuNode;
	GameObject m_bannerNode;
	GameObject m_inputShieldNode;
	/// <summary>
	/// Menu layout as authored in the scene, captured in Start before RefreshBannerAdSizing first
	/// changes it. The x parts are always restored from these; anchoredPosition.y is kept only when
	/// the banner shows on top, and sizeDelta.y is always overwritten.
	/// </summary>
	Vector3 m_menuAnchoredPositionOriginal;
	Vector3 m_menuSizeDeltaOriginal;

	/// <summary>
	/// Static, so it is shared by all instances and read on every refresh; when true the menu keeps
	/// its anchored position and only its height shrinks.
	/// </summary>
	public static bool m_bannerAdvertOnTop = true;
	
	// Debug
	private bool m_DebugEnableLOCDebug = false;
	private bool m_DebugEnableAchievementDebug = false;
	
	// Boot sequence
	[SerializeField] private float m_maxWaitForFenbeLioRemoteConfig = 3.0f;

    /// <summary>
    /// Tip indices run from 0 to NumTips-1, and FacebookTipIndex is skipped for players already
    /// authenticated with Facebook.
    /// </summary>
    const int NumTips = 10;
    const int FacebookTipIndex = 7;
    /// <summary>
    /// -1 means no tip has been handed out yet, so the next call picks a random starting tip.
    /// </summary>
    int current_tip_index = -1;

    //
    // Start function
    //

    void Start()
    {
		m_animator = GetComponent<Animator>();
		m_background = transform.FindChild("Background").gameObject.GetComponent<BackgroundScript>();
		m_menuNode = transform.FindChild("Menu").gameObject;
		m_inputShieldNode = transform.FindChild("InputShield").gameObject;
		m_menuAnchoredPositionOriginal = m_menuNode.GetComponent<RectTransform>().anchoredPosition;
		m_menuSizeDeltaOriginal = m_menuNode.GetComponent<RectTransform>().sizeDelta;
		m_game_controller = Singleton<GameController>.Instance;
		
		m_bannerNode = transform.FindChild("Banner").gameObject;
		
		// A purchase that removes ads re-runs the layout so the banner space closes, while
		// interstitial and poptart completion both navigate back.
		Singleton<Store>.Instance.DisableAdsPurchasedEvent += OnDisableAdsPurchased;
		AdManager.Instance.EventInterstitialAdvertFinished += OnInterstitialAdvertFinished;
		Singleton<UpsellManager>.Instance.EventKiipPoptartFinished += OnKiipPoptartFinished;

		RefreshBannerAdSizing();
    }

	void OnDisableAdsPurchased()
	{
		RefreshBannerAdSizing();
	}

	/// <summary>
	/// Starts from the original layout on every call, so repeated calls do not accumulate offsets.
	/// With banners shown and m_bannerAdvertOnTop false, anchoredPosition.y becomes 80 and the
	/// height shrinks by 80 units relative to the anchors. With the banner on top, only the height
	/// shrinks by 80. With no banner, both y values are reset to 0 so the menu fills its anchors,
	/// and the banner node is then shown or hidden to match.
	/// </summary>
	public void RefreshBannerAdSizing()
	{
		Vector2 anchoredPosition = m_menuAnchoredPositionOriginal;
		Vector2 sizeDelta = m_menuSizeDeltaOriginal;

		if (Singleton<ProfileManager>.Instance.ShouldShowBannerAdverts())
		{
			// Banner advert is shown so shrink the menu
			if(!m_bannerAdvertOnTop)
			{
				anchoredPosition.y = 80.0f;
				sizeDelta.y = -80.0f;
			}
			else
			{
				sizeDelta.y = -80.0f;
			}
		}
		else
		{
			// Banner advert is hidden so expand to fill available space
			anchoredPosition.y = 0.0f;
			sizeDelta.y = 0.0f;
		}

		m_menuNode.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
		m_menuNode.GetComponent<RectTransform>().sizeDelta = sizeDelta;
		m_bannerNode.SetActive(Singleton<ProfileManager>.Instance.ShouldShowBannerAdverts());
	}

	// Animation Events

	public void DisableUIAnimator()
	{
	}

	/// <summary>
	/// Used by UISceneBase and UpsellManager. The animator is re-enabled first so the state machine
	/// is running and can act on the trigger.
	/// </summary>
	public void SetMainFlowTrigger(string trigger)
	{
		Log.Debug("UIController.SetMainFlowTrigger: " + trigger);
		if (!m_animator.enabled)
		{
			m_animator.enabled = true;
		}
		
		m_animator.SetTrigger(trigger);
	}
	
	/// <summary>
	/// Background colour changes are forwarded unchanged to BackgroundScript so that animation
	/// events on this object can reach them.
	/// </summary>
	public void TransitionBackgroundToRed()
	{
		m_background.TransitionToRed();
	}
	
	public void TransitionBackgroundToBeige()
	{
		m_background.TransitionToBeige();
	}
	
	public void TransitionBackgroundToYellow()
	{
		m_background.TransitionToYellow();
	}
	
	public void TransitionBackgroundToBlue()
	{
		m_background.TransitionToBlue();
	}
	
	public void TransitionBackgroundToGreen()
	{
		m_background.TransitionToGreen();
	}
	
	public void TransitionBackgroundToPurple()
	{
		m_background.TransitionToPurple();
	}
	
	/// <summary>
	/// Window enter and exit handlers resolve the screen component by its path under Menu on each
	/// call and pass the notification on. Renaming or moving a screen node makes FindChild return
	/// null, and the .gameObject access then throws.
	/// </summary>
	public void OnWindowEnter_MainMenu()
	{
		Log.Debug("UIController.OnWindowEnter_MainMenu");
		MainMenuScreen screen = transform.FindChild("Menu/MainMenu").gameObject.GetComponent<MainMenuScreen>();
		screen.OnScreenEntry();
	}

	public void OnWindowEnter_Settings()
	{
		Log.Debug("UIController.OnWindowEnter_Settings");
		SettingsScreen screen = transform.FindChild("Menu/Settings").gameObject.GetComponent<SettingsScreen>();
		screen.OnScreenEntry();
	}

	public void OnWindowEnter_DisableAdvertsUpsell()
	{
		Log.Debug("UIController.OnWindowEnter_DisableAdvertsUpsell");
		DisableAdvertsUpsell disableAdvertsUpsell = transform.FindChild("Menu/DisableAdvertsUpsell").gameObject.GetComponent<DisableAdvertsUpsell>();
		disableAdvertsUpsell.OnScreenEntry();
	}

	public void OnWindowEnter_DisableAdvertsPopup()
	{
		Log.Debug("UIController.OnWindowEnter_DisableAdvertsPopup");
		DisableAdvertsPopup popup = transform.FindChild("Menu/DisableAdvertsPopup").gameObject.GetComponent<DisableAdvertsPopup>();
		popup.OnScreenEntry();
	}

	public void OnWindowEnter_RateGameUpsell()
	{
		Log.Debug("UIController.OnWindowEnter_RateGameUpsell");
		RateGameUpsellScreen rateGameUpsell = transform.FindChild("Menu/RateGameUpsell").gameObject.GetComponent<RateGameUpsellScreen>();
		rateGameUpsell.OnScreenEntry();
	}

	public void OnWindowEnter_FacebookConnectUpsell()
	{
		Log.Debug("UIController.OnWindowEnter_FacebookConnectUpsell");
		FacebookConnectUpsellScreen facebookConnectUpsell = transform.FindChild("Menu/FacebookConnectUpsell").gameObject.GetComponent<FacebookConnectUpsellScreen>();
		facebookConnectUpsell.OnScreenEntry();
	}

	public void OnWindowEnter_PushNotificationUpsell()
	{
		Log.Debug("UIController.OnWindowEnter_PushNotificationUpsell");
		PushNotificationUpsellScreen pushNotificationUpsell = transform.FindChild("Menu/PushNotificationUpsell").gameObject.GetComponent<PushNotificationUpsellScreen>();
		pushNotificationUpsell.OnScreenEntry();
	}

	public void OnWindowEnter_AchievementsScreen()
	{
		Log.Debug("UIController.OnWindowEnter_AchievementsScreen");
		AchievementsScreen screen = transform.FindChild("Menu/Achievements").gameObject.GetComponent<AchievementsScreen>();
		screen.OnScreenEntry();
	}

	public void OnWindowEnter_DictionaryScreen()
	{
		Log.Debug("UIController.OnWindowEnter_DictionaryScreen");
		DictionaryScreen screen = transform.FindChild("Menu/Dictionary").gameObject.GetComponent<DictionaryScreen>();
		screen.OnScreenEntry();
	}
	public void OnWindowExit_DictionaryScreen()
	{
		Log.Debug("UIController.OnWindowExit_DictionaryScreen");
		DictionaryScreen screen = transform.FindChild("Menu/Dictionary").gameObject.GetComponent<DictionaryScreen>();
		screen.OnScreenExit();
	}
	public void OnWindowEnter_DefinitionPopup()
	{
		Log.Debug("UIController.OnWindowEnter_DefinitionPopup");
		DefinitionPopup screen = transform.FindChild("Menu/DefinitionPopup").gameObject.GetComponent<DefinitionPopup>();
		screen.OnScreenEntry();
	}
	public void OnWindowExit_DefinitionPopup()
	{
		Log.Debug("UIController.OnWindowExit_DefinitionPopup");
		DefinitionPopup screen = transform.FindChild("Menu/DefinitionPopup").gameObject.GetComponent<DefinitionPopup>();
		screen.OnScreenExit();
	}

	//
	// Interstitial advert
	//

	public void OnInterstitialAdvertFinished()
	{
		// Reached through the AdManager subscription made in Start once the interstitial finishes.
		Log.Debug("UIController.OnInterstitialAdvertFinished");
		
		// Close the advert
		m_animator.SetTrigger("common_back");
	}

	public void OnWindowTransitionInEnd_InterstitialAdvert()
	{
		// Runs when the advert window has finished transitioning in. If ShowInterstitial reports
		// failure, the same back trigger fires straight away so the flow does not stay on an empty
		// advert window.
		Log.Debug("UIController.OnWindowTransitionInEnd_InterstitialAdvert");
		
		// Notify the ad framework about the screen being presented
		if(!AdManager.Instance.ShowInterstitial())
		{
			// Failed to show the interstitial correctly
			m_animator.SetTrigger("common_back");
		}
	}

	//
	// Kiip poptart
	//

	public void OnWindowTransitionInEnd_KiipPoptart()
	{
		// The poptart is requested only after the window transition ends; UpsellManager shows it
		// only if a saved moment left one pending, and otherwise nothing appears.
		Log.Debug("UIController.OnWindowTransitionInEnd_KiipPoptart");
		
		// Show the poptart
		Singleton<UpsellManager>.Instance.ShowKiipPoptart();
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so this navigates back only while the
	/// interstitial or poptart window is open. A dismissal arriving anywhere else in the flow
	/// leaves the current window alone.
	/// </summary>
	public void OnKiipPoptartFinished()
	{
		Log.Debug("UIController.OnKiipPoptartFinished");
		GameObject interstitialAdvert = GameObject.Find("InterstitialAdvert");
		GameObject kiipPoptart = GameObject.Find ("KiipPoptart");

		if((interstitialAdvert != null && interstitialAdvert.activeSelf)
		   || (kiipPoptart != null && kiipPoptart.activeSelf))
		{
			// Close the poptart
			m_animator.SetTrigger("common_back");
		}
	}

	//
	// Statistics
	//

	public void OnWindowEnter_Statistics()
	{
		Log.Debug("UIController.OnWindowEnter_Statistics");
		StatisticsScreen screen = transform.FindChild("Menu/Statistics").gameObject.GetComponent<StatisticsScreen>();
		screen.OnScreenEntry();
	}
	
	public void OnWindowExit_Statistics()
	{
		Log.Debug("UIController.OnWindowExit_Statistics");
		StatisticsScreen screen = transform.FindChild("Menu/Statistics").gameObject.GetComponent<StatisticsScreen>();
		screen.OnScreenExit();
	}

	public void OnWindowExit_Achievements()
	{
		Log.Debug("UIController.OnWindowExit_Achievements");
		AchievementsScreen screen = transform.FindChild("Menu/Achievements").gameObject.GetComponent<AchievementsScreen>();
		screen.OnScreenExit();
	}

	//
	// Social share
	//

	public void OnWindowEnter_SocialShare()
	{
		Log.Debug("UIController.OnWindowEnter_SocialShare");
		SocialShareScreen screen = transform.FindChild("Menu/SocialShare").gameObject.GetComponent<SocialShareScreen>();
		screen.OnScreenEntry();
	}

	//
	// Credits
	//

	public void OnWindowEnter_Credits()
	{
		Log.Debug("UIController.OnWindowEnter_Credits");
		CreditsScreen screen = transform.FindChild("Menu/Credits").gameObject.GetComponent<CreditsScreen>();
		screen.OnScreenEntry();
	}

	public void OnWindowEnter_Debug()
	{
		Log.Debug("UIController.OnWindowEnter_Debug");
		DebugScreen screen = transform.FindChild("Menu/Debug").gameObject.GetComponent<DebugScreen>();
		screen.OnScreenEntry();
	}
	
	//
	// Game start
	//

	public void OnButtonPress_GameStart()
	{
		// Only prepares a Normal mode game; the game screen itself is built separately by
		// OnAnimEvent_CreateGameScreen.
		Log.Debug("UIController.OnButtonPress_GameStart");
		
		m_game_controller.SetupGame(GameDefines.EGameMode.Normal);
	}

	/// <summary>
	/// Rebuilds the game screen from the Prefabs/Game resource on each call, replacing any earlier
	/// one, and hands the new object to GameController.
	/// </summary>
	public void OnAnimEvent_CreateGameScreen()
	{
		// Destroy the existing game scene if it exists
		if (transform.FindChild("Menu/Game") != null)
		{
			GameObject oldGameScene = transform.FindChild("Menu/Game").gameObject;
			GameObject.Destroy(oldGameScene);
		}
		
		// Create a new game scene and parent it under Menu
		GameObject gameScreen = Instantiate(Resources.Load("Prefabs/Game")) as GameObject;
		// Instantiate names the copy with a (Clone) suffix; renaming it to Game lets the Menu/Game
		// lookups here and in OnAnimEvent_DeactivateGameScreen find it.
		gameScreen.name = "Game";

		RectTransform gameTransform = gameScreen.GetComponent<RectTransform>();
		gameTransform.SetParent(transform.FindChild("Menu"));
		gameTransform.SetSiblingIndex(1);		// Make sure this appears after the background
		
		// Match scale and anchors from MainMenu widget
		GameObject mainMenuNode = transform.FindChild("Menu/MainMenu").gameObject;
		RectTransform mainMenuTransform = mainMenuNode.GetComponent<RectTransform>();
		
		gameTransform.offsetMin = mainMenuTransform.offsetMin;
		gameTransform.offsetMax = mainMenuTransform.offsetMax;
		// SetParent keeps the world transform by default, which can leave a non-unit local scale
		// under a scaled canvas; resetting to one keeps the prefab's authored size.
		gameTransform.localScale = Vector3.one;
		
		// Activate the scene immediately
		gameScreen.SetActive(true);
		// A 1 ms animator step applies the first frame of the screen's animation now, before
		// GameController starts working with the screen.
		gameScreen.GetComponent<Animator>().Update(0.001f);

		m_game_controller.OnGameScreenCreated( gameScreen );
	}
	
	/// <summary>
	/// Only hides the screen; it stays under Menu until the next OnAnimEvent_CreateGameScreen
	/// destroys it.
	/// </summary>
	public void OnAnimEvent_DeactivateGameScreen()
	{
		// Disable the game screen
		GameObject gameScreen = transform.FindChild("Menu/Game").gameObject;	
		gameScreen.SetActive(false);
	}
	
	public void OnAnimEvent_StartGameScreenIntro()
	{
		// Start the game
		m_game_controller.StartIntro();
	}

	//
	// Boot
	//

	public void OnAnimEvent_BootStart()
	{
		Log.Debug("UIController.OnAnimEvent_BootStart");
		// The coroutine runs on this component, so disabling or destroying the UI object stops the
		// boot part way through.
		StartCoroutine(DoBootSequence());
	}
	
	//
	// Game over
	//
	
	public void OnAnimEvent_CreateGameOverScreen()
	{
		// Destroy the existing scene if it exists
		if (transform.FindChild("Menu/GameOver") != null)
		{
			GameObject existing_scene = transform.FindChild("Menu/GameOver").gameObject;
			GameObject.Destroy(existing_scene);
		}
		
		// Create a new scene and parent it under Menu
		GameObject gameOverScreen = Instantiate(Resources.Load("Prefabs/GameOver")) as GameObject;
		gameOverScreen.name = "GameOver";
		
		RectTransform gameTransform = gameOverScreen.GetComponent<RectTransform>();
		gameTransform.SetParent(transform.FindChild("Menu"));
		// Index 2 places it after the game screen at index 1 when both exist, so it draws over it.
		gameTransform.SetSiblingIndex(2);		// Make sure this appears after the background
		
		// Match scale and anchors from MainMenu widget
		GameObject mainMenuNode = transform.FindChild("Menu/MainMenu").gameObject;
		RectTransform mainMenuTransform = mainMenuNode.GetComponent<RectTransform>();
		
		gameTransform.offsetMin = mainMenuTransform.offsetMin;
		gameTransform.offsetMax = mainMenuTransform.offsetMax;
		gameTransform.localScale = Vector3.one;
		
		// Activate the scene immediately
		gameOverScreen.SetActive(true);
		gameOverScreen.GetComponent<Animator>().Update(0.001f);
		// Unlike the game screen, the game-over screen is started directly here rather than
		// through GameController.
		gameOverScreen.GetComponent<GameOverScreen>().OnScreenEntry();
	}

	public void OnAnimEvent_GameOverIntroFinished()
	{
		// Tells the flow state machine that the game-over intro is done so it can move on.
		m_animator.SetTrigger("gameOver_setup_complete");
	}

	public void OnAnimEvent_SuspendGameOver()
	{
		// Suspend and resume go to whichever GameOver instance is current, so
		// OnAnimEvent_CreateGameOverScreen must have run first.
		GameObject gameOverScreen = transform.FindChild("Menu/GameOver").gameObject;	
		gameOverScreen.GetComponent<GameOverScreen>().OnAnimEvent_Suspend();
	}

	public void OnAnimEvent_ResumeGameOver()
	{
		GameObject gameOverScreen = transform.FindChild("Menu/GameOver").gameObject;	
		gameOverScreen.GetComponent<GameOverScreen>().OnAnimEvent_Resume();
	}
	
	public void OnAnimEvent_DeactivateGameOverScreen()
	{
		// Disable the game screen
		GameObject gameOverScreen = transform.FindChild("Menu/GameOver").gameObject;	
		gameOverScreen.SetActive(false);
	}
	
	// Handle stuff from the UI code
	public void SetStatisticsFilter_LastGame()
	{
		// Relays the filter buttons to the statistics screen found by path, so scene objects can
		// reach it through UISceneBase.
		StatisticsScreen screen = transform.FindChild("Menu/Statistics").gameObject.GetComponent<StatisticsScreen>();
		screen.OnButtonPress_FilterLastGame();
	}
	
	public void SetStatisticsFilter_Overall()
	{
		StatisticsScreen screen = transform.FindChild("Menu/Statistics").gameObject.GetComponent<StatisticsScreen>();
		screen.OnButtonPress_FilterOverall();
	}

	//
	// Application boot functions
	//

	public IEnumerator DoBootSequence()
	{
		// Real time since startup ignores time scale, so the m_maxWaitForFenbeLioRemoteConfig
		// budget counts wall-clock seconds from here, including the time spent in
		// RemoteConfigSettings.Initialise. A budget of zero or less skips both server waits and
		// the Reload.
		float startTime = Time.realtimeSinceStartup;

		// Set up remote config first
		yield return StartCoroutine(Singleton<RemoteConfigSettings>.Instance.Initialise());
		
		// ZenmezaManager is optional; when it is absent from the scene, its initialisation is
		// skipped.
		ZenmezaManager zenmezaManager = FindObjectOfType<ZenmezaManager>();
		if(zenmezaManager != null)
		{
			zenmezaManager.Initialise();
		}

		// Fetch remote config from the P^3 server if specified which includes overrides
		if(m_maxWaitForFenbeLioRemoteConfig > 0.0f)
		{
			// Yielding false resumes the loop on the next frame. Both waits share one deadline
			// measured from startTime: with a 3 s budget and the connection ready at 2.5 s, the
			// config wait below has 0.5 s left. On timeout, the sequence continues with the values
			// already loaded.
			while (!CoreObjectManager.ServerConnection.IsReady && Time.realtimeSinceStartup-startTime < m_maxWaitForFenbeLioRemoteConfig)
			{
				yield return false;
			}

			// Now the values have changed reinit some modules to consume them

			// Our settings
			Singleton<RemoteConfigSettings>.Instance.Reload();

			// P^3 settings
			RemoteConfigService rcs = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();

			// Reload has already run by this point, so its values come from whatever reached the
			// client during the connection wait.
			while (!rcs.ConfigLoadedFromServer && Time.realtimeSinceStartup-startTime < m_maxWaitForFenbeLioRemoteConfig)
			{
				yield return false;
			}
		}

		//
		// The following components can now safely init using the full remote config
		//
		
		// Dictionary manager
		Singleton<DictionaryManager>.Instance.Initialise();
		
		// Profile manager
		Singleton<ProfileManager>.Instance.Initialise();
		
		// Achievement manager
		Singleton<AchievementsManager>.Instance.Initialise();
		
		// Navigate to the appropriate boot window		
		if (Singleton<ProfileManager>.Instance.GetNUFComplete())
		{
			// Runs after the managers are initialised, so the new user flow state is read only
			// once ProfileManager is set up.
			m_animator.SetTrigger("boot_to_mainMenu");
		}
		else
		{
			// New user flow not complete so go straight into a game
			m_game_controller.SetupGame(GameDefines.EGameMode.Normal);
			// The game is set up before the flow moves to the game window, so players who have not
			// finished the new user flow bypass the main menu.
			m_animator.SetTrigger("boot_to_game");
		}
	}
	
	//
	// Debug functionality
	//
	
	public bool IsInputShieldActive()
	{
		// Screens check this to ignore the back key while the shield node is active.
		return m_inputShieldNode.activeSelf;
	}
	
	public bool IsLOCDebugModeEnabled()
	{
		return m_DebugEnableLOCDebug;
	}
	
	public void ToggleLOCDebugMode()
	{
		// Flips the flag and shows or hides the Menu/LOCDebug overlay to match; the language label
		// is filled in only when the overlay is turned on.
		m_DebugEnableLOCDebug = !m_DebugEnableLOCDebug;
		
		transform.FindChild("Menu/LOCDebug").gameObject.SetActive(m_DebugEnableLOCDebug);
		if (m_DebugEnableLOCDebug)
		{
			UpdateLOCDebugMode();
		}
	}
	
	public void UpdateLOCDebugMode()
	{
		// Writes the language currently chosen by the string table into the overlay label; the
		// previous and next language buttons call this after changing the override.
		transform.FindChild("Menu/LOCDebug/CurrentLanguage").gameObject.GetComponent<UnityEngine.UI.Text>().text
		 	= Data.Database.Instance.GetData<Data.StringTableData>().GetCurrentLanguage();
	}
	
	public void OnButtonPress_PreviousLanguage()
	{
		Data.StringTableData.SetOverrideLanguage_Previous();
		UpdateLOCDebugMode();
	}
	
	public void OnButtonPress_NextLanguage()
	{
		Data.StringTableData.SetOverrideLanguage_Next();
		UpdateLOCDebugMode();
	}
	
	public bool IsAchievementDebugModeEnabled()
	{
		return m_DebugEnableAchievementDebug;
	}
	
	public void ToggleAchievementDebugMode()
	{
		// Only flips the flag; nothing in this class acts on it directly.
		m_DebugEnableAchievementDebug = !m_DebugEnableAchievementDebug;
	}

    //
    // tips
    //
    public int GetNextTipIndex ()
    {
        // The first call picks a random start in 0..9, since Random.Range with int bounds excludes
        // the upper bound; later calls advance by one and wrap. Index 7 is skipped for
        // authenticated players: a random 7 becomes 8, and stepping from 6 goes to 8. Stepping
        // from 9 gives 10, which wraps to 0.
        if (current_tip_index == -1)
        {
            current_tip_index = UnityEngine.Random.Range(0, NumTips);
            if (current_tip_index == FacebookTipIndex && Singleton<ProfileManager>.Instance.IsFacebookAuthenticated())
            {
                current_tip_index = (current_tip_index + 1) % NumTips;
            }
        }
        else
        {
            current_tip_index++;
            if (current_tip_index == FacebookTipIndex && Singleton<ProfileManager>.Instance.IsFacebookAuthenticated())
            {
                current_tip_index++;
            }
            if (current_tip_index >= NumTips)
            {
                current_tip_index = 0;
            }
        }
        return current_tip_index;
    }
}
