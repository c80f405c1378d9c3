// The scene's root objects with the project's real components, the fields a scene sets, and the stand-in servers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelriLor.Advertising;
using MelriLor.FenbeLio;
using Stubs.Servers;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
	private readonly string m_dataFolder;
	private readonly List<GameObject> m_roots = new List<GameObject>();

	public Animator MainFlow { get; private set; }
	public BackendServer Backend { get; private set; }
	public RewardsServer Rewards { get; private set; }

	public Scene(string dataFolder)
	{
		m_dataFolder = dataFolder;
	}

	public void Build()
	{
		Backend = new BackendServer();
		Backend.Start(Path.Combine(m_dataFolder, "backend.json"));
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

		GameObject ui = Root("UI", typeof(Animator), typeof(UIController));
		MainFlow = ui.GetComponent<Animator>();
		Child(ui, "Background", typeof(Image), typeof(BackgroundScript));
		Child(ui, "Menu", typeof(RectTransform));
		Child(ui, "InputShield");
		Child(ui, "Banner");
		BuildRewardsAndCampaigns(ui);
		GameObject credits = ui.transform.FindChild("Menu/Credits").gameObject;
		SetField(credits.GetComponent<CreditsScreen>(), "m_creditsAsset", Resources.Load("credits") as TextAsset);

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
		SetStatic(typeof(Zenmeza), "serverApiUrl", Rewards.BaseUrl + "/");
		SetStatic(typeof(ZenmezaTestWebRequest), "serverApiUrl", Rewards.BaseUrl + "/");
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
		campaign.zenmeza_manager = zenmeza;
		campaign.campaign_upsell = ui.transform.FindChild("Menu/CampaignPopup").gameObject.GetComponent<MelriLorPointsPopup>();
		banner.zenmeza_manager = zenmeza;
		banner.brand_campaign_manager = campaign;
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

	private static void SetStatic(Type type, string name, object value)
	{
		type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
	}

	public static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}
}
