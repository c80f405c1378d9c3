using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores the dictionary data from dictionary xml
/// 
/// uses the new DictionaryManager.DictionaryEntry to handle a dictionary entry
/// which combines multiple words with the same layout. Example: Stair, Stairs, Staired
/// 
/// </summary>
public class DictionaryAsset : ScriptableObject 
{
	public List<DictionaryManager.DictionaryEntry> Entries = new List<DictionaryManager.DictionaryEntry>();
}
