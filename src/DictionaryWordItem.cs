/*
 * Draws one row of the dictionary list and opens its definition. DictionaryScreen hands it an
 * entry and one of its words through SetWord, then calls Refresh. A word spelled at least once
 * shows its letters and a New badge until its definition is viewed. It also shows a row of
 * circles, one per Normal word in the same entry, filled for words already spelled. A word never
 * spelled shows only the WordOff view. Clicking a spelled word opens the shared definition popup,
 * and the first click marks the definition viewed and saves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

//==============================================================================================
public class DictionaryWordItem : MonoBehaviour
{
    /// <summary>
    /// Both fields are set only by SetWord. Refresh and OnClick read them and expect SetWord to
    /// have run first.
    /// </summary>
    private DictionaryManager.DictionaryEntry           current_entry;
    private DictionaryManager.SingleWord                current_word;

    //----------------------------------------------------------------------------------------------
    public void Refresh()
    {
        GameObject word_off                         = transform.FindChild( "WordOff" ).gameObject;
        GameObject word_on                          = transform.FindChild( "WordOn" ).gameObject;

        // A spell count of zero means the word has not been found yet, so only the WordOff view is
        // shown.
        if (current_word.spell_count > 0)
        {
            word_off.SetActive( false );
            word_on.SetActive( true );

            // Setup text
            GameObject text_object                  = word_on.transform.FindChild( "Text" ).gameObject;
            Text text                               = text_object.GetComponent<Text>();
            text.text                               = current_word.letters;

            // New badge
            GameObject new_badge                    = word_on.transform.FindChild( "NewBadge" ).gameObject;
            // The badge is shown until the definition has been viewed, which OnClick records.
            if (current_word.definition_viewed == false)
            {
                new_badge.SetActive( true );
            }
            else
            {
                new_badge.SetActive( false );
            }

            GameObject circle_holder_single         = word_on.transform.FindChild( "CircleHolderSingle" ).gameObject;
            GameObject circle_holder_double         = word_on.transform.FindChild( "CircleHolderDouble" ).gameObject;

            // Gather terminology circles
            List< GameObject > circle_list          = new List<GameObject>();
            // Entries with more than three Normal words use the two-line holder with six circles.
            // Entries with three or fewer use the single line with three.
            int data_word_count                     = current_entry.GetWordCountNormal();

            if (data_word_count > 3)
            {
                circle_holder_single.SetActive( false );
                circle_holder_double.SetActive( true );

                circle_list.Add( circle_holder_double.transform.FindChild( "TopLine/Circle0" ).gameObject );
                circle_list.Add( circle_holder_double.transform.FindChild( "TopLine/Circle1" ).gameObject );
                circle_list.Add( circle_holder_double.transform.FindChild( "TopLine/Circle2" ).gameObject );
                circle_list.Add( circle_holder_double.transform.FindChild( "BottomLine/Circle0" ).gameObject );
                circle_list.Add( circle_holder_double.transform.FindChild( "BottomLine/Circle1" ).gameObject );
                circle_list.Add( circle_holder_double.transform.FindChild( "BottomLine/Circle2" ).gameObject );
            }
            else
            {
                circle_holder_single.SetActive( true );
                circle_holder_double.SetActive( false );

                circle_list.Add( circle_holder_single.transform.FindChild( "Circle0" ).gameObject );
                circle_list.Add( circle_holder_single.transform.FindChild( "Circle1" ).gameObject );
                circle_list.Add( circle_holder_single.transform.FindChild( "Circle2" ).gameObject );
            }

            int circle_index                        = 0;
            // Circles follow the entry's word order, one per Normal word. For example, an entry
            // with two Normal words, only the first spelled, uses the single holder: Circle0
            // filled, Circle1 empty and Circle2 hidden.
            foreach (DictionaryManager.SingleWord single_word in current_entry.words)
            {
                if (single_word.classification != DictionaryManager.WordClassification.Normal)
                {
                    continue;
                }

                GameObject circle                   = circle_list[circle_index];
                GameObject empty                    = circle.transform.FindChild( "Empty" ).gameObject;
                GameObject filled                   = circle.transform.FindChild( "Filled" ).gameObject;
                if (single_word.spell_count > 0)
                {
                    empty.SetActive( false );
                    filled.SetActive( true );
                }
                else
                {
                    empty.SetActive( true );
                    filled.SetActive( false );
                }
                circle_index++;
            }
            // Hides the circles left over after the entry's Normal words.
            for (int i = circle_index; i < circle_list.Count; i++)
            {
                GameObject circle                   = circle_list[i];
                circle.SetActive( false );
            }
        }
        else
        {
            word_on.SetActive( false );
            word_off.SetActive( true );
        }
    }

    //----------------------------------------------------------------------------------------------
    public void OnClick()
    {
        // Clicks on words not yet spelled do nothing.
        if (current_word.spell_count > 0)
        {
            Singleton<AudioController>.Instance.PlayMenuButtonClick();

            // Show popup
            GameObject definition_popup_object  = Singleton<UIController>.Instance.transform.FindChild( "Menu/DefinitionPopup" ).gameObject;
            DefinitionPopup definition_popup    = definition_popup_object.GetComponent<DefinitionPopup>();
            // The popup is told which word to show before the main flow trigger opens it.
            definition_popup.SetEntry( current_entry, current_word );
            Singleton<UIController>.Instance.SetMainFlowTrigger( "to_definitionPopup" );

            // Set to viewed
            if (current_word.definition_viewed == false)
            {
                // Recorded only on the first view. The data is saved, and Refresh runs again so
                // the New badge disappears at once.
                current_word.definition_viewed  = true;
                Singleton<DictionaryManager>.Instance.Save();
                Refresh();
            }
        }
    }

    //----------------------------------------------------------------------------------------------
    public void SetWord( DictionaryManager.DictionaryEntry entry, DictionaryManager.SingleWord word )
    {
        // Only stores the pair. The caller must call Refresh to update the visuals.
        current_entry                           = entry;
        current_word                            = word;
    }
}
