/*
 * One tile in the definition popup. After SetWord, Refresh shows an "Empty" placeholder for a word
 * never spelled. Otherwise it shows a "Full" view with the letters and a NEW badge until the
 * definition is viewed. Clicking a spelled tile switches the popup to that word.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefinitionWordItem : MonoBehaviour
{
	DictionaryManager.SingleWord current_word;


	public void Refresh()
	{
		GameObject go_empty = transform.FindChild( "Empty" ).gameObject;
		GameObject go_filled = transform.FindChild( "Full" ).gameObject;

		if ( current_word.spell_count > 0 )
		{
			go_empty.SetActive( false );
			go_filled.SetActive( true );
		}
		else
		{
			go_empty.SetActive( true );
			go_filled.SetActive( false );
			// Returns early, leaving the Full view's text and badge untouched.
			return;
		}

		{
			Text word_text = go_filled.transform.FindChild( "Word" ).gameObject.GetComponent<Text>();

			word_text.text = current_word.letters;
		}

		{
			GameObject new_badge = go_filled.transform.FindChild( "NewBadge" ).gameObject;

			if ( !current_word.definition_viewed )
			{
				new_badge.SetActive( true );
			}
			else
			{
				new_badge.SetActive( false );
			}
		}
	}

	public void OnClick()
	{
		// Unspelled tiles ignore clicks, with no sound.
		if ( current_word.spell_count > 0 )
		{
			Singleton<AudioController>.Instance.PlayMenuButtonClick();

			DefinitionPopup dp = Singleton<UIController>.Instance.transform.FindChild( "Menu/DefinitionPopup" ).gameObject.GetComponent< DefinitionPopup >();
			dp.ChangeWord( current_word );
		}
	}

	public void SetWord( DictionaryManager.SingleWord word )
	{
		current_word = word;
	}
}
