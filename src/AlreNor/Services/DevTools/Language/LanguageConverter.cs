/*
 * Maps Unity's reported system language to short language codes through two lazily built tables.
 * The backend table holds only French and English; the wider local table's codes are used as keys
 * into WordTranslation. Both public getters go through GetFromDictionnary, which builds the tables
 * on first use and falls back to the English entry when the current language has none.
 */
using AlreNor.Libs;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools.Language
{
    public static class LanguageConverter
    {
        #region Dictionnary Back
        /// <summary>
        /// Null until Initialize runs. It has only French and English entries, so every other
        /// language yields "en" here.
        /// </summary>
        private static Dictionary<SystemLanguage, string> supportedLanguageByBack;
        #endregion

        #region Dictionnary Locs

        /// <summary>
        /// Null until Initialize runs. Its values must match the language keys in the translation
        /// JSON, since LocalizedTranslate passes them straight to WordTranslation.TryGetTranslation
        /// as exact strings.
        /// </summary>
        private static Dictionary<SystemLanguage, string> supportedLanguageLocal;

        #endregion

        #region Public func

        /// <summary>
        /// Read from Application.systemLanguage on every call with nothing cached, so results
        /// follow the current device setting.
        /// </summary>
        public static SystemLanguage SystemLanguage { get { return Application.systemLanguage; } }

        public static string GetSystemLanguageFormatedForBack()
        {
            // For example, a device set to German gets "en" here but "de" from
            // GetSystemLanguageFormated.
            return GetFromDictionnary(false);
        }

        public static string GetSystemLanguageFormated()
        {
            return GetFromDictionnary();
        }

        #endregion

        #region Private func

        private static string GetFromDictionnary(bool local = true)
        {
            SystemLanguage system = SystemLanguage;
            string res = null;

            // Only the requested table is checked, but Initialize rebuilds both, so whichever
            // getter runs first also sets up the other table.
            if (GetDictionary(local) == null)
            {
                Initialize();
            }

            if (GetDictionary(local).TryGetValue(system, out res))
            {
                return res;
            }

            // English is present in both tables, so this fallback lookup succeeds for any language
            // missing from the chosen table.
            return GetDictionary(local)[SystemLanguage.English]; 
        }

        private static Dictionary<SystemLanguage, string> GetDictionary(bool local = true)
        {
            // True selects the local table and false selects the backend table.
            return (local) ? supportedLanguageLocal : supportedLanguageByBack;
        }

        private static void Initialize()
        {
            BackInit();
            LocalInit();
        }

        private static void BackInit()
        {
            supportedLanguageByBack = new Dictionary<SystemLanguage, string>();
            supportedLanguageByBack[SystemLanguage.French] = "fr";
            supportedLanguageByBack[SystemLanguage.English] = "en";
        }

        /// <summary>
        /// The codes are stored as written, and downstream lookups compare them as exact strings.
        /// </summary>
        private static void LocalInit()
        {
            supportedLanguageLocal = new Dictionary<SystemLanguage, string>();
            supportedLanguageLocal[SystemLanguage.Afrikaans] = "af";
            supportedLanguageLocal[SystemLanguage.Arabic] = "ar";
            supportedLanguageLocal[SystemLanguage.Basque] = "eu";
            supportedLanguageLocal[SystemLanguage.Belarusian] = "by";
            supportedLanguageLocal[SystemLanguage.Bulgarian] = "bg";
            supportedLanguageLocal[SystemLanguage.Catalan] = "ca";
            supportedLanguageLocal[SystemLanguage.Chinese] = "zh";
            supportedLanguageLocal[SystemLanguage.Czech] = "cs";
            supportedLanguageLocal[SystemLanguage.Danish] = "da";
            supportedLanguageLocal[SystemLanguage.Dutch] = "nl";
            supportedLanguageLocal[SystemLanguage.English] = "en";
            supportedLanguageLocal[SystemLanguage.Estonian] = "et";
            supportedLanguageLocal[SystemLanguage.Faroese] = "fo";
            supportedLanguageLocal[SystemLanguage.Finnish] = "fi";
            supportedLanguageLocal[SystemLanguage.French] = "fr";
            supportedLanguageLocal[SystemLanguage.German] = "de";
            supportedLanguageLocal[SystemLanguage.Greek] = "el";
            supportedLanguageLocal[SystemLanguage.Hebrew] = "iw";
            supportedLanguageLocal[SystemLanguage.Hungarian] = "hu";
            supportedLanguageLocal[SystemLanguage.Icelandic] = "is";
            supportedLanguageLocal[SystemLanguage.Indonesian] = "in";
            supportedLanguageLocal[SystemLanguage.Italian] = "it";
            supportedLanguageLocal[SystemLanguage.Japanese] = "ja";
            supportedLanguageLocal[SystemLanguage.Korean] = "ko";
            supportedLanguageLocal[SystemLanguage.Latvian] = "lv";
            supportedLanguageLocal[SystemLanguage.Lithuanian] = "lt";
            supportedLanguageLocal[SystemLanguage.Norwegian] = "no";
            supportedLanguageLocal[SystemLanguage.Polish] = "pl";
            supportedLanguageLocal[SystemLanguage.Portuguese] = "pt";
            supportedLanguageLocal[SystemLanguage.Romanian] = "ro";
            supportedLanguageLocal[SystemLanguage.Russian] = "ru";
            supportedLanguageLocal[SystemLanguage.SerboCroatian] = "sh";
            supportedLanguageLocal[SystemLanguage.Slovak] = "sk";
            supportedLanguageLocal[SystemLanguage.Slovenian] = "sl";
            supportedLanguageLocal[SystemLanguage.Spanish] = "es";
            supportedLanguageLocal[SystemLanguage.Swedish] = "sv";
            supportedLanguageLocal[SystemLanguage.Thai] = "th";
            supportedLanguageLocal[SystemLanguage.Turkish] = "tr";
            supportedLanguageLocal[SystemLanguage.Ukrainian] = "uk";
            // Unknown is mapped explicitly to "en". It would resolve to the same code through the
            // English fallback anyway.
            supportedLanguageLocal[SystemLanguage.Unknown] = "en";
            supportedLanguageLocal[SystemLanguage.Vietnamese] = "vi";
        }
        #endregion
    }
}
