/*
 * Ties the word game to the Zenmeza points SDK. Once remote config enables points, Initialise
 * starts the SDK, picks the current themed word list and subscribes to the game's start, end and
 * word-spelled events. During an active game, each spelled word found in the current list is
 * counted. At game end the count becomes a capped points achievement sent through the SDK, and the
 * send result updates achievement_send_state and the daily-limit flags that the results banner
 * reads. A per-game countdown decides when the upsell popup appears on the game-over screen, and
 * the other public methods open SDK pages or show localised feedback for login and redemption
 * results.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using MelriLor.Core;

/// <summary>
/// ZenmezaRewardItem finds this component through the GameObject name "ZenmezaManager", so the
/// scene object carrying it must keep that name.
/// </summary>
public class ZenmezaManager : MonoBehaviour
{    
    // Use this for initialization
    void Start()
    {
        // Hide the settings button for now until the Zenmeza SDK has been initialised (for now)
        if(zenmeza_settings_button)
        {
            // Only onZenmezaInitSuccess turns this button back on, and only when the SDK reports
            // itself enabled.
            zenmeza_settings_button.SetActive(false);
        }

        if(feedback_popup_text_object != null)
        {
            // The Text is cached so LaunchFeedbackPopup can reach its UILocalise; if the object is
            // unassigned, the field stays null and every feedback popup is silently skipped.
            feedback_popup_text = feedback_popup_text_object.GetComponent<Text>();
        }

        // Start never calls Initialise itself; setup waits for remote config to arrive and enable
        // points.
        RemoteConfigSettings.OnRemoteConfigReceived += OnRemoteConfigReceived;

        num_zenmeza_words_spelled = 0;
        achievement_send_state = ZENMEZA_ACHIEVEMENT_SEND_STATE.NONE;
    } 
    
    /// <summary>
    /// Returns early without setting initialised when points are disabled, so a later remote config
    /// update can still run it. OnRemoteConfigReceived only calls it while initialised is false,
    /// which keeps the event subscriptions below from being added twice through that path.
    /// </summary>
    public void Initialise()
    {
        if(!Singleton<RemoteConfigSettings>.Instance.MelriLorPointsEnabled)
        {
            return;
        }

        num_points_per_word = Singleton<RemoteConfigSettings>.Instance.MelriLorPointsPerWord;
        num_games_between_upsell = Singleton<RemoteConfigSettings>.Instance.NumGamesBetweenMelriLorPointsUpsell;
        // The countdown starts at the number of games before the first upsell; after each upsell,
        // OnUpsellAvailable resets it to num_games_between_upsell.
        show_upsell_countdown = Singleton<RemoteConfigSettings>.Instance.NumGamesTillFirstMelriLorPointsUpsell;
        upsell_shown_this_loop = false;

        // This GameObject is handed to the SDK together with the app id.
        Zenmeza.init(androidAppID, base.gameObject);     
        
        // Must run before any game event, because OnWordSpelled and LaunchUpsell read
        // current_zenmeza_words, which is null until this call.
        InitMelriLorZenmezaWordsList();

        // Together these give the per-game order: OnGameStart resets the counters, OnWordSpelled
        // counts matches and OnGameEnd sends the total.
        Singleton<GameController>.Instance.OnGameStartEvent += OnGameStart;
        Singleton<GameController>.Instance.OnGameEndEvent += OnGameEnd;
        Singleton<GameController>.Instance.OnWordSpelledEvent += OnWordSpelled;

        // A static event, so the game-over screen can request an upsell without holding a
        // reference to this manager.
        GameOverScreen.OnUpsellAvailableEvent += OnUpsellAvailable;

        if(zenmeza_word_spelled_clip != null)
        {
            // A dedicated AudioSource is created only when a clip is assigned; OnWordSpelled
            // checks the same clip before calling Play, so the source is never used while null.
            zenmeza_word_spelled_audio = base.gameObject.AddComponent<AudioSource>();
            zenmeza_word_spelled_audio.clip = zenmeza_word_spelled_clip;
            zenmeza_word_spelled_audio.volume = 1.0f;
        }

        initialised = true;
    }

    // This function will return if the native SDK is available or not (e.g. if the user has an internet connection)
    public bool IsZenmezaSDKEnabled()
    {
        // Both the remote config switch and the SDK's live flag must be true; the SDK flag is
        // queried on every call.
        return Singleton<RemoteConfigSettings>.Instance.MelriLorPointsEnabled && Zenmeza.instance.getSdkEnabled();
    }

    // This function returns the last know state we had - this is to localise certain UI such as button press responses
    // It will be updated at the start of every game and after every login attempt
    public bool IsZenmezaAvailable()
    {
        // Reads the flag stored in ProfileManager, which onZenmezaInitSuccess sets to true,
        // instead of asking the SDK, so it can answer before or without a fresh SDK response.
        return Singleton<RemoteConfigSettings>.Instance.MelriLorPointsEnabled && Singleton<ProfileManager>.Instance.GetZenmezaAvailable();
    }

    void OnRemoteConfigReceived()
    {
        if(!Singleton<RemoteConfigSettings>.Instance.MelriLorPointsEnabled)
        {
            // Hide the settings button for now until the Zenmeza SDK has been initialised (for now)
            if(zenmeza_settings_button)
            {
                zenmeza_settings_button.SetActive(false);
            }

            // OnUpsellAvailable only launches when num_games_between_upsell is not -1, so -1
            // switches upsells off entirely.
            show_upsell_countdown = -1;
            num_games_between_upsell = -1;

            return;
        }

        // These are refreshed on every config update, even after initialisation, so a new config
        // also restarts the upsell countdown from its first-upsell value.
        num_points_per_word = Singleton<RemoteConfigSettings>.Instance.MelriLorPointsPerWord;
        num_games_between_upsell = Singleton<RemoteConfigSettings>.Instance.NumGamesBetweenMelriLorPointsUpsell;
        show_upsell_countdown = Singleton<RemoteConfigSettings>.Instance.NumGamesTillFirstMelriLorPointsUpsell;
        
        // But we still want to run though the init code
        if(!initialised)
        {
            // This covers config that arrives with points enabled after an earlier disabled one
            // made Initialise return early.
            Initialise();
        }
    }

    // Called when the redeem button is pressed so the popup feedback can use this text
    public void SetCurrentRewardBeingRedeemed(string reward_name)
    {
        // The stored name becomes the analytics value sent in
        // onPostUserRewardEmailRedemptionSuccess.
        reward_being_redeemed = reward_name;
    }
    
    public bool IsZenmezaGameActive()
    {
        return zenmeza_game_active;
    }
       
    /// <summary>
    /// Clears the per-game state left by the previous game, including the daily-limit flags the
    /// banner reads.
    /// </summary>
    void OnGameStart()
    {
        achievement_send_state = ZENMEZA_ACHIEVEMENT_SEND_STATE.NONE;
        daily_limit_reached = false;
        global_daily_limit_reached = false;
        num_zenmeza_words_spelled = 0;
        // Availability is sampled once per game, so a change during play only affects counting
        // from the next game start.
        zenmeza_game_active = IsZenmezaAvailable();
    }
    
    void OnWordSpelled(string word)
    {
        if(!IsZenmezaGameActive())
        {
            return;
        }

        // List Contains is an exact, case-sensitive match, so spelled words must arrive in the
        // same upper case as the lists. Words in several lists, such as SHOE, count only when
        // their list is current. The debug flag makes every word count.
        if(current_zenmeza_words.Contains(word) || debug_all_words_earn_points)
        {
            num_zenmeza_words_spelled++;

            // The sound needs both an assigned clip and the player's SFX setting switched on.
            if(zenmeza_word_spelled_clip != null && Singleton<AudioController>.Instance.IsSFXEnabled())
            {
                zenmeza_word_spelled_audio.Play();
            }
        }
    }    

    /// <summary>
    /// The checks below decide the final state for the banner. An inactive game or no words leaves
    /// NONE, no connection gives OFFLINE_ON_SEND and a disabled SDK gives SEND_FAILED. Otherwise
    /// the state is SENDING until AchievementReachedResultReceived replaces it.
    /// </summary>
    void OnGameEnd()
    {
        achievement_send_state = ZENMEZA_ACHIEVEMENT_SEND_STATE.NONE;

        if(debug_always_daily_limit_reached)
        {
            // Set before the active check, so the debug limits also apply to games that earn
            // nothing.
            daily_limit_reached = true;
            global_daily_limit_reached = true;
        }

        // Game not active due to not having enough 
        if(!IsZenmezaGameActive())
        {
            return;
        }

        // Decrement the count for when we should show the upsell popup
        show_upsell_countdown--;
        
        // New rounds - enable upsell when we get an exit
        upsell_shown_this_loop = false;

        // Just TRY to send even if there are no Zenmeza words found - The SDK will block the send if the user has not logged in (count must still be > 0)
        bool campaign_words_exist = brand_campaign_manager != null && brand_campaign_manager.NumCampaignWordsSpelled > 0;
        
        if(num_zenmeza_words_spelled <= 0 && campaign_words_exist == false)
        {
            return;
        }
        
        // Offline is checked before the SDK flag, so a game ended offline reports OFFLINE_ON_SEND
        // rather than SEND_FAILED.
        if(NetworkState.CurrentState != NetworkState.Status.Online)
        {
            achievement_send_state = ZENMEZA_ACHIEVEMENT_SEND_STATE.OFFLINE_ON_SEND;
            return;
        }
    
        if(!IsZenmezaSDKEnabled())
        {
            achievement_send_state = ZENMEZA_ACHIEVEMENT_SEND_STATE.SEND_FAILED;   
            return;
        }

        // This state is passed on as the previous state once the SDK result comes back.
        achievement_send_state = ZENMEZA_ACHIEVEMENT_SEND_STATE.SENDING;
        
        // calculate the points to be sent to Zenmeza for a base of 100
        int total_pts_to_send = (num_zenmeza_words_spelled * num_points_per_word);
        
        if(brand_campaign_manager != null)
        {
            // Campaign points use the campaign's own rate. For example, 3 list words at 5 points
            // give 15, and 2 campaign words at 10 points add 20, for a total of 35.
            total_pts_to_send += (brand_campaign_manager.NumCampaignWordsSpelled * brand_campaign_manager.NumZenmezaPointsPerWord);
        }
        
        // The total is capped at 100 and zero-padded to three digits, so 35 sends "pts_035" and
        // 140 sends "pts_100".
        String achievement_id = String.Format("pts_{0:000}", Mathf.Min(total_pts_to_send, 100));
        Zenmeza.AchievementReached(achievement_id);
    }

    /// <summary>
    /// Runs when the game-over screen raises OnUpsellAvailableEvent; it uses the stored
    /// availability flag, not the SDK's live state.
    /// </summary>
    void OnUpsellAvailable()
    {
        if(!IsZenmezaAvailable())
        {
            return;
        }

        // Blocks a second upsell during the same game-over until OnGameEnd clears the flag.
        if(upsell_shown_this_loop)
        {
            return;
        }

        // For example, with 2 games until the first upsell and 3 between upsells, the countdown
        // reads 1 after the first active game and 0 after the second. The upsell then shows and
        // the countdown goes back to 3.
        if(num_games_between_upsell != -1 && show_upsell_countdown <= 0)
        {
            LaunchUpsell();
            upsell_shown_this_loop = true;
            // The countdown is reset even when LaunchUpsell returns early without showing
            // anything.
            show_upsell_countdown = num_games_between_upsell;
        }
    }

    void LaunchUpsell()
    {        
        if(upsell_popup == null)
        {
            return;
        }

        // Do not show if campaign upsell is active
        if(brand_campaign_manager != null && brand_campaign_manager.CampaignData != null && brand_campaign_manager.CampaignData.num_games_between_campaign_upsell >= 0)
        {
            return;
        }
        
        upsell_popup.SetTitle("ID_ZENMEZA_UPSELL_POPUP_TITLE");
        upsell_popup.SetLargeImage(null);
        upsell_popup.SetMelriLorPointsImageVisible(true);
        upsell_popup.SetBubbleText("ID_ZENMEZA_UPSELL_POPUP_DESC", current_zenmeza_words_desc, true);

        // Unity's integer Random.Range excludes its upper bound, so the index falls between 0 and
        // Count minus 1.
        String example_word = current_zenmeza_words[UnityEngine.Random.Range(0, current_zenmeza_words.Count)];

        upsell_popup.SetExampleWord(example_word);
        // The sub-text gets the number of other words in the list besides the example; for a
        // 12-word list that is "11".
        upsell_popup.SetWordSubText("ID_ZENMEZA_UPSELL_POPUP_SUBTEXT", (current_zenmeza_words.Count - 1).ToString());
        upsell_popup.SetMelriLorPointsSmallLogoVisible(false);
        upsell_popup.LaunchPopup();
    }
    
    /// <summary>
    /// The SDK check comes before the network check, so with both failing the player sees the
    /// unavailable message rather than the offline one.
    /// </summary>
    public void LaunchRewardsPage()
    {
        if(!IsZenmezaSDKEnabled())
        {
            LaunchFeedbackPopup("ID_ZENMEZA_UNAVAILABLE");
            return;
        }
        
        if(NetworkState.CurrentState != NetworkState.Status.Online)
        {
            LaunchFeedbackPopup("ID_MARKETPLACE_OFFLINE");
            return;
        }
    
        Zenmeza.ShowRewardsPage();
    }

    public void CloseRewardsPage()
    {
        Zenmeza.hideRewardsPage();
    }

    public void LaunchUserAccountScreen()
    {
        // Unlike LaunchRewardsPage, this method does no availability or network check before
        // calling the SDK.
        Zenmeza.instance.zenmezaAccountPage.ShowAccountPage();
    }

    public void CloseUserAccountScreen()
    {
        Zenmeza.instance.zenmezaAccountPage.HideAccountPage();
    }

    public void OnUpdateAccountClicked()
    {
        // Switch on the overall input shield
        if(input_shield != null)
        {
            // The shield blocks UI input while the SDK handles the account update;
            // onPostUserSessionEmailOnlyFailed switches it off again.
            input_shield.SetActive(true);
            input_shield_on_from_user_update = true;
        }

        Zenmeza.instance.zenmezaAccountPage.OnUpdateAccountButtonPressed();
    }

    public void OnZenmezaSupportClicked()
    {
        // EscapeURL encodes spaces as "+", but mailto URIs use percent-encoding, where "+" stays a
        // literal plus, so each plus is rewritten as %20.
        string subject = WWW.EscapeURL("FourLetters Zenmeza Support").Replace("+", "%20");

        Application.OpenURL("mailto:customersupport@zenmeza.com?subject="+subject);
    }

    public void OnZenmezaToSClicked()
    {
        Application.OpenURL("http://www.zenmeza.com/terms-service/");
    }

    public void OnZenmezaPrivacyPolicyClicked()
    {
        Application.OpenURL("http://www.zenmeza.com/privacy-policy/");
    }

    /// <summary>
    /// Does nothing unless both the popup and its cached Text exist. Setting the key and calling
    /// OnLocalize right away updates the message before the player reads it.
    /// </summary>
    public void LaunchFeedbackPopup(string error_message_key)
    {
        if(feedback_popup == null || feedback_popup_text == null)
            return;

        feedback_popup.SetActive(true);
        UILocalise loc = feedback_popup_text.GetComponent<UILocalise>();
        loc.SetKey(error_message_key);
        loc.OnLocalize();
    }

    /// <summary>
    /// Handles SDK initialisation success. It still checks the SDK's enabled flag, so a success
    /// with points switched off in remote config changes nothing.
    /// </summary>
    public void onZenmezaInitSuccess()
    {
        if(!IsZenmezaSDKEnabled())
        {
            return;
        }

        // Show the settings button now that the Zenmeza SDK has been initialised
        if(zenmeza_settings_button)
        {
            zenmeza_settings_button.SetActive(true);
        }

        // Store the global availability flag
        Singleton<ProfileManager>.Instance.SetZenmezaAvailable(true);
    }
    
    public void onZenmezaFailed()
    {
    }

    public void onZenmezaSuccess()
    {
    }

    public void onAchievementReachedFailed()
    {
        // Failure and success both funnel into AchievementReachedResultReceived with the outcome
        // as a flag.
        AchievementReachedResultReceived(false);
    }

    public void onAchievementReachedSuccess()
    {
        AchievementReachedResultReceived(true);
    }
    
    private void AchievementReachedResultReceived(bool succeeded)
    {         
        // The previous state, normally SENDING from OnGameEnd, is captured before being
        // overwritten and handed to the results banner.
        ZENMEZA_ACHIEVEMENT_SEND_STATE prev_achievement_state = achievement_send_state;
        achievement_send_state = succeeded ? ZENMEZA_ACHIEVEMENT_SEND_STATE.SEND_SUCCESS : ZENMEZA_ACHIEVEMENT_SEND_STATE.SEND_FAILED;
                
        // These variables are set in the base achievement class
        if(achievement_send_state == ZENMEZA_ACHIEVEMENT_SEND_STATE.SEND_FAILED)
        {
            // A failure caused by a daily cap is reported as SEND_SUCCESS with the matching limit
            // flag set. The player and global flags are checked separately, so both can end up
            // set.
            if(ZenmezaGui_BaseAchievementsPage.daily_max_reached)
            {
                daily_limit_reached = true;
                achievement_send_state = ZENMEZA_ACHIEVEMENT_SEND_STATE.SEND_SUCCESS;
            }

            if(ZenmezaGui_BaseAchievementsPage.global_daily_max_reached)
            {
                global_daily_limit_reached = true;
                achievement_send_state = ZENMEZA_ACHIEVEMENT_SEND_STATE.SEND_SUCCESS;
            }
        }

        if(results_banner_manager)
        {
            // The banner is told only when it is assigned; it can read the new state and limit
            // flags through the accessors.
            results_banner_manager.OnZenmezaAchievementSendComplete(prev_achievement_state);
        }
    }

    /// <summary>
    /// Redemption errors are checked even on the success path. The success popup and analytics
    /// happen only when none of the rewards page's error flags are set.
    /// </summary>
    public void onPostUserRewardEmailRedemptionSuccess()
    {
        // Switch off the overall input shield
        if(input_shield != null)
        {
            input_shield.SetActive(false);
        }

        if(CheckForRedemptionErrors())
            return;

        LaunchFeedbackPopup("ID_REDEEM_SUCCESS");

        // Analytics go through the campaign manager, so a redemption is recorded only while
        // campaign data is loaded.
        if(brand_campaign_manager != null && brand_campaign_manager.CampaignData != null)
        {
            List<string> keys = new List<string>();
            List<string> values = new List<string>();
            
            keys.Add("Zenmeza Reward Name");
            // Holds the name set by SetCurrentRewardBeingRedeemed, or an empty string if none was
            // set.
            values.Add(reward_being_redeemed);
            brand_campaign_manager.SendAnalyticsEvent("Zenmeza Marketplace", "Zenmeza Reward Redeemed", "Middle", false, 1, -1.0f, keys, values);
        }
    }

    public void onPostUserRewardEmailRedemptionFailed()
    {
        // Switch off the overall input shield
        if(input_shield != null)
        {
            input_shield.SetActive(false);
        }

        // Any specific error message takes priority over the generic failure popup below.
        if(CheckForRedemptionErrors())
	        return;
        
        LaunchFeedbackPopup("ID_REDEEM_UNKNOWN_FAILURE");
    }
    
    /// <summary>
    /// The first matching flag wins, in this order: not enough points, redemption limit, unknown
    /// error, invalid email. Only one popup is shown and true is returned; with no flags set, it
    /// returns false and shows nothing.
    /// </summary>
    public bool CheckForRedemptionErrors()
    {
        if(ZenmezaGui_BaseRewardsPage.could_not_afford)
        {
            LaunchFeedbackPopup("ID_REDEEM_NOT_ENOUGH_POINTS");
            return true;
        }

        if(ZenmezaGui_BaseRewardsPage.redemption_maxed)
        {
            LaunchFeedbackPopup("ID_REDEMPTION_LIMIT_REACHED");
            return true;
        }

        if(ZenmezaGui_BaseRewardsPage.unknown_error)
        {
            LaunchFeedbackPopup("ID_REDEEM_UNKNOWN_FAILURE");
            return true;
        }

        if(ZenmezaGui_BaseRewardsPage.invalid_email)
        {
            LaunchFeedbackPopup("ID_REDEEM_INVALID_EMAIL");
            return true;
        }

        return false;
    }

    public void onPostUserSessionEmailOnlySuccess()
    {
    }

    /// <summary>
    /// Switches the shield off and shows one popup: invalid email when the account page flagged it,
    /// otherwise the generic login failure.
    /// </summary>
    public void onPostUserSessionEmailOnlyFailed()
    {
        // Switch off the overall input shield
        if(input_shield != null)
        {
            input_shield.SetActive(false);
        }

        if(ZenmezaGui_BaseAccountPage.invalid_email)
        {
            LaunchFeedbackPopup("ID_LOGIN_INVALID_EMAIL");
        }
        else
        {
            LaunchFeedbackPopup("ID_LOGIN_UNKNOWN_FAILURE");
        }
    }

    // Init the word list for MELRILOR
    void InitMelriLorZenmezaWordsList()
    {
        // The lists are rebuilt on each call. category_list and melrilor_word_lists are filled in
        // the same order, so the name at an index describes the list at that index.
        melrilor_word_lists = new List<List<string>>();

        // ADD IN ALL THE LISTS

        List<string> category_list = new List<string>();
        // Category names double as the description shown in the upsell popup bubble text.
        category_list.Add("CLOTHES");

        // ADD THE LIST
        List<string> clothes = new List<string>();
        
        clothes.Add("COAT");
        clothes.Add("CUFF");
        clothes.Add("GOWN");
        clothes.Add("HOOD");
        clothes.Add("SARI");
        clothes.Add("SASH");
        clothes.Add("SHOE");
        clothes.Add("SOCK");
        clothes.Add("SUIT");
        clothes.Add("TEES");
        clothes.Add("TIES");
        clothes.Add("TOGA");

        melrilor_word_lists.Add(clothes);

        category_list.Add("HORROR");

        // ADD THE LIST
        List<string> horror = new List<string>();

        horror.Add("AXES");
        horror.Add("BONE");
        horror.Add("CHOP");
        horror.Add("CUTS");
        horror.Add("DEAD");
        horror.Add("EVIL");
        horror.Add("FEAR");
        horror.Add("GORE");
        horror.Add("LIMB");
        horror.Add("MAIM");
        horror.Add("SLAY");
        horror.Add("STAB");

        melrilor_word_lists.Add(horror);

        category_list.Add("FAIRY TALE");

        // ADD THE LIST
        List<string> fairy_tale = new List<string>();

        fairy_tale.Add("BALL");
        fairy_tale.Add("FROG");
        fairy_tale.Add("GOLD");
        fairy_tale.Add("HAIR");
        fairy_tale.Add("HOOD");
        fairy_tale.Add("HUFF");
        fairy_tale.Add("KISS");
        fairy_tale.Add("PIGS");
        fairy_tale.Add("PUFF");
        fairy_tale.Add("SHOE");
        fairy_tale.Add("SPIN");
        fairy_tale.Add("WOLF");

        melrilor_word_lists.Add(fairy_tale);

        category_list.Add("MUSIC");

        // ADD THE LIST
        List<string> music = new List<string>();

        music.Add("ARIA");
        music.Add("BAND");
        music.Add("BEAT");
        music.Add("CLAP");
        music.Add("CLEF");
        music.Add("DRUM");
        music.Add("DUET");
        music.Add("FANS");
        music.Add("GIGS");
        music.Add("RIFF");
        music.Add("ROCK");
        music.Add("SING");

        melrilor_word_lists.Add(music);

        category_list.Add("FOOT");

        // ADD THE LIST
        List<string> foot = new List<string>();

        foot.Add("ARCH");
        foot.Add("BOOT");
        foot.Add("FEET");
        foot.Add("FOOT");
        foot.Add("HEEL");
        foot.Add("LIMP");
        foot.Add("SHOE");
        foot.Add("SOLE");
        foot.Add("STEP");
        foot.Add("TOES");
        foot.Add("TROD");
        foot.Add("WALK");
        
        melrilor_word_lists.Add(foot);

        category_list.Add("GAME");

        // ADD THE LIST
        List<string> game = new List<string>();

        game.Add("APPS");
        game.Add("BETA");
        game.Add("BUGS");
        game.Add("CODE");
        game.Add("DATA");
        game.Add("FREE");
        game.Add("GAME");
        game.Add("HACK");
        game.Add("PLAY");
        game.Add("TEST");
        game.Add("TEXT");
        game.Add("USER");

        melrilor_word_lists.Add(game);

        category_list.Add("SLEEPING");

        // ADD THE LIST
        List<string> sleeping = new List<string>();

        sleeping.Add("ABED");
        sleeping.Add("BEDS");
        sleeping.Add("COTS");
        sleeping.Add("COZY");
        sleeping.Add("DARK");
        sleeping.Add("DOZE");
        sleeping.Add("LAZE");
        sleeping.Add("LAZY");
        sleeping.Add("NAPS");
        sleeping.Add("REST");
        sleeping.Add("SOFA");
        sleeping.Add("YAWN");

        melrilor_word_lists.Add(sleeping);

        category_list.Add("TIME");

        // ADD THE LIST
        List<string> time = new List<string>();

        time.Add("AEON");
        time.Add("AGES");
        time.Add("DAWN");
        time.Add("DAYS");
        time.Add("DUSK");
        time.Add("EONS");
        time.Add("ERAS");
        time.Add("MORN");
        time.Add("NOON");
        time.Add("PASS");
        time.Add("TIME");
        time.Add("WEEK");

        melrilor_word_lists.Add(time);

        category_list.Add("SAILING");

        // ADD THE LIST
        List<string> sailing = new List<string>();

        sailing.Add("AHOY");
        sailing.Add("BAIL");
        sailing.Add("BOAT");
        sailing.Add("BOOM");
        sailing.Add("CREW");
        sailing.Add("GALE");
        sailing.Add("KEEL");
        sailing.Add("RILL");
        sailing.Add("SAIL");
        sailing.Add("SHIP");
        sailing.Add("WAVE");
        sailing.Add("WIND");

        melrilor_word_lists.Add(sailing);

        category_list.Add("FOOD");

        // ADD THE LIST
        List<string> food = new List<string>();

        food.Add("BAKE");
        food.Add("BOIL");
        food.Add("BOWL");
        food.Add("CAKE");
        food.Add("CHEF");
        food.Add("CHOP");
        food.Add("COOK");
        food.Add("LOAF");
        food.Add("OVEN");
        food.Add("PORK");
        food.Add("STEW");
        food.Add("STIR");

        melrilor_word_lists.Add(food);

        category_list.Add("CHURCH");

        // ADD THE LIST
        List<string> church = new List<string>();

        church.Add("ALMS");
        church.Add("AMEN");
        church.Add("APSE");
        church.Add("BELL");
        church.Add("BOOK");
        church.Add("FONT");
        church.Add("HOLY");
        church.Add("HYMN");
        church.Add("NAVE");
        church.Add("PEWS");
        church.Add("ROOD");
        church.Add("SOUL");

        melrilor_word_lists.Add(church);

        category_list.Add("BODY");

        // ADD THE LIST
        List<string> body = new List<string>();

        body.Add("ARMS");
        body.Add("BACK");
        body.Add("BROW");
        body.Add("BUTT");
        body.Add("EARS");
        body.Add("FACE");
        body.Add("HAIR");
        body.Add("HEAD");
        body.Add("LEGS");
        body.Add("LIPS");
        body.Add("NECK");
        body.Add("NOSE");

        melrilor_word_lists.Add(body);

        category_list.Add("TITLE");

        // ADD THE LIST
        List<string> title = new List<string>();

        title.Add("CZAR");
        title.Add("DAME");
        title.Add("DUKE");
        title.Add("EARL");
        title.Add("KING");
        title.Add("LADY");
        title.Add("LORD");
        title.Add("MAAM");
        title.Add("RAJA");
        title.Add("RANI");
        title.Add("SIRE");
        title.Add("TSAR");

        melrilor_word_lists.Add(title);

        category_list.Add("GADGET");

        // ADD THE LIST
        List<string> gadget = new List<string>();

        gadget.Add("AXLE");
        gadget.Add("BEEP");
        gadget.Add("BELL");
        gadget.Add("BOLT");
        gadget.Add("COGS");
        gadget.Add("DIAL");
        gadget.Add("DING");
        gadget.Add("GEAR");
        gadget.Add("KNOB");
        gadget.Add("NUTS");
        gadget.Add("PIPE");
        gadget.Add("TOOL");

        melrilor_word_lists.Add(gadget);

        category_list.Add("SUPERHERO");

        // ADD THE LIST
        List<string> superhero = new List<string>();

        superhero.Add("BLAM");
        superhero.Add("CAPE");
        superhero.Add("DUOS");
        superhero.Add("EPIC");
        superhero.Add("FLEW");
        superhero.Add("FOIL");
        superhero.Add("HELP");
        superhero.Add("HERO");
        superhero.Add("HULK");
        superhero.Add("LEAP");
        superhero.Add("SAVE");
        superhero.Add("TEAM");

        melrilor_word_lists.Add(superhero);

        category_list.Add("FILM NOIR");

        // ADD THE LIST
        List<string> film_noir = new List<string>();

        film_noir.Add("CLUB");
        film_noir.Add("CLUE");
        film_noir.Add("COAT");
        film_noir.Add("COSH");
        film_noir.Add("DARK");
        film_noir.Add("DENS");
        film_noir.Add("FEDS");
        film_noir.Add("GANG");
        film_noir.Add("GUNS");
        film_noir.Add("HERO");
        film_noir.Add("MOLL");
        film_noir.Add("VICE");

        melrilor_word_lists.Add(film_noir);

        category_list.Add("SPORT");

        // ADD THE LIST
        List<string> sport = new List<string>();

        sport.Add("BALL");
        sport.Add("BATS");
        sport.Add("FOUL");
        sport.Add("GOLF");
        sport.Add("JUDO");
        sport.Add("KICK");
        sport.Add("LUDO");
        sport.Add("OARS");
        sport.Add("PLAY");
        sport.Add("POLO");
        sport.Add("POOL");
        sport.Add("RACE");

        melrilor_word_lists.Add(sport);

        // THIS SHOULD MATCH THE UPSELL POPUP MESSAGE
        category_list.Add("HORSE");

        // ADD THE LIST
        List<string> horse = new List<string>();

        horse.Add("BUCK");
        horse.Add("FOAL");
        horse.Add("HOOF");
        horse.Add("MANE");
        horse.Add("POLO");
        horse.Add("PONY");
        horse.Add("REIN");
        horse.Add("RIDE");
        horse.Add("ROAN");
        horse.Add("RODE");
        horse.Add("TAIL");
        horse.Add("TROT");

        melrilor_word_lists.Add(horse);
        
        // Days are counted from DateTime.MinValue in UTC, so every device picks the same list and
        // switches at UTC midnight on a cycle boundary.
        TimeSpan timeDiff = DateTime.UtcNow - DateTime.MinValue;
        
        // word_list_cycle_in_days must be positive; zero throws DivideByZeroException.
        int num_weeks_since_start = timeDiff.Days / word_list_cycle_in_days;
        
        // There are 18 lists. For example, 735000 days divided by 7 gives 105000 cycles, and
        // 105000 mod 18 is 6, which selects the SLEEPING list.
        int list_index = num_weeks_since_start % melrilor_word_lists.Count;

        // Set the current words as the list we want
        current_zenmeza_words = melrilor_word_lists[list_index];
        // The list is chosen once per Initialise, so a running session keeps the same list until
        // Initialise runs again.
        current_zenmeza_words_desc = category_list[list_index];
    }

    #region PUBLIC_VARIABLES    

    public string androidAppID;
    /// <summary>
    /// The stored iOS app id is not passed to Zenmeza.init.
    /// </summary>
    public string iOSAppID;  
    
    #endregion
    
    #region PRIVATE_VARIABLES

    /// <summary>
    /// Set only at the end of Initialise; OnRemoteConfigReceived reads it to avoid a second
    /// initialisation.
    /// </summary>
    private bool initialised = false;

    // Zenmeza Word Lists
    private List<List<string>> melrilor_word_lists = null;
    /// <summary>
    /// Public so the cycle length can be set on the component; with the default of 7, the list
    /// changes weekly.
    /// </summary>
    public int word_list_cycle_in_days = 7;    

    // Current Word list - Refreshes each cycle
    private List<string> current_zenmeza_words = null;
    /// <summary>
    /// Holds the category name of the current list, used as the upsell bubble text.
    /// </summary>
    private string current_zenmeza_words_desc = null;
    
    // Toggle to stop words being counted before it is setup
    private bool zenmeza_game_active = false;
    
    // Used to determine how many gold shields to award to the user (the exponent) [1, 4, 9, 16, 25] and how many 100pts rewards to award
    private int num_zenmeza_words_spelled = 0;

    // Zenmeza button parents
    public GameObject zenmeza_settings_button = null;
    
    public GameObject feedback_popup;
    public GameObject feedback_popup_text_object;
    private Text feedback_popup_text = null;
    public GameObject input_shield;

    /// <summary>
    /// Stays null when no clip is assigned.
    /// </summary>
    private AudioSource zenmeza_word_spelled_audio = null;    
    public AudioClip zenmeza_word_spelled_clip = null;

    public ResultsBannerManager results_banner_manager = null;
    public BrandCampaignManager brand_campaign_manager = null;

    /// <summary>
    /// Also writable through AchievementSendState, so other code can change it between a send and
    /// its result.
    /// </summary>
    private ZENMEZA_ACHIEVEMENT_SEND_STATE achievement_send_state  = ZENMEZA_ACHIEVEMENT_SEND_STATE.NONE;
    
    /// <summary>
    /// Static, so it is shared across instances. OnUpdateAccountClicked sets it whenever it raises
    /// the shield.
    /// </summary>
    public static bool input_shield_on_from_user_update = false;    
    /// <summary>
    /// Replaced from remote config; a game's points are this value times the matched word count.
    /// </summary>
    private int num_points_per_word = 1;
    /// <summary>
    /// A value of -1 disables upsells; otherwise this is the countdown value restored after each
    /// upsell.
    /// </summary>
    private int num_games_between_upsell = -1;
    /// <summary>
    /// Counts down once per active game; an upsell can show once it reaches zero or below.
    /// </summary>
    private int show_upsell_countdown = -1; // As given by remote config - Controlled by AB Tests

    // Used to display daily limit reached message over global limit message
    private bool daily_limit_reached = false;
    /// <summary>
    /// Both flags are cleared at each game start and set only by the debug option or a capped
    /// failure result.
    /// </summary>
    private bool global_daily_limit_reached = false;

    private string reward_being_redeemed = String.Empty;
    
    // UPSELLS
    public MelriLorPointsPopup upsell_popup = null;
    /// <summary>
    /// Guards against more than one upsell per game-over.
    /// </summary>
    private bool upsell_shown_this_loop = false;

    // DEBUGGING
    public bool debug_always_daily_limit_reached = false;
    /// <summary>
    /// Both debug switches are public and read directly, in OnGameEnd and OnWordSpelled.
    /// </summary>
    public bool debug_all_words_earn_points = false;
    
    #endregion
    
    #region ACCESSORS

    public ZENMEZA_ACHIEVEMENT_SEND_STATE AchievementSendState
    {
        get { return achievement_send_state; }
        set { achievement_send_state = value; }
    }

    /// <summary>
    /// The banner can read these after a send completes; they stay valid until the next game start
    /// resets them.
    /// </summary>
    public int NumZenmezaWordsSpelled  { get { return num_zenmeza_words_spelled; } }
    public bool DailyMelriLorPointsLimitReached { get { return daily_limit_reached; } }
    public bool GlobalDailyMelriLorPointsLimitReached { get { return global_daily_limit_reached; } }
    public int ZenmezaPointsPerWord { get { return num_points_per_word; } }
  
    #endregion
}
