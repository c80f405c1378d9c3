/*
 * Shows a timed results banner on the game-over screen for words spelled in a brand campaign or
 * for Zenmeza points. On each game-over entry it finds the banner under that screen and hides it,
 * then stops unless a manager reports at least one word spelled. Otherwise it caches and hides
 * every banner child. If a Zenmeza send is still in progress, it marks the send state UI_WAITING
 * and leaves OnZenmezaAchievementSendComplete to fill and show the banner later. Filling picks one
 * layout (campaign without URL, campaign with URL, or Zenmeza), and a coroutine shows the banner
 * after a delay and later triggers its exit animation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ResultsBannerManager : MonoBehaviour
{
	/// <summary>
	/// Kept from the last entry event so the show coroutine can tell whether the screen was hidden
	/// or destroyed while it waited.
	/// </summary>
	private GameObject game_over_screen;
	private GameObject results_banner;
	/// <summary>
	/// This field and the UI fields below are set by path lookups in InitResultsBannerVariables and
	/// stay null until it runs, so every Populate method relies on that call having happened first.
	/// </summary>
	private Image background;
	private GameObject zenmeza_marketplace_button;
	private UILocalise zenmeza_points_earned_text;
	private UILocalise campaign_points_earned_text;
	private UILocalise zenmeza_error_text;
	private GameObject daily_pikpokpoints_limit_reached_text;
	private GameObject global_daily_pikpokpoints_limit_reached_text;
	private UILocalise brand_only_title_text;
	private UILocalise brand_only_subtext;
	private UILocalise brand_and_url_title_text;
	private UILocalise brand_and_url_subtext;
	private UILocalise brand_and_url_link_info_text;
	private UILocalise brand_and_url_link_text;
	/// <summary>
	/// Parent of brand_campaign_logo, so it must be active for the campaign image to be visible at
	/// all.
	/// </summary>
	private GameObject melrilor_points_logo;
	private Image brand_campaign_logo;

	/// <summary>
	/// Either manager may be left null; the entry check then treats that side as having no words
	/// spelled.
	/// </summary>
	public BrandCampaignManager brand_campaign_manager;
	public ZenmezaManager zenmeza_manager;

	/// <summary>
	/// Seconds the banner stays up after the fixed 1.5-second lead-in, so the default gives 6.5
	/// seconds from entry to the exit trigger.
	/// </summary>
	public float results_banner_display_length = 5.0f;
	/// <summary>
	/// Static fields are initialised before any instance field initialiser runs, so this can read
	/// the default declared on the next line.
	/// </summary>
	public Color background_colour = DEFAULT_RESULTS_BANNER_BACKGROUND_COLOUR;
	public static Color DEFAULT_RESULTS_BANNER_BACKGROUND_COLOUR = new Color( 200f/255f, 66f/255f, 53f/255f );

	void Start()
	{
		// The static event keeps a reference to this handler, so OnDestroy removes it to stop
		// calls reaching a destroyed component.
		GameOverScreen.OnGameOverScreenEntryEvent += OnGameOverScreenEntry;
	}

	void OnDestroy()
	{
		GameOverScreen.OnGameOverScreenEntryEvent -= OnGameOverScreenEntry;
	}

	void OnGameOverScreenEntry( GameObject game_over_screen_ )
	{
		// Stored before the null check so a later null screen also stops a pending coroutine from
		// showing the banner.
		game_over_screen = game_over_screen_;
		if( game_over_screen == null )
			return;

		results_banner = game_over_screen.transform.FindChild( "MelriLorPointsBanner" ).gameObject;
		if( results_banner == null )
			return;

		// Hidden first so the banner stays off on every early return below, including when nothing
		// was spelled.
		results_banner.SetActive( false );

		// Example: campaign words 0 and a null Zenmeza manager means both sides fail, so no banner
		// is prepared or shown.
		if( ( brand_campaign_manager == null || brand_campaign_manager.NumCampaignWordsSpelled <= 0 ) &&
			( zenmeza_manager == null || zenmeza_manager.NumZenmezaWordsSpelled <= 0 ) )
			return;

		// Must precede both the deferred and immediate paths, because the later send-complete
		// callback fills the fields cached here.
		InitResultsBannerVariables();

		//if all words revealed, zenmeza send in progress, so wait till response to show results banner
		if( zenmeza_manager != null && zenmeza_manager.AchievementSendState == ZENMEZA_ACHIEVEMENT_SEND_STATE.SENDING )
		{
			// Hand-off: the send still in flight now knows the UI is waiting, and
			// OnZenmezaAchievementSendComplete receives UI_WAITING as the previous state and
			// finishes the job.
			zenmeza_manager.AchievementSendState = ZENMEZA_ACHIEVEMENT_SEND_STATE.UI_WAITING;
			return;
		}

		PopulateResultsBanner();
		StartCoroutine( ShowResultsBanner() );
	}

	/// <summary>
	/// Looks up every banner element by path and deactivates each one, so only what the chosen
	/// layout switches back on is shown.
	/// </summary>
	private void InitResultsBannerVariables()
	{
		background = results_banner.transform.FindChild( "Backing" ).gameObject.GetComponent<Image>();
		zenmeza_marketplace_button = results_banner.transform.FindChild( "ZenmezaRewardsButton" ).gameObject;
		zenmeza_points_earned_text = results_banner.transform.FindChild( "LayoutBox/PPPText" ).gameObject.GetComponent<UILocalise>();
		campaign_points_earned_text = results_banner.transform.FindChild( "LayoutBox/PPPBonusText" ).gameObject.GetComponent<UILocalise>();
		zenmeza_error_text = results_banner.transform.FindChild( "ErrorText" ).gameObject.GetComponent<UILocalise>();
		daily_pikpokpoints_limit_reached_text = results_banner.transform.FindChild( "LayoutBox/DailyLimitText" ).gameObject;
		global_daily_pikpokpoints_limit_reached_text = results_banner.transform.FindChild( "LayoutBox/GLobalLimitText" ).gameObject;
		brand_only_title_text = results_banner.transform.FindChild( "CongratulationsText" ).gameObject.GetComponent<UILocalise>();
		brand_only_subtext = results_banner.transform.FindChild( "CongratulationsText/SubText" ).gameObject.GetComponent<UILocalise>();
		brand_and_url_title_text = results_banner.transform.FindChild( "CongratulationsPlusLink" ).gameObject.GetComponent<UILocalise>();
		brand_and_url_subtext = results_banner.transform.FindChild( "CongratulationsPlusLink/SubText" ).gameObject.GetComponent<UILocalise>();
		brand_and_url_link_info_text = results_banner.transform.FindChild( "CongratulationsPlusLink/InfoText" ).gameObject.GetComponent<UILocalise>();
		brand_and_url_link_text = results_banner.transform.FindChild( "CongratulationsPlusLink/ProductLink/LinkText" ).gameObject.GetComponent<UILocalise>();
		melrilor_points_logo = results_banner.transform.FindChild( "ProductLogo" ).gameObject;
		brand_campaign_logo = results_banner.transform.FindChild( "ProductLogo/Image" ).gameObject.GetComponent<Image>();

		if( zenmeza_marketplace_button != null )
			zenmeza_marketplace_button.gameObject.SetActive( false );
		if( zenmeza_points_earned_text != null )
			zenmeza_points_earned_text.gameObject.SetActive( false );
		if( campaign_points_earned_text != null )
			campaign_points_earned_text.gameObject.SetActive( false );
		if( zenmeza_error_text != null )
			zenmeza_error_text.gameObject.SetActive( false );
		if( daily_pikpokpoints_limit_reached_text != null )
			daily_pikpokpoints_limit_reached_text.gameObject.SetActive( false );
		if( global_daily_pikpokpoints_limit_reached_text != null )
			global_daily_pikpokpoints_limit_reached_text.gameObject.SetActive( false );
		if( brand_only_title_text != null )
			brand_only_title_text.gameObject.SetActive( false );
		if( brand_only_subtext != null )
			brand_only_subtext.gameObject.SetActive( false );
		if( brand_and_url_title_text != null )
			brand_and_url_title_text.gameObject.SetActive( false );
		if( brand_and_url_subtext != null )
			brand_and_url_subtext.gameObject.SetActive( false );
		if( brand_and_url_link_info_text != null )
			brand_and_url_link_info_text.gameObject.SetActive( false );
		if( brand_and_url_link_text != null )
			brand_and_url_link_text.gameObject.SetActive( false );
		if( melrilor_points_logo != null )
			melrilor_points_logo.gameObject.SetActive( false );
		if( brand_campaign_logo != null )
			brand_campaign_logo.gameObject.SetActive( false );
	}

	private void PopulateResultsBanner()
	{
		// Default colour is set first; the campaign branch below replaces it with the campaign
		// manager's colour.
		if( background != null )
			background.color = background_colour;

		//check campaign and zenmeza achievements etc to see what version of the banner to show
		//show zenmeza version if no campaign, or if override set
		bool is_zenmeza_version = true;
		MelriLor.BrandCampaign.BrandCampaignData campaign_data = ( brand_campaign_manager == null ? null : brand_campaign_manager.CampaignData );
		// The campaign layout wins only with campaign data and at least one campaign word, and
		// then only if the data overrides Zenmeza, there is no Zenmeza manager, or no send
		// happened (state NONE). Example: 2 campaign words with state SEND_SUCCESS and no override
		// still gives the Zenmeza layout.
		if( campaign_data != null &&
			brand_campaign_manager.NumCampaignWordsSpelled > 0 &&
			( campaign_data.override_zenmeza_achievement_banner || zenmeza_manager == null || zenmeza_manager.AchievementSendState == ZENMEZA_ACHIEVEMENT_SEND_STATE.NONE ) )
			is_zenmeza_version = false;

		//try showing campaign banners, or otherwise zenmeza banner
		bool sent_with_url = true;
		if( !is_zenmeza_version )
		{
			if( background != null )
				background.color = brand_campaign_manager.ResultsBannerBackgroundColour;

			// A non-empty URL selects the linked layout; a null or empty URL falls back to the
			// plain campaign layout.
			if( campaign_data.results_banner_url != null && campaign_data.results_banner_url.Length > 0 )
				PopulateBrandCampaignWithURLVersion();
			else
			{
				PopulateBrandCampaignVersion();
				// Cleared only on the plain campaign path, which changes the analytics value sent
				// for the logo below.
				sent_with_url = false;
			}
		}
		else
		{
			PopulateZenmezaVersion();
			// The Zenmeza layout always turns on the points logo parent, even without a campaign
			// image.
			melrilor_points_logo.gameObject.SetActive( true );
		}

		//if campaign logo set, and showing campaign banner, use campaign logo
		if( !is_zenmeza_version && brand_campaign_logo != null && campaign_data != null && campaign_data.results_banner_image != null )
		{
			brand_campaign_logo.sprite = campaign_data.results_banner_image;
			brand_campaign_logo.gameObject.SetActive( true );
			// The parent is switched on as well because a child stays invisible while its parent
			// is inactive.
			melrilor_points_logo.gameObject.SetActive( true );

			// Passes 0 when the URL layout was used and -1 for the plain campaign layout.
			if( brand_campaign_manager != null )
				brand_campaign_manager.SendAnalyticsEvent( "Results", "Results Banner Logo", "Bottom Left", true, sent_with_url ? 0 : -1, -1, null, null );
		}
	}

	/// <summary>
	/// Zenmeza achievement to show when no campaign running but zenmeza is active.
	/// </summary>
	private void PopulateZenmezaVersion()
	{
		// The marketplace button appears in this layout whatever the send result.
		if( zenmeza_marketplace_button != null )
			zenmeza_marketplace_button.SetActive( true );

		if( daily_pikpokpoints_limit_reached_text != null )
			daily_pikpokpoints_limit_reached_text.SetActive( zenmeza_manager.DailyMelriLorPointsLimitReached );
		if( global_daily_pikpokpoints_limit_reached_text != null )
			global_daily_pikpokpoints_limit_reached_text.SetActive( zenmeza_manager.GlobalDailyMelriLorPointsLimitReached );

		// When either limit is reached, only the limit text is shown, and no error or points line
		// appears.
		if( zenmeza_manager.DailyMelriLorPointsLimitReached || zenmeza_manager.GlobalDailyMelriLorPointsLimitReached )
			return;

		// Only these three states add text; any other state, such as NONE, leaves just the button
		// and limit texts.
		switch( zenmeza_manager.AchievementSendState )
		{
			case ZENMEZA_ACHIEVEMENT_SEND_STATE.OFFLINE_ON_SEND:
				if( zenmeza_error_text != null )
				{
					zenmeza_error_text.gameObject.SetActive( true );
					zenmeza_error_text.SetKey( "ID_ZENMEZA_ACH_OFFLINE" );
				}
				break;
			case ZENMEZA_ACHIEVEMENT_SEND_STATE.SEND_FAILED:
				if( zenmeza_error_text != null )
				{
					zenmeza_error_text.gameObject.SetActive( true );
					zenmeza_error_text.SetKey( "ID_ZENMEZA_ACH_UNKNOWN_FAILURE" );
				}
				break;
			case ZENMEZA_ACHIEVEMENT_SEND_STATE.SEND_SUCCESS:
				if( zenmeza_points_earned_text != null && zenmeza_manager.NumZenmezaWordsSpelled > 0 )
				{
					zenmeza_points_earned_text.gameObject.SetActive( true );
					// Points shown are words times the per-word rate, e.g. 3 words at 10 points
					// each gives 30.
					zenmeza_points_earned_text.SetKeyWithArgs( "ID_ZENMEZA_ACH_MELRILOR_WORDS", zenmeza_manager.NumZenmezaWordsSpelled * zenmeza_manager.ZenmezaPointsPerWord );
				}
				if( campaign_points_earned_text != null && brand_campaign_manager != null && brand_campaign_manager.NumCampaignWordsSpelled > 0 )
				{
					campaign_points_earned_text.gameObject.SetActive( true );
					// Campaign bonus uses the campaign manager's own per-word rate, e.g. 2 words
					// at 5 gives 10.
					campaign_points_earned_text.SetKeyWithArgs( "ID_ZENMEZA_ACH_CAMPAIGN_WORDS", brand_campaign_manager.NumCampaignWordsSpelled * brand_campaign_manager.NumZenmezaPointsPerWord );
				}
				break;
		}
	}

	/// <summary>
	/// Populates the basic campaign version (no url ).
	/// </summary>
	private void PopulateBrandCampaignVersion()
	{
		MelriLor.BrandCampaign.BrandCampaignData campaign_data = ( brand_campaign_manager == null ? null : brand_campaign_manager.CampaignData );
		if( campaign_data == null )
			return;

		if( brand_only_title_text != null )
		{
			// Title and subtext both come from keys in the campaign data; the subtext is formatted
			// with the campaign word count.
			brand_only_title_text.SetKey( campaign_data.results_banner_branded_title_string_key );
			brand_only_title_text.gameObject.SetActive( true );
		}
		if( brand_only_subtext != null )
		{
			brand_only_subtext.SetKeyWithArgs( campaign_data.results_banner_branded_subtext_string_key, brand_campaign_manager.NumCampaignWordsSpelled );
			brand_only_subtext.gameObject.SetActive( true );
		}
	}

	/// <summary>
	/// Populates the campaign version includeing url to send player to.
	/// </summary>
	private void PopulateBrandCampaignWithURLVersion()
	{
		MelriLor.BrandCampaign.BrandCampaignData campaign_data = ( brand_campaign_manager == null ? null : brand_campaign_manager.CampaignData );
		if( campaign_data == null )
			return;

		if( brand_and_url_title_text != null )
		{
			brand_and_url_title_text.SetKey( campaign_data.results_banner_branded_title_string_key );
			brand_and_url_title_text.gameObject.SetActive( true );
		}
		if( brand_and_url_subtext != null )
		{
			brand_and_url_subtext.SetKeyWithArgs( campaign_data.results_banner_branded_subtext_string_key, brand_campaign_manager.NumCampaignWordsSpelled );
			brand_and_url_subtext.gameObject.SetActive( true );
		}
		if( brand_and_url_link_info_text != null )
		{
			brand_and_url_link_info_text.SetKey( campaign_data.results_banner_branded_link_info_string_key );
			brand_and_url_link_info_text.gameObject.SetActive( true );
		}
		// Uses Unity's object-to-bool conversion, which is false for a null or destroyed
		// component.
		if( brand_and_url_link_text )
		{
			string url_to_display = campaign_data.results_banner_url_display_string;
			// An empty or null display string falls back to showing the raw URL itself.
			if( url_to_display == null || url_to_display.Length <= 0 )
				url_to_display = campaign_data.results_banner_url;
			brand_and_url_link_text.SetKey( url_to_display );
			brand_and_url_link_text.gameObject.SetActive( true );
		}

		// Recorded each time the linked layout is filled, with value 0.
		if( brand_campaign_manager != null )
			brand_campaign_manager.SendAnalyticsEvent( "Results", "Results Banner URL", "Bottom Middle", true, 0, -1, null, null );
	}

	public void OnZenmezaAchievementSendComplete( ZENMEZA_ACHIEVEMENT_SEND_STATE prev_state )
	{
		// Only a previous state of UI_WAITING means the entry handler deferred the banner; any
		// other state means nothing is waiting, so nothing happens.
		if( prev_state == ZENMEZA_ACHIEVEMENT_SEND_STATE.UI_WAITING )
		{
			PopulateResultsBanner();
			StartCoroutine( ShowResultsBanner() );
		}
	}

	IEnumerator ShowResultsBanner()
	{
		//wait before showing results banner
		yield return new WaitForSeconds( 1.5f );
		// Stops if the game-over screen was closed or deactivated during the delay, so the banner
		// never appears on a hidden screen.
		if( game_over_screen == null || !game_over_screen.activeSelf || results_banner == null )
			yield break;

		results_banner.SetActive( true );

		//wait and then remove results banner
		yield return new WaitForSeconds( results_banner_display_length );
		if( game_over_screen == null || !game_over_screen.activeSelf || results_banner == null )
			yield break;

		// The banner leaves through its Animator trigger rather than SetActive, so the animation
		// controls how it disappears.
		results_banner.GetComponent<Animator>().SetTrigger( "ui_zenmeza_banner_idle_to_out" );
	}
}
