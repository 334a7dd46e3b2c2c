/*
 * Keeps a list of independent symbols and a key-to-symbol map of dependent symbols, persisted as
 * JSON in streaming assets and held in DataCache. Get returns the cached instance when there is
 * one; otherwise it loads the file, and if loading fails it creates an empty instance and saves
 * it. Every public mutator except AffectIndependentSymbol ends in Save. Save writes the cache
 * entry and the file together, so both stay in step after each change.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Unity;
using RSG;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
    public class SymbolsManager : JSONBasedClass
    {
        private const string CACHE_KEY = "SYMBOLS";
        /// <summary>
        /// StreamingAssets prefixes names without a slash outside production, so this reads
        /// "symbols.json" in production and "&lt;environment&gt;_symbols.json" elsewhere.
        /// </summary>
        private const string FILE_PATH = "symbols.json";

        /// <summary>
        /// AffectIndependentSymbol adds a symbol only when it is absent, so edits through this
        /// class never create duplicates here.
        /// </summary>
        private readonly List<string> _independentSymbols;
        private readonly Dictionary<string, string> _dependentSymbols;

        public SymbolsManager()
        {
            _independentSymbols = new List<string>();
            _dependentSymbols = new Dictionary<string, string>();
        }

        public SymbolsManager(JSONObject json) : this()
        {
            Init(json);
        }

        /// <summary>
        /// A cache hit resolves synchronously. A file load builds a new instance but does not add
        /// it to the cache; only Save caches.
        /// </summary>
        public static IPromise<SymbolsManager> Get()
        {
            SymbolsManager symbols = DataCache.GetOne<SymbolsManager>(CACHE_KEY);
            if (symbols != null)
            {
                return Promise<SymbolsManager>.Resolved(symbols);
            }

            return StreamingAssets.GetObject(FILE_PATH)
                .Then(json =>
                {
                    return Promise<SymbolsManager>.Resolved(new SymbolsManager(json.AsObject));
                })
                .Catch(error =>
                {
                    // When an error has occured, generate basis
                    symbols = new SymbolsManager();
                    // Saving the empty instance writes the file and caches it, so the next Get is
                    // served from the cache.
                    symbols.Save();

                    return Promise<SymbolsManager>.Resolved(symbols);
                });
        }

        public override void Init(JSONObject json)
        {
            // A missing key gives null, and the matching collection is then left unchanged instead
            // of being cleared.
            JSONArray independentSymbolsJson = json["independentSymbols"] != null ? json["independentSymbols"].AsArray : null;
            JSONObject dependentSymbolsJson = json["dependentSymbols"] != null ? json["dependentSymbols"].AsObject : null;

            if (independentSymbolsJson != null)
            {
                _independentSymbols.Clear();
                foreach (JSONNode node in independentSymbolsJson)
                {
                    _independentSymbols.Add(node.AsString);
                }
            }
            if (dependentSymbolsJson != null)
            {
                _dependentSymbols.Clear();
                foreach (string dependentType in dependentSymbolsJson.Keys)
                {
                    _dependentSymbols.Add(dependentType, dependentSymbolsJson[dependentType]);
                }
            }
        }

        public override JSONObject ToJSON()
        {
            JSONArray independentSymbolsJson = new JSONArray();
            JSONObject dependentSymbolsJson = new JSONObject();

            foreach (string symbol in _independentSymbols)
            {
                independentSymbolsJson.Add(symbol);
            }
            foreach (KeyValuePair<string, string> pair in _dependentSymbols)
            {
                dependentSymbolsJson[pair.Key] = pair.Value;
            }

            JSONObject json = new JSONObject();
            json.Add("independentSymbols", independentSymbolsJson);
            json.Add("dependentSymbols", dependentSymbolsJson);
            return json;
        }

        public void Save()
        {
            // The cache and the file are written before the joined symbol line is built, so both
            // hold the current state.
            DataCache.CacheOne<SymbolsManager>(CACHE_KEY, this);
            StreamingAssets.SaveObject(FILE_PATH, ToJSON());

            List<string> AllSymbols = new List<string>();
            if (_independentSymbols.Count > 0)
            {
                AllSymbols.Add(_independentSymbols.Aggregate((a, b) => { return a + ";" + b; }));
            }
            if (_dependentSymbols.Values.Count > 0)
            {
                AllSymbols.Add(_dependentSymbols.Values.Aggregate((a, b) => { return a + ";" + b; }));
            }
            string symbolsLine = AllSymbols.Count > 0 ? AllSymbols.Aggregate((a, b) => { return a + ";" + b; }) : string.Empty;
        }

        public void AddIndependentSymbol(string symbol)
        {
            AffectIndependentSymbol(symbol, true);
            Save();
        }

        public void RemoveIndependentSymbol(string symbol)
        {
            AffectIndependentSymbol(symbol, false);
            Save();
        }

        public void AddIndependentSymbols(IEnumerable<string> symbols)
        {
            // ToDictionary throws on a repeated or null symbol, before any change is applied or
            // saved.
            AffectIndependentSymbols(symbols.ToDictionary(symbol => symbol, symbol => true));
        }

        public void RemoveIndependentSymbols(IEnumerable<string> symbols)
        {
            AffectIndependentSymbols(symbols.ToDictionary(symbol => symbol, symbol => false));
        }

        /// <summary>
        /// Only changes memory; callers must call Save, as the wrapper methods do.
        /// </summary>
        public void AffectIndependentSymbol(string symbol, bool isActive)
        {
            if (isActive && !_independentSymbols.Contains(symbol))
            {
                _independentSymbols.Add(symbol);
            }
            if (!isActive && _independentSymbols.Contains(symbol))
            {
                _independentSymbols.Remove(symbol);
            }
        }

        public void AffectIndependentSymbols(Dictionary<string, bool> symbols)
        {
            foreach (KeyValuePair<string, bool> pair in symbols)
            {
                AffectIndependentSymbol(pair.Key, pair.Value);
            }
            // A batch saves once, after all of its entries are applied.
            Save();
        }

        public bool ContainsIndependentSymbol(string symbol)
        {
            return _independentSymbols.Contains(symbol);
        }

        public void SetDependentSymbol(string key, string symbol)
        {
            // A null or empty symbol deletes the key. That path saves twice: once in
            // RemoveDependentSymbol and once below.
            if (string.IsNullOrEmpty(symbol))
            {
                RemoveDependentSymbol(key);
            }
            else
            {
                _dependentSymbols[key] = symbol;
            }
            Save();
        }

        public void RemoveDependentSymbol(string key)
        {
            _dependentSymbols.Remove(key);
            Save();
        }

        public string GetDependentSymbol(string key)
        {
            // An unknown key returns an empty string rather than throwing, so callers cannot tell
            // an unknown key from a key removed by SetDependentSymbol.
            return _dependentSymbols.ContainsKey(key) ? _dependentSymbols[key] : string.Empty;
        }
    }
}
