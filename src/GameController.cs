/*
 * Runs one round of a four-letter anagram game. It picks a scrambled entry and lets the player
 * build a word by tapping or dragging the four cross letters into four word slots. It checks the
 * word when the last slot fills, and it drains a timer that correct words refill. The screen is
 * wired first through OnGameScreenCreated, then SetupGame caches the shared managers and mode,
 * StartIntro plays the intro and calls RestartGame to reset state, and StartGame sets game_active
 * so Update begins ticking the timer and tracking drags. Each cross letter and word slot is paired
 * through their used flags and cross links, and AddLetter, RemoveLetter and CondenseWord keep the
 * filled slots packed towards index 0. GameOver ends play when the timer hits zero, and
 * FinaliseGame runs later to apply the foul play checks, save stats and post analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using Data;

/// <summary>
/// Manages all state, process and interactions for the main game loop.
/// </summary>
public class GameController : Singleton<GameController>
{
    /// <summary>
    /// The number of letters to solve for.
    /// </summary>
    private const int NumLetters = 4;

    /// <summary>
    /// The time the player starts with on the easier, slower mode.
    /// </summary>
    private const float InitialTimeRemainingSlow = 200.0f;

    /// <summary>
    /// The time the player starts with on the faster mode.
    /// </summary>
    private const float InitialTimeRemainingFast = 5.0f;

    /// <summary>
    /// The number of words you can get wrong without the animation speeding up.
    /// </summary>
    private const int MaxWrongAnswersBeforeLongAnim = 4;

    /// <summary>
    /// The time the player must solve a word within to get a bonus on the easier, slower mode.
    /// </summary>
    private const float SpeedBonusTimeEasy = 4.0f;

    /// <summary>
    /// The amount of points given for a standard, non-bonus word.
    /// </summary>
    private const int PointsForNormalWord = 1;

    /// <summary>
    /// The number of words solved to flip to high intensity music.
    /// </summary>
    private const int MusicIntensityWordThreshold_High = 40;

    /// <summary>
    /// The number of words solved to flip to medium intensity music.
    /// </summary>
    private const int MusicIntensityWordThreshold_Medium = 20;

    #region debug

    /// <summary>
    /// Whether or not to dump game and overall stats data to the analytics service at the end of the game.
    /// </summary>
    public bool m_DebugDisableAnalytics;

    /// <summary>
    /// Whether to reduce the speed bonus window time when debugging.
    /// </summary>
    public bool m_DebugEasyBonuses;

    /// <summary>
    /// Whether to give a very long time to play with when debugging.
    /// </summary>
    public bool m_DebugSlowTimer;

    /// <summary>
    /// Whether to give very little time to play with when debugging.
    /// </summary>
    public bool m_DebugFastTimer;

    /// <summary>
    /// Whether to show internal information when debugging.
    /// </summary>
    public bool m_DebugShowInfo;

    /// <summary>
    /// Whether to always show NUF when debugging.
    /// </summary>
    public bool m_DebugForceNUF;

    /// <summary>
    /// Whether to disable the finger drag animation.
    /// </summary>
    public bool m_DebugDisableDrag;

    /// <summary>
    /// Whether to allow swiping to clear.
    /// </summary>
    public bool m_DebugEnableSwipeClear;

    /// <summary>
    /// Whether to allow tapping to clear.
    /// </summary>
    public bool m_DebugDisableTapClear;

    #endregion

    #region component-links

    /// <summary>
    /// The profile manager.
    /// </summary>
    private ProfileManager profile_manager;

    /// <summary>
    /// The audio controller.
    /// </summary>
    private AudioController audio_controller;

    /// <summary>
    /// The dictionary manager.
    /// </summary>
    private DictionaryManager dictionary_manager;

    /// <summary>
    /// The overall stats tracker.
    /// </summary>
    private OverallStatsTracker overall_stats;

    #endregion

    #region game-tracking

    /// <summary>
    /// The stats tracker for this game.
    /// </summary>
    private GameStatsTracker game_stats;

    /// <summary>
    /// The letter colours for the game letters.
    /// </summary>
    private LetterColours letter_colours;

    /// <summary>
    /// The animator for this screen.
    /// </summary>
    private Animator screen_animator;

    /// <summary>
    /// The remote config settings.
    /// </summary>
    private RemoteConfigSettings remote_config_settings;

    #endregion

    #region ui-refs
    /// <summary>
    /// Reference to the game screen scene.
    /// </summary>
    private GameObject game_screen;

    /// <summary>
    /// The container for the debug scene.
    /// </summary>
    private GameObject debug_node;

    /// <summary>
    /// The score text field.
    /// </summary>
    private Text score_text;

    /// <summary>
    /// The hint text field.
    /// </summary>
    private UILocalise hint_text;

    /// <summary>
    /// The timer controller.
    /// </summary>
    private TimerController timer_controller;

    #endregion

    #region gameplay-state

    /// <summary>
    /// Whether or not the game is currently active.
    /// </summary>
    private bool game_active;

    /// <summary>
    /// Whether or not the game is currently paused.
    /// </summary>
    private bool game_paused;

    /// <summary>
    /// The mode of the current game being played.
    /// </summary>
    private GameDefines.EGameMode game_mode;

    /// <summary>
    /// Whether or not the NUF word is currently active.
    /// </summary>
    private bool nuf_active;

    /// <summary>
    /// Whether or not a drag is currently active.
    /// </summary>
    private bool drag_active;

    /// <summary>
    /// Whether the current drag action is selecting or deselecting letters.
    /// </summary>
    private bool drag_is_selecting = true;

    /// <summary>
    /// The letter that was used to start the current drag action.
    /// </summary>
    private int drag_start_letter;

    /// <summary>
    /// Whether or not the current dragging has been invalidated so that other crosses are no
    /// longer triggered. This is neccesery to stop drag actions from continuing past the game letters.
    /// </summary>
    private bool drag_invalidated;

    /// <summary>
    /// Whether or not foul play is suspected.
    /// </summary>
    private bool foul_play_suspected;

    /// <summary>
    /// The score for the current game.
    /// </summary>
    private int score;

    /// <summary>
    /// The number of words spelled so far in the current game.
    /// </summary>
    private int words_spelled;

    /// <summary>
    /// The number of consecutive speed bonuses.
    /// </summary>
    private int bonus_combo;

    /// <summary>
    /// The highest combo of speed bonuses found in the current game.
    /// </summary>
    private int max_bonus_combo;

    /// <summary>
    /// Whether or not this game saw the player reach a new high score.
    /// </summary>
    private bool new_high_score;

    /// <summary>
    /// Total time spent on the current word.
    /// </summary>
    private float word_time;

    /// <summary>
    /// Total time remaining. May be fractional.
    /// </summary>
    private float time_remaining;

    /// <summary>
    /// The maximum fractional time seen in the game.
    /// </summary>
    private float max_time_remaining;

    /// <summary>
    /// The current word entry.
    /// </summary>
    private DictionaryManager.DictionaryEntry current_entry;

    /// <summary>
    /// The current random letter order of the entry's letters.
    /// </summary>
    private char[] current_entry_letter_order = new char[NumLetters];

    /// <summary>
    /// List of attempts made on the current entry.
    /// </summary>
    private List<string> current_entry_attempts;

    /// <summary>
    /// Internal class to store state for each of the cross letter controls.
    /// </summary>
    private class CrossLetter
    {
        /// <summary>
        /// The game object for the cross letter node.
        /// </summary>
        public GameObject game_object;

        /// <summary>
        /// The game object for the drag zone node.
        /// </summary>
        public GameObject drag_zone_object;

        /// <summary>
        /// The animator controlling the cross letter node.
        /// </summary>
        public Animator animator;

        /// <summary>
        /// The base image of the idle cross letter.
        /// </summary>
        public Image image_base;

        /// <summary>
        /// The detail image of the idle cross letter.
        /// </summary>
        public Image image_detail;

        /// <summary>
        /// The shadow image of the idle cross letter.
        /// </summary>
        public Image image_shadow;

        /// <summary>
        /// The idle text field.
        /// </summary>
        public Text idle_text;

        /// <summary>
        /// The previous idle text field, for use in the timer animation.
        /// </summary>
        public Text idle_text_previous;

        /// <summary>
        /// The selected text field.
        /// </summary>
        public Text selected_text;

        /// <summary>
        /// This letter value.
        /// </summary>
        public char letter;

        /// <summary>
        /// Whether or not this cross letter is currently in use.
        /// </summary>
        public bool used;

        /// <summary>
        /// The word letter that this cross letter is currently attached to, if any.
        /// </summary>
        public WordLetter word_letter;

        /// <summary>
        /// Sends initial setup to all of the animator controllers - should only be
        /// needed once.
        /// </summary>
        public void Rebind()
        {
            // Jumps straight to the setup state with a zero-length cross-fade; called once per
            // letter when the screen is wired, before StartIntro fires setup_complete on the same
            // animator.
            animator.CrossFade("cross_letter_setup", 0);
        }

        /// <summary>
        /// Clears triggers that aren't already cleared in site animation code.
        /// </summary>
        public void ClearTriggers()
        {
            // Clearing these three triggers before every state change stops a trigger left set by
            // an earlier, unconsumed change from firing a second transition; each caller pairs
            // this with an instant CrossFade and a fresh SetTrigger.
            animator.ResetTrigger("idle_to_selected");
            animator.ResetTrigger("selected_to_idle");
            animator.ResetTrigger("change");
        }
    }

    /// <summary>
    /// Internal class to store state for each of the word letter controls.
    /// </summary>
    private class WordLetter
    {
        /// <summary>
        /// The game object for the word letter node.
        /// </summary>
        public GameObject game_object;

        /// <summary>
        /// The animator controlling the word letter node.
        /// </summary>
        public Animator animator;

        /// <summary>
        /// The base image of the word letter.
        /// </summary>
        public Image image_base;

        /// <summary>
        /// The detail image of the word letter.
        /// </summary>
        public Image image_detail;

        /// <summary>
        /// The shadow image of the word letter.
        /// </summary>
        public Image image_shadow;

        /// <summary>
        /// The text field.
        /// </summary>
        public Text text;

        /// <summary>
        /// The previous text field, for use in the timer animation.
        /// </summary>
        public Text text_previous;

        /// <summary>
        /// This letter value.
        /// </summary>
        public char letter;

        /// <summary>
        /// Whether or not this word letter is currently in use.
        /// </summary>
        public bool used;

        /// <summary>
        /// The cross letter that this word letter is currently attached to, if any.
        /// </summary>
        public CrossLetter cross_letter;

        /// <summary>
        /// Sends initial setup to all of the animator controllers - should only be
        /// needed once.
        /// </summary>
        public void Rebind()
        {
            // Jumps straight to the slot's setup state; like the cross letter version it runs once
            // per slot when the screen is wired, before StartIntro triggers setup_complete.
            animator.CrossFade("word_letter_setup", 0);
        }

        /// <summary>
        /// Clears triggers that aren't already cleared in site animation code.
        /// </summary>
        public void ClearTriggers()
        {
            // Resets all five slot triggers so that only the one set next by AddLetter,
            // RemoveLetter, CondenseWord or ResetEntry can fire.
            animator.ResetTrigger("empty_to_filled");
            animator.ResetTrigger("filled_to_empty");
            animator.ResetTrigger("correct");
            animator.ResetTrigger("wrong");
            animator.ResetTrigger("bonus");
        }
    }

    /// <summary>
    /// Store information for cross letter controls.
    /// </summary>
    private CrossLetter[] cross_letters = new CrossLetter[NumLetters];

    /// <summary>
    /// Store information for word letter controls.
    /// </summary>
    private WordLetter[] word_letters = new WordLetter[NumLetters];

    #endregion

    #region events

    /// <summary>
    /// Event type sent to any listeners when a new game is started.
    /// </summary>
    public event System.Action OnGameStartEvent;
    /// <summary>
    /// Event type sent to any listeners when the game has ended.
    /// </summary>
    public event System.Action OnGameEndEvent;

    /// <summary>
    /// Event type sent to any listeners when a word has been spelled correctly, with the spelled word as the parameter.
    /// </summary>
    public event System.Action<string> OnWordSpelledEvent;

    #endregion

    #region previs

    /// <summary>
    /// Whether or not to play with previs mode (fixed word order).
    /// </summary>
    public bool m_DebugPrevisMode;

    /// <summary>
    /// The walthrough index, for previs mode.
    /// </summary>
    private int previs_index;

    #endregion

    /// <summary>
    /// The current time decay scale.
    /// </summary>
    private float time_decay_scale = 1.0f;

    #region lifecycle

    /// <summary>
    /// Called one time when the object is initialised. Used to register for leaderboard
    /// callbacks and push notifications.
    /// </summary>
    private void Start()
    {
        // The handler stays subscribed for the controller's lifetime, so a high score posted in
        // GameOver is followed by a leaderboard refresh once the post returns.
        Singleton<LeaderboardManager>.Instance.EventLeaderboardScorePosted += OnLeaderboardScorePosted;
        MelriLor.Notifications.PushNotifications.Instance.RegisterDevice();
    }

    /// <summary>
    /// Called once per frame. Used primarily to process in-game actions such as
    /// reductions in countdown timer.
    /// </summary>
    private void Update()
    {
        // Nothing in here runs before StartGame sets game_active, after GameOver or a confirmed
        // quit clears it, or while HandlePause has toggled game_paused on.
        if (game_active && !game_paused)
        {
            // Holding Return ends the game at once through the normal GameOver path, so stats and
            // leaderboard handling still run.
            if (Input.GetKey(KeyCode.Return))
            {
                GameOver();
            }
            else
            {
                // While the tutorial word is up (nuf_active), the timer and word_time stand still,
                // so the first word can't be failed; drag tracking below still runs.
                if (!nuf_active)
                {
                    word_time += Time.deltaTime;

                    // Decrease timer
                    time_remaining -= Time.deltaTime * time_decay_scale;
                    // Clamping at zero is what makes the exact equality test below reliable;
                    // without it the value could step past zero and the game would never end.
                    time_remaining = Mathf.Max(0.0f, time_remaining);

                    // Set up the visual timer graphic
                    float rounded_time_fraction = time_remaining / max_time_remaining;
                    // The fraction runs from 1 at a full timer to 0 when empty; for example, 12
                    // seconds left out of a 30 second maximum gives 0.4. The second argument is
                    // false here and true only when CheckWord refills the timer.
                    timer_controller.SetTimer(rounded_time_fraction, false);

                    // Set up the animation so it can synchronise with the timer.
                    screen_animator.SetFloat("time_fraction", rounded_time_fraction);

                    // Checked on every ticking frame until first hit; once set, the flag stays
                    // true for the rest of the game because only StartGame clears it, and
                    // FinaliseGame then skips its own checks.
                    if (!foul_play_suspected)
                    {
                        // A Time.timeScale other than 1 changes how fast Time.deltaTime drains the
                        // timer, so any other scale flags the game.
                        if (Time.timeScale != 1.0f)
                        {
                            Log.Debug("Foul play suspected - time scale not 100%");
                            foul_play_suspected = true;
                        }
                    }

                    if (time_remaining == 0.0f)
                    {
                        GameOver();
                    }
                }

                // Re-checked because GameOver above may have cleared game_active this same frame,
                // and drag handling should not act on a finished game.
                if (game_active)
                {
                    if (drag_active)
                    {
                        // still_pressed defaults to false and press_position to the origin, so a
                        // frame with no touch ends the drag.
                        bool still_pressed = false;
                        Vector2 press_position = new Vector2();
                        // Desktop players and editors read the left mouse button; every other
                        // platform reads the first touch only, so extra fingers don't steer the
                        // drag.
                        if (Application.platform == RuntimePlatform.WindowsPlayer ||
                            Application.platform == RuntimePlatform.WindowsEditor ||
                            Application.platform == RuntimePlatform.OSXPlayer ||
                            Application.platform == RuntimePlatform.OSXEditor)
                        {
                            still_pressed = Input.GetMouseButton(0);
                            press_position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                        }
                        else
                        {
                            if (Input.touchCount != 0)
                            {
                                still_pressed = true;
                                press_position = Input.touches[0].position;
                            }
                            else
                            {
                                still_pressed = false;
                            }
                        }

                        // Releasing ends the drag but leaves drag_invalidated as it was; the next
                        // HandleCrossLetterDrag clears it.
                        if (!still_pressed)
                        {
                            drag_active = false;
                        }
                        else if (!drag_invalidated)
                        {
                            // Each frame toggles every letter whose drag zone holds the pointer
                            // and whose state matches the drag mode. After a toggle the letter's
                            // used flag has flipped, so the filter below skips it on later frames
                            // and the pointer resting on it can't flip it back. For example, a
                            // selecting drag that starts on letter 0 and then passes over letter 2
                            // adds letter 2 once, and hovering there afterwards does nothing.
                            for (int i = 0; i < NumLetters; ++i)
                            {
                                // Ignore 1st letter pressed.
                                if (i == drag_start_letter)
                                {
                                    // The starting letter was already toggled by
                                    // HandleCrossLetterDrag; skipping it for the whole drag means
                                    // sliding back over it never undoes that first toggle.
                                    continue;
                                }

                                CrossLetter letter = cross_letters[i];
                                // Ignore letters of opposite state
                                if (drag_is_selecting && letter.used)
                                {
                                    continue;
                                }
                                else if (!drag_is_selecting && !letter.used)
                                {
                                    continue;
                                }

                                // The hit test uses the separate DragZone child rather than the
                                // letter node itself, tested against Camera.main.
                                RectTransform drag_zone_transform = letter.drag_zone_object.GetComponent<RectTransform>();
                                if (RectTransformUtility.RectangleContainsScreenPoint(drag_zone_transform, press_position, Camera.main))
                                {
                                    // Once the fourth letter goes in, CheckWord runs inside this
                                    // call and ResetEntry sets drag_invalidated, so from the next
                                    // frame the held drag no longer reaches into the new word's
                                    // letters.
                                    ToggleCrossLetter(letter);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when the game screen is created.
    /// </summary>
    /// <param name="new_game_screen">The created object.</param>
    public void OnGameScreenCreated(GameObject new_game_screen)
    {
        Log.Debug("GameController.OnGameScreenCreated");
        // Every child path looked up here must exist under the game screen; if one is missing,
        // FindChild returns null and the following .gameObject access throws, so renaming a node
        // in the hierarchy means changing its string here too.
        game_screen = new_game_screen;

        // Grab subcontrols
        timer_controller = game_screen.transform.FindChild("CrossLetters/Timer").gameObject.GetComponent<TimerController>();
        score_text = game_screen.transform.FindChild("Score/Value").gameObject.GetComponent<Text>();
        hint_text = game_screen.transform.FindChild("Hint/Text").gameObject.GetComponent<UILocalise>();
        screen_animator = game_screen.GetComponent<Animator>();
        debug_node = game_screen.transform.FindChild("CrossLetters/Debug").gameObject;
        // The debug panel is shown only when m_DebugShowInfo is set, and SelectNewEntry writes
        // into it only under the same flag.
        debug_node.SetActive(m_DebugShowInfo);

        Animator quit_button_animator = game_screen.transform.FindChild("Score/QuitButton").gameObject.GetComponent<Animator>();
        // Clears a show_confirm trigger left over from an earlier quit request, so a rebuilt
        // screen does not open straight into the confirm state.
        quit_button_animator.ResetTrigger("show_confirm");

        // Setup cross letters
        for (int i = 0; i < NumLetters; ++i)
        {
            // Builds the cross letters from children Letter0 to Letter3, so array index i is the
            // index the press and drag handlers use to look a letter up.
            CrossLetter letter = new CrossLetter();
            string path = string.Format("CrossLetters/Letter{0}", i);
            letter.game_object = game_screen.transform.FindChild(path).gameObject;
            letter.drag_zone_object = letter.game_object.transform.FindChild("DragZone").gameObject;
            letter.animator = letter.game_object.GetComponent<Animator>();
            letter.image_base = letter.game_object.transform.FindChild("Idle/Base").gameObject.GetComponent<Image>();
            letter.image_detail = letter.game_object.transform.FindChild("Idle/Detail").gameObject.GetComponent<Image>();
            letter.image_shadow = letter.game_object.transform.FindChild("Idle/Shadow").gameObject.GetComponent<Image>();
            letter.idle_text = letter.game_object.transform.FindChild("Idle/Text").gameObject.GetComponent<Text>();
            letter.idle_text_previous = letter.game_object.transform.FindChild("Idle/TextPrevious").gameObject.GetComponent<Text>();
            letter.selected_text = letter.game_object.transform.FindChild("Selected/Text").gameObject.GetComponent<Text>();
            // Forces the setup animation state straight away, before StartIntro triggers
            // setup_complete.
            letter.Rebind();

            cross_letters[i] = letter;
        }

        for (int i = 0; i < NumLetters; ++i)
        {
            // Word slots Word/Letter0 to Letter3 are stored in array order; AddLetter fills the
            // lowest free index and CondenseWord packs letters towards index 0.
            WordLetter letter = new WordLetter();
            string path = string.Format("Word/Letter{0}", i);
            letter.game_object = game_screen.transform.FindChild(path).gameObject;
            letter.animator = letter.game_object.GetComponent<Animator>();
            letter.image_base = letter.game_object.transform.FindChild("Filled/Base").gameObject.GetComponent<Image>();
            letter.image_detail = letter.game_object.transform.FindChild("Filled/Detail").gameObject.GetComponent<Image>();
            letter.image_shadow = letter.game_object.transform.FindChild("Filled/Shadow").gameObject.GetComponent<Image>();
            letter.text = letter.game_object.transform.FindChild("Filled/Text").gameObject.GetComponent<Text>();
            letter.text_previous = letter.game_object.transform.FindChild("Filled/TextPrevious").gameObject.GetComponent<Text>();
            letter.Rebind();

            word_letters[i] = letter;
        }
    }

    /// <summary>
    /// Prepares this controller for new game data to be sent and the game to be played.
    /// </summary>
    /// <param name="new_game_mode">The game mode that will be played.</param>
    public void SetupGame(GameDefines.EGameMode new_game_mode)
    {
        Log.Debug("GameController.SetupGame");

        // These singletons are fetched here rather than in Start, so SetupGame must run before
        // StartIntro, RestartGame or any letter handling, all of which use them.
        profile_manager = Singleton<ProfileManager>.Instance;
        audio_controller = Singleton<AudioController>.Instance;
        dictionary_manager = Singleton<DictionaryManager>.Instance;
        game_stats = Singleton<GameStatsTracker>.Instance;
        overall_stats = Singleton<OverallStatsTracker>.Instance;
        // LetterColours must sit on the same GameObject as this controller.
        letter_colours = GetComponent<LetterColours>();
        remote_config_settings = Singleton<RemoteConfigSettings>.Instance;

        game_mode = new_game_mode;

        // The tutorial word is shown until the profile records it as complete, or in every game
        // when m_DebugForceNUF is set.
        nuf_active = !profile_manager.GetNUFComplete() || m_DebugForceNUF;
        
        // An interstitial is pre-cached only for profiles that still have adverts enabled.
        if (!profile_manager.GetAdvertsDisabled())
        {
            AdManager.Instance.CacheInterstitial();
        }
    }

    /// <summary>
    /// Begins the game intro sequence.
    /// </summary>
    public void StartIntro()
    {
        Log.Debug("GameController.StartIntro");

        // Hints
        if (nuf_active)
        {
            // The screen animator goes to the tutorial hint state or straight to the game state,
            // matching the nuf_active choice made in SetupGame.
            screen_animator.SetTrigger("setup_to_nuf");
        }
        else
        {
            screen_animator.SetTrigger("setup_to_game");
        }

        // Cross Letters
        foreach (CrossLetter letter in cross_letters)
        {
            // Releases each letter from the setup state entered by Rebind.
            letter.animator.SetTrigger("setup_complete");
        }

        // Word Letters
        foreach (WordLetter letter in word_letters)
        {
            letter.animator.SetTrigger("setup_complete");
        }

        // RestartGame fills in the first entry and letters while the intro plays; game_active
        // stays false until StartGame.
        RestartGame();
    }

    /// <summary>
    /// Restarts the current game.
    /// </summary>
    public void RestartGame()
    {
        // Multi-touch is switched on at each restart, though Update still reads only the first
        // touch for drags.
        Input.multiTouchEnabled = true;

        Log.Debug("GameController.RestartGame");
        // Timer controller
        if (m_DebugSlowTimer)
        {
            // Debug timers take priority over the remote config value, slow before fast when both
            // are set. max_time_remaining gets the same starting value, so the timer starts full
            // and can never be refilled past it.
            max_time_remaining = time_remaining = InitialTimeRemainingSlow;
        }
        else if (m_DebugFastTimer)
        {
            max_time_remaining = time_remaining = InitialTimeRemainingFast;
        }
        else
        {
            max_time_remaining = time_remaining = remote_config_settings.InitialTimeRemaining;
        }

        timer_controller.SetTimer(time_remaining / max_time_remaining, false);
        // The animator float starts at 1 to match the full timer, because Update only writes it
        // while the timer is ticking.
        screen_animator.SetFloat("time_fraction", 1.0f);
        // Decay goes back to plain real-time speed; UpdateTimerScale raises it again as words are
        // solved.
        time_decay_scale = 1.0f;

        score = 0;
        words_spelled = 0;
        bonus_combo = 0;
        max_bonus_combo = 0;
        // The entry is cleared here and replaced by SelectNewEntry below, which also builds a
        // fresh attempts list.
        current_entry = null;
        current_entry_attempts = null;
        game_paused = false;
        drag_active = false;
        if (m_DebugPrevisMode)
        {
            // Previs mode restarts its fixed word list from the first word each game.
            previs_index = 0;
        }

        // Stats, the colour cycle and the dictionary's per-mode state are reset before a word is
        // chosen, so SelectNewEntry draws from the mode set up here.
        game_stats.Reset();
        letter_colours.RandomiseStartingColour();
        dictionary_manager.StartGameMode(game_mode);

        UpdateScore();
        // SelectNewEntry must run before ResetEntry, because ResetEntry reads current_entry for
        // the letters and the hint; no transition is played and the colour advances once.
        SelectNewEntry();
        ResetEntry(false, false, false, true);

        // The start event fires after all state is reset, so listeners see a score of zero and the
        // first entry.
        if (OnGameStartEvent != null)
        {
            OnGameStartEvent();
        }
    }

    /// <summary>
    /// Starts the cross letter character change animation for the specified index. Used
    /// by the game intro animation.
    /// </summary>
    /// <param name="letter_index">Index of the gett letter to animate.</param>
    public void TriggerCrossLetterIntro(int letter_index)
    {
        // letter_index must be 0 to 3, since it indexes cross_letters directly.
        cross_letters[letter_index].animator.SetTrigger("start_intro");
    }

    /// <summary>
    /// Starts the current game after the intro has finished.
    /// </summary>
    public void StartGame()
    {
        Log.Debug("GameController.StartGame");

        // A mode of NotSet means SetupGame never ran, so it is called here with Normal to cache the
        // managers.
        if (game_mode == GameDefines.EGameMode.NotSet)
        {
            Log.Debug("GameController.StartGame - Game not set up, defaulting to 'normal'");
            SetupGame(GameDefines.EGameMode.Normal);
        }

        game_stats.StartGame();
        // Play begins here: game_active lets Update tick the timer, and the foul play flag is
        // cleared so this game's checks start fresh.
        game_active = true;
        foul_play_suspected = false;
        // Music starts at intensity 1; SelectNewEntry moves it to 2 or 3 according to words
        // spelled, and GameOver drops it to 0.
        audio_controller.SetMusicIntensity(1, true);
    }

    /// <summary>
    /// Updates the current score displayed on screen.
    /// </summary>
    private void UpdateScore()
    {
        score_text.text = score.ToString();
    }

    #endregion

    #region letter-handling

    /// <summary>
    /// Selects a new hidden word to decrypt.
    /// </summary>
    private void SelectNewEntry()
    {
        // pool_size is filled only by the normal dictionary path; for previs and tutorial words it
        // stays 0 and shows as 0 in the debug panel.
        int pool_size = 0;
        if (m_DebugPrevisMode)
        {
            // Previs mode walks a fixed sequence of seven words taken from the active dictionary,
            // wrapping after the last.
            switch(previs_index)
            {
                case 0:
                    current_entry = dictionary_manager.GetSpecificActiveDictionaryEntry("YOUR");
                    break;
                case 1:
                    current_entry = dictionary_manager.GetSpecificActiveDictionaryEntry("NEXT");
                    break;
                case 2:
                    current_entry = dictionary_manager.GetSpecificActiveDictionaryEntry("MUST");
                    break;
                case 3:
                    current_entry = dictionary_manager.GetSpecificActiveDictionaryEntry("PLAY");
                    break;
                case 4:
                    current_entry = dictionary_manager.GetSpecificActiveDictionaryEntry("GAME");
                    break;
                case 5:
                    current_entry = dictionary_manager.GetSpecificActiveDictionaryEntry("HERE");
                    break;
                case 6:
                    current_entry = dictionary_manager.GetSpecificActiveDictionaryEntry("SOON");
                    break;
                default:
                    break;
            }
            previs_index++;
            // Wraps from 7 back to 0, so the eighth word repeats the first.
            if (previs_index > 6)
            {
                previs_index = 0;
            }
        }
        else if (nuf_active)
        {
            // The tutorial word is always PLAY, fetched with GetSpecificDictionaryEntry rather
            // than the active-dictionary lookup used by previs mode.
            current_entry = dictionary_manager.GetSpecificDictionaryEntry("PLAY");
        }
        else
        {
            // Determine what difficulty words to pull from the dictionary, 
            // we mix lower difficulty words with higher difficulty so the player doesn't
            // get a terrible sequence of hard words back to back, followed by
            // a run of easy. Mixing it up makes it feel more organic.

            bool easy_word = false;
            bool hard_word = false;
            // Words run in cycles of six: position 0 is an easy word, position 4 a hard one, and
            // the rest use the full pool range. For example, 10 words spelled gives 10 % 6 = 4, a
            // hard word, and 12 gives 0, an easy word.
            int relative_words_spelled = words_spelled % 6;
            Log.Debug("Relative index " + relative_words_spelled);
            if (relative_words_spelled == 0)
            {
                easy_word = true;
            }

            if (relative_words_spelled == 4)
            {
                hard_word = true;
            }

            // Before DifficultyWordBounds1 is reached, both bounds stay 0, so every word comes
            // from pool 0. The bounds are tested from the highest down, so they are expected to
            // rise from 1 to 4.
            int pool_min = 0;
            int pool_max = 0;

            // For example, if words_spelled is 16 and falls between DifficultyWordBounds3 and
            // DifficultyWordBounds4, 16 % 6 = 4 makes it a hard slot, giving pool_min 2 and
            // pool_max 3; an easy slot in that band would use pools 0 to 2.
            if (words_spelled >= remote_config_settings.DifficultyWordBounds4)
            {
                pool_max = 4;
                if (easy_word)
                {
                    pool_max = 2;
                }
                else if (hard_word)
                {
                    pool_min = 2;
                }
            }
            else if (words_spelled >= remote_config_settings.DifficultyWordBounds3)
            {
                pool_max = 3;
                if (easy_word)
                {
                    pool_max = 2;
                }
                else if (hard_word)
                {
                    pool_min = 2;
                }
            }
            else if (words_spelled >= remote_config_settings.DifficultyWordBounds2)
            {
                pool_max = 2;
                if (easy_word)
                {
                    pool_max = 1;
                }
                else if (hard_word)
                {
                    pool_min = 1;
                }
            }
            else if (words_spelled >= remote_config_settings.DifficultyWordBounds1)
            {
                // In the first band an easy slot drops back to pool 0 alone, and a hard slot uses
                // only pool 1.
                pool_max = 1;
                if (easy_word)
                {
                    pool_max = 0;
                }
                else if (hard_word)
                {
                    pool_min = 1;
                }
            }

            Log.Debug(string.Format("Selecting word, min pool {0} max pool {1} easy {2} hard {3}", pool_min, pool_max, easy_word, hard_word));
            // The dictionary picks from the pool range given by pool_min and pool_max and reports
            // through pool_size how many words that range held.
            current_entry = dictionary_manager.GetDictionaryEntry(pool_min, pool_max, out pool_size);
        }

        // Each entry gets a fresh attempts list; CheckWord's count of it decides the long wrong
        // animation, and GameOver records it for an unsolved final entry.
        current_entry_attempts = new List<string>();
        // word_time restarts here, so the speed bonus is measured per word.
        word_time = 0.0f;

        // MaxTime shows max_time_remaining divided by the decay scale, which is the real seconds a
        // full timer lasts; for example, 30 at a scale of 1.5 shows 20.
        if (m_DebugShowInfo)
        {
            Text words_spelled_text = debug_node.transform.FindChild("WordCount/Value").gameObject.GetComponent<Text>();
            words_spelled_text.text = words_spelled.ToString();
            Text pool_size_text = debug_node.transform.FindChild("WordPool/Value").gameObject.GetComponent<Text>();
            pool_size_text.text = pool_size.ToString();
            Text difficulty_text = debug_node.transform.FindChild("Difficulty/Value").gameObject.GetComponent<Text>();
            difficulty_text.text = current_entry.difficulty.ToString();
            Text max_time_text = debug_node.transform.FindChild("MaxTime/Value").gameObject.GetComponent<Text>();
            max_time_text.text = (max_time_remaining / time_decay_scale).ToString();
        }

        // The thresholds are strictly greater-than, so exactly 20 words stays at intensity 1, 21
        // to 40 gives 2, and 41 or more gives 3.
        if (words_spelled > MusicIntensityWordThreshold_High)
        {
            audio_controller.SetMusicIntensity(3, true);
        }
        else if (words_spelled > MusicIntensityWordThreshold_Medium)
        {
            audio_controller.SetMusicIntensity(2, true);
        }
        else
        {
            audio_controller.SetMusicIntensity(1, true);
        }
    }

    /// <summary>
    /// Checks the letters currently in the word for validity and rewards the player or errors
    /// accordingly.
    /// </summary>
    private void CheckWord()
    {
        // Joins the four slot letters in slot order. This relies on all four slots being filled,
        // which holds because AddLetter calls here only when the last slot takes a letter. The
        // four indices are written out, so this line must change along with NumLetters.
        string current_word = word_letters[0].letter.ToString() + word_letters[1].letter.ToString() + word_letters[2].letter.ToString() + word_letters[3].letter.ToString();
        Log.Debug("CheckWord Spelled " + current_word);
        // Every attempt, right or wrong, is recorded before matching.
        current_entry_attempts.Add(current_word);

        // An entry can have several valid answers and any exact match counts, which is why the
        // hint shows the number of possible words.
        foreach(DictionaryManager.SingleWord word in current_entry.words)
        {
            if (word.letters == current_word)
            {
                bool fast_bonus = false;

                // Correct answer!
                if (nuf_active)
                {
                    // Solving the tutorial word ends tutorial mode and saves that to the profile.
                    // It is logged with a time of -1 and gives no points, no time and no word
                    // count, so it does not feed difficulty or bonuses.
                    nuf_active = false;
                    game_stats.AddEntry(current_entry, -1.0f, current_entry_attempts, true);
                    profile_manager.SetNUFComplete();
                    screen_animator.SetTrigger("correct");
                }
                else
                {
                    // words_spelled drives difficulty, music intensity and time decay, so it is
                    // bumped before UpdateTimerScale and SelectNewEntry recalculate them.
                    words_spelled += 1;
                    Log.Debug("Checking word time for bonus - " + word_time);
                    float speed_bonus_time = m_DebugEasyBonuses ? SpeedBonusTimeEasy : remote_config_settings.SpeedBonusTime;
                    // The comparison is strictly less-than, so a word solved in exactly the bonus
                    // time earns no bonus.
                    fast_bonus = word_time < speed_bonus_time;
                
                    if (fast_bonus)
                    {
                        // Score bonus, and feedback
                        bonus_combo += 1;
                        // The combo keeps growing with no cap, but its points are capped at
                        // MaxBonus. For example, on the third fast word in a row with MaxBonus 2,
                        // bonus_points is 2, the score rises by 1 + 2 = 3, and max_bonus_combo
                        // records 3.
                        max_bonus_combo = Mathf.Max(bonus_combo, max_bonus_combo);
                        int bonus_points = Mathf.Min(bonus_combo, remote_config_settings.MaxBonus);
                        score += PointsForNormalWord + bonus_points;

                        // Set up the UI to let the player know about the bonus they have earned.
                        Text bonus_multiplier_text = game_screen.transform.FindChild("Word/Bonus/Multiplier").gameObject.GetComponent<Text>();
                        // The on-screen multiplier shows the capped points, not the raw combo.
                        bonus_multiplier_text.text = "+" + bonus_points.ToString();
                        StringTableData string_table = Database.Instance.GetData<StringTableData>();
                        Text bonus_text = game_screen.transform.FindChild("Word/Bonus/Text").gameObject.GetComponent<Text>();
                        // A first fast word shows the plain bonus text; from the second fast word
                        // in a row, the combo count is shown.
                        if (bonus_combo < 2)
                        {
                            bonus_text.text = string_table.Translate("ID_GAME_SPEED_BONUS");
                        }
                        else
                        {
                            bonus_text.text = string_table.TranslateWithParameter("ID_GAME_SPEED_BONUS_COMBO", bonus_combo);
                        }

                        screen_animator.SetTrigger("bonus");
                    }
                    else
                    {
                        // Just one score point, no bonus
                        bonus_combo = 0;
                        // A slow correct word breaks the combo and scores one point.
                        score += PointsForNormalWord;
                        screen_animator.SetTrigger("correct");
                    }

                    // Logged as solved with the word's own time, which feeds the worst and random
                    // word lists sent in analytics.
                    game_stats.AddEntry(current_entry, word_time, current_entry_attempts, true);
                    UpdateScore();

                    // Update the timer counter
                    time_remaining += remote_config_settings.TimeBonusForCorrectAnswer;

                    // Clamp to previous max, so graphics don't wrap around and look strange.
                    time_remaining = Mathf.Min(time_remaining, max_time_remaining);

                    // Set up the visual timer graphic
                    float rounded_time_fraction = time_remaining / max_time_remaining;
                    // The refill above adds TimeBonusForCorrectAnswer and clamps at the starting
                    // maximum; for example, 28 left of 30 with a 5 second bonus gives 30 and a
                    // fraction of 1. The timer is then redrawn with true as the second argument,
                    // unlike the per-frame update.
                    timer_controller.SetBonusColour(Color.white);
                    timer_controller.SetTimer(rounded_time_fraction, true);

                    // Set up the animation so it can synchronise with the timer.
                    screen_animator.SetFloat("time_fraction", rounded_time_fraction);

                    // The new decay scale counts this word and applies from the next frame.
                    UpdateTimerScale();

                    if (OnWordSpelledEvent != null)
                    {
                        // Listeners get the exact word spelled, which may be any of the entry's
                        // valid answers.
                        OnWordSpelledEvent(current_word);
                    }
                }

                // New word
                if (fast_bonus)
                {
                    audio_controller.PlayBonus();
                }
                else
                {
                    audio_controller.PlayCorrect();
                }

                // The next entry is chosen before ResetEntry reads it; the transition plays the
                // correct or bonus slot animation and advances the colour.
                SelectNewEntry();
                ResetEntry(true, false, fast_bonus, true);
                
                // Returns so the wrong-answer path below is never reached after a match.
                return;
            }
        }

        // Wrong answer
        bonus_combo = 0;
        audio_controller.PlayWrong();

        // The attempts count includes this attempt, so the first four wrong tries play the short
        // animation and the fifth and later ones play wrong_long.
        if (current_entry_attempts.Count > MaxWrongAnswersBeforeLongAnim)
        {
            screen_animator.SetTrigger("wrong_long");
        }
        else
        {
            screen_animator.SetTrigger("wrong");
        }

        // The same entry is reshuffled and its colour kept; the timer keeps running, so a wrong
        // guess costs only time.
        ResetEntry(true, true, false, true);
    }

    /// <summary>
    /// Updates the current game's timer scale, used by the tuning systems to
    /// increase the difficulty as the player progresses.
    /// </summary>
    private void UpdateTimerScale()
    {
        // The scale is rebuilt from scratch from words_spelled in three bands. Words up to
        // TimerDecayBounds1 add the early rate, words up to TimerDecayBounds2 add the mid rate,
        // and every word past that adds the late rate. For example, with bounds of 10 and 30 and
        // 35 words, scale = initial + 10 × early + 20 × mid + 5 × late.
        int num_correct_words_spelled = words_spelled;

        int num_words_check = Mathf.Min(remote_config_settings.TimerDecayBounds1, num_correct_words_spelled);
        time_decay_scale = remote_config_settings.TimeDecayScaleInitial
                           + remote_config_settings.TimeDecayIncreasePerWordEarly * num_words_check;

        num_correct_words_spelled -= num_words_check;
        // Reached only once words_spelled passes TimerDecayBounds1; the mid band is at most
        // TimerDecayBounds2 - TimerDecayBounds1 words wide.
        if (num_correct_words_spelled > 0)
        {
            num_words_check = Mathf.Min(remote_config_settings.TimerDecayBounds2 - remote_config_settings.TimerDecayBounds1, num_correct_words_spelled);
            time_decay_scale += remote_config_settings.TimeDecayIncreasePerWordMid * num_words_check;
            num_correct_words_spelled -= num_words_check;
        }

        // The late band has no upper limit, so the scale keeps rising for as long as the game
        // lasts.
        if (num_correct_words_spelled > 0)
        {
            time_decay_scale += remote_config_settings.TimeDecayIncreasePerWordLate * num_correct_words_spelled;
        }

        Log.Debug("New time decay scale " + time_decay_scale);
    }

    /// <summary>
    /// Ends the current game and transitions to scoring.
    /// </summary>
    private void GameOver()
    {
        Log.Debug("GameController.GameOver");
        // Music drops to intensity 0 and the game-over sound plays before any bookkeeping.
        audio_controller.SetMusicIntensity(0, true);
        audio_controller.PlayGameOver();

        dictionary_manager.OnGameEnd();

        // The entry on screen at game over is recorded as unsolved, with the time spent on it and
        // every attempt made.
        game_stats.AddEntry(current_entry, word_time, current_entry_attempts, false);
        game_stats.EndGame();

        // Compared with the stored high score as it stands now; the overall stats receive this
        // score only later, through FinaliseGame. A new best is posted, and the leaderboard
        // refresh then comes from OnLeaderboardScorePosted rather than from here.
        if (Singleton<OverallStatsTracker>.Instance.StatHighScore < score)
        {
            Log.Debug("New High Score!");
            new_high_score = true;
            Singleton<LeaderboardManager>.Instance.PostHighScoreToLeaderboard(GameDefines.ELeaderboard.Normal, score);
        }
        else
        {
            Log.Debug("Not a new high score, requesting leaderboard");
            // Without a new best, the leaderboard is simply requested, and only for a logged-in
            // profile.
            new_high_score = false;

            // Don't request leaderboards if the user is not logged in.
            if (Singleton<ProfileManager>.Instance.IsLoggedIn())
            {
                Singleton<LeaderboardManager>.Instance.RequestLeaderboard(GameDefines.ELeaderboard.Normal);    
            }
        }

        // Clearing game_active stops Update at once; the end event fires last, after the game_over
        // trigger.
        game_active = false;
        screen_animator.SetTrigger("game_over");

        if (OnGameEndEvent != null)
        {
            OnGameEndEvent();
        }
    }

    /// <summary>
    /// Resets the cross and word letters for a new in-game word.
    /// </summary>
    /// <param name="play_transition">Whether or not to play a transition animation between the new and old states.</param>
    /// <param name="after_wrong_word">Whether or not this reset is the result of a wrong word. Determines whether to rotate the colours for the next word or not.</param>
    /// <param name="after_bonus">Whether or not this reset is the result of a speed bonus word.</param>
    /// <param name="shuffle">Whether or not to shuffle the letter order for this word.</param>
    private void ResetEntry(bool play_transition, bool after_wrong_word, bool after_bonus, bool shuffle)
    {
        LetterColours.LetterColour colour;
        // A wrong word keeps the current colour, so the retry looks like the same word; any other
        // reset advances the colour cycle.
        if (!after_wrong_word)
        {
            colour = letter_colours.GetNextColour();
        }
        else
        {
            colour = letter_colours.GetCurrentColour();
        }

        for (int i = 0; i < NumLetters; ++i)
        {
            CrossLetter cross_letter = cross_letters[i];
            // The old letter is copied into the previous text field before the new one is written
            // below, so the change animation can show both.
            cross_letter.idle_text_previous.text = cross_letter.idle_text.text;
            // All cross letters and slots are freed, which empties the word; the cross_letter and
            // word_letter links are left in place and overwritten on the next AddLetter.
            cross_letter.used = false;
            cross_letter.image_base.color = colour.colour_main;
            cross_letter.image_detail.color = colour.colour_detail;
            cross_letter.image_shadow.color = colour.colour_shadow;
            cross_letter.ClearTriggers();
            if (play_transition)
            {
                // With a transition, each letter is forced into its selected or filled state and
                // then triggered, so the animation always starts from the same pose whatever state
                // the letter was in.
                cross_letter.animator.CrossFade("cross_letter_selected", 0);
                cross_letter.animator.SetTrigger("change");
            }

            WordLetter word_letter = word_letters[i];
            word_letter.used = false;
            word_letter.text_previous.text = word_letter.text.text;
            word_letter.ClearTriggers();
            if (play_transition)
            {
                word_letter.animator.CrossFade("word_letter_filled", 0);
                // When choosing the slot animation, wrong takes priority over bonus, and bonus
                // over plain correct.
                if (after_wrong_word)
                {
                    word_letter.animator.SetTrigger("wrong");
                }
                else if (after_bonus)
                {
                    word_letter.animator.SetTrigger("bonus");
                }
                else
                {
                    word_letter.animator.SetTrigger("correct");
                }
            }
            else
            {
                // Without a transition, as on a restart, the slots just snap to empty.
                word_letter.animator.CrossFade("word_letter_empty", 0);
            }
        }

        if (shuffle)
        {
            string new_hidden_letters = current_entry.letters;
            // Tutorial letters come from its first valid word rather than the entry's letter set
            // and are not shuffled; the last two are swapped instead, so PLAY always shows as
            // PLYA.
            if (nuf_active)
            {
                new_hidden_letters = current_entry.words[0].letters;
            }

            char[] shuffled_letters = new_hidden_letters.ToCharArray();
            if (!nuf_active)
            {
                // Other entries get a random order on each reset, so a wrong guess also reshuffles
                // the letters.
                Utility.ShuffleArray(shuffled_letters);
            }
            else
            {
                // Swap the last 2 letters to disguise the answer a little.
                char temp = shuffled_letters[3];
                shuffled_letters[3] = shuffled_letters[2];
                shuffled_letters[2] = temp;
            }
            // A new array is stored on each shuffle, and it is what GetLastEntryLetterOrder hands
            // out after game over.
            current_entry_letter_order = shuffled_letters;

            for (int i = 0; i < NumLetters; ++i)
            {
                CrossLetter cross_letter = cross_letters[i];
                // cross_letter.letter is the value AddLetter copies into a slot; the two text
                // fields are only for display.
                cross_letter.letter = shuffled_letters[i];
                cross_letter.idle_text.text = shuffled_letters[i].ToString();
                cross_letter.selected_text.text = shuffled_letters[i].ToString();
            }
        }

        // The hint counts the entry's valid answers, with its own string for exactly one.
        if (current_entry.words.Count == 1)
        {
            hint_text.SetKey("ID_GAME_ONE_POSSIBLE_WORD");
        }
        else
        {
            hint_text.SetKeyWithArgs("ID_GAME_POSSIBLE_WORDS", current_entry.words.Count);
        }
        // OnLocalize is called straight after the key change so the text updates this frame.
        hint_text.OnLocalize();

        // Set on every reset, so a drag still held when a word completes stops affecting letters;
        // HandleCrossLetterDrag clears it when the next drag begins.
        drag_invalidated = true;
    }

    /// <summary>
    /// Adds a cross letter to the current word, used during a selection action.
    /// </summary>
    /// <param name="cross_letter">The letter to add.</param>
    private void AddLetter(CrossLetter cross_letter)
    {
        // Fills the lowest free slot. Because removals are condensed, the free slots are always at
        // the end; for example, with slots 0 and 1 filled, the letter goes to slot 2.
        for (int i = 0; i < NumLetters; ++i)
        {
            WordLetter letter = word_letters[i];
            if (letter.used)
            {
                continue;
            }

            // Links both ways: the slot records its source cross letter and the cross letter
            // records its slot, and the two RemoveLetter overloads match on these links.
            letter.used = true;
            letter.cross_letter = cross_letter;
            // Slots take the current colour in the cycle, the same one ResetEntry painted the
            // cross letters with.
            letter.image_base.color = letter_colours.GetCurrentColour().colour_main;
            letter.image_detail.color = letter_colours.GetCurrentColour().colour_detail;
            letter.image_shadow.color = letter_colours.GetCurrentColour().colour_shadow;
            cross_letter.word_letter = letter;
            letter.letter = cross_letter.letter;
            letter.text.text = letter.letter.ToString();
            letter.ClearTriggers();
            // Forced to empty first so the fill animation always plays from the start.
            letter.animator.CrossFade("word_letter_empty", 0);
            letter.animator.SetTrigger("empty_to_filled");

            // Filling the last slot means all four are used, so the word is checked within this
            // same tap or drag step.
            if (i == (NumLetters - 1))
            {
                // We've just added the last letter, check for a win
                CheckWord();
            }

            // Only one slot is filled per call.
            break;
        }
    }

    /// <summary>
    /// Removes a cross letter from the current word, used during a selection action.
    /// </summary>
    /// <param name="cross_letter">The letter to remove.</param>
    private void RemoveLetter(CrossLetter cross_letter)
    {
        Log.Debug("RemoveLetter Cross " + cross_letter.letter);
        // Finds the used slot linked to this cross letter, empties it, then packs the remaining
        // letters towards index 0.
        for (int i = 0; i < NumLetters; ++i)
        {
            WordLetter letter = word_letters[i];
            if (!letter.used)
            {
                continue;
            }

            if (letter.cross_letter != cross_letter)
            {
                continue;
            }

            letter.ClearTriggers();
            letter.animator.CrossFade("word_letter_filled", 0);
            letter.animator.SetTrigger("filled_to_empty");

            // The slot is freed before CondenseWord, which moves the later letters into the gap.
            letter.used = false;
            CondenseWord();
            break;
        }
    }

    /// <summary>
    /// Removes a word letter from the current word, used during a selection action in the word
    /// rather than the cross letters.
    /// </summary>
    /// <param name="word_letter">The word letter to remove.</param>
    private void RemoveLetter(WordLetter word_letter)
    {
        Log.Debug("RemoveLetter Word " + word_letter.letter);
        // Finds the used cross letter linked to this slot and returns it to idle.
        // HandleWordLetterPress has already freed the slot itself, so CondenseWord here closes
        // that gap.
        for (int i = 0; i < NumLetters; ++i)
        {
            CrossLetter letter = cross_letters[i];
            if (!letter.used)
            {
                continue;
            }

            if (letter.word_letter != word_letter)
            {
                continue;
            }

            letter.ClearTriggers();
            letter.animator.CrossFade("cross_letter_selected", 0);
            letter.animator.SetTrigger("selected_to_idle");

            letter.used = false;
            CondenseWord();
            break;
        }
    }

    /// <summary>
    /// After a letter has been removed from the word, the remaining letters must be packed together.
    /// </summary>
    private void CondenseWord()
    {
        // We can skip the first letter as it'll already be shunted to the left.
        for (int i = 1; i < NumLetters; ++i)
        {
            // One pass moves each used slot one step towards index 0 when the slot before it is
            // free. For example, slots A, empty, C, D: at i = 2, C moves to slot 1, then at i = 3,
            // D moves to slot 2, giving A, C, D, empty. One pass is enough because each removal
            // opens only one gap.
            WordLetter letter = word_letters[i];
            if (!letter.used)
            {
                continue;
            }

            WordLetter previous_letter = word_letters[i - 1];
            if (previous_letter.used)
            {
                continue;
            }

            // Perform an animated move
            previous_letter.used = true;
            // The links move with the letter, so the cross letter now points at its new slot and
            // later removals find it there.
            previous_letter.cross_letter = letter.cross_letter;
            previous_letter.cross_letter.word_letter = previous_letter;

            previous_letter.letter = previous_letter.cross_letter.letter;
            previous_letter.text.text = letter.letter.ToString();

            previous_letter.ClearTriggers();
            previous_letter.animator.CrossFade("word_letter_empty", 0);
            previous_letter.animator.SetTrigger("empty_to_filled");

            // The vacated slot animates out and is freed, which lets the next iteration move the
            // following letter into it.
            letter.ClearTriggers();
            letter.animator.CrossFade("word_letter_filled", 0);
            letter.animator.SetTrigger("filled_to_empty");
            letter.used = false;
        }
    }

    /// <summary>
    /// Common handling for a cross letter being pressed.
    /// </summary>
    /// <param name="letter_index">The index of the cross letter.</param>
    public void HandleCrossLetterPress(int letter_index)
    {
        // Ignored during a drag, because HandleCrossLetterDrag has already toggled the pressed
        // letter and Update handles the rest.
        if (drag_active)
        {
            return;
        }

        ToggleCrossLetter(cross_letters[letter_index]);
    }

    /// <summary>
    /// Common handling for a word letter being pressed.
    /// </summary>
    /// <param name="letter_index">The index of the word letter.</param>
    public void HandleWordLetterPress(int letter_index)
    {
        WordLetter letter = word_letters[letter_index];
        // Tapping an empty slot does nothing. A filled slot is freed and animated here, and
        // RemoveLetter then returns its cross letter to idle and condenses the word.
        if (letter.used)
        {
            letter.used = false;
            letter.ClearTriggers();
            letter.animator.CrossFade("word_letter_filled", 0);
            letter.animator.SetTrigger("filled_to_empty");
            RemoveLetter(letter);
            audio_controller.PlayLetterClick();
        }
    }

    /// <summary>
    /// Toggles a cross letter between selected and unselected states.
    /// </summary>
    /// <param name="cross_letter">The cross letter to toggle.</param>
    private void ToggleCrossLetter(CrossLetter cross_letter)
    {
        // A used letter is removed from the word and an unused one is added; the instant
        // cross-fade puts the animator in the matching start state before the trigger, so the
        // transition always plays.
        if (cross_letter.used)
        {
            cross_letter.used = false;
            cross_letter.ClearTriggers();
            cross_letter.animator.CrossFade("cross_letter_selected", 0);
            cross_letter.animator.SetTrigger("selected_to_idle");
            RemoveLetter(cross_letter);
        }
        else
        {
            cross_letter.used = true;
            cross_letter.ClearTriggers();
            cross_letter.animator.CrossFade("cross_letter_idle", 0);
            cross_letter.animator.SetTrigger("idle_to_selected");
            // AddLetter may fill the last slot and run CheckWord, which resets every letter, so
            // nothing after this relies on this letter's state.
            AddLetter(cross_letter);
        }

        // The click plays after CheckWord has already played any correct, bonus or wrong sound.
        audio_controller.PlayLetterClick();
    }

    /// <summary>
    /// Handles the user beginning their drag on one of the cross letters.
    /// </summary>
    /// <param name="letter_index">The index of the letter that was pressed first as the drag started.</param>
    public void HandleCrossLetterDrag(int letter_index)
    {
        if (m_DebugDisableDrag)
        {
            return;
        }

        // A second drag start while one is active is ignored, which keeps the first letter and
        // mode.
        if (drag_active)
        {
            return;
        }

        drag_active = true;
        drag_invalidated = false;
        // The first letter fixes the mode: starting on a used letter makes the whole drag
        // deselect, and starting on an unused one makes it select.
        if (cross_letters[letter_index].used)
        {
            drag_is_selecting = false;
        }
        else
        {
            drag_is_selecting = true;
        }
        drag_start_letter = letter_index;
        // The first letter is toggled here rather than in Update, which then skips it for the rest
        // of the drag.
        ToggleCrossLetter(cross_letters[letter_index]);
    }

    #endregion

    #region actions
    /// <summary>
    /// Callback for when the player swipe up the screen.
    /// </summary>
    public void HandleSwipeStart()
    {
        // Swipe clearing works only when m_DebugEnableSwipeClear is set.
        if (!m_DebugEnableSwipeClear)
        {
            return;
        }

        // Toggling each used cross letter off removes its slot and condenses the word, so the
        // whole word is cleared one letter at a time.
        foreach (CrossLetter letter in cross_letters)
        {
            if(letter.used)
            {
                ToggleCrossLetter(letter);
            }
        }
    }

    /// <summary>
    /// Callback for when the player taps the middle of the screen.
    /// </summary>
    public void HandleTapClear()
    {
        Log.Debug("Tap Clear");

        // Tap clearing is on unless m_DebugDisableTapClear is set; the log line above runs even
        // when it is off.
        if (m_DebugDisableTapClear)
        {
            return;
        }

        // The button click plays once, and each toggled letter also plays its own letter click.
        audio_controller.PlayMenuButtonClick();
        foreach (CrossLetter letter in cross_letters)
        {
            if(letter.used)
            {
                ToggleCrossLetter(letter);
            }
        }
    }

    /// <summary>
    /// Callback for when the player presses the pause button in the top-right of the screen.
    /// </summary>
    public void HandlePause()
    {
        // Each call flips the state; while paused, Update skips the timer and drag tracking.
        game_paused = !game_paused;
    }

    /// <summary>
    /// Callback for when the player presses the quit button in the top right of the screen.
    /// </summary>
    public void HandleQuit()
    {
        // Need to switch to confirm quit state.
        Animator quit_button_animator = game_screen.transform.FindChild("Score/QuitButton").gameObject.GetComponent<Animator>();
        // Only shows the confirm state; play and the timer keep running until HandleQuitConfirm.
        quit_button_animator.SetTrigger("show_confirm");
    }

    /// <summary>
    /// Callback for debugging advance pressed.
    /// </summary>
    public void HandleDebugAdvance()
    {
        // Jumps five words ahead: the decay scale and the next entry's difficulty both follow the
        // new count, and the current word is replaced with a correct-style transition.
        words_spelled += 5;
        UpdateTimerScale();
        SelectNewEntry();
        ResetEntry(true, false, false, true);
    }

    /// <summary>
    /// Callback for debugging big advance pressed.
    /// </summary>
    public void HandleDebugAdvanceBig()
    {
        // Jumps ten words ahead; otherwise the same as HandleDebugAdvance.
        words_spelled += 10;
        UpdateTimerScale();
        SelectNewEntry();
        ResetEntry(true, false, false, true);
    }

    /// <summary>
    /// Callback for when the player confirms quitting during an active game.
    /// </summary>
    public void HandleQuitConfirm()
    {
        // Ends play without calling GameOver, so a quit game produces no stats entry, leaderboard
        // post or end event.
        game_active = false;
        UIController.Instance.SetMainFlowTrigger("game_to_mainMenu");
        audio_controller.SetMusicIntensity(0, true);
        screen_animator.SetTrigger("quit");
    }
    #endregion

    #region getters

    /// <summary>
    /// Gets the score of the current game.
    /// </summary>
    /// <returns>The player's score.</returns>
    public int GetScore()
    {
        return score;
    }

    /// <summary>
    /// Gets whether or not the player has hit a new high score.
    /// </summary>
    /// <returns>Whether or not a new high score was hit.</returns>
    public bool IsNewHighScore()
    {
        return new_high_score;
    }

    /// <summary>
    /// Gets the bonus points attributed to the player.
    /// </summary>
    /// <returns>The bonus points.</returns>
    public int GetBonusPoints()
    {
        // Every counted word earns PointsForNormalWord, so whatever is left over is bonus; for
        // example, 20 words and a score of 31 give 11 bonus points.
        return score - (words_spelled * PointsForNormalWord);
    }

    /// <summary>
    /// Gets the highest bonus combo from the game.
    /// </summary>
    /// <returns>The max bonus combo.</returns>
    public int GetMaxBonusCombo()
    {
        return max_bonus_combo;
    }

    /// <summary>
    /// Gets the last entry played.
    /// </summary>
    /// <returns>The final entry.</returns>
    public DictionaryManager.DictionaryEntry GetLastEntry()
    {
        // After GameOver, this is the unsolved final entry.
        return current_entry;
    }

    /// <summary>
    /// Gets the order that the letters were shown on the final entry.
    /// </summary>
    /// <returns>The final letter order.</returns>
    public char[] GetLastEntryLetterOrder()
    {
        // Returns the stored array itself, which ResetEntry replaces on each shuffle.
        return current_entry_letter_order;
    }

#endregion

    #region finalise

    /// <summary>
    /// Finalises the current game, storing the stats in statistic recorders
    /// for long term user tracking.
    /// </summary>
    public void FinaliseGame()
    {
        // Run anti-foul play checks, if we haven't flagged already.
        if (!foul_play_suspected)
        {
            // Three checks on the finished game. A score above 11 points per solved word is
            // flagged (for example, more than 110 for 10 words), as is an average solve time under
            // 0.3 seconds and a best combo longer than the number of words solved.
            int words_solved = game_stats.GetWordsSolvedCount();
            if (score > words_solved * 11)
            {
                Log.Debug("Foul play suspected - more than 11 points per word");
                foul_play_suspected = true;
            }

            if (game_stats.GetAverageSolveTime() < 0.3f)
            {
                Log.Debug("Foul play suspected - less than 0.3 second average solve time");
                foul_play_suspected = true;
            }

            if (max_bonus_combo > words_solved)
            {
                Log.Debug("Foul play suspected - bonus higher than number of words solved");
                foul_play_suspected = true;
            }
        }

        // Game stats are finalised first, then their totals and the foul play flag go to the
        // overall stats, then the recorder and achievements run, and the profile is saved after
        // the trackers have been updated.
        game_stats.FinaliseGame();
        overall_stats.FinaliseGame(GetScore(), 
                                   game_stats.GetGameTime(), 
                                   game_stats.GetWordsSolvedCount(), 
                                   game_stats.GetWordsSpelledQuicklyCount(), 
                                   GetMaxBonusCombo(),
                                   foul_play_suspected);
        GameStatsRecorder.Instance.FinaliseGame();
        AchievementsManager.Instance.OnGameEnd();
        ProfileManager.Instance.SaveProfile();

        // Analytics are sent unless m_DebugDisableAnalytics is set.
        if (!m_DebugDisableAnalytics)
        {
            PostGameOverAnalytics();
        }
    }

    /// <summary>
    /// Finalises the game by sending game stats to the analytics service.
    /// </summary>
    private void PostGameOverAnalytics()
    {
        // No event is built if the analytics singleton is not present.
        if (MelriLor.Analytics.Analytics.Instance == null)
        {
            return;
        }

        // Each AddString returns the event, so the event is reassigned through the loops below and
        // finished with EndEvent. The gm keys describe this game and the ov keys the overall
        // stats.
        MelriLor.Analytics.Analytics analytics_event = MelriLor.Analytics.Analytics.Event("Game End")
            .AddString("gm:length", game_stats.GetGameTime().ToString())
            .AddString("gm:word_count", words_spelled.ToString())
            .AddString("gm:score", GetScore().ToString())
            .AddString("gm:bonus", GetBonusPoints().ToString())
            .AddString("gm:max_bonus", GetMaxBonusCombo().ToString())
            .AddString("gm:misspells", game_stats.GetMisspells().ToString());
        // Indexed keys follow the returned list's length, so misspell_0 upwards exist only for as
        // many entries as came back.
        List<string> misspells = game_stats.GetMisspellsList(5);
        for(int i = 0; i < misspells.Count; ++i)
        {
            analytics_event = analytics_event.AddString("gm:misspell_" + i, misspells[i]);
        }
        // final_entry is the letter set of the entry left unsolved at game over.
        analytics_event = analytics_event.AddString("gm:final_entry", current_entry.letters);
        List<GameStatsTracker.WordTiming> worst_words = game_stats.GetWorstWords(5);
        for(int i = 0; i < worst_words.Count; ++i)
        {
            analytics_event = analytics_event.AddString("gm:worst_word_" + i, worst_words[i].word)
                .AddString("gm:worst_word_time_" + i, worst_words[i].time.ToString());
        }
        List<GameStatsTracker.WordTiming> random_words = game_stats.GetRandomWords(5);
        for(int i = 0; i < random_words.Count; ++i)
        {
            analytics_event = analytics_event.AddString("gm:random_word_" + i, random_words[i].word)
                .AddString("gm:random_word_time_" + i, random_words[i].time.ToString());
        }

        analytics_event = analytics_event.AddString("ov:game_count", overall_stats.StatGameCount.ToString())
            .AddString("ov:play_time", overall_stats.StatPlayTime.ToString())
            .AddString("ov:high_score", overall_stats.StatHighScore.ToString())
            .AddString("ov:average_score", overall_stats.StatAverageScore.ToString())
            .AddString("ov:rolling_average_score", overall_stats.GetRollingAverageScore().ToString());

        DictionaryManager dict_manager = Singleton<DictionaryManager>.Instance;
        int words_collected;
        int words_uncollected;
        // The word collection counts come from the dictionary through out parameters.
        dict_manager.GetOverallStats(out words_collected, out words_uncollected);
        analytics_event = analytics_event.AddString("ov:collected_words", words_collected.ToString())
            .AddString("ov:uncollected_words", words_uncollected.ToString());
        analytics_event = analytics_event.AddString("ov:remote_config_version", remote_config_settings.CurrentRemoteConfigResourceVersion);

        analytics_event.EndEvent();
    }

    /// <summary>
    /// Receives a callback for when the leaderboard score post is returned from the service. This allows
    /// the manager to request updated leaderboards for a posted score.
    /// </summary>
    /// <param name="leaderboard">Which leaderboard was posted to.</param>
    private void OnLeaderboardScorePosted(GameDefines.ELeaderboard leaderboard)
    {
        // Completes the high score path in GameOver: once the post returns, the same leaderboard
        // is requested, again only for a logged-in profile.
        Log.Debug("Leaderboard score post returned, requesting leaderboard");
        // Don't request leaderboards if the user is not logged in.
        if (Singleton<ProfileManager>.Instance.IsLoggedIn())
        {
            Singleton<LeaderboardManager>.Instance.RequestLeaderboard(leaderboard);
        }
    }
    #endregion
}
