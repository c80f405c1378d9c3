/*
 * Builds an Accept-Language value from the device language: a mapped language first, English next
 * at weight 0.7, anything else at 0.5. For example, French gives "fr,en;q=0.7,*;q=0.5". A language
 * not in the table, English included, gives just English and the wildcard.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.FenbeLio.AppIntegration
{
    // The Accept-Language header sent to the server for the device language, English as the fallback.
    public static class SystemLanguageHeaderMappings
    {
        /// <summary>
        /// Norwegian maps to "nb", a code that does not follow the enum name.
        /// </summary>
        private static readonly Dictionary<SystemLanguage, string> s_languageCodes = new Dictionary<SystemLanguage, string>()
        {
            { SystemLanguage.French, "fr" }, { SystemLanguage.Italian, "it" }, { SystemLanguage.German, "de" },
            { SystemLanguage.Spanish, "es" }, { SystemLanguage.Portuguese, "pt" }, { SystemLanguage.Russian, "ru" },
            { SystemLanguage.Japanese, "ja" }, { SystemLanguage.Korean, "ko" }, { SystemLanguage.Danish, "da" },
            { SystemLanguage.Dutch, "nl" }, { SystemLanguage.Finnish, "fi" }, { SystemLanguage.Indonesian, "id" },
            { SystemLanguage.Norwegian, "nb" }, { SystemLanguage.Turkish, "tr" }, { SystemLanguage.Vietnamese, "vi" },
            { SystemLanguage.Swedish, "sv" },
        };

        public static string GetHeaderStringFromSystemLanguage(SystemLanguage language)
        {
            string code;
            if (s_languageCodes.TryGetValue(language, out code))
                return code + ",en;q=0.7,*;q=0.5";
            return "en,*;q=0.5";
        }
    }
}
