/*
 * Runs an optional sponsored-word campaign. Campaign data arrives as an asset loaded from a
 * remote-config payload and becomes active on the next main menu entry. While active, the code
 * counts, sounds and reports spelled campaign words, shows a periodic upsell popup after games,
 * and times the results music for analytics. SetBrandCampaign is the single reset point: it
 * detaches every game, screen and audio handler and restores defaults. New or removed data
 * therefore takes effect only after InitBrandCampaignData reattaches the handlers. Every analytics
 * event goes through SendAnalyticsEvent, which does nothing while no campaign data is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.Diagnostics;
using MelriLor.Analytics;
using MelriLor.BrandCampaign;

public class BrandCampaignManager : MonoBehaviour
{
    /// <summary>
    /// Asset name looked up inside the remote payload's asset bundle.
    /// </summary>
    private const string campaign_object_name = "BrandCampaignData";

    public string campaign_remote_config_name = "BrandCampaign";
    private BrandCampaignData campaign_data = null;
	public MelriLorPointsPopup campaign_upsell;
	private bool upsell_shown_this_loop = false;
	private bool only_show_upsell_once = false;

	/// <summary>
	/// -1 disables the periodic upsell; otherwise this is the current gap in games between upsells,
	/// grown by the multiplier and capped by the max after each show.
	/// </summary>
	private int num_games_between_campaign_upsell = -1;
	private float num_games_between_campaign_upsell_multiplier = 1.0f;
	private int num_games_between_campaign_upsell_max = 10;
	/// <summary>
	/// Games left before the upsell may show, decremented on each game-over screen entry; starting
	/// at 1 means one entry brings it to 0, the value at which OnUpsellAvailable shows the popup.
	/// </summary>
	private int show_upsell_game_countdown = -1;
    private AudioSource campaign_word_spelled_audio = null;
    private AudioClip campaign_word_spelled_clip = null;
	private List<string> campaign_words = null;

    private int num_campaign_words_spelled = 0;
    public int NumCampaignWordsSpelled
    {
        get { return num_campaign_words_spelled; }
    }

	private bool zenmeza_required = false;
    private int num_zenmeza_points_per_word = 1;
    public int NumZenmezaPointsPerWord
    {
        get { return num_zenmeza_points_per_word; }
    }

	public ZenmezaManager zenmeza_manager;
    public BrandCampaignData CampaignData
    {
        get { return campaign_data; }
    }

    public bool debug_all_words_are_sponsored = false;

    private Color results_banner_background_colour = ResultsBannerManager.DEFAULT_RESULTS_BANNER_BACKGROUND_COLOUR;
    public Color ResultsBannerBackgroundColour
    {
        get { return results_banner_background_colour; }
    }

    /// <summary>
    /// -1 marks that no results music is being timed.
    /// </summary>
    private float results_music_start_time = -1.0f;

    /// <summary>
    /// Clears campaign state before subscribing, then starts polling for remote config; a payload
    /// may also be applied through OnRemoteConfigReceived, whichever comes first.
    /// </summary>
    void Start()
    {
        SetBrandCampaign(null);
        RemoteConfigSettings.OnRemoteConfigReceived += OnRemoteConfigReceived;
		MainMenuScreen.OnMainMenuEnter += OnMainMenuEnter;
        Singleton<Store>.Instance.DisableAdsPurchasedEvent += OnDisableAdsPurchased;
        upsell_shown_this_loop = false;
        show_upsell_game_countdown = 1;
        StartCoroutine(RetrieveRemoteConfigCampaignData());
        num_campaign_words_spelled = 0;
    }

    /// <summary>
    /// Detaching handlers first keeps repeated calls from subscribing twice, since
    /// InitBrandCampaignData adds them again; removing a handler that was never added does nothing
    /// in C#. Storing the data does not by itself activate it.
    /// </summary>
    void SetBrandCampaign(BrandCampaignData data)
    {
        Singleton<GameController>.Instance.OnGameStartEvent -= OnGameStart;
        Singleton<GameController>.Instance.OnWordSpelledEvent -= OnWordSpelled;
        GameOverScreen.OnGameOverScreenEntryEvent -= OnGameOverScreenEntry;
        GameOverScreen.OnUpsellAvailableEvent -= OnUpsellAvailable;
        Singleton<AudioController>.Instance.OnBrandCampaignResultsMusicStarted -= OnResultsMusicStarted;
        Singleton<AudioController>.Instance.OnBrandCampaignResultsMusicStopped -= OnResultsMusicStopped;

        campaign_data = data;
        campaign_words = new List<string>();
        campaign_word_spelled_clip = null;
        num_games_between_campaign_upsell = -1;
        num_games_between_campaign_upsell_multiplier = 1.0f;
        num_games_between_campaign_upsell_max = 10;
        // Also clears the shared results music on the AudioController so no earlier campaign clip
        // stays assigned there.
        Singleton<AudioController>.Instance.brand_campaign_results_music = null;
        only_show_upsell_once = false;
        num_campaign_words_spelled = 0;
        zenmeza_required = false;
        num_zenmeza_points_per_word = 1;
        results_banner_background_colour = ResultsBannerManager.DEFAULT_RESULTS_BANNER_BACKGROUND_COLOUR;
    }

    void SetCampaignDataFromRemoteConfig(RemoteConfigService remote_config_service)
    {
        RemoteConfigResource resource = remote_config_service.GetResource(campaign_remote_config_name);
        if (resource == null ||
            resource.Payload == null)
        {
            SetBrandCampaign(null);
            return;
        }
        
        // A missing asset, or one of another type, leaves null here, so SetBrandCampaign clears
        // the campaign just as it does for a missing payload.
        BrandCampaignData new_campaign_data = resource.Payload.assetBundle.LoadAsset(campaign_object_name, typeof(BrandCampaignData)) as BrandCampaignData;
        SetBrandCampaign(new_campaign_data);
    }

    /// <summary>
    /// Activates the stored campaign. It is called on each main menu entry but does its work once
    /// per data set, because a non-empty campaign_words list (reset to empty by SetBrandCampaign)
    /// marks the setup as done.
    /// </summary>
    private void InitBrandCampaignData()
    {
        if (campaign_data == null ||
            campaign_data.campaign_words == null ||
            campaign_data.campaign_words.Count <= 0)
        {
            return;
        }
        // Campaigns flagged disabled_by_no_ads stay inactive for profiles with adverts disabled;
        // OnDisableAdsPurchased covers a purchase made while the campaign is active.
        if (campaign_data.disabled_by_no_ads &&
            Singleton<ProfileManager>.Instance.GetAdvertsDisabled())
        {
            return;
        }
        if (campaign_words != null &&
            campaign_words.Count > 0)
        {
            return;
        }

        // This is the data's own list, not a copy, so the filtering below also removes words from
        // campaign_data.campaign_words.
        campaign_words = campaign_data.campaign_words;

        // Keeps only four-letter words; the index advances only when nothing was removed, since
        // RemoveAt shifts the next word into slot i. Example: ["ABCD","XYZ","EFGH"] ends as
        // ["ABCD","EFGH"].
        for (int i = 0; i < campaign_words.Count;)
        {
            if (campaign_words[i].Length != 4)
            {
                campaign_words.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        // With no four-letter words left the campaign stays inactive and no handlers are attached.
        if (campaign_words.Count <= 0)
        {
            campaign_words = null;
            return;
        }

        // Restarts the countdown so the first upsell of this campaign can follow one game over.
        show_upsell_game_countdown = 1;
        campaign_word_spelled_clip = campaign_data.campaign_word_spelled_audio_clip;
        Singleton<AudioController>.Instance.brand_campaign_results_music = campaign_data.campaign_results_music_clip;
        num_games_between_campaign_upsell = campaign_data.num_games_between_campaign_upsell;
        num_games_between_campaign_upsell_multiplier = campaign_data.num_games_between_campaign_upsell_multiplier;
        num_games_between_campaign_upsell_max = campaign_data.num_games_between_campaign_upsell_max;
        only_show_upsell_once = campaign_data.only_show_campaign_upsell_once;
        zenmeza_required = campaign_data.requires_zenmeza;
        num_zenmeza_points_per_word = campaign_data.num_zenmeza_points_per_word;
        results_banner_background_colour = campaign_data.results_banner_background_colour;

        // The AudioSource is added to this object at most once and reused for later campaigns.
        if (campaign_word_spelled_clip != null)
        {
            if (campaign_word_spelled_audio == null)
            {
                campaign_word_spelled_audio = gameObject.AddComponent<AudioSource>();
            }
            campaign_word_spelled_audio.clip = campaign_word_spelled_clip;
            campaign_word_spelled_audio.volume = 1.0f;
        }

        LoadBrandCampaignStringTable();
        Log.Debug("BrandCampaignManager: campaign " + campaign_data.analytics_campaign_id + " active with " + string.Join(" ", campaign_words.ToArray()));

        // Handlers are attached only here, after every field is set, so none of them runs for an
        // inactive campaign.
        Singleton<GameController>.Instance.OnGameStartEvent += OnGameStart;
        Singleton<GameController>.Instance.OnWordSpelledEvent += OnWordSpelled;
        GameOverScreen.OnGameOverScreenEntryEvent += OnGameOverScreenEntry;
        GameOverScreen.OnUpsellAvailableEvent += OnUpsellAvailable;
        Singleton<AudioController>.Instance.OnBrandCampaignResultsMusicStarted += OnResultsMusicStarted;
        Singleton<AudioController>.Instance.OnBrandCampaignResultsMusicStopped += OnResultsMusicStopped;
    }

    /// <summary>
    /// Merges the table of the first entry whose language matches the current one into the active
    /// string table; with no match nothing is added.
    /// </summary>
    public void LoadBrandCampaignStringTable()
    {
        if (campaign_data == null ||
            campaign_data.brand_campaign_string_tables == null)
        {
            return;
        }

        Data.StringTableData string_table = Data.Database.Instance.GetData<Data.StringTableData>();
        
        string language = string_table.GetCurrentLanguage();
        // The current language comes back as a resource path; stripping the prefix turns
        // "Data/strings_fr" into "fr" before comparing it with each entry's language.
        if (language.StartsWith("Data/strings_"))
        {
            language = language.Remove(0, "Data/strings_".Length);
        }

        //  Try and find a string table that matches the current system language
        BrandCampaignStringTables campaign_string_tables = campaign_data.brand_campaign_string_tables.GetComponent<BrandCampaignStringTables>();
        foreach (BrandCampaignStringTable string_table_data in campaign_string_tables.string_tables)
        {
            if (string_table_data.language.CompareTo(language) == 0)
            {
                string_table.AddToCurrentStringTable(string_table_data.string_table);
                break;
            }
        }
    }

    void OnRemoteConfigReceived()
    {
		SetCampaignDataFromRemoteConfig(CoreObjectManager.ServiceManager.GetService<RemoteConfigService>());
    }

    /// <summary>
    /// Waits one frame per try until the remote config service is registered, then downloads
    /// payloads and applies the campaign only if OnRemoteConfigReceived has not already set one.
    /// </summary>
    IEnumerator RetrieveRemoteConfigCampaignData()
    {
        RemoteConfigService remote_config_service = null;
        while (remote_config_service == null)
        {
            remote_config_service = CoreObjectManager.ServiceManager.GetService<RemoteConfigService>();
            if (remote_config_service == null)
            {
                // Yielding a plain value resumes the coroutine on the next frame.
                yield return false;
            }
        }

		AsyncFenbeLioOperation<bool> op = remote_config_service.DownloadConfigPayloads();
		yield return StartCoroutine(op.Wait());

		// A failed download leaves the current state unchanged.
		if (op.IsSuccessful &&
            campaign_data == null)
		{
            SetCampaignDataFromRemoteConfig(remote_config_service);
		}
    }

    /// <summary>
    /// A no-ads purchase clears a campaign flagged disabled_by_no_ads at once, which also detaches
    /// its handlers.
    /// </summary>
    void OnDisableAdsPurchased()
    {
        if (campaign_data != null && campaign_data.disabled_by_no_ads)
        {
            SetBrandCampaign(null);
        }
    }

    /// <summary>
    /// The per-game count read through NumCampaignWordsSpelled starts again at each game.
    /// </summary>
    void OnGameStart()
    {
        num_campaign_words_spelled = 0;
    }

	/// <summary>
	/// When the campaign requires zenmeza and it is unavailable, spelled words are not counted,
	/// sounded or reported. Matching is exact and case-sensitive against the four-letter list;
	/// debug_all_words_are_sponsored counts every word.
	/// </summary>
	void OnWordSpelled(string word)
	{
		if (zenmeza_required)
		{
			if (zenmeza_manager == null || !zenmeza_manager.IsZenmezaAvailable())
			{
				return;
			}
		}

	    if (campaign_words.Contains(word) || debug_all_words_are_sponsored)
	    {
	        ++num_campaign_words_spelled;

            List<string> additional_params_keys = new List<string>();
            List<string> additional_params_values = new List<string>();

	        additional_params_keys.Add("Spelled Word");
	        additional_params_values.Add(word);

	        SendAnalyticsEvent("Game", "Brand Word Spelled", "Middle", true, -1, -1.0f, additional_params_keys, additional_params_values);

	        // campaign_word_spelled_audio exists whenever the clip is set, since
	        // InitBrandCampaignData creates it in that case.
	        if (campaign_word_spelled_clip != null && Singleton<AudioController>.Instance.IsSFXEnabled())
	        {
	            campaign_word_spelled_audio.Play();
                SendAnalyticsEvent("Game", "Brand Word Spelled SFX", "Audio", false, -1, -1.0f, null, null);
	        }
	    }
	}

    void OnResultsMusicStarted()
    {
        results_music_start_time = Time.time;
    }

    /// <summary>
    /// The -1 check sends one event per start. A start at 12.0 s and a stop at 15.5 s report "3.50"
    /// seconds, and a second stop without a new start sends nothing.
    /// </summary>
    void OnResultsMusicStopped()
    {
        if (results_music_start_time != -1.0f)
        {
            SendAnalyticsEvent("Results", "Brand Results Music", "Audio", false, -1, Time.time - results_music_start_time, null, null);
            results_music_start_time = -1.0f;
        }
    }

	/// <summary>
	/// Each game-over screen counts one game toward the upsell and allows one more upsell on that
	/// screen.
	/// </summary>
	void OnGameOverScreenEntry(GameObject game_over_screen)
	{
		show_upsell_game_countdown -= 1;
		upsell_shown_this_loop = false;
	}

	/// <summary>
	/// Fills and opens the upsell popup. The zenmeza texts and the small logo are used only when
	/// zenmeza is available and the campaign does not set override_zenmeza_achievement_banner;
	/// otherwise the non_zenmeza keys are chosen.
	/// </summary>
	void LaunchCampaignUpsell()
	{
		if (campaign_upsell == null ||
			campaign_data == null)
		{
			return;
		}

		if (zenmeza_required)
		{
			if (zenmeza_manager == null || !zenmeza_manager.IsZenmezaAvailable())
			{
				return;
			}
		}

        bool zenmeza_is_available = zenmeza_manager != null && zenmeza_manager.IsZenmezaAvailable() && !campaign_data.override_zenmeza_achievement_banner;

        if (campaign_data.upsell_popup_title_string_key != null)
        {
            campaign_upsell.SetTitle( zenmeza_is_available ? campaign_data.upsell_popup_title_string_key : campaign_data.upsell_popup_title_non_zenmeza_string_key );
        }

		campaign_upsell.SetLargeImage( campaign_data.campaign_upsell_popup_image );

        if (campaign_data.upsell_popup_bubble_string_key != null)
        {
            campaign_upsell.SetBubbleText(zenmeza_is_available ? campaign_data.upsell_popup_bubble_string_key : campaign_data.upsell_popup_bubble_non_zenmeza_string_key, null, false);
        }
		
		if (campaign_words.Count > 0)
		{
			// Random.Range with int arguments excludes the maximum, so any index from 0 to Count -
			// 1 can be picked.
			string word = campaign_words[UnityEngine.Random.Range(0, campaign_words.Count)];
			campaign_upsell.SetExampleWord(word);

            if (campaign_data.upsell_popup_word_subtext_string_key != null)
            {
                // The argument is the count of campaign words other than the example; with five
                // words it is "4".
                campaign_upsell.SetWordSubText(zenmeza_is_available ? campaign_data.upsell_popup_word_subtext_string_key : campaign_data.upsell_popup_word_subtext_non_zenmeza_string_key, (campaign_words.Count - 1).ToString());
            }
		}

		campaign_upsell.SetMelriLorPointsSmallLogoVisible(zenmeza_manager != null && zenmeza_manager.IsZenmezaAvailable() && !campaign_data.override_zenmeza_achievement_banner);
		campaign_upsell.LaunchPopup();

		SendAnalyticsEvent("CampaignUpsellPopup", "Large Logo", "Top Middle", true);
        if (campaign_data.upsell_popup_url != null)
        {
		    // A converted value of 0 records an impression of the image link; OnUpsellImagePressed
		    // sends the same event with 1 when the image is pressed.
		    SendAnalyticsEvent("CampaignUpsellPopup", "Image URL", "Top Middle", true, 0);
        }
	}

	public void OnMainMenuEnter()
	{
	    InitBrandCampaignData();
	}

	/// <summary>
	/// Shows the popup at most once per game-over screen, and only when the periodic upsell is
	/// enabled and the countdown has reached zero. The gap then grows: with gap 2, multiplier 1.5
	/// and max 10, the later gaps are 3, ceil(4.5)=5, ceil(7.5)=8, then 12 capped to 10.
	/// </summary>
	public void OnUpsellAvailable()
	{
	    if (campaign_data == null)
	    {
	        return;
	    }
	    if (upsell_shown_this_loop)
		{
			return;
		}
		if (zenmeza_required)
		{
			if (zenmeza_manager == null || !zenmeza_manager.IsZenmezaAvailable())
			{
				return;
			}
		}

		if (num_games_between_campaign_upsell != -1)
		{			
			if (show_upsell_game_countdown <= 0)
			{
				LaunchCampaignUpsell();
				upsell_shown_this_loop = true;
				num_games_between_campaign_upsell = (int)Mathf.Ceil(num_games_between_campaign_upsell * num_games_between_campaign_upsell_multiplier);
				num_games_between_campaign_upsell = Mathf.Min(num_games_between_campaign_upsell, num_games_between_campaign_upsell_max);
				show_upsell_game_countdown = num_games_between_campaign_upsell;
                // Setting both to -1 turns off the check above until InitBrandCampaignData loads
                // the settings again.
                if (only_show_upsell_once)
                {
                    num_games_between_campaign_upsell = -1;
                    show_upsell_game_countdown = -1;
                }
			}			
		}
	}

	public void OnBrandURLPressed()
	{
		if (campaign_data == null ||
			campaign_data.results_banner_url == null)
		{
			return;
		}
		Application.OpenURL(campaign_data.results_banner_url);
	}

	public void OnUpsellImagePressed()
	{
		if (campaign_data == null ||
			campaign_data.upsell_popup_url == null)
		{
			return;
		}
		SendAnalyticsEvent("CampaignUpsellPopup", "Image URL", "Top Middle", true, 1);
		Application.OpenURL(campaign_data.upsell_popup_url);
	}

    /// <summary>
    /// Sends one "Ad Campaign Event" tagged with the campaign's brand and id. A converted or
    /// impression_seconds value of -1 is sent as the string "null", seconds are formatted with two
    /// decimals, and Impression Count is "1" only for UI elements.
    /// </summary>
    public void SendAnalyticsEvent(string screen_name, string impression_type, string placement, bool is_ui_element, int converted = -1, float impression_seconds = -1.0f, List<string> additional_param_keys = null, List<string> additional_param_values = null)
	{
 		if (campaign_data == null)
		{
			return;
		}

 		Analytics brand_campaign_analytics = Analytics.Event("Ad Campaign Event")
 			.AddString("Brand", campaign_data.analytics_brand_name)
			.AddString("Campaign ID", campaign_data.analytics_campaign_id)
			.AddString("Converted", converted == -1 ? "null" : converted.ToString())
			.AddString("Impression Type", impression_type)
			.AddString("Impression Seconds", impression_seconds == -1.0f ? "null" : impression_seconds.ToString("0.00"))
			.AddString("Impression Count", is_ui_element ? "1" : "null")
			.AddString("Placement", placement)
			.AddString("App Version", Application.version)
			.AddString("Screen", screen_name);

        // Extra parameters are added in pairs by index; if either list is null or their lengths
        // differ, all of them are dropped.
        if (additional_param_keys != null &&
            additional_param_values != null &&
            additional_param_keys.Count == additional_param_values.Count)
        {
            for (int i = 0; i < additional_param_keys.Count; ++i)
            {
                brand_campaign_analytics.AddString(additional_param_keys[i], additional_param_values[i]);
            }
        }

        brand_campaign_analytics.EndEvent();
	}
}
