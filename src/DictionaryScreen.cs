/*
 * Shows the player's word dictionary as a paged, filterable list. OnScreenEntry flattens
 * DictionaryManager's entries into one alphabetically sorted row per Normal word, picks a page
 * size from the device spec, then applies the current filter and builds the letter filter popup.
 * UpdateFilter derives filtered_dictionary and page_count from the active filter. RefreshScreen
 * maps the current page onto the pooled item objects in entries and updates the header and footer.
 * Update grows that pool by one item per frame up to the page size and sets each new item for the
 * page already shown, so a page fills in over several frames.
 */
using UnityEngine;
using System.Collections;
using           System.Collections.Generic;
using           UnityEngine.UI;
using           MelriLor;
using Core = MelriLor.Core;

//==============================================================================================
public class DictionaryScreen : UISceneBase
{
    public bool             m_DebugShowAllUnlocked = true;

    //----------------------------------------------------------------------------------------------
    private const int NumEntriesPerPage_HighSpec = 96;
    /// <summary>
    /// Page sizes per device spec, chosen in OnScreenEntry. The chosen size is both the rows per
    /// page and the number of item objects Update creates.
    /// </summary>
    private const int NumEntriesPerPage_StandardSpec = 60;
    private const int NumEntriesPerPage_LowSpec = 36;
    /// <summary>
    /// Holds the low-spec size until OnScreenEntry reads the device spec.
    /// </summary>
    private int                                 num_entries_per_page = NumEntriesPerPage_LowSpec;

    public GameObject                           prefab_dictionaryEntry;
	public GameObject                           prefab_filterEntry;
    private GameObject                          scroll_object;
    private GameObject                          container_object;

    /// <summary>
    /// Every Normal word, one row per word, sorted by letters and rebuilt on each screen entry.
    /// </summary>
    private List<SortedDictionaryEntry>         sorted_dictionary;
    /// <summary>
    /// The subset of sorted_dictionary that passes active_filter. All page and index maths works on
    /// this list.
    /// </summary>
    private List<SortedDictionaryEntry>         filtered_dictionary;
    /// <summary>
    /// Pool of instantiated item objects, reused across pages and filters. It is null outside the
    /// screen, which stops Update from building more items.
    /// </summary>
    private List<GameObject>                    entries;

    private GameObject                          filter_all;
    private GameObject                          filter_new;
    private GameObject                          filter_collected;
    private GameObject                          filter_letter;

    private int                                 current_page_index;
    private int                                 page_count;
    /// <summary>
    /// first_entry_index and last_entry_index are a half-open range [first, last) into
    /// filtered_dictionary for the page on screen, set by RefreshScreen.
    /// </summary>
    private int                                 first_entry_index;
    private int                                 last_entry_index;
    private int                                 populated_index;

    enum ActiveFilter
    {
        None,
        New,
        Character,
        Collected
    };
    /// <summary>
    /// Only one filter is active at a time. None shows every row.
    /// </summary>
    private ActiveFilter                        active_filter;
    /// <summary>
    /// Only read while active_filter is Character.
    /// </summary>
    private char                                filter_character;

    //----------------------------------------------------------------------------------------------
    public class SortedDictionaryEntry
    {
        /// <summary>
        /// An entry can hold several words, so one entry yields as many rows as it has Normal
        /// words. Each row keeps its entry so the item can show the entry's other words.
        /// </summary>
        public DictionaryManager.DictionaryEntry entry;
        public DictionaryManager.SingleWord     word;
        public SortedDictionaryEntry( DictionaryManager.DictionaryEntry new_entry, DictionaryManager.SingleWord new_word )
        {
            entry   = new_entry;
            word    = new_word;
        }
    };

    //----------------------------------------------------------------------------------------------
    // Functions
    //----------------------------------------------------------------------------------------------
    // Core functions
    public void Awake()
    {
        // StripList repeats these lookups if the fields are still unset when it runs.
        scroll_object                       = transform.FindChild( "ScrollRect" ).gameObject;
        container_object                    = transform.FindChild( "ScrollRect/Content" ).gameObject;

        filter_all                          = transform.FindChild( "Header/ButtonHolder/AllFilterButton" ).gameObject;
        filter_new                          = transform.FindChild( "Header/ButtonHolder/NewFilterButton" ).gameObject;
        filter_collected                    = transform.FindChild( "Header/ButtonHolder/CollectedFilterButton" ).gameObject;
        filter_letter                         = transform.FindChild( "Header/ButtonHolder/LetterFilterButton" ).gameObject;
    }

    //----------------------------------------------------------------------------------------------
    public override void Update()
    {
        // Adds at most one item per frame while the pool is smaller than the page size.
        base.Update();
        if (entries != null &&
            entries.Count < num_entries_per_page)
        {
            // Instantiate a new object
            int new_entry_index                 = entries.Count;
            GameObject new_entry                = Instantiate( prefab_dictionaryEntry );
            // Parenting under the ScrollRect content puts the item in the list. The scale is then
            // set back to 1 to keep it at its natural size.
            new_entry.transform.SetParent( container_object.transform );
            new_entry.transform.localScale      = new Vector3( 1, 1, 1 );
            entries.Add( new_entry );

            // Setup object if it's needed for this page
            if (first_entry_index + new_entry_index >= last_entry_index)
            {
                // Slots beyond the end of the current page stay hidden, as RefreshScreen also
                // does.
                new_entry.SetActive( false );
            }
            else
            {
                new_entry.SetActive( true );

                // Sets the item up here because RefreshScreen has already run for this page and
                // skipped slots that did not yet exist.
                int array_index                     = first_entry_index + new_entry_index;
                DictionaryWordItem script           = new_entry.GetComponent<DictionaryWordItem>();
                script.SetWord( filtered_dictionary[array_index].entry, filtered_dictionary[array_index].word );
                script.Refresh();
            }
        }
    }

    //----------------------------------------------------------------------------------------------
    public void OnScreenEntry()
    {
        MelriLor.Core.Log.Debug( "DictionaryScreen OnScreenEntry" );

        List< DictionaryManager.DictionaryEntry > dictionary = Singleton<DictionaryManager>.Instance.Dictionary;

        // Full list of all words
        sorted_dictionary                       = new List<SortedDictionaryEntry>();
        // Flattens entries into rows and keeps only words classified Normal.
        foreach (DictionaryManager.DictionaryEntry entry in dictionary)
        {
            foreach (DictionaryManager.SingleWord word in entry.words)
            {
                if (word.classification == DictionaryManager.WordClassification.Normal)
                {
                    sorted_dictionary.Add( new SortedDictionaryEntry( entry, word ) );
                }
            }
        }

        // Orders rows by their letters string using string.CompareTo, which is culture-sensitive.
        sorted_dictionary.Sort(
            delegate( SortedDictionaryEntry i, SortedDictionaryEntry j )
            {
                return i.word.letters.CompareTo( j.word.letters );
            }
        );

        Core.Log.Debug( "Last entry " + sorted_dictionary[sorted_dictionary.Count-1].word.letters );

        // The page size must be set before UpdateFilter, which divides by it to get page_count.
        var tuning_service                  = Singleton< PerformanceTuning >.Instance;
        if( tuning_service.GetCurrentDeviceSpec() == PerformanceTuning.DeviceSpec.High )
        {
            num_entries_per_page            = NumEntriesPerPage_HighSpec;
        }
        else if( tuning_service.GetCurrentDeviceSpec() == PerformanceTuning.DeviceSpec.Standard )
        {
            num_entries_per_page            = NumEntriesPerPage_StandardSpec;
        }
        else
        {
            num_entries_per_page            = NumEntriesPerPage_LowSpec;
        }

        // Each entry to the screen resets to the unfiltered view.
        active_filter                       = ActiveFilter.None;

        // The order matters. UpdateFilter builds filtered_dictionary and page_count, and
        // PopulateScreen clears old items and starts an empty pool. RefreshScreen then finds no
        // items to set, so it only updates the footer, header and scroll, and Update fills the
        // page afterwards.
        UpdateFilter();
        PopulateScreen();
        RefreshScreen();
        PopulateFilter();
    }

    //----------------------------------------------------------------------------------------------
    public void OnScreenExit()
    {
        MelriLor.Core.Log.Debug( "DictionaryScreen OnScreenExit" );
        // Destroys the item objects, then drops the lists so Update stops instantiating until the
        // next entry.
        StripList();
        sorted_dictionary                       = null;
        filtered_dictionary                     = null;
        entries                                 = null;
    }

    //----------------------------------------------------------------------------------------------
    public void OnButton_NextPage()
    {
        // Moves forward and wraps from the last page back to the first. With page_count 0 it stays
        // on 0.
        current_page_index++;

        if (current_page_index >= page_count)
        {
            current_page_index                  = 0;
        }

        RefreshScreen();
    }

    //----------------------------------------------------------------------------------------------
    public void OnButton_PrevPage()
    {
        // Moves back and wraps from the first page to the last.
        current_page_index--;

        if (current_page_index < 0)
        {
            current_page_index                  = page_count - 1;
        }

        RefreshScreen();
    }

    //----------------------------------------------------------------------------------------------
    private void StripList()
    {
        // Re-finds the scroll objects when StripList runs before Awake has set them.
        if (scroll_object == null || container_object == null)
        {
            scroll_object                       = transform.FindChild( "ScrollRect" ).gameObject;
            container_object                    = transform.FindChild( "ScrollRect/Content" ).gameObject;
        }

        // Empty existing list
        List< GameObject >  old_entries         = new List<GameObject>();
        // Gathers the children into a list first, then destroys every child of the content object.
        // This covers all pooled items. Destroy takes effect later in the frame.
        for (int i = 0; i < container_object.transform.childCount; i++)
        {
            old_entries.Add( container_object.transform.GetChild( i ).gameObject );
        }
        foreach (GameObject entry in old_entries)
        {
            Destroy( entry );
        }
    }

    //----------------------------------------------------------------------------------------------
    private void UpdateFilter()
    {
        // Apply filter
        filtered_dictionary                     = new List<SortedDictionaryEntry>();
        // Rebuilds filtered_dictionary from scratch, keeping the sorted order.
        foreach (SortedDictionaryEntry i in sorted_dictionary)
        {
            // The New filter keeps only words spelled at least once whose definition has not yet
            // been viewed.
            if (active_filter == ActiveFilter.New &&
                (i.word.definition_viewed || i.word.spell_count == 0) )
            {
                continue;
            }

            // The Character filter keeps only words whose first letter equals filter_character
            // exactly, with no case folding.
            if (active_filter == ActiveFilter.Character &&
                i.word.letters.ToCharArray()[0] != filter_character )
            {
                continue;
            }

            // The Collected filter keeps only words spelled at least once.
            if (active_filter == ActiveFilter.Collected &&
                i.word.spell_count == 0 )
            {
                continue;
            }

            filtered_dictionary.Add( i );
        }

        // Update buttons
        Animator animator;
        // Sets each button's "on" bool to whether it matches active_filter, so exactly one button
        // shows as on.
        animator                                = filter_all.GetComponent<Animator>();
        animator.SetBool( "on", active_filter == ActiveFilter.None );
        animator                                = filter_new.GetComponent<Animator>();
        animator.SetBool( "on", active_filter == ActiveFilter.New );
        animator                                = filter_collected.GetComponent<Animator>();
        animator.SetBool( "on", active_filter == ActiveFilter.Collected );
        animator                                = filter_letter.GetComponent<Animator>();
        animator.SetBool( "on", active_filter == ActiveFilter.Character );

        // Update letter for filter
        if (active_filter == ActiveFilter.Character)
        {
            // Writes the chosen letter onto the letter button. In the other modes the button keeps
            // the last letter shown.
            GameObject letter_filter_object = filter_letter.transform.FindChild("button_off/Text").gameObject;
            Text text                   = letter_filter_object.GetComponent<Text>();
            text.text                   = string.Format( "{0}", filter_character );
        }

        // Figure out our expected page count
        current_page_index                      = 0;
        // Every filter change returns to the first page. For example, 130 rows at 60 per page
        // gives ceil(2.17) = 3 pages, and 0 rows gives 0 pages.
        page_count                              = Mathf.CeilToInt( (float)filtered_dictionary.Count / (float)num_entries_per_page );
    }

    //----------------------------------------------------------------------------------------------
    private void PopulateScreen()
    {
        // Clears all pooled items and starts an empty pool. Update then rebuilds it one item per
        // frame.
        StripList();

        entries                                 = new List<GameObject>();
    }

    //----------------------------------------------------------------------------------------------
    private void RefreshScreen()
    {
        // For example, on page index 2 with 60 per page and 130 rows, first is 120 and last is
        // min(180, 130) = 130. Slots 0 to 9 show rows 120 to 129 and slots 10 to 59 are hidden.
        first_entry_index                       = current_page_index * num_entries_per_page;
        last_entry_index                        = Mathf.Min( first_entry_index + num_entries_per_page, filtered_dictionary.Count );

        populated_index                         = -1;

        for (int i = 0; i < num_entries_per_page; i++)
        {
            // Slots Update has not created yet are skipped here. Update sets them up when it
            // creates them.
            if (i >= entries.Count)
            {
                break;
            }

            GameObject entry_object             = entries[i];
            // Hides slots past the last row, so a short final page or an empty list shows fewer
            // items.
            if (i + first_entry_index >= last_entry_index)
            {
                entry_object.SetActive( false );
            }
            else
            {
                entry_object.SetActive( true );

                int array_index                 = first_entry_index + i;
                DictionaryWordItem script       = entry_object.GetComponent<DictionaryWordItem>();
                script.SetWord( filtered_dictionary[array_index].entry, filtered_dictionary[array_index].word );
                script.Refresh();
            }
        }

        // Page navigation
        Text page_info                          = transform.FindChild( "Footer/PageInfo" ).gameObject.GetComponent<Text>();
        GameObject prev_button                  = transform.FindChild( "Footer/PrevButton" ).gameObject;
        GameObject next_button                  = transform.FindChild( "Footer/NextButton" ).gameObject;
        // Navigation is hidden when everything fits on one page or nothing matches the filter.
        if (page_count <= 1)
        {
            prev_button.SetActive( false );
            next_button.SetActive( false );
            page_info.text                      = string.Empty;
        }
        else
        {
            prev_button.SetActive( true );
            next_button.SetActive( true );
            // Shows the page as 1-based, for example "3/3" on page index 2.
            page_info.text                      = string.Format( "{0}/{1}", current_page_index + 1, Mathf.Max( 1, page_count ) );
        }

        // Overall progress
        DictionaryManager dictionary_manager    = Singleton<DictionaryManager>.Instance;
        // Progress covers the whole dictionary from DictionaryManager, whatever the filter.
        int found_count, missing_count;
        dictionary_manager.GetOverallStats( out found_count, out missing_count );
        int total_count                         = found_count + missing_count;
        Text completed_text                     = transform.FindChild( "Header/completed_amount" ).gameObject.GetComponent<Text>();
        // The "N0" format adds group separators and no decimals, for example 1234 becomes "1,234"
        // under an English culture.
        completed_text.text                     = string.Format( "{0}/{1}", found_count.ToString( "N0" ), total_count.ToString( "N0" ) );

        // Scroll back to the top
        container_object                        = transform.FindChild( "ScrollRect/Content" ).gameObject;
        // Jumps the list back to the top. ForceUpdateCanvases then applies the layout at once
        // instead of at the end of the frame.
        scroll_object.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
        Canvas.ForceUpdateCanvases();
    }

    //----------------------------------------------------------------------------------------------
    private void PopulateFilter()
    {
        // Clears the letter popup, then adds one item per character of GameDefines.Alphabet.
        GameObject filter_container             = gameObject.transform.FindChild( "FilterPopup/Panel/ScrollRect/Content" ).gameObject;

        // Empty existing list
        List< GameObject >  old_entries         = new List<GameObject>();
        for (int i = 0; i < filter_container.transform.childCount; i++)
        {
            old_entries.Add( filter_container.transform.GetChild( i ).gameObject );
        }
        foreach (GameObject entry in old_entries)
        {
            Destroy( entry );
        }

        // One entry per letter
        string letters                          = GameDefines.Alphabet;
        for (int i = 0; i < letters.Length; i++)
        {
            GameObject new_entry                = Instantiate( prefab_filterEntry );
            DictionaryFilterItem script         = new_entry.GetComponent<DictionaryFilterItem>();
            // Takes character i of the alphabet and gives it to the item through SetLetter.
            string letter                       = letters.Substring( i, 1 );
            script.SetLetter( letter.ToCharArray()[0] );
            script.Refresh();
            new_entry.transform.SetParent( filter_container.transform );
            new_entry.transform.localScale      = new Vector3( 1, 1, 1 );
        }
    }

    //----------------------------------------------------------------------------------------------
    public void OnButton_ShowFilter()
    {
        // Scrolls the letter list to the top before the animator opens the popup.
        transform.FindChild( "FilterPopup/Panel/ScrollRect" ).gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
        Canvas.ForceUpdateCanvases();
        GetComponent<Animator>().SetTrigger( "to_filter" );
    }

    //----------------------------------------------------------------------------------------------
    public void OnButton_HideFilter()
    {
        GetComponent<Animator>().SetTrigger( "to_idle" );
    }

    //----------------------------------------------------------------------------------------------
    public void OnButton_ApplyLetterFilter( char letter )
    {
        // Setting a letter filter also closes the popup through the "to_idle" trigger.
        active_filter                           = ActiveFilter.Character;
        filter_character                        = letter;
        UpdateFilter();
        RefreshScreen();
        GetComponent<Animator>().SetTrigger( "to_idle" );
    }

    //----------------------------------------------------------------------------------------------
    public void OnButton_ApplyNewFilter()
    {
        // The New, Collected and Clear filters leave the animator state unchanged.
        active_filter                           = ActiveFilter.New;
        UpdateFilter();
        RefreshScreen();
    }

    //----------------------------------------------------------------------------------------------
    public void OnButton_ApplyCollectedFilter()
    {
        active_filter                           = ActiveFilter.Collected;
        UpdateFilter();
        RefreshScreen();
    }

    //----------------------------------------------------------------------------------------------
    public void OnButton_ClearFilter()
    {
        active_filter                           = ActiveFilter.None;
        UpdateFilter();
        RefreshScreen();
    }
}
