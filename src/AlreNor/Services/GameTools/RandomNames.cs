/*
 * Keeps a pool of bot names fetched through DataLoader and hands each one out once until the pool
 * runs low. FetchRandomUserNames loads the list with a cache key and replaces both lists with the
 * result. GetRandomName moves a random name from availableNames to usedNames. When one or no names
 * remain, it calls Init, which returns used names to the pool and starts a new fetch. The request
 * parameters are built on the first fetch and reused afterwards.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
using Cache = AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.GameTools {
    public static class RandomNames {

        private const string FILE_PATH = "bot_names.json";
        private const string CACHE_KEY = "BOT_NAMES";

        public static List<string> availableNames { get; private set; }
        public static List<string> usedNames { get; private set; }

        public static void Init(int nbCacheTime = 8,
            Cache.TIME_UNIT timeUnit = Cache.TIME_UNIT.Hours,
            int nbNames = 50,
            List<string> exclude = null,
            List<string> prefixExclude = null)
        {
            if (availableNames == null) {
                availableNames = new List<string>();
            }
            if (usedNames == null) {
                usedNames = new List<string>();
            }
            // Used names go back to the pool before the fetch, so names stay available even if the
            // fetch fails.
            foreach (var name in usedNames) {
                availableNames.Add(name);
            }
            usedNames.Clear();
            // The returned promise is not awaited; its success handler clears and refills both
            // lists whenever it runs.
            FetchRandomUserNames(nbCacheTime, timeUnit, nbNames, exclude, prefixExclude);
        }

        public static IPromise<List<string>> FetchRandomUserNames(int nbCacheTime = 8,
            Cache.TIME_UNIT timeUnit = Cache.TIME_UNIT.Hours,
            int nbNames = 50,
            List<string> exclude = null,
            List<string> prefixExclude = null,
            bool forceReset = false) {

            if (availableNames == null) {
                availableNames = new List<string>();
            }
            if (usedNames == null) {
                usedNames = new List<string>();
            }
            var excludedNamesJson = GetJSONArrayExclude(exclude);
            var excludedPrefixNamesJson = GetJSONArrayExclude(prefixExclude);
            // Built only once: exclude lists, limit and cache settings passed on later calls are
            // ignored while appParameters is set.
            if (appParameters == null) {
                appParameters = new JSONObject();
                if (excludedNamesJson != null) {
                    appParameters.Add("exclude", excludedNamesJson);
                }
                if (excludedPrefixNamesJson != null) {
                    appParameters.Add("excludePrefix", excludedPrefixNamesJson);
                }
                appParameters.Add("limit", nbNames);
                appParameters.Add("nbCacheTime", nbCacheTime);
                appParameters.Add("timeUnit" , (int) timeUnit);
            }

            // Cache duration and unit are read back from appParameters, so they follow the first
            // call's values, not this call's arguments.
            return DataLoader.GetJSONArray("/public/user/get/usernames",
                    "usernames",
                    appParameters,
                    CACHE_KEY,
                    true, // We should do it always because app, platform and environment don't matter
                    FILE_PATH,
                    forceReset: forceReset,
                    nbCacheTime: appParameters["nbCacheTime"].AsInt,
                    timeUnit: (Cache.TIME_UNIT) appParameters["timeUnit"].AsInt)
                .Then(namesArray => {
                    // The fetched array replaces the pool entirely and resets usedNames, so names
                    // handed out before may be handed out again.
                    availableNames.Clear();
                    usedNames.Clear();
                    for (int i = 0; i < namesArray.Count; i++) {
                        availableNames.Add(namesArray[i].AsString);
                    }

                    return Promise<List<string>>.Resolved(availableNames);
                })
                .Catch(err => {
                    Debug.LogError("Fetching random names error: " + err);
                    return Promise<List<string>>.Rejected(err);
                });
        }

        public static string GetRandomName() {
            if (availableNames == null) {
                availableNames = new List<string>();
            }
            // With one or no names left, Init recycles used names first. For example, 1 available
            // and 49 used leaves 50 to pick from.
            if (availableNames.Count <= 1) {
                Init();
            }
            // The pool is empty here when nothing was recycled and no fetched names are in it.
            if (availableNames.Count == 0) {
                throw new Exception("RandomName: No available name.");
            }
            var randomName = availableNames.RandomElement();
            availableNames.Remove(randomName);
            usedNames.Add(randomName);
            return randomName;
        }

        static JSONObject appParameters = null;

        /// <summary>
        /// Null or empty input yields an array holding just "Bot", so appParameters always carries
        /// both exclude fields.
        /// </summary>
        static JSONArray GetJSONArrayExclude(List<string> list) {
            if (list == null) {
                list = new List<string>();
            }
            JSONArray excludedNamesJson;
            if (list.Count > 0) {
                excludedNamesJson = new JSONArray();
                foreach (string ignoredName in list) {
                    excludedNamesJson.Add(new JSONString(ignoredName));
                }
            } else {
                excludedNamesJson = new JSONArray { "Bot" }; // Exclude bot bc. they are the RandomNames class users
            }
            return excludedNamesJson;
        }

    }
}
