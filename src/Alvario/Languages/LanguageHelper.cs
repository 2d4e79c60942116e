/*
 * Translates Unity's SystemLanguage values into the short language codes used to pick
 * translations, so the rest of the game can work with a plain string and never sees the engine's
 * enum.
 */
using UnityEngine;

namespace Alvario.Languages
{
    public static class LanguageHelper
    {
        /// <summary>
        /// The ISO 639-1 code of a language, as the translation data names its languages; "en"
        /// for any language without one.
        /// </summary>
        public static string GetLanguageCode(SystemLanguage language)
        {
            // Every case returns at once, so none falls through; supporting another language means
            // adding one case line with its code.
            switch (language)
            {
                case SystemLanguage.Afrikaans: return "af";
                case SystemLanguage.Arabic: return "ar";
                case SystemLanguage.Basque: return "eu";
                case SystemLanguage.Belarusian: return "be";
                case SystemLanguage.Bulgarian: return "bg";
                case SystemLanguage.Catalan: return "ca";
                // Chinese, ChineseSimplified and ChineseTraditional all give "zh", so callers of
                // this method cannot tell the two scripts apart.
                case SystemLanguage.Chinese: return "zh";
                case SystemLanguage.ChineseSimplified: return "zh";
                case SystemLanguage.ChineseTraditional: return "zh";
                case SystemLanguage.Czech: return "cs";
                case SystemLanguage.Danish: return "da";
                case SystemLanguage.Dutch: return "nl";
                // English is listed even though the default also gives "en", which keeps it mapped
                // without relying on the fallback.
                case SystemLanguage.English: return "en";
                case SystemLanguage.Estonian: return "et";
                case SystemLanguage.Faroese: return "fo";
                case SystemLanguage.Finnish: return "fi";
                case SystemLanguage.French: return "fr";
                case SystemLanguage.German: return "de";
                case SystemLanguage.Greek: return "el";
                case SystemLanguage.Hebrew: return "he";
                case SystemLanguage.Hungarian: return "hu";
                case SystemLanguage.Icelandic: return "is";
                case SystemLanguage.Indonesian: return "id";
                case SystemLanguage.Italian: return "it";
                case SystemLanguage.Japanese: return "ja";
                case SystemLanguage.Korean: return "ko";
                case SystemLanguage.Latvian: return "lv";
                case SystemLanguage.Lithuanian: return "lt";
                case SystemLanguage.Norwegian: return "no";
                case SystemLanguage.Polish: return "pl";
                case SystemLanguage.Portuguese: return "pt";
                case SystemLanguage.Romanian: return "ro";
                case SystemLanguage.Russian: return "ru";
                // SerboCroatian maps to the combined code "sh"; the switch has no separate Serbian
                // or Croatian case.
                case SystemLanguage.SerboCroatian: return "sh";
                case SystemLanguage.Slovak: return "sk";
                case SystemLanguage.Slovenian: return "sl";
                case SystemLanguage.Spanish: return "es";
                case SystemLanguage.Swedish: return "sv";
                case SystemLanguage.Thai: return "th";
                case SystemLanguage.Turkish: return "tr";
                case SystemLanguage.Ukrainian: return "uk";
                case SystemLanguage.Vietnamese: return "vi";
                // Reached for SystemLanguage.Unknown and every other value without a case above,
                // so the caller always gets a non-empty code back.
                default: return "en";
            }
        }
    }
}
