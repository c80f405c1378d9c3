// The scene's root objects with the project's real components, the fields a scene sets, and the stand-in servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using MelriLor.Advertising;
using MelriLor.FenbeLio;
using Stubs.Servers;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
	private readonly string m_dataFolder;
	private readonly List<GameObject> m_roots = new List<GameObject>();
	// The screens under UI/Menu that the main flow's window states show one at a time.
	private static readonly string[] s_screenNames = { "Settings", "DisableAdvertsUpsell", "DisableAdvertsPopup", "RateGameUpsell", "FacebookConnectUpsell",
		"PushNotificationUpsell", "Achievements", "Dictionary", "DefinitionPopup", "Statistics", "SocialShare", "Credits", "Debug", "QuitPopup", "MainMenu" };

	public Animator MainFlow { get; private set; }
	public BackendServer Backend { get; private set; }
	// Builds the rewards module's own sample pages in place of the game's (the host's "rewards-sample" argument).
	public static bool RewardsSample;
	public RewardsServer Rewards { get; private set; }

	public Scene(string dataFolder)
	{
		m_dataFolder = dataFolder;
	}

	public void Build()
	{
		Backend = new BackendServer();
		Backend.Start(Path.Combine(m_dataFolder, "backend.json"));
		Facebook.FB.FriendsOf = Backend.FacebookFriends;
		Backend.FacebookNameOf = Facebook.FB.NameOf;
		Rewards = new RewardsServer();
		Rewards.Start(Path.Combine(m_dataFolder, "rewards.json"));

		GameObject fenbeLio = Root("FenbeLio", typeof(FenbeLioManager), typeof(FenbeLioServerSelector), typeof(FacebookAuthHandler), typeof(LocalisedForcedUpgradeHandler));
		SetField(fenbeLio.GetComponent<FenbeLioServerSelector>(), "m_productionServer", new ConnectionConfig { ServerURL = Backend.BaseUrl });
		Root("RemoteConfigSettings", typeof(RemoteConfigSettings));
		Root("ProfileManager", typeof(ProfileManager));
		GameObject store = Root("Store", typeof(Store));
		store.GetComponent<Store>().ProductCatalogueURL = Backend.CatalogueUrl;
		GameObject analytics = Root("Analytics", typeof(MelriLor.Analytics.Analytics));
		analytics.GetComponent<MelriLor.Analytics.Analytics>().Providers.Add(ScriptableObject.CreateInstance<MelriLor.Analytics.AmazonAnalyticsProvider>());
		GameObject advertising = Root("Advertising", typeof(Advertising));
		advertising.GetComponent<Advertising>().Providers.Add(ScriptableObject.CreateInstance<AdNetworkProvider>());
		Root("AdManager", typeof(AdManager));
		Root("UpsellManager", typeof(UpsellManager));
		Root("LeaderboardManager", typeof(LeaderboardManager));
		Root("ProfileImageManager", typeof(ProfileImageManager));
		Root("DictionaryManager", typeof(DictionaryManager));
		Root("AchievementsManager", typeof(AchievementsManager));
		Root("Stats", typeof(OverallStatsTracker), typeof(GameStatsTracker), typeof(GameStatsRecorder), typeof(WatchStatsTracker), typeof(WatchInterop));
		Root("PerformanceTuning", typeof(PerformanceTuning));
		Root("CrossPromo", typeof(CrossPromo.CrossPromo));
		GameObject audio = Root("AudioController", typeof(AudioController));
		SetBlankClips(audio.GetComponent<AudioController>());
		Root("GameController", typeof(GameController), typeof(LetterColours));
		// The game and results prefabs carry their screen components.
		GameObject game = Resources.Load<GameObject>("Prefabs/Game");
		game.AddComponent<GameScreen>();
		// The cross letters sit in a cross around the screen's centre: 0 top, 1 left, 2 right, 3 bottom, 150 apart.
		Vector3[] crossPositions = { new Vector3(0, 150, 0), new Vector3(-150, 0, 0), new Vector3(150, 0, 0), new Vector3(0, -150, 0) };
		for (int i = 0; i < crossPositions.Length; i++)
		{
			game.transform.FindChild("CrossLetters/Letter" + i).localPosition = crossPositions[i];
		}
		Resources.Load<GameObject>("Prefabs/GameOver").AddComponent<GameOverScreen>();

		GameObject ui = Root("UI", typeof(Animator), typeof(UIController));
		MainFlow = ui.GetComponent<Animator>();
		Child(ui, "Background", typeof(Image), typeof(BackgroundScript));
		Child(ui, "Menu", typeof(RectTransform));
		Child(ui, "InputShield").SetActive(false);
		Child(ui, "Banner");
		BuildRewardsAndCampaigns(ui);
		BuildScreens(ui);
		BuildScreenContent(ui);
		GameObject credits = ui.transform.FindChild("Menu/Credits").gameObject;
		SetField(credits.GetComponent<CreditsScreen>(), "m_creditsAsset", Resources.Load("credits") as TextAsset);
		SetField(credits.GetComponent<CreditsScreen>(), "m_creditsEntryParent", credits.transform.FindChild("ScrollRect/Content"));
		foreach (string element in new[] { "m_titleElement", "m_entryElement", "m_spaceElement", "m_startElement", "m_endElement", "m_copyrightElement" })
		{
			SetField(credits.GetComponent<CreditsScreen>(), element, Resources.Load<GameObject>("Prefabs/Credits/" + element));
		}
		GameObject footer = credits.transform.FindChild("Footer").gameObject;
		footer.transform.FindChild("Text").gameObject.GetComponent<UILocalise>().Key = "ID_CREDITS_PLAYER_ID";
		SetField(credits.GetComponent<CreditsScreen>(), "m_fenbeLioFooter", footer);

		foreach (GameObject root in m_roots)
		{
			root.SetActive(true);
		}
		MainFlow.enabled = true;
		ui.SendMessage("OnAnimEvent_BootStart");
	}

	// The rewards module and brand campaigns: their managers, linked to each other and to their popups under the UI.
	private void BuildRewardsAndCampaigns(GameObject ui)
	{
		Zenmeza.serverApiUrl = Rewards.BaseUrl + "/";
		ZenmezaTestWebRequest.serverApiUrl = Rewards.BaseUrl + "/";
		ZenmezaManager zenmeza = Root("ZenmezaManager", typeof(Zenmeza), typeof(ZenmezaManager)).GetComponent<ZenmezaManager>();
		BrandCampaignManager campaign = Root("BrandCampaignManager", typeof(BrandCampaignManager)).GetComponent<BrandCampaignManager>();
		ResultsBannerManager banner = Root("ResultsBannerManager", typeof(ResultsBannerManager)).GetComponent<ResultsBannerManager>();
		zenmeza.androidAppID = Rewards.AppSecret;
		zenmeza.results_banner_manager = banner;
		zenmeza.brand_campaign_manager = campaign;
		zenmeza.upsell_popup = ui.transform.FindChild("Menu/ZenmezaPointsPopup").gameObject.GetComponent<MelriLorPointsPopup>();
		zenmeza.feedback_popup = ui.transform.FindChild("Menu/ZenmezaFeedbackPopup").gameObject;
		zenmeza.feedback_popup_text_object = ui.transform.FindChild("Menu/ZenmezaFeedbackPopup/Text").gameObject;
		zenmeza.input_shield = ui.transform.FindChild("ZenmezaInputShield").gameObject;
		BuildRewardsPages(ui, zenmeza, campaign);
		campaign.zenmeza_manager = zenmeza;
		campaign.campaign_upsell = ui.transform.FindChild("Menu/CampaignPopup").gameObject.GetComponent<MelriLorPointsPopup>();
		SetPopupParts(campaign.campaign_upsell);
		banner.zenmeza_manager = zenmeza;
		banner.brand_campaign_manager = campaign;
		// The results prefab's banner carries the handlers of its link and marketplace buttons.
		Resources.Load<GameObject>("Prefabs/GameOver").transform.FindChild("MelriLorPointsBanner").gameObject.GetComponent<ZenmezaAchievementBanner>();
	}

	// The rewards module's pages on the Zenmeza component: the marketplace with its reward card prefab, the account page and
	// the achievements page; with RewardsSample, the module's own sample pages on their canvas prefab instead, with its test
	// request. The module's popups and input shield start hidden.
	private void BuildRewardsPages(GameObject ui, ZenmezaManager manager, BrandCampaignManager campaign)
	{
		Transform screens = ui.transform.FindChild("Menu");
		Zenmeza_Sequences_InitSequence.geoIpUrl = Rewards.BaseUrl + "/geoip";
		SetPopupParts(manager.upsell_popup);
		manager.feedback_popup.SetActive(false);
		manager.input_shield.SetActive(false);
		manager.zenmeza_settings_button = screens.FindChild("Settings/ZenmezaButton").gameObject;
		manager.zenmeza_word_spelled_clip = new AudioClip();
		Zenmeza zenmeza = manager.GetComponent<Zenmeza>();
		zenmeza.zenmezaAchievementsPage = manager.gameObject.AddComponent<ZenmezaAchievementsData>();
		if (RewardsSample)
		{
			GameObject sample = Root("ZenmezaSample", typeof(ZenmezaGui_UIMenuPanel), typeof(ZenmezaTestWebRequest));
			ZenmezaGui_UIMenuPanel panel = sample.GetComponent<ZenmezaGui_UIMenuPanel>();
			panel.uiRewardsPage = Child(sample, "Rewards", typeof(ZenmezaGui_UIRewardsPage)).GetComponent<ZenmezaGui_UIRewardsPage>();
			panel.uiTermsPage = Child(sample, "Terms", typeof(ZenmezaGui_UITermsPage)).GetComponent<ZenmezaGui_UITermsPage>();
			panel.uiAccountPage = Child(sample, "Account", typeof(ZenmezaGui_UIAccountPage)).GetComponent<ZenmezaGui_UIAccountPage>();
			panel.uiRewardsPage.uiMenuPanel = panel.uiTermsPage.uiMenuPanel = panel.uiAccountPage.uiMenuPanel = panel;
			panel.menuPanelCanvasPrefab = Resources.Load<GameObject>("Prefabs/ZenmezaMenuPanelCanvas");
			Transform list = panel.menuPanelCanvasPrefab.transform.FindChild("ZenmezaMenuPanel/RewardsPanel/ScrollView/MultiRewardPanel");
			ZenmezaGui_UILazyLoad lazyLoad = list.FindChild("RewardPanel/RawImage").gameObject.GetComponent<ZenmezaGui_UILazyLoad>();
			lazyLoad.scrollView = list.parent.gameObject;
			lazyLoad.contentObj = list.gameObject;
			list.FindChild("RewardPanelRedeem/SendRewardButton").gameObject.GetComponent<ZenmezaGui_UIRewardsButton>().action = ZenmezaGui_UIRewardsButton.Action.SendReward;
			zenmeza.zenmezaRewardsPage = panel.uiRewardsPage;
			zenmeza.zenmezaTermsPage = panel.uiTermsPage;
			zenmeza.zenmezaAccountPage = panel.uiAccountPage;
			return;
		}

		// A reward card: its name, cost and picture, and its details, redeem (e-mail) and terms sections, which start closed.
		GameObject card = Resources.Load<GameObject>("Prefabs/ZenmezaReward");
		ZenmezaRewardItem item = card.AddComponent<ZenmezaRewardItem>();
		item.details_section = card.transform.FindChild("DescriptionSection").gameObject;
		item.redeem_section = card.transform.FindChild("RedeemSection").gameObject;
		item.tos_section = card.transform.FindChild("TermsOfService").gameObject;
		item.details_section.SetActive(false);
		item.redeem_section.SetActive(false);
		item.tos_section.SetActive(false);
		item.redeem_email_input_obj = card.transform.FindChild("RedeemSection/Email/InputField").gameObject;
		item.product_name = card.transform.FindChild("ProductImage/ProductText").gameObject.GetComponent<Text>();

		ZenmezaRewardsData rewards = manager.gameObject.AddComponent<ZenmezaRewardsData>();
		rewards.reward_screen = screens.FindChild("ZenmezaMarketplace").gameObject;
		rewards.reward_holder = rewards.reward_screen.transform.FindChild("ScrollRect/Content").gameObject;
		rewards.prefab_reward = card;
		rewards.points_text_obj = rewards.reward_screen.transform.FindChild("PointsText").gameObject;
		rewards.user_email_obj = rewards.reward_screen.transform.FindChild("UserEmail").gameObject;
		rewards.account_notification = rewards.reward_screen.transform.FindChild("AccountNotification").gameObject;
		rewards.input_shield = manager.input_shield;
		rewards.brand_campaign_manager = campaign;
		zenmeza.zenmezaRewardsPage = rewards;

		ZenmezaAccountData account = manager.gameObject.AddComponent<ZenmezaAccountData>();
		account.account_screen = screens.FindChild("ZenmezaAccount").gameObject;
		account.login_section = account.account_screen.transform.FindChild("LoginSection").gameObject;
		account.login_email_input_field_obj = account.account_screen.transform.FindChild("LoginSection/EmailInputField").gameObject;
		account.logged_in_section = account.account_screen.transform.FindChild("LoggedInSection").gameObject;
		account.logged_in_text_obj = account.account_screen.transform.FindChild("LoggedInSection/EmailText").gameObject;
		zenmeza.zenmezaAccountPage = account;
	}

	// A points popup's parts, which its prefab links; the popup starts hidden.
	public static void SetPopupParts(MelriLorPointsPopup popup)
	{
		Transform t = popup.transform;
		popup.title = t.FindChild("Title").gameObject.GetComponent<UILocalise>();
		popup.large_image = t.FindChild("LargeImage").gameObject.GetComponent<Image>();
		popup.pikpokpoints_image = t.FindChild("PointsImage").gameObject;
		popup.small_bubble = t.FindChild("SmallBubble").gameObject;
		popup.large_bubble = t.FindChild("LargeBubble").gameObject;
		popup.bubble_text = new List<UILocalise> { t.FindChild("SmallBubble/Text").gameObject.GetComponent<UILocalise>(), t.FindChild("LargeBubble/Text").gameObject.GetComponent<UILocalise>() };
		popup.word_subtext = new List<UILocalise> { t.FindChild("ClueHolder/SubText").gameObject.GetComponent<UILocalise>(), t.FindChild("ClueHolderLarge/SubText").gameObject.GetComponent<UILocalise>() };
		popup.pikpokpoints_logo = t.FindChild("PointsLogo").gameObject;
		popup.gameObject.SetActive(false);
	}

	// The screens under Menu with their components, started with the scene, then shown one at a time (see ShowWindow), each
	// with a "Common Back" button, the quit popup also a quit button; GameObject fields
	// of a screen that name a prefab get blank placeholder prefabs.
	private static void BuildScreens(GameObject ui)
	{
		Type[] screens = { typeof(SettingsScreen), typeof(DisableAdvertsUpsell), typeof(DisableAdvertsPopup), typeof(RateGameUpsellScreen),
			typeof(FacebookConnectUpsellScreen), typeof(PushNotificationUpsellScreen), typeof(AchievementsScreen), typeof(DictionaryScreen), typeof(DefinitionPopup),
			typeof(StatisticsScreen), typeof(SocialShareScreen), typeof(CreditsScreen), typeof(DebugScreen), typeof(QuitGamePopup) };
		for (int i = 0; i < screens.Length; i++)
		{
			UISceneBase screen = (UISceneBase)ui.transform.FindChild("Menu/" + s_screenNames[i]).gameObject.AddComponent(screens[i]);
			foreach (FieldInfo field in screens[i].GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (field.FieldType == typeof(GameObject) && field.Name.ToLowerInvariant().Contains("prefab") && field.GetValue(screen) == null)
				{
					field.SetValue(screen, Resources.Load<GameObject>("Prefabs/" + field.Name));
				}
			}
			AddButton(screen.gameObject, "BackButton", "Common Back").onClick.AddListener(() => { screen.PlayAudio_BackClick(); screen.SetMainFlowTrigger("common_back"); });
		}
		QuitGamePopup quit = ui.transform.FindChild("Menu/QuitPopup").gameObject.GetComponent<QuitGamePopup>();
		AddButton(quit.gameObject, "QuitButton", "Untagged").onClick.AddListener(quit.OnQuit);
	}

	// The main menu with its leaderboard rows (hidden until the main flow shows it), the
	// advert and poptart windows found by name, the share screen's screenshot zone (its achievement cards hidden until shown)
	// and the achievement items' completion lines, hidden until complete.
	private static void BuildScreenContent(GameObject ui)
	{
		Child(ui.transform.FindChild("Menu").gameObject, "InterstitialAdvert");
		Child(ui.transform.FindChild("Menu").gameObject, "KiipPoptart");
		GameObject mainMenu = ui.transform.FindChild("Menu/MainMenu").gameObject;
		MainMenuScreen menu = mainMenu.AddComponent<MainMenuScreen>();
		mainMenu.SetActive(false);
		menu.leaderboard_entry_prefab = Resources.Load<GameObject>("Prefabs/LeaderboardEntry");
		LinkLeaderboardRow(menu.leaderboard_entry_prefab.AddComponent<LeaderboardUIEntry>(), false);
		LinkLeaderboardRow(mainMenu.transform.FindChild("TopPanel/Online/Leaderboard/Header/LeaderboardEntry_Leader").gameObject.AddComponent<LeaderboardUIEntry>(), true);
		menu.leaderboard_upsell_prefab = Resources.Load<GameObject>("Prefabs/LeaderboardUpsell");
		menu.leaderboard_upsell_prefab.AddComponent<LeaderboardUpsell>();
		GameObject share = ui.transform.FindChild("Menu/SocialShare").gameObject;
		SetField(share.GetComponent<SocialShareScreen>(), "m_screenShotZone", share.transform.FindChild("ScreenshotZone"));
		share.transform.FindChild("ScreenshotZone/Achievement").gameObject.SetActive(false);
		share.transform.FindChild("ScreenshotZone/SecretAchievement").gameObject.SetActive(false);
		foreach (string item in new[] { "prefab_wordCompletionAchievement", "prefab_initialLetterAchievement" })
		{
			Resources.Load<GameObject>("Prefabs/" + item).transform.FindChild("Lines/Complete").gameObject.SetActive(false);
		}
	}

	// The main flow's window states show one screen under Menu at a time: an enter event sent to UI shows its window's screen
	// (OnWindowEnter_<Window>, a trailing "Screen" dropped), the game and results screens' creation events hide them all. A
	// hidden screen keeps its state.
	public void ShowWindow(string path, string method)
	{
		string window = method.StartsWith("OnWindowEnter_") ? Regex.Replace(method.Substring("OnWindowEnter_".Length), "Screen$", "")
			: method == "OnAnimEvent_CreateGameScreen" || method == "OnAnimEvent_CreateGameOverScreen" ? "" : null;
		if (path.Trim('/') == "UI" && window != null)
		{
			ShowScreen(window);
		}
	}

	// Shows the screen of that name under Menu and hides the others (all of them for null).
	public void ShowScreen(string window)
	{
		foreach (string name in s_screenNames)
		{
			MainFlow.transform.FindChild("Menu/" + name).gameObject.SetActive(name == window);
		}
	}

	// A leaderboard row's images and texts, children of its active part, linked to its fields.
	private static void LinkLeaderboardRow(LeaderboardUIEntry row, bool first)
	{
		GameObject active = row.transform.FindChild("Active").gameObject;
		SetField(row, "m_activeRoot", active);
		SetField(row, "m_inactiveRoot", row.transform.FindChild("Inactive").gameObject);
		SetField(row, "m_isFirst", first);
		foreach (FieldInfo field in typeof(LeaderboardUIEntry).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
		{
			GameObject part = field.FieldType == typeof(Image) || field.FieldType == typeof(Text) ? active.transform.FindChild(field.Name.Substring(2)).gameObject : null;
			if (part != null)
			{
				field.SetValue(row, field.FieldType == typeof(Image) ? (object)part.GetComponent<Image>() : part.GetComponent<Text>());
			}
		}
	}

	private static Button AddButton(GameObject parent, string name, string tag)
	{
		GameObject button = Child(parent, name, typeof(Button));
		button.tag = tag;
		return button.GetComponent<Button>();
	}

	public void Stop()
	{
		Backend.Stop();
		Rewards.Stop();
	}

	private GameObject Root(string name, params Type[] components)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		foreach (Type type in components)
		{
			root.AddComponent(type);
		}
		m_roots.Add(root);
		return root;
	}

	private static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		foreach (Type type in components)
		{
			child.AddComponent(type);
		}
		return child;
	}

	// Fills the AudioClip fields that the scene sets with blank clips.
	private static void SetBlankClips(MonoBehaviour component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (field.FieldType == typeof(AudioClip))
			{
				field.SetValue(component, new AudioClip());
			}
			else if (field.FieldType == typeof(AudioClip[]))
			{
				field.SetValue(component, new[] { new AudioClip(), new AudioClip(), new AudioClip() });
			}
		}
	}

	public static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
