/*
 * Loads a game's translated text from tab-separated text resources into a dictionary keyed by
 * string id, and looks ids up with optional composite formatting. The constructor picks the
 * resource path: first a static debug override, then a launch-parameter override for Chinese,
 * Malay and Mexican Spanish, then the device language. It also sets the server's Accept-Language
 * header, using the override's header when there is one. Load must run before Translate returns
 * anything but the raw id. The static debug methods step through language_data, reload the shared
 * instance from the chosen file, then reload brand campaign strings and re-run every UILocalise
 * label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.AppIntegration;
namespace Data
{
	/// <summary>
	/// Holds the active language's string table in m_localiseDict; TextResource, set in the
	/// constructor or by the debug switch, names the resource that Load reads.
	/// </summary>
	public class StringTableData : DatabaseContainer
    {
        /// <summary>
        /// Keys are stored exactly as they appear in the file, and the dictionary compares them
        /// case-sensitively. Translate upper-cases and trims ids before lookup, so only keys
        /// written in upper case in the file can ever be found.
        /// </summary>
        private Dictionary<string, StringTableEntry> m_localiseDict = new Dictionary<string, StringTableEntry>();

		public StringTableData () : base()
        {
			// Stays null on the debug path and when no launch override matches, which sends the
			// header step below to the device language.
			string fenbeLioLanguageHeader = null;
            if ( m_debugUseOverrideLanguage )
            {
                TextResource = string.Format( "Data/strings_{0}", m_debugOverrideLanguage );
            }
            else
            {
                // The ?? falls back to the device-language table only when
                // GetOverrideStringTableFileName returns null, which it does exactly when it also
                // sets the header to null.
                TextResource = GetOverrideStringTableFileName( out fenbeLioLanguageHeader ) ?? GetStringTableFileName( Application.systemLanguage );
            }

            if ( fenbeLioLanguageHeader == null )
            {
                CoreObjectManager.ServerConnection.SetLanguageAcceptHeader( SystemLanguageHeaderMappings.GetHeaderStringFromSystemLanguage( Application.systemLanguage ) );
            }
            else
            {
                CoreObjectManager.ServerConnection.SetLanguageAcceptHeader( fenbeLioLanguageHeader );
            }
        }

        // debug variables
        public static bool m_debugUseOverrideLanguage = false;
        /// <summary>
        /// Holds a language_name from language_data such as "german" when set by
        /// SetOverrideLanguage, not a resource path.
        /// </summary>
        public static string m_debugOverrideLanguage = String.Empty;
        /// <summary>
        /// Index into language_data of the current debug language; the Next and Previous methods
        /// step and wrap it.
        /// </summary>
        public static int m_debugOverrideLanguageIndex = 0;

        /// <summary>
        /// Each entry pairs a column number with a language name and two locale codes; in this file
        /// only language_name is read.
        /// </summary>
        public class StringTableLanguageData
        {
            public int column;
            public string language_name;
            public string locale;
            public string apple_locale;

            public StringTableLanguageData(int new_column, string new_language_name, string new_locale, string new_apple_locale)
            {
                column = new_column;
                language_name = new_language_name;
                locale = new_locale;
                apple_locale = new_apple_locale;
            }
        }

        /// <summary>
        /// List order is the cycling order of the debug switch. Each language_name must match the
        /// suffix of a "Data/strings_" resource, because SetOverrideLanguage builds the path from
        /// it, e.g. "mexican_spanish" gives "Data/strings_mexican_spanish".
        /// </summary>
        public static List<StringTableLanguageData> language_data = new List<StringTableLanguageData>()
        {
            new StringTableLanguageData(1, "english", "en-US", "en"),
            new StringTableLanguageData(6, "chinese_simplified", "cmn-Hans", "zh-Hans"),
            new StringTableLanguageData(7, "chinese_traditional", "cmn-Hant", "zh-Hant"),
            new StringTableLanguageData(8, "danish", "da-DK", "da"),
            new StringTableLanguageData(9, "dutch", "nl-NL", "nl"),
            new StringTableLanguageData(10, "finnish", "fi-FI", "fi"),
            new StringTableLanguageData(11, "french", "fr-FR", "fr"),
            new StringTableLanguageData(12, "german", "de-DE", "de"),
            new StringTableLanguageData(13, "indonesian", "id-ID", "id"),
            new StringTableLanguageData(14, "italian", "it-IT", "it"),
            new StringTableLanguageData(15, "japanese", "ja-JP", "ja"),
            new StringTableLanguageData(16, "korean", "ko-KR", "ko"),
            new StringTableLanguageData(17, "malay", "ms-MY", "ms"),
            new StringTableLanguageData(18, "norwegian", "no-NO", "nb"),
            new StringTableLanguageData(19, "portuguese", "pt-BR", "pt"),
            new StringTableLanguageData(20, "russian", "ru-RU", "ru"),
            new StringTableLanguageData(21, "spanish", "es-ES", "es"),
            new StringTableLanguageData(22, "mexican_spanish", "es-MX", "es-MX"),
            new StringTableLanguageData(23, "swedish", "sv-SE", "sv"),
            new StringTableLanguageData(24, "thai", "th", "th"),
            new StringTableLanguageData(25, "turkish", "tr-TR", "tr"),
            new StringTableLanguageData(26, "vietnamese", "vi-VI", "vi"),
        };

        /// <summary>
        ///  Load the strings mapping file and create a dictionary containing string id mapping to the localised version of that string
        /// </summary>
        /// <param name='filename'>
        ///  The name of the .tsv file containin the strings mapping data
        /// </param>
        public static void LoadDictionary( string filename, Dictionary<string, StringTableEntry> target_dictionary )
        {
            TextAsset text = Resources.Load( filename ) as TextAsset;

            // Passing false makes any id repeated within the file throw instead of silently
            // overwriting.
            LoadDictionary( text, target_dictionary, allow_replacement: false );
        }

        public static void LoadDictionary( TextAsset text, Dictionary<string, StringTableEntry> target_dictionary, bool allow_replacement )
        {
            // The true argument skips the header row, so row 0 here is the first data row.
            TSVFileReader reader = new TSVFileReader( text.text, true );//ignore first line as it is a header

            for( int i = 0; i < reader.NumRows; i++ )
            {
                int column_count = reader.GetRowColumnCount( i );

                string key = string.Empty;
                string value = string.Empty;
                string category = string.Empty;

                // GetString takes no column index, so each call reads the next cell. Every cell of
                // the row is read, including those past the third, so the reader stays aligned
                // with the next row.
                for( int j = 0; j < column_count; j++ )
                {
                    if( j == 0 )
                    {
                        key = reader.GetString();
                    }
                    else if( j == 1 )
                    {
                        value = reader.GetString();
                    }
                    else if ( j == 2 )
                    {
                        category = reader.GetString();
                    }
                    else
                    {
                        reader.GetString();
                    }
                }

                // With replacement off, a second row with the same key throws ArgumentException
                // and stops the load partway. Rows with no cells still add an entry under the
                // empty key, so two such rows also throw.
                if( !allow_replacement && target_dictionary.ContainsKey( key ) )
                {
                    throw new System.ArgumentException( "Key exists twice in string table! " + key );
                }

                // The file stores line breaks as the two characters backslash and n. For example,
                // a cell holding "Hi\nthere" becomes "Hi" and "there" on separate lines.
                StringTableEntry string_entry = new StringTableEntry() { Value = value.Replace( "\\n", System.Environment.NewLine ), Category = category };
                target_dictionary[ key ] = string_entry;
            }
        }

        public override void Load()
        {
            //Clear the string table
            m_localiseDict.Clear();

			// Clearing first matters because the duplicate check would otherwise throw on every
			// key of a reload, such as after a debug language change.
			LoadDictionary( TextResource, m_localiseDict );
        }

        public void AddToCurrentStringTable( TextAsset file )
        {
            // Replacement is allowed here, so ids in the added file overwrite matching ids already
            // loaded, and new ids are appended.
            LoadDictionary( file, m_localiseDict, allow_replacement: true );
        }

        public string[] GetKeys( string category )
        {
            List<string> keys = new List<string>();
            // Linear scan over the whole table; the category match is exact and case-sensitive.
            foreach( KeyValuePair<string, StringTableEntry> entry in m_localiseDict )
            {
                if( entry.Value.Category == category )
                {
                    keys.Add( entry.Key );
                }
            }
            return keys.ToArray();
        }

        public string[] GetCategories()
        {
            List<string> categories = new List<string>();
            foreach( KeyValuePair<string, StringTableEntry> entry in m_localiseDict )
            {
                // One category is added per entry with no de-duplication, so a category used by 40
                // strings appears 40 times.
                categories.Add( entry.Value.Category );
            }
            return categories.ToArray();
        }

        /// <summary>
        /// Gets the string table file name of a specific language (must be one that we're supporting)
        /// </summary>
        /// <returns>The string table file name</returns>
        /// <param name="language">The language we want the string table for</param>
        public static string GetStringTableFileName( SystemLanguage language )
        {
            // Only these device languages have a table. Any other, including Chinese and Malay,
            // falls back to English; those tables are reachable only through the launch override
            // or the debug switch.
            switch( language )
            {
                case SystemLanguage.English:
                    return "Data/strings_english";
                case SystemLanguage.French:
                    return "Data/strings_french";
                case SystemLanguage.Italian:
                    return "Data/strings_italian";
                case SystemLanguage.German:
                    return "Data/strings_german";
                case SystemLanguage.Spanish:
                    return "Data/strings_spanish";
                case SystemLanguage.Portuguese:
                    return "Data/strings_portuguese";
                case SystemLanguage.Russian:
                    return "Data/strings_russian";
                case SystemLanguage.Japanese:
                    return "Data/strings_japanese";
                case SystemLanguage.Korean:
                    return "Data/strings_korean";
                case SystemLanguage.Danish:
                    return "Data/strings_danish";
                case SystemLanguage.Dutch:
                    return "Data/strings_dutch";
                case SystemLanguage.Finnish:
                    return "Data/strings_finnish";
                case SystemLanguage.Indonesian:
                    return "Data/strings_indonesian";
                case SystemLanguage.Norwegian:
                    return "Data/strings_norwegian";
                case SystemLanguage.Turkish:
                    return "Data/strings_turkish";
                case SystemLanguage.Vietnamese:
                    return "Data/strings_vietnamese";
                case SystemLanguage.Swedish:
                    return "Data/strings_swedish";
                default:
                    return "Data/strings_english";
            }
        }

        private string GetOverrideStringTableFileName( out string fenbeLioLanguageHeader )
        {
            string language = Parameters.Language;
            string locale = Parameters.Locale;
            // Any language starting with "zh" picks a Chinese table. Traditional is chosen for
            // "zh-tw" or "zh-Hant", or when the locale is "tw". Every other case is simplified,
            // e.g. language "zh-HK" with locale "hk".
            if ( language.StartsWith( "zh", StringComparison.InvariantCultureIgnoreCase ) )
            {
                if ( language.Equals( "zh-tw", StringComparison.InvariantCultureIgnoreCase ) ||
                     language.Equals( "zh-Hant", StringComparison.InvariantCultureIgnoreCase ) ||
                     locale.Equals( "tw", StringComparison.InvariantCultureIgnoreCase ) )
                {
                    // Accept-Language value: Traditional Chinese first, then English at weight
                    // 0.7, then anything at 0.5.
                    fenbeLioLanguageHeader = "zh-TW,en;q=0.7,*;q=0.5";
                    return "Data/strings_chinese_traditional";
                }
                fenbeLioLanguageHeader = "zh-CN,en;q=0.7,*;q=0.5";
                return "Data/strings_chinese_simplified";
            }
            else if ( language.StartsWith( "ms", StringComparison.InvariantCultureIgnoreCase ) )
            {
                fenbeLioLanguageHeader = "ms,en;q=0.7,*;q=0.5";
                return "Data/strings_malay";
            }
            else if ( language.Equals( "es-MX", StringComparison.InvariantCultureIgnoreCase ) )
            {
                fenbeLioLanguageHeader = "es-MX,es;q=0.7,en;q=0.6,*;q=0.5";
                return "Data/strings_mexican_spanish";
            }

            // Both outputs are null when nothing matches, e.g. "fr-FR", so the constructor uses
            // the device language for both table and header.
            fenbeLioLanguageHeader = null;
            return null;
        }

        
        public string Translate( string id )
        {
            // Make string uppercase and remove any whitespace
            string key = id.ToUpper().Trim();

            // An id that is empty or only whitespace is returned untouched; for example, "  "
            // comes back as "  ", not as "".
            if( key.Length == 0 )
            {
                return id;
            }

            // A missing id is returned unchanged in its original casing, so untranslated text
            // shows its raw id on screen.
            if( !m_localiseDict.ContainsKey( key ) )
            {
                return id;
            }
            
            return m_localiseDict[ key ].Value;
        }

        public string TranslateWithParameter( string id, params object[] parameters )
        {
            string result = Translate( id );

            try
            {
                // If the format string and parameters do not match, e.g. "{1}" with one parameter,
                // result keeps the unformatted translation.
                result = string.Format( result, parameters );
            }
            catch
            {
                Log.Warning( "Exception while formatting string id: " + id + ", format string: " + result + ", parameter: " + parameters.ToString() );
            }

            return result;
        }

        public static string TranslateInLanguage( string language, string id )
        {
            // Make string uppercase and remove any whitespace
            string key = id.ToUpper().Trim();

            if( key.Length == 0 )
            {
                return id;
            }

            // Nothing is cached: every call reads and parses the whole resource for that language
            // into a fresh dictionary. A repeated id in that file throws here as well.
            Dictionary<string, StringTableEntry> localiseDict = new Dictionary<string, StringTableEntry>();

            // language is a language_name suffix such as "german", giving "Data/strings_german".
            string filename = string.Format("Data/strings_{0}", language);

            LoadDictionary( filename, localiseDict );

            if( !localiseDict.ContainsKey( key ) )
            {
                return id;
            }
            
            return localiseDict[ key ].Value;
        }
        public static string TranslateInLanguageWithParameter( string language, string id, params object[] parameters )
        {
            string result = TranslateInLanguage( language, id );

            try
            {
                result = string.Format( result, parameters );
            }
            catch
            {
                Log.Warning( "Exception while formatting string id: " + id + ", format string: " + result + ", parameter: " + parameters.ToString() );
            }

            return result;
        }
        
        public bool GetLanguageOverrideActive()
        {
            return m_debugUseOverrideLanguage;
        }

        /// <summary>
        /// The two branches return different forms: a language name like "german" under the debug
        /// override, otherwise a resource path like "Data/strings_german".
        /// </summary>
        public string GetCurrentLanguage()
        {
            if( m_debugUseOverrideLanguage )
            {
                return m_debugOverrideLanguage;
            }
            else
            {
                return TextResource;
            }
        }

        private static void SetOverrideLanguage( string override_language )
        {
            // set the options back to consistant values
            m_debugUseOverrideLanguage = true;
            m_debugOverrideLanguage = override_language;

            // work out where we are in the sequence by going through the sequence till we find the override language
            foreach( StringTableLanguageData language in language_data )
            {
                // If override_language is not in language_data, the index keeps its previous
                // value, and the table loaded below is the one at that old index.
                if( language.language_name == override_language )
                {
                    m_debugOverrideLanguageIndex = language_data.IndexOf( language );
                }
            }
            
            // get the string table data and re-load it from the new file
            StringTableData string_table_data = Database.Instance.GetData< StringTableData >();
            // Reloads the shared instance held by Database, not a new object, so every later
            // Translate call sees the new language.
            string_table_data.TextResource = string.Format( "Data/strings_{0}", language_data[ m_debugOverrideLanguageIndex ].language_name );
            string_table_data.Load();

            // tell the campaign manager to reload the brand campaign string table
            BrandCampaignManager campaign_manager = UnityEngine.Object.FindObjectOfType<BrandCampaignManager>();
            // Campaign strings are reloaded before labels are refreshed, so labels that use
            // campaign ids pick up the new language.
            campaign_manager.LoadBrandCampaignStringTable();

            // get all the labels in the scene and re-translate them
            UILocalise[] labels = UnityEngine.Object.FindObjectsOfType<UILocalise>();
            foreach( UILocalise localise in labels )
            {
                // Each label re-translates itself after the table has been replaced.
                localise.OnLocalize();
            }
        }

        public static void SetOverrideLanguage_Next()
        {
            if (m_debugUseOverrideLanguage)
            {
                // Wraps from the last entry back to index 0 (english).
                if (m_debugOverrideLanguageIndex + 1 >= language_data.Count)
                {
                    m_debugOverrideLanguageIndex = 0;
                }
                else
                {
                    ++m_debugOverrideLanguageIndex;
                }
                SetOverrideLanguage(language_data[m_debugOverrideLanguageIndex].language_name);
            }
            else
            {
                // The first switch while no override is active goes to index 1, the entry after
                // english.
                SetOverrideLanguage(language_data[1].language_name);
            }
        }

        public static void SetOverrideLanguage_Previous()
        {
            if (m_debugUseOverrideLanguage)
            {
                // Wraps from index 0 to the last entry.
                if (m_debugOverrideLanguageIndex == 0)
                {
                    m_debugOverrideLanguageIndex = language_data.Count - 1;
                }
                else
                {
                    --m_debugOverrideLanguageIndex;
                }
                SetOverrideLanguage(language_data[m_debugOverrideLanguageIndex].language_name);
            }
            else
            {
                // The first switch while no override is active goes to the last entry in the list.
                SetOverrideLanguage(language_data[language_data.Count - 1].language_name);
            }
        }
    }
}
