/*
 * Shows the achievement list for either the normal or the secret filter. Entering the screen or
 * pressing a filter button sets the filter, destroys the existing rows, asks AchievementsManager
 * for the visible states, and instantiates one prefab row per state, chosen by achievement type
 * and parented under the scroll content. Leaving the screen destroys the rows, clears the
 * newly-unlocked and newly-complete flags, then saves and flushes storage. That order writes the
 * cleared flags to storage. The Animator "on" bool on each header button marks the active filter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class AchievementsScreen : UISceneBase
{
    public GameObject prefab_simpleAchievement;
    public GameObject prefab_wordCompletionAchievement;
    public GameObject prefab_initialLetterAchievement;
    public GameObject prefab_completeAchievement;

    public enum AchievementsFilter
    {
        Normal,
        Secret,
    }

    /// <summary>
    /// Cached in Awake. StripList looks it up again if it is still null.
    /// </summary>
    private GameObject container_object;
    private GameObject filter_normal;
    private GameObject filter_secret;
    private AchievementsFilter current_filter;

    public void Awake()
    {
        this.container_object = this.transform.FindChild( "ScrollRect/Content" ).gameObject;
        this.filter_normal = this.transform.FindChild( "Header/NormalButton" ).gameObject;
        this.filter_secret = this.transform.FindChild( "Header/SecretButton" ).gameObject;
    }

    /// <summary>
    /// Children are collected before any is destroyed. Destroy takes effect at the end of the
    /// frame, so until then the old rows are still children of the content.
    /// </summary>
    private void StripList()
    {
        if( this.container_object == null )
        {
            this.container_object = this.transform.FindChild( "ScrollRect/Content" ).gameObject;
        }

        List<GameObject> achievement_objects = new List<GameObject>();
        for( int i = 0; i < this.container_object.transform.childCount; i++ )
        {
            achievement_objects.Add( this.container_object.transform.GetChild( i ).gameObject );
        }

        foreach( var achievement_object in achievement_objects )
        {
            GameObject.Destroy( achievement_object );
        }

        // A normalized position of 1 is the top of the scroll area, so a rebuilt list starts at
        // its first row.
        this.transform.FindChild( "ScrollRect" ).gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;

        // Forces layout to be recalculated now, not on the next canvas update.
        Canvas.ForceUpdateCanvases();
    }

    public void OnScreenEntry()
    {
        MelriLor.Core.Log.Debug( "Achievements OnScreenEntry" );

        this.SetFilter( AchievementsFilter.Normal );
        
        this.PopulateScreen();
    }

    public void OnScreenExit()
    {
        MelriLor.Core.Log.Debug( "Achievements OnScreenExit" );

        this.StripList();

        // Flags are cleared before Save, so the saved state no longer marks these achievements as
        // new.
        Singleton<AchievementsManager>.Instance.ClearNewlyUnlockedFlags();
        Singleton<AchievementsManager>.Instance.ClearNewlyCompleteFlags();
        Singleton<AchievementsManager>.Instance.Save();
        MelriLor.Core.Storage.KeyValueStorage.Flush();
    }

    public void OnButtonPress_FilterNormal()
    {
        MelriLor.Core.Log.Debug( "Achievements OnButtonPress_FilterNormal" );

        this.SetFilter( AchievementsFilter.Normal );
        
        this.PopulateScreen();
    }

    public void OnButtonPress_FilterSecret()
    {
        MelriLor.Core.Log.Debug( "Stats OnButtonPress_FilterSecret" );

        this.SetFilter( AchievementsFilter.Secret );
        
        this.PopulateScreen();
    }

    /// <summary>
    /// The null checks let SetFilter run before Awake has found the buttons; only the field is set
    /// then.
    /// </summary>
    public void SetFilter( AchievementsFilter new_filter )
    {
        this.current_filter = new_filter;

        if( this.filter_normal )
        {
            this.filter_normal.GetComponent<Animator>().SetBool( "on", (this.current_filter == AchievementsFilter.Normal) );
        }
        if(  this.filter_secret )
        {
            this.filter_secret.GetComponent<Animator>().SetBool( "on", (this.current_filter == AchievementsFilter.Secret) );
        }
    }

    private void PopulateScreen()
    {
        this.StripList();

        // Passing true asks for secret achievements, and false for normal ones.
        List<AchievementState> achievement_states = Singleton<AchievementsManager>.Instance.GetUnlockedAndCompleteAchievements( this.current_filter == AchievementsFilter.Secret );
        foreach( var achievement_state in achievement_states )
        {
            MelriLor.Core.Log.Debug( "Adding achievement " + achievement_state.achievement_data.id );
            // This achievement is left out of the list until it is complete, even when unlocked.
            if( achievement_state.achievement_data.id == AchievementsManager.EdgyAchievementID && !achievement_state.IsComplete() )
            {
                continue;
            }

            // WordCompletion and SecretCollection share one prefab. DictionaryCompletion uses the
            // simple prefab in its percentage mode, and every other type uses the plain simple
            // row.
            if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.WordCompletion ||
                achievement_state.achievement_data.type == AchievementsManager.AchievementType.SecretCollection )
            {
                this.AddWordCompletionEntry( achievement_state );
            }
            else if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.InitialLetter )
            {
                this.AddInitialLetterEntry( achievement_state );
            }
            else if( achievement_state.achievement_data.type == AchievementsManager.AchievementType.DictionaryCompletion )
            {
                this.AddDictionaryCompletionEntry( achievement_state );
            }
            else
            {
                this.AddSimpleEntry( achievement_state );
            }
            MelriLor.Core.Log.Debug( "Added achievement " + achievement_state.achievement_data.id );
        }
    }

    private void AddSimpleEntry( AchievementState achievement_state )
    {
         MelriLor.Core.Log.Debug( "Adding simple achievement " + achievement_state.achievement_data.id );
        // Populate and Refresh run before the row is parented. SetParent keeps world position by
        // default, which can change the scale, so localScale is set back to 1.
        GameObject entry_object = Instantiate( this.prefab_simpleAchievement );
        AchievementsScreenItem_Simple item = entry_object.GetComponent<AchievementsScreenItem_Simple>();
        item.achievement_state = achievement_state;
        item.Populate();
        item.Refresh();

        entry_object.transform.SetParent( this.container_object.transform );
        entry_object.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
    }

    private void AddWordCompletionEntry( AchievementState achievement_state )
    {
        MelriLor.Core.Log.Debug( "Adding word completion achievement " + achievement_state.achievement_data.id );
        // Same build steps as AddSimpleEntry, with the word completion prefab and component.
        GameObject entry_object = Instantiate( this.prefab_wordCompletionAchievement );
        AchievementsScreenItem_WordCompletion item = entry_object.GetComponent<AchievementsScreenItem_WordCompletion>();
        item.achievement_state = achievement_state;
        item.Populate();
        item.Refresh();

        entry_object.transform.SetParent( this.container_object.transform );
        entry_object.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
    }
    
    private void AddInitialLetterEntry( AchievementState achievement_state )
    {
        MelriLor.Core.Log.Debug( "Adding word completion achievement " + achievement_state.achievement_data.id );
        // Same build steps as AddSimpleEntry, with the initial letter prefab and component.
        GameObject entry_object = Instantiate( this.prefab_initialLetterAchievement );
        AchievementsScreenItem_InitialLetter item = entry_object.GetComponent<AchievementsScreenItem_InitialLetter>();
        item.achievement_state = achievement_state;
        item.Populate();
        item.Refresh();

        entry_object.transform.SetParent( this.container_object.transform );
        entry_object.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
    }

    private void AddDictionaryCompletionEntry( AchievementState achievement_state )
    {
        MelriLor.Core.Log.Debug( "Adding dictionary achievement " + achievement_state.achievement_data.id );
        GameObject entry_object = Instantiate( this.prefab_simpleAchievement );
        AchievementsScreenItem_Simple item = entry_object.GetComponent<AchievementsScreenItem_Simple>();
        item.achievement_state = achievement_state;
        // Must be set before Refresh, which reads it to choose the percentage branch over the
        // count branch.
        item.is_dictionary_completion = true;
        item.Populate();
        item.Refresh();

        entry_object.transform.SetParent( this.container_object.transform );
        entry_object.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
    }
}
