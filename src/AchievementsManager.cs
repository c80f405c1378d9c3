/*
 * Loads achievement definitions from an XML text resource, wraps each one in an AchievementState,
 * and runs their unlock and completion checks, sending results to the social platform when the
 * local user is authenticated. Load must run before any check because BootCheck and OnGameEnd only
 * walk the state list that Load builds; Initialise keeps that order, then activates Play Games and
 * starts authentication. Both check loops repeat whole passes until no state reports a change, so
 * changes made in one pass are evaluated again in the next. The achievements screen reads filtered
 * lists from here and clears the newly-unlocked and newly-complete flags.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using MelriLor.Core;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

public class AchievementsManager : Singleton<AchievementsManager>
{
	/// <summary>
	/// AchievementsScreen compares ids against this one and hides that achievement until it is
	/// complete, even when it is unlocked.
	/// </summary>
	public const string EdgyAchievementID = "secret_edgy";

	/// <summary>
	/// One definition row read from the XML resource. XmlSerializer maps public fields to elements
	/// of the same name, so renaming a field changes which element it reads.
	/// </summary>
	[Serializable]
	public class AchievementData
	{
		public string id;
		public AchievementType type;
		public string prerequisite;
		public bool secret;
		/// <summary>
		/// Target value. For DictionaryCompletion it is a percentage that readers divide by 100, so
		/// 25 becomes 0.25.
		/// </summary>
		public int integer_data;
		public string string_data;
		public int points_reward;
		/// <summary>
		/// SetTierCommon and GetUnlockedAndCompleteAchievements compare tiers within one type; tier
		/// 0 is drawn as a single star.
		/// </summary>
		public int tier;
		public int max_tier;
		public string name_string_id;
		public string incomplete_string_id;
		public string complete_string_id;
		public string gpg_id;
	}

	public enum AchievementType
	{
		MakeWordsInGame,
		LastSeconds,
		DictionaryCompletion,
		MaxSpeedBonus,
		SpellSpeed,
		TotalWords,
		AverageScore,
		ConsecutiveDays,
		InitialLetter,
		WordCompletion,
		SecretCollection,
	}
	
	/// <summary>
	/// Holds the deserialized definitions. It is searched by GetAchievement and replaced on every
	/// Load.
	/// </summary>
	private List<AchievementData> achievements_data = new List<AchievementData>();
	/// <summary>
	/// Holds one state per definition, in definition order. Every check, query and flag method
	/// walks this list.
	/// </summary>
	private List<AchievementState> achievement_states = new List<AchievementState>();

	void Start()
	{
		// A dictionary reload rebuilds every state and checks it again, through
		// OnDictionaryReloaded.
		Singleton<DictionaryManager>.Instance.EventDictionaryReloaded += this.OnDictionaryReloaded;
	}
	
	public void Initialise()
	{
		this.Load();
		this.BootCheck();

		// Activate makes Play Games the active Social provider, so the Social calls below go to
		// it.
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate();
		this.SocialAuthenticate();
	}

	public void SocialAuthenticate()
	{
		// Authentication runs only on iOS and Android. Elsewhere localUser stays unauthenticated,
		// so the PushToSocial loops are skipped.
		if( Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.Android )
		{
			Social.localUser.Authenticate( SocialAuthenticateCallback );
		}
	}

	public void SocialAuthenticateCallback( bool success )
	{
		if( success )
		{
			Log.Debug( "Authenticated, checking achievements" );

			// The callback ignores the achievement array it receives. It pushes every local state
			// again.
			Social.LoadAchievements( SocialLoadAchievementsCallback );
		}
		else
		{
			Log.Debug( "Failed to authenticate" );
		}
	}

	public void SocialLoadAchievementsCallback( IAchievement[] achievements )
	{
		if( Social.localUser.authenticated )
		{
			foreach( AchievementState achievement_state in this.achievement_states )
			{
				achievement_state.PushToSocial();
			}
		}
	}

	public void Load()
	{
		// The "achievements" text asset must exist under a Resources folder. Otherwise the cast
		// yields null and reading text on the next line throws.
		var text_asset = Resources.Load( "achievements" ) as TextAsset;
		var xml_reader = XmlReader.Create( new StringReader( text_asset.text ) );

		var serializer = new XmlSerializer( typeof(List<AchievementData>) );
		// With default settings, XmlSerializer expects the list's root element to be
		// ArrayOfAchievementData.
		this.achievements_data = (List<AchievementData>)(serializer.Deserialize( xml_reader ));

		xml_reader.Close();

		// Load replaces every previous state with a fresh one. Each new state gets its data
		// assigned before Init and Load, which restore its saved progress.
		this.achievement_states = new List<AchievementState>();

		foreach( AchievementData achievement_data in this.achievements_data )
		{
			AchievementState achievement_state = new AchievementState();
			achievement_state.achievement_data = achievement_data;
			achievement_state.Init();
			achievement_state.Load();
			this.achievement_states.Add( achievement_state );
		}

	}

	public void Save()
	{
		foreach( AchievementState achievement_state in this.achievement_states )
		{
			achievement_state.Save();
		}
	}


	public void Reset()
	{
		foreach( AchievementState achievement_state in this.achievement_states )
		{
			achievement_state.Reset();
		}
	}

	/// <summary>
	/// Calls UpdateCompletion(false), unlike OnGameEnd, which passes true. Example: pass 1
	/// completes one state and returns true, so a second pass runs; if pass 2 changes nothing, the
	/// loop exits. The loop ends only when every update call in a pass returns false.
	/// </summary>
	private void BootCheck() 
	{
		bool data_changed = true;
		while( data_changed )
		{
			data_changed = false;

			foreach( AchievementState achievement_state in this.achievement_states )
			{
				if( achievement_state.IsUnlocked() && !achievement_state.IsComplete() )
				{
					// The |= keeps the flag true once any state changes, which forces one more
					// full pass.
					data_changed |= achievement_state.UpdateCompletion( false );
				}
			}

			foreach( AchievementState achievement_state in this.achievement_states )
			{
				if( !achievement_state.IsUnlocked() )
				{
					data_changed |= achievement_state.UpdateUnlockState();
				}
			}
		}
	}

	/// <summary>
	/// Dictionary changes can alter what counts toward completion, so definitions and states are
	/// rebuilt before checking again.
	/// </summary>
	private void OnDictionaryReloaded()
	{
		this.Load();
		this.BootCheck();
	}

	public void Recheck()
	{
		this.BootCheck();
	}

	public void DebugForceCheck()
	{
		this.BootCheck();
	}

	/// <summary>
	/// Runs the same repeat-until-stable loop as BootCheck, but passes true to UpdateCompletion.
	/// Afterwards it pushes every state to the social platform when the user is authenticated.
	/// </summary>
	public void OnGameEnd()
	{
		bool data_changed = true;
		while( data_changed )
		{
			data_changed = false;

			foreach( AchievementState achievement_state in this.achievement_states )
			{
				if( achievement_state.IsUnlocked() && !achievement_state.IsComplete() )
				{
					data_changed |= achievement_state.UpdateCompletion( true );
				}
			}

			foreach( AchievementState achievement_state in this.achievement_states )
			{
				if( !achievement_state.IsUnlocked() )
				{
					data_changed |= achievement_state.UpdateUnlockState();
				}
			}
		}

		if( Social.localUser.authenticated )
		{
			foreach( AchievementState achievement_state in this.achievement_states )
			{
				achievement_state.PushToSocial();
			}
		}
	}

	/// <summary>
	/// Linear search that returns the first definition with a matching id, or null if there is
	/// none.
	/// </summary>
	public AchievementData GetAchievement( string id )
	{
		foreach( var achievement_data in this.achievements_data )
		{
			if( achievement_data.id == id ) return achievement_data;
		}
		return null;
	}

	/// <summary>
	/// Same search over states, matching on each state's data id.
	/// </summary>
	public AchievementState GetAchievementState( string id )
	{
		foreach( var achievement_state in this.achievement_states )
		{
			if( achievement_state.achievement_data.id == id ) return achievement_state;
		}
		return null;
	}

	/// <summary>
	/// Returns the states whose secret flag matches and that are unlocked or complete, keeping only
	/// the newest tier of each type. Example, in definition order: tier 1 complete, tier 2
	/// complete, tier 3 unlocked. Tier 1 is added, tier 2 replaces it, and tier 3 replaces tier 2,
	/// so only tier 3 is returned. At most one earlier entry is removed per addition, and only if
	/// it is complete and of a lower tier, so the result depends on definition order.
	/// </summary>
	public List<AchievementState> GetUnlockedAndCompleteAchievements( bool secret )
	{
		List<AchievementState> unlocked_achievement_states = new List<AchievementState>();

		foreach( var achievement_state in this.achievement_states )
		{
			if( achievement_state.achievement_data.secret == secret )
			{
				if( achievement_state.IsUnlocked() || achievement_state.IsComplete() )
				{
					foreach( var unlocked_achievement_state in unlocked_achievement_states )
					{
						if( unlocked_achievement_state.IsComplete() &&
							unlocked_achievement_state.achievement_data.type == achievement_state.achievement_data.type &&
							unlocked_achievement_state.achievement_data.tier < achievement_state.achievement_data.tier )
						{
							// The break right after Remove stops the enumeration before the
							// changed list is read again.
							unlocked_achievement_states.Remove( unlocked_achievement_state );
							break;
						}
					}
					unlocked_achievement_states.Add( achievement_state );
				}
			}
		}

		return unlocked_achievement_states;
	}

	public List<AchievementState> GetNewlyCompleteAchievements()
	{
		List<AchievementState> new_achievement_states = new List<AchievementState>();

		foreach( var achievement_state in this.achievement_states )
		{
			if( achievement_state.ShouldShowNewlyCompleteNotification() )
			{
				new_achievement_states.Add( achievement_state );
			}
		}

		return new_achievement_states;
	}

	/// <summary>
	/// True as soon as any state is newly complete or newly unlocked.
	/// </summary>
	public bool ShouldShowCallouts()
	{
		foreach( var achievement_state in this.achievement_states )
		{
			if( achievement_state.IsNewlyComplete() ||
				achievement_state.IsNewlyUnlocked() )
			{
				return true;
			}
		}
		return false;
	}

	public void SetNewlyCompleteFlagsToNotified()
	{
		foreach( var achievement_state in this.achievement_states )
		{
			if( achievement_state.IsNewlyComplete() )
			{
				achievement_state.SetNewlyCompleteNotified();
			}
		}
	}

	public void ClearNewlyUnlockedFlags()
	{
		foreach( var achievement_state in this.achievement_states )
		{
			if( achievement_state.IsNewlyUnlocked() )
			{
				achievement_state.ClearNewlyUnlocked();
			}
		}
	}

	public void ClearNewlyCompleteFlags()
	{
		foreach( var achievement_state in this.achievement_states )
		{
			if( achievement_state.IsNewlyComplete() )
			{
				achievement_state.ClearNewlyComplete();
			}
		}
	}

	/// <summary>
	/// Picks the complete or incomplete key, then chooses the parameters by type.
	/// DictionaryCompletion gets integer_data/100 as a float, AverageScore gets integer_data plus a
	/// fixed 5, WordCompletion gets integer_data plus string_data, and every other type gets
	/// integer_data alone.
	/// </summary>
	public string LocalisedAchievementString( AchievementData achievementData, bool complete )
	{
		var stringTable_data = Data.Database.Instance.GetData<Data.StringTableData>();

		var key = complete ? achievementData.complete_string_id : achievementData.incomplete_string_id;

		if( achievementData.type == AchievementType.DictionaryCompletion )
		{
			return stringTable_data.TranslateWithParameter( key, achievementData.integer_data / 100f );
		}
		else if( achievementData.type == AchievementType.AverageScore )
		{
			return stringTable_data.TranslateWithParameter( key, achievementData.integer_data, 5 );
		}
		else if( achievementData.type == AchievementType.WordCompletion )
		{
			return stringTable_data.TranslateWithParameter( key, achievementData.integer_data, achievementData.string_data );
		}

		return stringTable_data.TranslateWithParameter( key, achievementData.integer_data );
	}

	/// <summary>
	/// Uses the same key and parameter rules as the overload above, but translates into the named
	/// language through the static string table call. Keep both overloads matching.
	/// </summary>
	public string LocalisedAchievementString( string languageName, AchievementData achievementData, bool complete )
	{
		var key = complete ? achievementData.complete_string_id : achievementData.incomplete_string_id;

		if( achievementData.type == AchievementType.DictionaryCompletion )
		{
			return Data.StringTableData.TranslateInLanguageWithParameter( languageName, key, achievementData.integer_data / 100f );
		}
		else if( achievementData.type == AchievementType.AverageScore )
		{
			return Data.StringTableData.TranslateInLanguageWithParameter( languageName, key, achievementData.integer_data, 5 );
		}
		else if( achievementData.type == AchievementType.WordCompletion )
		{
			return Data.StringTableData.TranslateInLanguageWithParameter( languageName, key, achievementData.integer_data, achievementData.string_data );
		}

		return Data.StringTableData.TranslateInLanguageWithParameter( languageName, key, achievementData.integer_data );
	}
}
