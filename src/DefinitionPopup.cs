/*
 * Shows one word's letters, definition and example sentence, and lays out a tile for each other
 * word of the same entry. SetEntry must run before OnScreenEntry, which builds the tiles in
 * Populate and then fills them in Refresh. Populate and Refresh walk the entry's words with the
 * same skip rules, so the i-th tile always belongs to the i-th kept word. ChangeWord switches the
 * focused word without rebuilding the tiles. OnScreenExit destroys the tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DefinitionPopup : UISceneBase
{
	GameObject word_container;

	DictionaryManager.DictionaryEntry current_entry;
	DictionaryManager.SingleWord current_word;
	public GameObject prefab_definitionWordItem;

	List<GameObject> other_words;

	public void Awake()
	{
		// StripGrid repeats this lookup when the field is still null, so it also works if called
		// before Awake.
		word_container = transform.FindChild( "Panel/OtherWordsContainer" ).gameObject;
	}
	public void SetEntry(DictionaryManager.DictionaryEntry entry, DictionaryManager.SingleWord word)
	{
		current_entry = entry;
		current_word = word;
	}

	private void StripGrid()
	{
		if ( word_container == null )
		{
			word_container = transform.FindChild( "Panel/OtherWordsContainer" ).gameObject;
		}
		List<GameObject> objects = new List<GameObject>();

		//Remove the items
		for (int i = 0; i < word_container.transform.childCount; ++i )
		{
			// Every child is gathered before any Destroy call, so the walk over childCount
			// finishes before removal starts.
			objects.Add( word_container.transform.GetChild( i ).gameObject );
		}

		foreach ( GameObject tmp_go in objects )
		{
			Destroy( tmp_go );
		}

		other_words = null;
	}

	public void OnScreenEntry()
	{
		Populate();
		Refresh();
	}

	public void OnScreenExit()
	{
		StripGrid();
	}

	void Populate()
	{
		StripGrid();

		other_words = new List<GameObject>();
		// Skips the focused word and every non-Normal word. Refresh applies these same two checks,
		// so changing one filter without the other breaks the tile indexing.
		foreach ( DictionaryManager.SingleWord tmp_word in current_entry.words )
		{
			if ( tmp_word == current_word )
			{
				continue;
			}

			if ( tmp_word.classification != DictionaryManager.WordClassification.Normal )
			{
				continue;
			}

			GameObject tmp_object = UnityEngine.Object.Instantiate( prefab_definitionWordItem );
			tmp_object.transform.SetParent( word_container.transform );
			tmp_object.transform.localScale = new Vector3( 1f, 1f, 1f );

			other_words.Add( tmp_object );

		}

		GameObject other_words_title = transform.FindChild( "Panel/OtherWordsTitle" ).gameObject;

		// If the entry has no other Normal word, the "other words" title is hidden.
		if ( other_words.Count == 0 )
		{
			other_words_title.SetActive( false );
		}
		else
		{
			other_words_title.SetActive( true );
		}
	}

	void Refresh()
	{

		Text word_text = transform.FindChild( "Panel/Word" ).gameObject.GetComponent<Text>();
		word_text.text = current_word.letters;

		Text def_text = transform.FindChild( "Panel/Definition" ).gameObject.GetComponent<Text>();

		def_text.text = current_word.definition;

		Text example_text = transform.FindChild( "Panel/Example" ).gameObject.GetComponent<Text>();

		string example_string = current_word.example;

		// The \b anchors match whole words only. For letters "stair", "Stair," is matched but
		// "Stairs" is not.
		System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex( string.Format( "\\b{0}\\b", current_word.letters ), System.Text.RegularExpressions.RegexOptions.IgnoreCase );

		// The first view marks the word and saves at once, which clears the NEW badge on its tile.
		if ( !current_word.definition_viewed )
		{
			current_word.definition_viewed = true;
			Singleton< DictionaryManager >.Instance.Save();
		}

		// Find the word match ignoring case
		System.Text.RegularExpressions.Match regexMatch = reg.Match( example_string );
		while ( regexMatch.Success )
		{
			// Insert the colour tag at the index of the matched text
			int startIndex = regexMatch.Index;
			example_string = example_string.Insert( startIndex, "<color=black>" );

			// For a match at index 4 of length 5, the 13-character open tag goes in at 4, so the
			// close tag goes in at 4+13+5=22.
			example_string = example_string.Insert( startIndex + "<color=black>".Length + regexMatch.Length, "</color>" );

			// Find the next match
			int nextMatchIndex = startIndex + "<color=black>".Length + regexMatch.Length + "</color>".Length;
			regexMatch = reg.Match( example_string, nextMatchIndex );
		}
		
		example_text.text = example_string;

		// The other words now
		int i = 0;
		foreach ( DictionaryManager.SingleWord sw in current_entry.words )
		{
			if ( sw == current_word )
			{
				continue;
			}

			if ( sw.classification != DictionaryManager.WordClassification.Normal )
			{
				continue;
			}

			GameObject other_word_go = other_words[i];
			DefinitionWordItem dwi = other_word_go.GetComponent< DefinitionWordItem >();
			dwi.SetWord( sw );
			dwi.Refresh();
			++i;
		}
	}

	/// <summary>
	/// Keeps the current entry and tiles and only reruns Refresh.
	/// </summary>
	public void ChangeWord( DictionaryManager.SingleWord new_word )
	{
		current_word = new_word;
		Refresh();
	}
}
