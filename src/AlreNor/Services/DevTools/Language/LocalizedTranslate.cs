/*
 * Process-wide translation store. Init creates a single instance that first POSTs to a backend
 * route and, if that yields nothing, reads a JSON file from StreamingAssets; either source is
 * flattened into key-to-WordTranslation entries. GetLocalized resolves a key for a language code,
 * by default the one from LanguageConverter, and returns the key itself when no entry exists.
 * Loading is asynchronous, so lookups made before it finishes also return the key.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.NET;
using AlreNor.Tools.Unity;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.DevTools.Language
{
    public class LocalizedTranslate
    {
        #region Singleton
        private static LocalizedTranslate _instance;
        #endregion

        #region Member
        private readonly Dictionary<string, WordTranslation> _translates;
        /// <summary>
        /// Set when the backend request fails. While it is true, every GetLocalized call starts
        /// another backend request.
        /// </summary>
        private bool _backfailed;
        private readonly string _routeToBack;
        #endregion

        #region Constructor
        private LocalizedTranslate(string route, string path)
        {
            _routeToBack = route;
            _translates = new Dictionary<string, WordTranslation>();            

            // The local file is read only when LoadBack resolves false, that is, on a null route
            // or a failed request.
            LoadBack(route)
                .Then(res =>
                {
                    if (!res)
                        LoadLocalFile(path);  
           
                })
                .Catch(Debug.LogError);

        }

        public static LocalizedTranslate Init(string route, string path = null)
        {
            // With no instance and neither source given there is nothing to load, so null is
            // returned. Once an instance exists, later calls return it and ignore their arguments.
            if (_instance == null && (route == null && path == null))
                return null;

            return _instance ?? (_instance = new LocalizedTranslate(route, path));
        }
        #endregion

        #region Public func
        public static string GetLocalized(string key, string language = null)
        {
            if (_instance == null)
                throw new Exception("LocalizedTranslate not initialized.");

            if (language == null)
                language = LanguageConverter.GetSystemLanguageFormated();

            // The retry is not awaited. This call answers from the current dictionary, and a
            // successful retry replaces the dictionary afterwards.
            if (_instance._backfailed)
                _instance.LoadBack(_instance._routeToBack);

            WordTranslation translation;

            return _instance._translates.TryGetValue(key, out translation) ? translation.TryGetTranslation(language) : key;
        }

        public static bool IsInitialized()
        {
            // True as soon as Init has created the instance, even if loading has not finished.
            return !(_instance == null);
        }
        #endregion

        #region Private func
        private void LoadLocalFile(string path)
        {
            StreamingAssets.GetFile(path)
                .Then(content =>
                {
                   JSONNode json = JSONNode.Parse(content);

                   // Exceptions thrown inside this Then reach the Catch below and are logged, not
                   // passed to the caller.
                   if (json == null)
                       throw new Exception("Invalid Content.");

                   FillDictionary(json.AsObject);
                }).Catch(Debug.LogError);
        }

        private IPromise<bool> LoadBack(string route)
        {
            // Resolves false at once, so an Init with only a path goes straight to the local file.
            if (route == null) return Promise<bool>.Resolved(false);

            return WebRequest.PostRequest(route, null)
                .Then(jsnode =>
                {
                    APIResponse response = new APIResponse(jsnode.AsObject);

                    _backfailed = false;
                    // Cleared first so a successful retry replaces earlier entries instead of
                    // colliding with them in FillDictionary.
                    _translates.Clear();
                    FillDictionary(response.Data);
                    return true;
                })
                .Catch(error =>
                {
                    _backfailed = true;
                    return false;
                });
        }

        /// <summary>
        /// Flattens nested objects into underscore-joined keys. For example,
        /// {"menu":{"play":{"en":"Play","fr":"Jouer"}}} becomes key "menu_play" holding a
        /// WordTranslation with en and fr.
        /// </summary>
        private void FillDictionary(JSONObject js, string upperKey = null)
        {
            foreach (string key in js.Keys)
            {
                JSONObject tmp = js[key].AsObject;
                string saveKey = (string.IsNullOrEmpty(upperKey) ? string.Empty : upperKey + "_") + key;

                // Only the first child decides the level's role. If it is an object, the level is
                // a group; otherwise it is a leaf whose children are language-to-text pairs.
                if (tmp[0].IsObject)
                {
                    FillDictionary(tmp, saveKey);
                    continue;
                }

                // Dictionary.Add throws on a repeated key, for example a top-level "menu_play"
                // alongside a nested menu/play.
                _translates.Add(saveKey, new WordTranslation(tmp));
            }
        }
        #endregion
    }
}
