/*
 * Holds one entry's texts keyed by language code, built from a flat JSON object, and returns the
 * requested language or else the English text.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;

namespace AlreNor.Services.DevTools.Language
{
    public class WordTranslation : JSONBasedClass
    {
        #region Member
        private Dictionary<string, string> translations;
        #endregion

        #region Constructor
        public WordTranslation(JSONObject json)
        {
            Init(json);
        }
        #endregion

        #region Public func
        public string TryGetTranslation(string key) {
            string translate;

            if(translations.TryGetValue(key, out translate))
                return translate;

            // Falls back to "en". If that key is also absent, the indexer throws
            // KeyNotFoundException.
            return translations["en"];
        }

        #region JsonBasedClass
        public override void Init(JSONObject json)
        {
            // A fresh dictionary replaces any earlier contents on each Init.
            translations = new Dictionary<string, string>();
            foreach (string key in json.Keys)
            {
                translations.Add(key, json[key]);
            }
        }

        public override JSONObject ToJSON()
        {
            // Only reading is supported; serialising or paging throws NotSupportedException.
            throw new System.NotSupportedException();
        }

        public override string GetPageIndex(string pageIndexKey)
        {
            throw new System.NotSupportedException();
        }
        #endregion

        public override string ToString()
        {
            // Builds, for example, "{en, Play} {fr, Jouer} " with a trailing space, in dictionary
            // enumeration order.
            string res = string.Empty;
            foreach (KeyValuePair<string, string> kv in translations)
            {
                res += "{" + kv.Key + ", " + kv.Value + "} ";
            }
            return res;
        }
        #endregion
    }
}
