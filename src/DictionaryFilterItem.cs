/*
 * A letter button. SetLetter stores the letter and Refresh shows it. A click plays the menu sound
 * and passes the letter to the dictionary screen's filter.
 */
using UnityEngine;
using UnityEngine.UI;

public class DictionaryFilterItem : MonoBehaviour
{
	char current_letter;


	void Start()
	{
	}

	void Update()
	{
	}

	public void SetLetter( char letter )
	{
		current_letter = letter;
	}

	public void Refresh()
	{
		Text text = transform.FindChild( "Text" ).gameObject.GetComponent<Text>();
		text.text = string.Format( "{0}", current_letter );
	}

	public void OnClick()
	{
		Singleton<AudioController>.Instance.PlayMenuButtonClick();
		DictionaryScreen dictionary_screen = Singleton<UIController>.Instance.transform.FindChild( "Menu/Dictionary" ).gameObject.GetComponent<DictionaryScreen>();

		dictionary_screen.OnButton_ApplyLetterFilter( current_letter );
	}
}
