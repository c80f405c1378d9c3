/*
 * Drives a carousel of shareable cards (last found word, high score, dictionary completion, a word
 * definition, and any achievements newly completed) and sends the visible card to social sharing.
 * Awake finds the card objects, SetAchievements and SetEntry store the data, and OnScreenEntry
 * fills the cards, rebuilds one page-indicator dot per card and picks the first card to show. The
 * Prev and Next buttons move through the list via SetDisplayedItem, which keeps
 * currently_displayed_item in step with what is on screen. Both share paths read that index:
 * DoSocialScreenshot captures the screenshot zone to a PNG for the native share dialog, while
 * DoCheckForPermissions and DoShare post through the Facebook manager once publish permission is
 * held.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using MelriLor;
using MelriLor.Social;

/// <summary>
/// Class for controlling what happens on the social share screen
/// </summary>
public class SocialShareScreen : UISceneBase
{
	/// <summary>
	/// Permissions required for Open Graph publishing
	/// </summary>
	const string c_publishActionsPermission = "publish_actions";

	/// <summary>
	/// Link attached to shared content
	/// </summary>
	const string c_shareURL = "http://game.example/four";

	/// <summary>
	/// The find the word option object
	/// </summary>
	GameObject option_find_the_word_object;
	/// <summary>
	/// The high score option object
	/// </summary>
	GameObject option_high_score_object;
	/// <summary>
	/// The standard achievement option object
	/// </summary>
	GameObject option_achievement_object;
	/// <summary>
	/// The secret achievement option object
	/// </summary>
	GameObject option_secret_achievement;
	/// <summary>
	/// The dictionary completion option object
	/// </summary>
	GameObject option_dictionary_completion;
	/// <summary>
	/// The word definition option object
	/// </summary>
	GameObject option_word_definition;
	/// <summary>
	/// The container for all the hadley dots
	/// </summary>
	GameObject hadley_dots_container;
	/// <summary>
	/// Instantiated once per card by AddHadleyDot; it must contain a child named "Full", which
	/// marks the dot of the card currently shown.
	/// </summary>
	public GameObject prefab_hadleyDot;

	/// <summary>
	/// Achievements completed in this ssession
	/// </summary>
	List<AchievementState> newly_complete_achievements = new List<AchievementState>();

	/// <summary>
	/// Current dictionary entry
	/// </summary>
	DictionaryManager.DictionaryEntry current_entry;
	/// <summary>
	/// Current word in dictionary entry
	/// </summary>
	DictionaryManager.SingleWord current_word;

	/// <summary>
	/// The zone that needs to be screenshot for social
	/// </summary>
	[SerializeField]
	RectTransform m_screenShotZone;

	/// <summary>
	/// Cards in display order, rebuilt on each OnScreenEntry: the four fixed cards at indices 0 to
	/// 3, then one card per newly completed achievement.
	/// </summary>
	List<SocialShareItem> social_share_items;
	/// <summary>
	/// Index into social_share_items of the card on screen; set only through SetDisplayedItem, and
	/// read by both share paths to pick their message.
	/// </summary>
	int currently_displayed_item;

	/// <summary>
	/// Pairs a card's kind with its achievement data (null for the four fixed cards), the container
	/// it shows and the "Full" dot child that marks it as current. Every Achievement card shares
	/// one container, as does every SecretAchievement card, so their contents are rewritten each
	/// time one is shown.
	/// </summary>
	private class SocialShareItem
	{
		public SocialShareItem( SocialShareItemType new_type, AchievementState new_data, GameObject new_container_object, GameObject new_hadley_dot )
		{
			type = new_type;
			data = new_data;
			container_object = new_container_object;
			hadley_dot = new_hadley_dot;
		}

		public SocialShareItemType type { get; set; }
		public AchievementState data { get; set; }
		public GameObject container_object { get; set; }
		public GameObject hadley_dot { get; set; }
	}

	/// <summary>
	/// The numeric values matter: OnScreenEntry casts FindTheWord (0) and Achievement (4) to list
	/// indices, which works because the first four cards are added in this order.
	/// </summary>
	enum SocialShareItemType
	{
		FindTheWord,
		HighScore,
		DictionaryCompletion,
		WordDefinition,
		Achievement,
		SecretAchievement,
	}

	/// <summary>
	/// Awakes the screen.
	/// </summary>
	public void Awake()
	{
		// Paths are relative to this object; a missing child makes FindChild return null and the
		// .gameObject access throws, so the hierarchy must match these names.
		option_find_the_word_object = transform.FindChild("ScreenshotZone/FindTheWord").gameObject;
		option_high_score_object = transform.FindChild("ScreenshotZone/HighScore").gameObject;
		option_dictionary_completion = transform.FindChild("ScreenshotZone/DictionaryCompletion").gameObject;
		option_word_definition = transform.FindChild("ScreenshotZone/WordDefinition").gameObject;
		option_achievement_object = transform.FindChild("ScreenshotZone/Achievement").gameObject;
		option_secret_achievement = transform.FindChild("ScreenshotZone/SecretAchievement").gameObject;
	}

	/// <summary>
	/// Sets the achievements to display on this screen
	/// </summary>
	/// <param name="achievements">Achievements.</param>
	public void SetAchievements( List<AchievementState> achievements )
	{
		// Entries are copied into this screen's own list, so the caller can change its list
		// afterwards without affecting which achievement cards OnScreenEntry builds.
		newly_complete_achievements.Clear();
		foreach( AchievementState achievement in achievements ) 
		{
			newly_complete_achievements.Add( achievement );
		}
	}

	/// <summary>
	/// Sets the current dictionary entry (used for sharing.)
	/// </summary>
	/// <param name="entry">Entry.</param>
	/// <param name="word">Word.</param>
	public void SetEntry( DictionaryManager.DictionaryEntry entry, DictionaryManager.SingleWord word )
	{
		// Must be called before OnScreenEntry, which reads current_word's letters, definition and
		// example without checking for null.
		current_entry = entry;
		current_word = word;
	}

	///<summary>
	/// Strip the Hadley dots out of the container
	///</summary>
	private void StripHadleyDots()
	{
		// The container is looked up lazily here rather than in Awake, so AddHadleyDot depends on
		// this method having run first.
		if( hadley_dots_container == null )
		{
			hadley_dots_container = transform.FindChild( "HadleyDots" ).gameObject;
		}

		// Children are gathered first so removal does not disturb the index loop; Destroy is
		// deferred to the end of the frame, so the old dots remain children until then.
		List<GameObject> objects_to_remove = new List<GameObject>();
		for( int i = 0 ; i < hadley_dots_container.transform.childCount ; ++i )
		{
			objects_to_remove.Add(  hadley_dots_container.transform.GetChild( i ).gameObject );
		}
		for( int i = 0 ; i < objects_to_remove.Count ; ++i )
		{
			UnityEngine.Object.Destroy( objects_to_remove[i] );
		}
	}

	/// <summary>
	/// Returns the "Full" child rather than the new dot itself, because that child is what
	/// SetDisplayedItem switches on to mark the current card; it starts hidden.
	/// </summary>
	private GameObject AddHadleyDot()
	{
		GameObject new_hadley_dot = GameObject.Instantiate( prefab_hadleyDot );
		GameObject full_dot = new_hadley_dot.transform.FindChild( "Full" ).gameObject;
		full_dot.SetActive( false );
		new_hadley_dot.transform.SetParent( hadley_dots_container.transform );
		// Reparenting keeps the world transform by default, which can change the local scale under
		// a scaled canvas, so the scale is reset to keep the prefab's size.
		new_hadley_dot.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
		return full_dot;
	}


	/// <summary>
	/// What to do when we enter the screen.
	/// </summary>
	public void OnScreenEntry()
	{
		MelriLor.Core.Log.Debug( "Social OnScreenEntry" );

		// == High score ==
		UnityEngine.UI.Text high_score_text = option_high_score_object.transform.FindChild ("RightBox/Value").gameObject.GetComponent<UnityEngine.UI.Text> ();
		high_score_text.text = OverallStatsTracker.Instance.StatHighScore.ToString ();

		// == Find the word ==
		GameObject find_the_word_last_word = option_find_the_word_object.transform.FindChild( "RightBox/ExampleWord" ).gameObject;
		// Only the first four letters are read, so the returned array needs at least four entries;
		// each fills a "LetterN/Text" label for N from 0 to 3.
		char[] order = GameController.Instance.GetLastEntryLetterOrder ();
		for( int i = 0 ; i < 4 ; ++i )
		{
			UnityEngine.UI.Text letter_text = find_the_word_last_word.transform.FindChild ("Letter" + i + "/Text").gameObject.GetComponent<UnityEngine.UI.Text>();
			letter_text.text = order[i].ToString();
		}

		// == Word definition ==
		UnityEngine.UI.Text word_value_text = option_word_definition.transform.FindChild ("LeftBox/Value").gameObject.GetComponent<UnityEngine.UI.Text> ();
		word_value_text.text = current_word.letters;

		UnityEngine.UI.Text word_definition_text = option_word_definition.transform.FindChild ("RightBox/TopText").gameObject.GetComponent<UnityEngine.UI.Text> ();
		word_definition_text.text = current_word.definition;

		// Slightly more complicated, we want to bold the appropriate portion of the example sentence
		UnityEngine.UI.Text word_sentence_text = option_word_definition.transform.FindChild ("RightBox/BottomText").gameObject.GetComponent<UnityEngine.UI.Text> ();
		string sentence_value = current_word.example;
		// Word boundaries on both sides stop the word from matching inside a longer word, and the
		// match ignores case.
		System.Text.RegularExpressions.Regex word_regex = new System.Text.RegularExpressions.Regex( string.Format( @"\b{0}\b", current_word.letters ), System.Text.RegularExpressions.RegexOptions.IgnoreCase );
		System.Text.RegularExpressions.Match match_result = word_regex.Match( sentence_value );
		// Each match is wrapped in color tags, and the search resumes after the closing tag so the
		// inserted markup is never searched again. For word "bark" in "The dog will bark.", the
		// match is at 13, "<color=gray>" (12 characters) goes in at 13, "</color>" at 13+12+4=29,
		// and the next search starts at 29+8=37. The closing tag is placed four characters after
		// the opening tag, the word length this code assumes.
		while( match_result.Success )
		{
			sentence_value = sentence_value.Insert( match_result.Index, "<color=gray>" );
			sentence_value = sentence_value.Insert( match_result.Index + "<color=gray>".Length + 4, "</color>" );
			match_result = word_regex.Match( sentence_value, match_result.Index + "<color=gray>".Length + 4 + "</color>".Length );
		}
		word_sentence_text.text = "\"" + sentence_value + "\"";

		// == Dictionary completion ==
		UnityEngine.UI.Text dictionary_completion = option_dictionary_completion.transform.FindChild ("RightBox/Value").gameObject.GetComponent<UnityEngine.UI.Text> ();
		System.Globalization.NumberFormatInfo percent_format_info = new System.Globalization.NumberFormatInfo ();
		percent_format_info.PercentPositivePattern = 1; //puts a space between the amount and the percent symbol
		// "P2" multiplies by 100 and keeps two decimals, and with a fresh NumberFormatInfo the
		// decimal separator is ".", so a completion of 0.1234 shows as "12.34%".
		dictionary_completion.text = DictionaryManager.Instance.GetCompletion().ToString ("P2", percent_format_info);

		// Add the screens we want to display, HadleyDots first
		//================================================================================
		StripHadleyDots();
		// Dots are created in the same order as the cards, so dot N always belongs to card N.
		social_share_items = new List<SocialShareItem>();
		social_share_items.Add( new SocialShareItem( SocialShareItemType.FindTheWord, null, option_find_the_word_object, AddHadleyDot() ) );
		social_share_items.Add( new SocialShareItem( SocialShareItemType.HighScore, null, option_high_score_object, AddHadleyDot() ) );
		social_share_items.Add( new SocialShareItem( SocialShareItemType.DictionaryCompletion, null, option_dictionary_completion, AddHadleyDot() ) );
		social_share_items.Add( new SocialShareItem( SocialShareItemType.WordDefinition, null, option_word_definition, AddHadleyDot() ) );
		// An achievement whose type is SecretCollection gets the secret card layout; every other
		// type uses the standard achievement card.
		if( newly_complete_achievements.Count > 0 ) 
		{
			foreach( AchievementState state in newly_complete_achievements )
			{
				if( state.achievement_data.type == AchievementsManager.AchievementType.SecretCollection )
				{
					social_share_items.Add( new SocialShareItem( SocialShareItemType.SecretAchievement, state, option_secret_achievement, AddHadleyDot() ) );
				}
				else
				{
					social_share_items.Add( new SocialShareItem( SocialShareItemType.Achievement, state, option_achievement_object, AddHadleyDot() ) );
				}
			}
		}

		// With achievements present, index 4 is the first achievement card added, so the screen
		// opens on it; that card may be a secret one, since it is whatever came first in the list.
		if( newly_complete_achievements.Count > 0 )
		{
			SetDisplayedItem( (int)SocialShareItemType.Achievement );
		}
		else
		{
			SetDisplayedItem( (int)SocialShareItemType.FindTheWord );
		}
	}

	public void OnButtonPress_Share() 
	{
		// Runs as a coroutine because the capture has to wait until the frame has finished
		// rendering.
		StartCoroutine(DoSocialScreenshot());
	}

	public IEnumerator DoSocialScreenshot()
	{
		// We should only read the screen after all rendering is complete
		yield return new WaitForEndOfFrame();

		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 is the
		// bottom-left corner and index 2 the top-right. Their difference gives a positive width
		// and height in screen space, whose origin is bottom-left, as ReadPixels expects.
		Vector3[] edgeCoords = new Vector3[ 4 ];
		m_screenShotZone.GetWorldCorners( edgeCoords );
		
		// A null camera treats the world position as already being in screen space, as on an
		// overlay canvas.
		Vector2 topLeft = RectTransformUtility.WorldToScreenPoint( null, edgeCoords[ 0 ] );
		Vector2 bottomRight = RectTransformUtility.WorldToScreenPoint( null, edgeCoords[ 2 ] );

		Vector3 size = bottomRight - topLeft;
		
		Rect screenRect = new Rect(topLeft.x, topLeft.y, size.x, size.y );

		// Create a texture the size of the screenshot zone, RGB24 format
		var tex = new Texture2D((int)screenRect.width, (int)screenRect.height, TextureFormat.RGB24, false );
	
		// Read screen contents into the texture
		tex.ReadPixels(screenRect, 0, 0);
		// Apply pushes the read pixels into the texture before it is encoded.
		tex.Apply();

		// Encode texture into PNG
		byte[] screenshot = tex.EncodeToPNG();

		// Write the image to a file in the temporary cache folder
		string image_path = Application.temporaryCachePath + "/" + Guid.NewGuid ().ToString () + ".png";
		// A new GUID per share gives every image its own file name, so an earlier image is never
		// overwritten.
		File.WriteAllBytes(image_path, screenshot);

		// Destroy the Texture2D
		Destroy(tex);

		// Get the text we want to share
		Data.StringTableData stringTable = Data.Database.Instance.GetData<Data.StringTableData> ();
		string share_text_generic = string.Empty;
		string share_text_generic_twitter = string.Empty;

		// The message depends on the card on screen; since the screenshot was taken in the same
		// call, image and text describe the same card.
		SocialShareItem current_item = social_share_items [currently_displayed_item];
		switch (current_item.type) {
		case SocialShareItemType.FindTheWord:
			share_text_generic = stringTable.Translate( "ID_FACEBOOK_SHARE_IMAGE_MESSAGE_2" );
			share_text_generic_twitter = stringTable.Translate( "ID_TWITTER_SHARE_IMAGE_MESSAGE_2" );
			break;
		case SocialShareItemType.HighScore:
			share_text_generic = stringTable.Translate( "ID_FACEBOOK_SHARE_IMAGE_MESSAGE" );
			share_text_generic_twitter = stringTable.Translate( "ID_TWITTER_SHARE_IMAGE_MESSAGE" );
			break;
		case SocialShareItemType.DictionaryCompletion:
		case SocialShareItemType.WordDefinition:
		case SocialShareItemType.Achievement:
		case SocialShareItemType.SecretAchievement:
			share_text_generic = string.Empty;
			share_text_generic_twitter = "#FourLetters";
			break;
		}
		
		MelriLor.Core.Log.Debug( string.Format( "Sharing text - {0}, {1}", share_text_generic, share_text_generic_twitter ) );

		// Gets the generic text, a separate text for Twitter, the share link and the path of the
		// PNG just written.
		SocialShare.OpenShareDialog( share_text_generic, share_text_generic_twitter, c_shareURL, image_path );
	}

	/// <summary>
	/// Does nothing when the user is not logged in. Otherwise it shares at once if publish
	/// permission is already granted, or asks for it and lets DoShare run as the callback of the
	/// permission request.
	/// </summary>
	public void DoCheckForPermissions( MelriLor.Social.FacebookRequest request )
	{
		if (FacebookManager.Instance.IsLoggedIn) 
		{
			if( FacebookManager.Instance.UserGrantedPermissions.Contains( c_publishActionsPermission ) ) 
			{
				DoShare( null );
			} 
			else 
			{
				FacebookManager.Instance.RequestPermissions( new List<string>{c_publishActionsPermission}, DoShare );
			}
		}
	}

	/// <summary>
	/// Does the actual sharing.
	/// </summary>
	/// <param name="request">Request.</param>
	public void DoShare(MelriLor.Social.FacebookRequest request)
	{
		// Need this value to show correct message
		Data.StringTableData stringTable = Data.Database.Instance.GetData<Data.StringTableData> ();

		// Get the size of the screenshot zone
		Vector3[] edgeCoords = new Vector3[ 4 ];
		m_screenShotZone.GetWorldCorners( edgeCoords );
		
		// Same corner-to-rectangle conversion as in DoSocialScreenshot; the rectangle is handed to
		// the Facebook manager, which takes its own screenshot.
		Vector2 topLeft = RectTransformUtility.WorldToScreenPoint( null, edgeCoords[ 0 ] );
		Vector2 bottomRight = RectTransformUtility.WorldToScreenPoint( null, edgeCoords[ 2 ] );
		
		Vector3 size = bottomRight - topLeft;
		
		Rect screenRect = new Rect( topLeft.x, topLeft.y, size.x, size.y );

		//Check to see if we have the permissions we need
		if (FacebookManager.Instance.IsLoggedIn && 
		    FacebookManager.Instance.UserGrantedPermissions.Contains (c_publishActionsPermission) &&
		    m_screenShotZone != null ) 
		{
			//Get the appropriate Facebook string
			string fb_string = string.Empty;

			// Only FindTheWord gets the second message; every other card type uses the same
			// message followed by the share link.
			SocialShareItem current_item = social_share_items[currently_displayed_item];
			switch( current_item.type )
			{
			case SocialShareItemType.FindTheWord:
				fb_string = string.Format( "{0} - {1}", stringTable.Translate( "ID_FACEBOOK_SHARE_IMAGE_MESSAGE_2" ), c_shareURL );
				break;
			case SocialShareItemType.HighScore:
				fb_string = string.Format( "{0} - {1}", stringTable.Translate( "ID_FACEBOOK_SHARE_IMAGE_MESSAGE" ), c_shareURL );
				break;
			case SocialShareItemType.DictionaryCompletion:
				fb_string = string.Format( "{0} - {1}", stringTable.Translate( "ID_FACEBOOK_SHARE_IMAGE_MESSAGE" ), c_shareURL );
				break;
			case SocialShareItemType.WordDefinition:
				fb_string = string.Format( "{0} - {1}", stringTable.Translate( "ID_FACEBOOK_SHARE_IMAGE_MESSAGE" ), c_shareURL );
				break;
			case SocialShareItemType.Achievement:
				fb_string = string.Format( "{0} - {1}", stringTable.Translate( "ID_FACEBOOK_SHARE_IMAGE_MESSAGE" ), c_shareURL );
				break;
			case SocialShareItemType.SecretAchievement:
				fb_string = string.Format( "{0} - {1}", stringTable.Translate( "ID_FACEBOOK_SHARE_IMAGE_MESSAGE" ), c_shareURL );
				break;
			}

			//Take the screenshot and post to facebook
			FacebookManager.Instance.TakeScreenShotAndSendToFacebook( "FourLetters.png", fb_string, screenRect, OnScreenShotTaken, null ); 
		}
	}

	/// <summary>
	/// Shows the previous item.
	/// </summary>
	public void OnButtonPress_Prev()
	{
		// The index wraps, so with six cards Prev on card 0 goes to card 5.
		if (currently_displayed_item == 0) 
		{
			SetDisplayedItem( social_share_items.Count - 1 );
		} 
		else
		{
			SetDisplayedItem( currently_displayed_item - 1 );
		}
	}

	/// <summary>
	/// Shows the next item.
	/// </summary>
	public void OnButtonPress_Next()
	{
		// The index wraps, so Next on the last card goes back to card 0.
		if (currently_displayed_item == social_share_items.Count - 1) 
		{
			SetDisplayedItem( 0 );
		} 
		else 
		{
			SetDisplayedItem( currently_displayed_item + 1 );
		}
	}

	/// <summary>
	/// Expects an index inside social_share_items; the list indexer throws for anything out of
	/// range.
	/// </summary>
	private void SetDisplayedItem( int item ) 
	{
		currently_displayed_item = item;

		// Hide everything to start with
		foreach( SocialShareItem it in social_share_items )
		{
			// Every container and dot is hidden first, so only the chosen card and its dot end up
			// visible, even though several cards may share one container.
			it.container_object.SetActive( false );
			it.hadley_dot.SetActive( false );
		}

		SocialShareItem current_item = social_share_items [currently_displayed_item];
		current_item.hadley_dot.SetActive( true );

		// Now only turn on the currently selected item
		switch ( current_item.type ) 
		{
		case SocialShareItemType.FindTheWord:
			option_find_the_word_object.SetActive( true );
			break;
		case SocialShareItemType.HighScore:
			option_high_score_object.SetActive( true );
			break;
		case SocialShareItemType.DictionaryCompletion:
			option_dictionary_completion.SetActive( true );
			break;
		case SocialShareItemType.WordDefinition:
			option_word_definition.SetActive( true );
			break;
		case SocialShareItemType.Achievement:
			option_achievement_object.SetActive( true );

			// Set the name
			UILocalise achievementName = option_achievement_object.transform.FindChild("RightBox/AchievementName").gameObject.GetComponent<UILocalise>();
			// Tier 0 or 1 fills the name without a number, while higher tiers pass the tier as
			// text, so tier 3 gives the name key with argument "3".
			if( current_item.data.achievement_data.tier <= 1 )
			{
				achievementName.SetKeyWithArgs( current_item.data.achievement_data.name_string_id, "" ) ;
			}
			else
			{
				achievementName.SetKeyWithArgs( current_item.data.achievement_data.name_string_id, current_item.data.achievement_data.tier.ToString() ) ;
			}
			achievementName.OnLocalize();

			// Set the description
			UILocalise achievementDescription = option_achievement_object.transform.FindChild("RightBox/AchievementDescription").gameObject.GetComponent<UILocalise>();
			if( current_item.data.achievement_data.type == AchievementsManager.AchievementType.DictionaryCompletion )
			{
				// Dictionary completion values are divided by 100, so 2500 becomes 25.0 in the
				// description.
				achievementDescription.SetKeyWithArgs( current_item.data.achievement_data.complete_string_id, current_item.data.achievement_data.integer_data / 100.0f );
			}
			else if( current_item.data.achievement_data.type == AchievementsManager.AchievementType.AverageScore )
			{
				// Average score descriptions also receive the constant 5 as a second argument.
				achievementDescription.SetKeyWithArgs( current_item.data.achievement_data.complete_string_id, current_item.data.achievement_data.integer_data, 5 );
			}
			else if( current_item.data.achievement_data.type == AchievementsManager.AchievementType.WordCompletion )
			{
				achievementDescription.SetKeyWithArgs( current_item.data.achievement_data.complete_string_id, current_item.data.achievement_data.integer_data, current_item.data.achievement_data.string_data );
			}
			else
			{
				achievementDescription.SetKeyWithArgs( current_item.data.achievement_data.complete_string_id, current_item.data.achievement_data.integer_data );
			}
			achievementDescription.OnLocalize();

			// show hide the stars
			GameObject star1 = option_achievement_object.transform.FindChild("RightBox/stars/star1").gameObject;
			GameObject star2 = option_achievement_object.transform.FindChild("RightBox/stars/star2").gameObject;
			GameObject star3 = option_achievement_object.transform.FindChild("RightBox/stars/star3").gameObject;
			GameObject star4 = option_achievement_object.transform.FindChild("RightBox/stars/star4").gameObject;
			// Tier 0 shows only the first star. Otherwise stars one to three are shown, a fourth
			// appears only when max_tier is above 3, and star N lights its "on" child when the
			// tier exceeds N-1. For tier 2 with max_tier 4, all four stars show, star 2 is lit and
			// stars 3 and 4 are not.
			if( current_item.data.achievement_data.tier == 0 ){
				star1.SetActive( true );
				star2.SetActive( false );
				star3.SetActive( false );
				star4.SetActive( false );
			}else{
				star1.SetActive( true );
				star2.SetActive( true );
				star3.SetActive( true );
				star4.SetActive( current_item.data.achievement_data.max_tier > 3 );
				star2.transform.FindChild( "on" ).gameObject.SetActive( current_item.data.achievement_data.tier > 1 );
				star3.transform.FindChild( "on" ).gameObject.SetActive( current_item.data.achievement_data.tier > 2 );
				star4.transform.FindChild( "on" ).gameObject.SetActive( current_item.data.achievement_data.tier > 3 );
			}

			//Localization
			GameObject englishObject = option_achievement_object.transform.FindChild("LeftBox/English").gameObject;
			GameObject internationalObject = option_achievement_object.transform.FindChild("LeftBox/International").gameObject;

			// The system language decides by default, but an active language override in the
			// string table takes its place, and only "english" counts as English.
			bool isEnglish = Application.systemLanguage == SystemLanguage.English;
			
			//Check the language overriding
			if( Data.Database.Instance.GetData<Data.StringTableData>().GetLanguageOverrideActive() )
			{
				isEnglish = Data.Database.Instance.GetData<Data.StringTableData>().GetCurrentLanguage() == "english";
			}
			
			// Exactly one of the English and International left-hand panels is visible.
			if( isEnglish )
			{
				englishObject.SetActive( true );
				internationalObject.SetActive( false );
			}
			else
			{
				englishObject.SetActive( false );
				internationalObject.SetActive( true );
			}
			break;
		case SocialShareItemType.SecretAchievement:
			option_secret_achievement.SetActive( true );

			// Set the name
			UILocalise secretAchievementName = option_secret_achievement.transform.FindChild("RightBox/AchievementName").gameObject.GetComponent<UILocalise>();
			// Secret achievements take no arguments: the name is set through the Key property and
			// the description through SetKey.
			secretAchievementName.Key = current_item.data.achievement_data.name_string_id;
			secretAchievementName.OnLocalize();

			// Set the description
			UILocalise secretAchievementDescription = option_secret_achievement.transform.FindChild("RightBox/AchievementDescription").gameObject.GetComponent<UILocalise>();
			secretAchievementDescription.SetKey( current_item.data.achievement_data.complete_string_id );
			secretAchievementDescription.OnLocalize();

			//Localization
			GameObject secretEnglishObject = option_secret_achievement.transform.FindChild("LeftBox/English").gameObject;
			GameObject secretInternationalObject = option_secret_achievement.transform.FindChild("LeftBox/International").gameObject;
			
			// Same language choice as for the standard achievement card, applied to the secret
			// card's own panels.
			bool secretIsEnglish = Application.systemLanguage == SystemLanguage.English;
			
			//Check the language overriding
			if( Data.Database.Instance.GetData<Data.StringTableData>().GetLanguageOverrideActive() )
			{
				secretIsEnglish = Data.Database.Instance.GetData<Data.StringTableData>().GetCurrentLanguage() == "english";
			}
			
			if( secretIsEnglish )
			{
				secretEnglishObject.SetActive( true );
				secretInternationalObject.SetActive( false );
			}
			else
			{
				secretEnglishObject.SetActive( false );
				secretInternationalObject.SetActive( true );
			}
			break;
		}
	}

	/// <summary>
	/// The success flag is not used; the logged-in state alone decides whether the permission check
	/// and sharing continue.
	/// </summary>
	private void OnSignInFinished( bool success ) 
	{
		if (FacebookManager.Instance.IsLoggedIn) 
		{
			DoCheckForPermissions( null );
		}
	}

	private void OnScreenShotTaken()
	{
		// Fires the "common_back" flow trigger once the Facebook post has gone through, leaving
		// this screen.
		SetMainFlowTrigger( "common_back" );
	}
}
