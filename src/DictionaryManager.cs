using System;
using UnityEngine;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using System.Linq;

/// <summary>
/// Stores the dictionary which is loaded on startup.
/// 
/// dictionary_built in the Resources folder contains the entire dictionary
/// 
/// The dictionary is saved in localstorage to persist the letters/words scored on that device.
/// 
/// </summary>
public class DictionaryManager : Singleton<DictionaryManager>
{
	public delegate void DictionaryReloadedEvent();				// Declare the event prototype for the dictionary reloading
	public event DictionaryReloadedEvent EventDictionaryReloaded;		// Declare that we have an event of this type!

	//Note: First character of these enums must match the first character of the string state indicated in the differentiation module
	public enum WordClassification
	{
		Normal,	// Valid word
		Hidden,		// Obscene word
		Forbidden,		// Bullshit word we manually removed for quality
		Excluded,	// For system use, deliberately not to be shown to the player
	};
	/// <summary>
	/// Single word. Saved in the DictionaryAsset xml as nodes under every Entry
	/// </summary>
	[System.Serializable]
	public class SingleWord
	{
		/// For clarity, code should use 'letters'
		public string letters;
		public int      difficulty;         // Calculated value that depends tot the other difficulty numbers that are used to calculate the actual difficulty
		public int      rarity;             // Calculated value that depends tot the other difficulty numbers that are used to calculate the actual difficulty
		public WordClassification classification;

		public List<string> categories;   // Anything that makes logical sense, in the form of Xml string separated by |

		public string definition;
		public string example;

		//This is runtime data, we save it in user prefs

		/// <summary>
		/// The number of times the user has spelled this word.
		/// </summary>
		public int      spell_count;         // Number of times this word has been spelled

		public bool definition_viewed = false;
	}

	/// <summary>
	/// Entry in the XML dictionary. Organised as one Entry containing MULTIPLE Words, which have the same letters. E.g. 'light', 'lights' and 'lighted'
	/// </summary>
	[System.Serializable]
	public class DictionaryEntry
	{
		public string letters;

		public List< SingleWord > words;

		public int  difficulty;
		public int  fail_count;

		//This is runtime data, we save it in user prefs

		public DictionaryEntry()
		{
			words = new List<SingleWord>();
		}

		public void CalculateDifficulty()
		{
			difficulty = 50;
			foreach ( SingleWord word in words )
			{
				if ( word.classification != WordClassification.Normal )
					continue;

				difficulty -= ( 10 - ( word.difficulty + word.rarity ) );
			}

			difficulty = Math.Max( 0, difficulty );
		}

		public bool ContainsEdgy()
		{
			foreach ( SingleWord w in words )
			{
				if ( w.classification == WordClassification.Hidden )
					return true;
			}
			return false;
		}

		public bool OnlyContainsEdgy()
		{
			foreach ( SingleWord w in words )
			{
				if ( w.classification == WordClassification.Normal )
					return false;
			}

			return true;
		}

		public bool ContainsUnlocked()
		{
			foreach ( SingleWord w in words )
			{
				if ( w.spell_count > 0 )
					return true;
			}
			return false;
		}

		public bool ContainsNew()
		{
			foreach ( SingleWord w in words )
			{
				if ( w.classification != WordClassification.Normal )
					continue;

				if ( w.spell_count > 0 && w.definition_viewed == false )
					return true;
			}
			return false;
		}

		public SingleWord GetRandomWordNonEdgy()
		{
			List< SingleWord > list = new List<SingleWord>( words );
			Utility.Shuffle( list );

			foreach ( SingleWord w in list )
			{
				if ( w.classification == WordClassification.Normal )
					return w;
			}

			return list[0];
		}

		public SingleWord GetLeastObscureWordNonEdgy()
		{
			List< SingleWord > list = new List<SingleWord>( words );
			Utility.Shuffle( list );

			SingleWord obscure_word = null;	// This word will be the least obscure word the player can use (i.e not edgy or obscene)

			foreach ( SingleWord w in list )
			{
				if ( w.classification == WordClassification.Normal )
				{
					if ( obscure_word == null || obscure_word.rarity > w.rarity )
					{
						obscure_word = w;
					}
				}
			}

			if ( obscure_word != null )
				return obscure_word;

			return list[0];
		}
		
		public SingleWord GetWord( string word_ref )
		{
			foreach ( SingleWord w in words )
			{
				if ( w.letters == word_ref )
					return w;
			}
			return null;
		}

		public bool GetCollected()
		{
			foreach ( SingleWord w in words )
			{
				if ( w.classification == WordClassification.Normal && w.spell_count == 0 )
					return false;
			}

			return true;
		}

		public int GetWordCountNormal()
		{
			int words_normal = 0;
			foreach ( SingleWord w in words )
			{
				if ( w.classification == WordClassification.Normal )
					++words_normal;
			}
			return words_normal;
		}
	}

	private const int MaxPreviousDictionaries = 2;
	public const int NumDifficultyPools = 5;


	/// <summary>
	/// Holds the final version of the dictionary
	/// </summary>
	DictionaryAsset dictionary_asset;
	//This in the final merged version of base + trim
	DictionaryAsset current_dictionary_asset;

	public List< DictionaryEntry > Dictionary
	{
		get { return dictionary; }
	}

	public string CurrentRemoteConfigVersion 
	{
		get { return m_CurrentRemoteConfigVersion; }
		private set { m_CurrentRemoteConfigVersion = value; }
	}

	// Needs to be serialized before save so stored here
	private string m_CurrentRemoteConfigVersion;

	/// <summary>
	/// This is the active working copy of the dictionary. It represents the current state of the letters/words scored by the player.
	/// It is saved in local storage.
	/// </summary>
	List< DictionaryEntry > dictionary; 

	int[]  difficulty_pool_bounds = new int[ NumDifficultyPools + 1 ];

	GameDefines.EGameMode current_game_mode;

	List< DictionaryEntry > active_dictionary;			//The working copy of the dictionary. At the start of the game this is emptied and restocked, then as words are used they are removed, until empty.
	List< DictionaryEntry > used_words;					//Words used in the current game

	GameDefines.EGameMode previous_dictionaries_game_mode;              // The game mode of the previous dictionaries. We can only reject previously used words from the active dictionary for repeated NORMAL games, for example
	List< List< DictionaryEntry > > previous_dictionaries;	//Used to reject words from the working dictionary that where used in a previous game

	// Use this for initialization
	public void Initialise()
	{
		dictionary = new List<DictionaryEntry>();
		previous_dictionaries = new List< List< DictionaryEntry > >();

		dictionary_asset = Resources.Load( "dictionary_built" ) as DictionaryAsset;
		ReloadDictionaryWithConfig();
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	#region Dictionary Control

	public void Reset()
	{
		Log.Debug( "Resetting dictionary" );
		foreach ( DictionaryEntry entry in dictionary )
		{
			entry.fail_count = 0;
			foreach ( SingleWord word in entry.words )
			{
				word.spell_count = 0;
				word.definition_viewed = false;
			}
		}
	}

	public void Save()
	{
		Log.Debug( "saving dictionary" );

		// Storing as 3 separate objects using our best guess to map onto Value
		// Would be so much easier with JSON :)
		Dictionary< string, Value > dict_entry_fails = new Dictionary<string, Value>();
		Dictionary< string, Value > dict_word_spells = new Dictionary<string, Value>();
		Dictionary< string, Value > dict_word_definitions = new Dictionary<string, Value>();

		foreach ( DictionaryEntry entry in dictionary )
		{
			dict_entry_fails[ entry.letters ] = entry.fail_count;

			foreach ( SingleWord word in entry.words )
			{
				dict_word_spells[ word.letters ] = word.spell_count;
				dict_word_definitions[ word.letters ] = word.definition_viewed;
			}
		}

		KeyValueStorage.SetDictionary( "de", dict_entry_fails );
		KeyValueStorage.SetDictionary( "dw", dict_word_spells );
		KeyValueStorage.SetDictionary( "dd", dict_word_definitions );
	}

	/// <summary>
	/// Load serialized dictionary and populate current dictionary.
	/// </summary>
	public void Load()
	{
		Log.Debug( "Loading dictionary" );
		Reset();

		DictionaryValue dict_entry_fails;
		DictionaryValue dict_word_spells;
		DictionaryValue dict_word_definitions;
		
		KeyValueStorage.TryGetKeyValue( "de", out dict_entry_fails );
		KeyValueStorage.TryGetKeyValue( "dw", out dict_word_spells );
		KeyValueStorage.TryGetKeyValue( "dd", out dict_word_definitions );

		foreach ( DictionaryEntry entry in dictionary )
		{
			//Reset all values til valid data is found
			entry.fail_count = 0;
			if ( dict_entry_fails != null )
			{ 
				Value v = 0;
				if ( dict_entry_fails.TryGetValue( entry.letters, out v ) )
					entry.fail_count = v;
			}

			foreach ( SingleWord word in entry.words )
			{
				//Reset all values til valid data is found
				word.spell_count = 0;
				if ( dict_word_spells != null )
				{ 
					Value v = 0;
					if ( dict_word_spells.TryGetValue( word.letters, out v ) )
						word.spell_count = v;
				}

				word.definition_viewed = false;
				if ( dict_word_definitions != null )
				{ 
					Value v = false;
					if ( dict_word_definitions.TryGetValue( word.letters, out v ) )
						word.definition_viewed = v;
				}
			}
		}

		dictionary.Sort( ( i, j ) => i.difficulty.CompareTo( j.difficulty ) );
		RemoteConfigSettings remote_config = Singleton< RemoteConfigSettings >.Instance;
		difficulty_pool_bounds[0] = 0;
		difficulty_pool_bounds[1] = dictionary[ (int)Math.Ceiling( dictionary.Count * remote_config.DifficultyPoolBoundsPercentage1 ) ].difficulty;
		difficulty_pool_bounds[2] = dictionary[ (int)Math.Ceiling( dictionary.Count * remote_config.DifficultyPoolBoundsPercentage2 ) ].difficulty;
		difficulty_pool_bounds[3] = dictionary[ (int)Math.Ceiling( dictionary.Count * remote_config.DifficultyPoolBoundsPercentage3 ) ].difficulty;
		difficulty_pool_bounds[4] = dictionary[ (int)Math.Ceiling( dictionary.Count * remote_config.DifficultyPoolBoundsPercentage4 ) ].difficulty;
		difficulty_pool_bounds[5] = dictionary[ dictionary.Count - 1 ].difficulty;


		Log.Debug( "Bounds " +
		          difficulty_pool_bounds[1] + ", " +
		          difficulty_pool_bounds[2] + ", " +
		          difficulty_pool_bounds[3] + ", " +
		          difficulty_pool_bounds[4] + ", " +
		          difficulty_pool_bounds[5] );
	}

	#endregion

	#region Game Usage

	public void StartGameMode( GameDefines.EGameMode game_mode )
	{
		used_words = new List< DictionaryEntry >();
		active_dictionary = new List<DictionaryEntry>();
		current_game_mode = game_mode;

		if ( previous_dictionaries_game_mode != current_game_mode )
		{
			previous_dictionaries.Clear();
		}

		RestockDictionary( true );
	}

	public void OnGameEnd()
	{
		//store used words
		previous_dictionaries_game_mode = current_game_mode;
		previous_dictionaries.Add( used_words );

		//ensure only storing the last X game words
		while ( previous_dictionaries.Count > MaxPreviousDictionaries )
		{
			previous_dictionaries.RemoveAt( 0 );
		}

		//delete used words
		used_words = new List<DictionaryEntry>();
	}

	void RestockDictionary( bool initial_stock )
	{
		switch ( current_game_mode )
		{
			case GameDefines.EGameMode.Normal:
			{
				active_dictionary.AddRange( from DictionaryEntry de in dictionary 
				                            where !de.OnlyContainsEdgy() // EdgyWordMode edgy words filtered out
				                            select de );

				if ( initial_stock )
					active_dictionary = active_dictionary.Where( x => !previous_dictionaries.Any( s => s.Contains( x ) ) ).ToList();
			}
			break;
		}

		Utility.Shuffle( active_dictionary );

		active_dictionary.Sort( ( i, j ) => i.difficulty.CompareTo( j.difficulty ) );

		Log.Debug( "Added " + active_dictionary.Count + " words to active dictionary" );
	}
	
	public DictionaryEntry GetSpecificDictionaryEntry( string word )
	{
		foreach ( DictionaryEntry entry in dictionary )
		{
			foreach ( SingleWord w in entry.words )
			{
				if ( w.letters == word )
					return entry;
			}
		}

		return null;
	}

	public DictionaryEntry GetSpecificActiveDictionaryEntry( string word )
	{
		foreach ( DictionaryEntry entry in active_dictionary )
		{
			foreach ( SingleWord w in entry.words )
			{
				if ( w.letters == word )
					return entry;
			}
		}

		return null;
	}

	public SingleWord GetSpecificSingleWord( string word )
	{
		foreach ( DictionaryEntry entry in dictionary )
		{
			foreach ( SingleWord w in entry.words )
			{
				if ( w.letters == word )
					return w;
			}
		}

		return null;
	}

	public SingleWord GetRandomWord()
	{
		DictionaryEntry entry = dictionary[ UnityEngine.Random.Range( 0, dictionary.Count ) ];
		return entry.words[ UnityEngine.Random.Range( 0, entry.words.Count ) ];
	}
	
	public List< SingleWord > GetAllWordsInCategory( string category )
	{
		List< SingleWord > results = new List<SingleWord>();

		foreach ( DictionaryEntry entry in dictionary )
		{
			foreach ( SingleWord w in entry.words )
			{
				foreach ( string cat in w.categories )
				{
					if ( cat == category )
					{
						results.Add( w );
						break;
					}
				}
			}
		}

		return results;
	}


	public DictionaryEntry GetDictionaryEntry( int min_difficulty_pool, int max_difficulty_pool, out int pool_size )
	{
		int min_difficulty_threshold = difficulty_pool_bounds[ min_difficulty_pool+0 ];
		int max_difficulty_threshold = difficulty_pool_bounds[ max_difficulty_pool+1 ];

		int min_difficulty_index = 0;
		int max_difficulty_index = 0;

		foreach ( DictionaryEntry de in active_dictionary )
		{
			if ( de.difficulty < min_difficulty_threshold )
				++min_difficulty_index;

			if ( de.difficulty > max_difficulty_threshold )
				break;

			++max_difficulty_index;
		}

		// If not targeting sufficient variation, include harder words.
		const int MinComplexityVariation = 5;
		if ( max_difficulty_index < MinComplexityVariation )
		{
			max_difficulty_index = System.Math.Min( max_difficulty_index + MinComplexityVariation, active_dictionary.Count );
		}

		// If every remaining entry is easier than the pool, take the hardest of them.
		min_difficulty_index = System.Math.Min( min_difficulty_index, active_dictionary.Count - 1 );

		pool_size = max_difficulty_index - min_difficulty_index;

		Log.Debug( "Selecting from " + pool_size + " of  " + active_dictionary.Count );

		DictionaryEntry chosen_entry = active_dictionary[ UnityEngine.Random.Range( min_difficulty_index, max_difficulty_index ) ];
		active_dictionary.Remove( chosen_entry );
		if ( active_dictionary.Count < 1 )
			RestockDictionary( false );

		used_words.Add( chosen_entry );

		return chosen_entry;
	}

	#endregion

	#region Stats


	/// <summary>
	/// Gets the completion of the dictionary in terms of you being able to create words in game
	/// doesn't cover definitions but that's not something the player can control
	/// </summary>
	/// <param name="collected_words">Collected words.</param>
	/// <param name="uncollected_words">Uncollected words.</param>
	public void GetOverallStats( out int collected_words, out int uncollected_words )
	{
		collected_words = 0;
		uncollected_words = 0;

		foreach ( DictionaryEntry entry in dictionary )
		{
			foreach ( SingleWord word in entry.words )
			{
				if ( word.classification != WordClassification.Normal )
					continue;

				if ( word.spell_count == 0 )
				{
					++uncollected_words;
				}
				else
				{
					++collected_words;
				}
			}
		}
	}

	public float GetCompletion()
	{
		int collected = 0;
		int uncollected = 0;

		GetOverallStats( out collected, out uncollected );

		return (float)collected / ( collected + uncollected );
	}

	public bool GetAnyNewWords()
	{
		foreach ( DictionaryEntry entry in dictionary )
		{
			if ( entry.ContainsNew() )
				return true;
		}
		return false;
	}
	#endregion

	#region Remote Config
	public void ReloadDictionaryWithConfig()
	{
		if ( current_dictionary_asset != null )
			Destroy( current_dictionary_asset );
		current_dictionary_asset = CloneDictionary( dictionary_asset );

		dictionary = current_dictionary_asset.Entries;

		CurrentRemoteConfigVersion = Singleton<RemoteConfigSettings>.Instance.CurrentRemoteConfigResourceVersion;

		List< string > proh_words = Singleton< RemoteConfigSettings >.Instance.ProhibitedWordList;

		foreach ( string proh_word in proh_words )
		{
			Log.Debug( string.Format( "Looking for prohibited string {0}" , proh_word ) );

			char[] chars = proh_word.ToUpper().ToCharArray();

			System.Array.Sort( chars );

			string word = new string( chars );

			DictionaryEntry prohibited_entry = dictionary.Find( x => x.letters == word );

			if ( prohibited_entry != null )
			{
				Log.Debug( string.Format( "Removing string {0} from list" , proh_word ) );

				dictionary.Remove( prohibited_entry );
			}
		}
		DictionaryEntry aepr_entry = dictionary.Find( x => x.letters == "AEPR" );

		if ( aepr_entry != null )
		{
			dictionary.Remove( aepr_entry );
		}

		List< string > diff_keys = Singleton< RemoteConfigSettings >.Instance.WordDifficultyOverrideList;
		List< string > diff_vals = Singleton< RemoteConfigSettings >.Instance.WordDifficultyOverrideValueList;

		for ( int i = 0; i < diff_keys.Count; ++i )
		{
			Log.Debug( string.Format( "Looking for difficulty override string {0}" , diff_keys[i] ) );

			char[] chars = diff_keys[i].ToUpper().ToCharArray();

			System.Array.Sort( chars );

			string word = new string( chars );

			DictionaryEntry de = dictionary.Find( x => x.letters == word );

			if ( de != null )
			{
				foreach ( SingleWord sw in de.words )
				{
					if ( sw.letters == diff_keys[i] )
					{
						if ( diff_vals.Count >= i + 1 )
						{
							int diff = Convert.ToInt32( diff_vals[i] );
							
							Log.Debug( string.Format( "Overriding word {0} difficulty {1} to {2}" , sw.letters, sw.difficulty, diff ) );
							sw.difficulty = diff;
							de.CalculateDifficulty();
						}
						break;
					}
				}
			}
		}

		List< string > rarity_keys = Singleton< RemoteConfigSettings >.Instance.WordRarityOverrideList;
		List< string > rarity_vals = Singleton< RemoteConfigSettings >.Instance.WordRarityOverrideValueList;
		for ( int i = 0; i < rarity_keys.Count; ++i )
		{
			Log.Debug( string.Format( "Looking for rarity override string {0}" , rarity_keys[i] ) );

			char[] chars = rarity_keys[i].ToUpper().ToCharArray();

			System.Array.Sort( chars );

			string word = new string( chars );

			DictionaryEntry de = dictionary.Find( x => x.letters == word );

			if ( de != null )
			{
				foreach ( SingleWord sw in de.words )
				{
					if ( sw.letters == rarity_keys[i] )
					{
						if ( rarity_vals.Count >= i + 1 )
						{
							int rarity = Convert.ToInt32( rarity_vals[i] );
							
							Log.Debug( string.Format( "Overriding word {0} rarity {1} to {2}" , sw.letters, sw.rarity, rarity ) );
							sw.rarity = rarity;
							de.CalculateDifficulty();
						}
						break;
					}
				}
			}
		}
		Load();

		if ( EventDictionaryReloaded != null )
		    EventDictionaryReloaded();
	}
	#endregion

	DictionaryAsset CloneDictionary( DictionaryAsset base_asset )
	{
		return Instantiate( base_asset );
	}

	#region Debug functions
	
	public void DebugCollectAllWords()
	{
		foreach ( DictionaryEntry entry in dictionary )
		{
			foreach( SingleWord word in entry.words )
			{
				word.spell_count = 1;
			}
		}
	}

	public void DebugCollectRandomWords( int amount )
	{
		List< SingleWord > all_words = new List<SingleWord>();

		foreach ( DictionaryEntry entry in dictionary )
		{
			foreach( SingleWord word in entry.words )
			{
				if ( word.spell_count == 0 )
				{
					all_words.Add( word );
				}
			}
		}

		amount = Mathf.Min( amount, all_words.Count );
		for ( ; amount > 0; --amount )
		{
			SingleWord word = all_words[ UnityEngine.Random.Range( 0, all_words.Count ) ];
			word.spell_count = 1;

			all_words.Remove( word );
		}
	}

	public static bool m_DebugOutputQATextFiles = false;

	#endregion
}
