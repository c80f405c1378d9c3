/*
 * Drives the main menu: on each entry it reloads remote config and refreshes the high score. It
 * then picks which top panel the top-panel Animator shows (title, Facebook connect upsell or
 * leaderboard) and refreshes banner adverts and new-item badges. Panels are switched by writing an
 * id to the Animator's "panel_id" integer, and the Show methods skip that write when the Animator
 * is already in the matching state. Leaderboard, login, store and profile-image singletons call
 * back in after Start subscribes, re-running the panel choice or rebuilding the leaderboard list.
 * The rebuild fills a scroll list around the player's row and stores a scroll target that Update
 * applies once the panel is active. OnScreenEntry must run before the animator-dependent handlers,
 * since the animators are only looked up on its first call.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using MelriLor;
using FenbeLio = MelriLor.FenbeLio;

using MelriLor.Core;

public class MainMenuScreen : UISceneBase 
{
    /// <summary>
    /// Values written to the "panel_id" integer parameter of the top-panel Animator to choose which
    /// panel it moves to.
    /// </summary>
    private const int top_panel_id_title = 0;
    private const int top_panel_id_leaderboard = 1;
    private const int top_panel_id_connect = 2;

    private Animator top_panel_animator;

    private GameObject leaderboard_panel;
    private GameObject leaderboard_container;
    public GameObject leaderboard_entry_prefab;
    public GameObject leaderboard_upsell_prefab;
    private LeaderboardUIEntry leaderboard_first_entry;
    
    private Animator menustrip_animator;
    /// <summary>
    /// Desired open state of the menu strip, set from outside through SetMenuUp and applied to the
    /// strip's "active" bool on each screen entry.
    /// </summary>
    private bool menu_up;

    /// <summary>
    /// Vertical normalized scroll position computed by ShowLeaderboardPanel, where 1 is the top of
    /// the list and 0 the bottom; it is held until Update can apply it.
    /// </summary>
    private float leaderboard_panel_target_pos;
    private bool update_leaderboard_panel_on_active;
    /// <summary>
    /// Maps a user ID to the row currently showing that user's score, including the header row for
    /// rank 0, so a downloaded profile image refreshes only the matching row; it is replaced with
    /// an empty map on every strip.
    /// </summary>
    private Dictionary<double, LeaderboardUIEntry> leaderboard_objects;

    /// <summary>
    /// True until the first OnScreenEntry caches the animators.
    /// </summary>
    private bool first_entry = true;

    public static event Action OnMainMenuEnter;

    public MainMenuScreen()
    {
        
    }

    public override void Start()
    {
        base.Start();
        // The map must exist before the image-downloaded handler can fire, since that handler
        // looks users up in it.
        leaderboard_objects = new Dictionary<double, LeaderboardUIEntry>();
        Singleton<LeaderboardManager>.Instance.EventLeaderboardResultsReturned += OnLeaderboardStateChanged;
        Singleton<ProfileManager>.Instance.EventLoginStateChanged += OnLoginStateChanged;
        Singleton<ProfileManager>.Instance.EventLoginFailed += OnLoginFailed;
        Singleton<Store>.Instance.DisableAdsPurchasedEvent += OnDisableAdsPurchased;
        Singleton<ProfileImageManager>.Instance.EventImageDownloaded += OnProfileImageDownloaded;
    }

    public override void Update()
    {
        base.Update();
        // The scroll position is applied here rather than in ShowLeaderboardPanel because the
        // leaderboard panel may still be inactive while the Animator switches to it; the flag
        // keeps the value pending until the panel's GameObject is active, then it is applied once
        // and cleared.
        if(update_leaderboard_panel_on_active == true)
        {
            if(leaderboard_panel.activeSelf == true)
            {
                GameObject scroll_view = transform.FindChild("TopPanel/Online/Leaderboard/ScrollRect").gameObject;
                scroll_view.GetComponent<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition = leaderboard_panel_target_pos;
                update_leaderboard_panel_on_active = false;
            }
        }
    }

    protected override void HandleBackButton()
    {
        // Back presses do nothing while the UI controller reports the input shield active;
        // otherwise the main flow moves to the quit popup.
        if (ui_controller.IsInputShieldActive())
        {
            return;
        }
        ui_controller.SetMainFlowTrigger("mainMenu_to_quitPopup");
    }

    private void OnFirstScreenEntry()
    {
        Log.Debug("OnFirstScreenEntry - main menu");
        // Animator lookups are cached once here, and every later entry and panel switch relies on
        // them.
        menustrip_animator = transform.FindChild("MenuStrip").GetComponent<Animator>();
        top_panel_animator = transform.FindChild("TopPanel").GetComponent<Animator>();

        first_entry = false;
        menu_up = false;
    }

    private void UpdateHighScoreDisplay()
    {
        Text high_score_label = transform.FindChild("TopPanel/HighScore/Value").gameObject.GetComponent<Text>();
        high_score_label.text = Singleton<OverallStatsTracker>.Instance.StatHighScore.ToString();
    }

    private bool ShouldShowTitleOverride()
    {
        // Example: with PlayCountBeforeFacebookConnect at 3, a player with 2 games played gets the
        // title panel regardless of login state; from the third game on, the online checks decide.
        return Singleton<OverallStatsTracker>.Instance.StatGameCount < Singleton<RemoteConfigSettings>.Instance.PlayCountBeforeFacebookConnect;
    }

    public void OnScreenEntry()
    {
        // Remote config is reloaded first so the title-override threshold read below uses current
        // values.
        Singleton<RemoteConfigSettings>.Instance.Reload();
        Input.multiTouchEnabled = false;
        Log.Debug("OnScreenEntry - main menu");

        // On a return visit the top panel is snapped back to its decider state with a zero-length
        // cross-fade instead of re-caching the animators.
        if (first_entry == true)
        {
            OnFirstScreenEntry();
        }
        else
        {
            // force this animator to update asap, so the annoying panel switching on the main menu doesn't happen
            top_panel_animator.CrossFade("ui_mainMenu_topPanel_decider", 0f);
        }

        UpdateHighScoreDisplay();

        // Panel choice in priority order: title while under the play-count threshold; title when
        // the server connection isn't ready; connect upsell when not Facebook-authenticated or
        // auth failed; leaderboard when the cached Normal board has at least one entry; title
        // otherwise.
        if (ShouldShowTitleOverride())
        {
            ShowTitlePanel();
        }
        else if(FenbeLio.CoreObjectManager.ServerConnection.IsReady == true)
        {
            if(Singleton<ProfileManager>.Instance.IsFacebookAuthenticated() == false
                || Singleton<ProfileManager>.Instance.AuthFailed == true)
            {
                ShowConnectUpsellPanel();
            }
            else if (Singleton<LeaderboardManager>.Instance.GetLeaderboardEntryCount(GameDefines.ELeaderboard.Normal) >= 1)
            {
                ShowLeaderboardPanel();
            }
            else
            {
                ShowTitlePanel();
            }
        } else {
			ShowTitlePanel();
		}
        
        // A fresh leaderboard is requested for logged-in players; its result arrives later through
        // OnLeaderboardStateChanged, which may replace the panel chosen above.
        if(Singleton<ProfileManager>.Instance.IsLoggedIn() == true)
        {
            Singleton<LeaderboardManager>.Instance.RequestLeaderboard(GameDefines.ELeaderboard.Normal);
        }
        RefreshBannerAdvertState();
        RefreshCallouts();

        // The strip's bool follows menu_up, and when open it jumps straight to the active state
        // instead of animating in.
        menustrip_animator.SetBool("active", menu_up);
        if(menu_up == true)
        {
            menustrip_animator.CrossFade("ui_mainMenu_menuStrip_active", 0f);
        }


        // Resumes the cross-promotion that OnButtonPress_GameStart pauses.
        Singleton<CrossPromo.CrossPromo>.Instance.Resume();

        Singleton<AudioController>.Instance.StopResultsMusic();

        // Subscribers are notified last, after panel, banner and badge state is set.
        if(OnMainMenuEnter != null)
        {
            OnMainMenuEnter();
        }
    }

    private void OnDisableAdsPurchased()
    {
        RefreshBannerAdvertState();
    }

    private void RefreshBannerAdvertState()
    {
        // The remove-ads button is shown exactly when banners are shown, so after a remove-ads
        // purchase both go away together; banner sizing is refreshed last so layout matches the
        // new banner visibility.
        GameObject remove_adverts_button = transform.FindChild("MenuStrip/Holder/RemoveAdvertsButton").gameObject;
        remove_adverts_button.SetActive(Singleton<ProfileManager>.Instance.ShouldShowBannerAdverts());

        if (Singleton<ProfileManager>.Instance.ShouldShowBannerAdverts())
        {
            Singleton<AdManager>.Instance.ShowBanner();
        }
        else
        {
            Singleton<AdManager>.Instance.HideBanner();
        }

        Singleton<UIController>.Instance.RefreshBannerAdSizing();
    }

    private void RefreshCallouts()
    {
        GameObject more_button_callout = transform.FindChild("MenuStrip/Holder/MoreButton/NewBadge").gameObject;
        GameObject achievements_button_callout = transform.FindChild("MenuStrip/Holder/LayoutGroup/AchievementsButton/NewBadge").gameObject;
        GameObject dictionary_button_callout = transform.FindChild("MenuStrip/Holder/LayoutGroup/DictionaryButton/NewBadge").gameObject;

        // The More button's badge is the OR of the two per-button badges, so it shows when either
        // item behind it has something new.
        bool should_show_achievements_callout = Singleton<AchievementsManager>.Instance.ShouldShowCallouts();
        bool should_show_dictionary_callout = Singleton<DictionaryManager>.Instance.GetAnyNewWords();

        more_button_callout.SetActive(should_show_achievements_callout || should_show_dictionary_callout);
        achievements_button_callout.SetActive(should_show_achievements_callout);
        dictionary_button_callout.SetActive(should_show_dictionary_callout);
    }

    public void OnButtonPress_GameStart()
    {
        // The dictionary is reloaded only when its config version differs from the remote
        // config's, so a config change picked up on menu entry reaches the game before it starts.
        if (Singleton<DictionaryManager>.Instance.CurrentRemoteConfigVersion != Singleton<RemoteConfigSettings>.Instance.CurrentRemoteConfigResourceVersion)
        {
            Singleton<DictionaryManager>.Instance.ReloadDictionaryWithConfig();
        }

        ui_controller.OnButtonPress_GameStart();
        Singleton<CrossPromo.CrossPromo>.Instance.Pause();
    }

    public void OnButtonPress_PurchaseDisableAds()
    {
        Singleton<Store>.Instance.PurchaseDisableAds();
    }

    public void OnButtonPress_InviteFriends()
    {
        FenbeLio.Services.UserService user_service = FenbeLio.CoreObjectManager.ServiceManager.GetService<FenbeLio.Services.UserService>();
        FenbeLio.User user = user_service.CurrentUser;

        // Invites are sent only for users whose primary auth is Facebook; a logged-out Facebook
        // session logs in first and passes the login request to DoInviteFriends, while an existing
        // session calls it directly with null.
        if (user.PrimaryAuthService.Type == "facebook")
        {
            if(MelriLor.Social.FacebookManager.Instance.IsLoggedIn == false)
            {
                MelriLor.Social.FacebookManager.Instance.Login(DoInviteFriends);
            }
            else
            {
                DoInviteFriends(null);
            }
        }
    }

    public void DoInviteFriends(MelriLor.Social.FacebookRequest loginRequest)
    {
        // A null request means no login was needed; otherwise the invite dialog opens only when
        // the login request completed without error.
        if (loginRequest == null || (loginRequest.IsComplete == true && loginRequest.IsErrored == false))
        {
            Data.StringTableData string_table = Data.Database.Instance.GetData<Data.StringTableData>();

            String title = string_table.Translate(GameDefines.FacebookInviteMessageTitle);

            // Only the translated message and title are filled in; the other request fields are
            // left null or empty.
            MelriLor.Social.FacebookAppRequestConfig config = new MelriLor.Social.FacebookAppRequestConfig(string_table.Translate(GameDefines.FacebookInviteMessageText), null, null, null, null, string.Empty, title);
            MelriLor.Social.FacebookManager.Instance.AppRequest(config, null);
        }
    }

    public void OnButtonPress_ConnectToFacebook()
    {
        Singleton<ProfileManager>.Instance.SignInWithFacebook(null);
    }

    public void OnButtonPress_ToggleMenu()
    {
        // Flips the strip's "active" bool; this does not update menu_up, which only SetMenuUp
        // changes.
        if(menustrip_animator.GetBool("active") == true)
        {
            menustrip_animator.SetBool("active", false);
        }
        else
        {
            menustrip_animator.SetBool("active", true);
        }
    }

    public void ShowTitlePanel()
    {
        // Returns early when the Animator is already in the title state so panel_id isn't
        // rewritten; the connect panel uses the same guard.
        if (top_panel_animator.GetCurrentAnimatorStateInfo(0).IsName("ui_mainMenu_topPanel_title") == true)
        {
            return;
        }

        top_panel_animator.SetInteger("panel_id", top_panel_id_title);
    }

    public void ShowConnectUpsellPanel()
    {
        if (top_panel_animator.GetCurrentAnimatorStateInfo(0).IsName("ui_mainMenu_topPanel_connectUpsell") == true)
        {
            return;
        }
        
        top_panel_animator.SetInteger("panel_id", top_panel_id_connect);
    }

    private void StripLeaderboard()
    {
        if (leaderboard_container == null)
        {
            leaderboard_container = transform.FindChild("TopPanel/Online/Leaderboard/ScrollRect/Content").gameObject;
        }

        // Children are copied into a list before destroying; Unity's Destroy takes effect at the
        // end of the frame, so the old rows stay in the hierarchy until then while new rows are
        // added.
        List<GameObject> children = new List<GameObject>();
        for(int child_index = 0; child_index < leaderboard_container.transform.childCount; child_index ++)
        {
            children.Add(leaderboard_container.transform.GetChild(child_index).gameObject);
        }

        foreach(GameObject child in children)
        {
            GameObject.Destroy(child);
        }

        leaderboard_objects = new Dictionary<double, LeaderboardUIEntry>();
    }

    public void ShowLeaderboardPanel()
    {
        // Unlike the other panels, the list is always rebuilt even when the leaderboard state is
        // already showing, so new results replace old rows.
        if (top_panel_animator.GetCurrentAnimatorStateInfo(0).IsName("ui_mainMenu_topPanel_leaderboard") == false)
        {
            top_panel_animator.SetInteger("panel_id", top_panel_id_leaderboard);
        }

        if (leaderboard_container == null)
        {
            leaderboard_container = transform.FindChild("TopPanel/Online/Leaderboard/ScrollRect/Content").gameObject;
        }
        // The header row for rank 0 is a fixed child rather than an instantiated one, so it is
        // cached once and never stripped.
        if (leaderboard_first_entry == null)
        {
            leaderboard_first_entry = transform.FindChild("TopPanel/Online/Leaderboard/Header/LeaderboardEntry_Leader").gameObject.GetComponent<LeaderboardUIEntry>();
        }

        StripLeaderboard();

        FenbeLio.Services.LeaderboardReadResult result = Singleton<LeaderboardManager>.Instance.GetLeaderboardResult(GameDefines.ELeaderboard.Normal);
        // my_index stays -1 when the player's ID isn't among the results.
        int my_index = -1;
        foreach(FenbeLio.Services.LeaderboardScore score in result.Scores)
        {
            if(score.UserID == Singleton<ProfileManager>.Instance.GetUserID())
            {
                my_index = result.Scores.IndexOf(score);
            }
        }

        // Rank 0 always goes in the header row; an empty board clears it with a null score.
        if(result.Scores.Count > 0)
        {
            leaderboard_first_entry.SetScore(result.Scores[0], my_index == 0);
            leaderboard_objects[result.Scores[0].UserID] = leaderboard_first_entry;
        }
        else
        {
            leaderboard_first_entry.SetScore(null, false);
        }

        // Rows 1 onward form a window of at most 20 in the scroll list. With 10 scores and the
        // player at 5, the else branch gives end 6, start Max(1, -13)=1, then end Min(20, 9)=9, so
        // rows 1 to 9. With 30 scores and the player last at 29, rows 10 to 29. With no scores,
        // my_index -1 equals Count-1, giving end -1, so no rows are added.
        int range_start = 1;
        int range_end = 20;
        if(my_index == 1)
        {
            range_start = 1;
            range_end = Mathf.Min(range_start + 19, result.Scores.Count - 1);
        }
        else if(my_index == result.Scores.Count - 1)
        {
            range_start = Mathf.Max(1, my_index - 19);
            range_end = my_index;
        }
        else 
        {
            range_end = Mathf.Min(result.Scores.Count - 1, my_index + 1);
            range_start = Mathf.Max(1, range_end - 19);
            range_end = Mathf.Min(range_start + 19, result.Scores.Count - 1);
        }

        for (int i = range_start; i <= range_end; i ++)
        {
            GameObject entry = GameObject.Instantiate(leaderboard_entry_prefab);
            entry.transform.SetParent(leaderboard_container.transform);
            // Scale is reset after parenting because SetParent keeps the world-space transform by
            // default, which would otherwise rescale the row to offset the container's scale.
            entry.transform.localScale = new Vector3(1f, 1f, 1f);
            LeaderboardUIEntry ui_entry = entry.GetComponent<LeaderboardUIEntry>();
            ui_entry.SetScore(result.Scores[i], my_index == i);
            leaderboard_objects[result.Scores[i].UserID] = ui_entry;
        }
        // add empty entries if we don't have enough
        if(result.Scores.Count < 5)
        {
            int entries_to_add = 5 - result.Scores.Count;
            for(int i = 0; i < entries_to_add; i ++)
            {
                GameObject entry = GameObject.Instantiate(leaderboard_entry_prefab);
                entry.transform.SetParent(leaderboard_container.transform);
                entry.transform.localScale = new Vector3(1f, 1f, 1f);
                LeaderboardUIEntry ui_entry = entry.GetComponent<LeaderboardUIEntry>();
                ui_entry.SetEmpty();
            }
        }

        // The upsell row is always added last, after the score and padding rows.
        GameObject upsell = GameObject.Instantiate(leaderboard_upsell_prefab);
        upsell.transform.SetParent(leaderboard_container.transform);
        upsell.transform.localScale = new Vector3(1f, 1f, 1f);

        // Players in the top three or in last place snap to the top or bottom; otherwise the
        // position is spread by the player's row from the window's start. Example: window 1 to 9
        // (size 9) with the player at 5 gives 1 - 3/6 = 0.5, the middle of the list.
        if(my_index <= 2)
        {
            leaderboard_panel_target_pos = 1f;
        }
        else if(my_index == result.Scores.Count - 1)
        {
            leaderboard_panel_target_pos = 0f;
        }
        else
        {
            int range_size = range_end - range_start + 1;
            if(range_size <= 3)
            {
                leaderboard_panel_target_pos = 1f;
            }
            else
            {
                leaderboard_panel_target_pos = 1.0f - ((float)(my_index - range_start - 1) / ((float)(range_size) - 3.0f));
            }
        }
        
        leaderboard_panel = transform.FindChild("TopPanel/Online/Leaderboard").gameObject;
        // Leaves the scroll target pending for Update, which applies it once the panel object is
        // active.
        update_leaderboard_panel_on_active = true;

    }

    private void OnLoginStateChanged(bool logged_in)
    {
        // A login outside the title threshold requests the board and shows the connect upsell when
        // Facebook isn't authenticated; the leaderboard itself appears only when results arrive. A
        // Facebook session whose auth failed shows the upsell, and anything else falls back to the
        // title.
        if(logged_in == true && !ShouldShowTitleOverride())
        {
            Singleton<LeaderboardManager>.Instance.RequestLeaderboard(GameDefines.ELeaderboard.Normal);
            if(Singleton<ProfileManager>.Instance.IsFacebookAuthenticated() == false)
            {
                ShowConnectUpsellPanel();
            }
        }
        else if(Singleton<ProfileManager>.Instance.IsFacebookAuthenticated() == true
            && Singleton<ProfileManager>.Instance.AuthFailed == true)
        {
            ShowConnectUpsellPanel();
        }
        else
        {
            ShowTitlePanel();
        }
    }

    private void OnLoginFailed()
    {
        // Same failed-auth rule as OnLoginStateChanged: the upsell only when Facebook is
        // authenticated but auth failed.
        if (Singleton<ProfileManager>.Instance.IsFacebookAuthenticated() == true
            && Singleton<ProfileManager>.Instance.AuthFailed == true)
        {
            ShowConnectUpsellPanel();
        } else {
            ShowTitlePanel();
        }
    }

    private void OnLeaderboardStateChanged(GameDefines.ELeaderboard leaderboard)
    {
        Log.Debug("OnLeaderboardStateChanged");
        // Results for other leaderboards are ignored; only the Normal board drives this screen.
        if (leaderboard != GameDefines.ELeaderboard.Normal)
        {
            return;
        }
        UpdateHighScoreDisplay();
        if(Singleton<LeaderboardManager>.Instance.GetLeaderboardEntryCount(GameDefines.ELeaderboard.Normal) >= 1)
        {
            // Images are requested before the rows are built; they arrive later through
            // OnProfileImageDownloaded, which refreshes only rows still in leaderboard_objects.
            Singleton<ProfileImageManager>.Instance.RequestLeaderboardImages(leaderboard);
            ShowLeaderboardPanel();
        }
        else
        {
            ShowTitlePanel();
        }
    }

    public void SetMenuUp(bool is_menu_up)
    {
        // Only stored here; it takes effect on the next OnScreenEntry.
        menu_up = is_menu_up;
    }

    private void OnProfileImageDownloaded(ProfileImageManager.ProfileImage profile_image)
    {
        Log.Debug("Profile image downloaded - " + profile_image.image_url);
        // Images for users not currently on screen are dropped; the second argument tells the row
        // whether it is the player's own.
        if(leaderboard_objects.ContainsKey(profile_image.user_id) == true)
        {
            leaderboard_objects[profile_image.user_id].RefreshImage(profile_image.user_id, profile_image.user_id == Singleton<ProfileManager>.Instance.GetUserID());
        }
    }
}
