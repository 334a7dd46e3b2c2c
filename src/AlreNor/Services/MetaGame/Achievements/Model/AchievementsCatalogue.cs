/*
 * Loads and caches the set of achievements keyed by id, with a separate copy for admin use. Get
 * returns the static instance when it was loaded for the same admin flag; otherwise it tries
 * per-achievement cache entries, then an older single-entry cache, then the bundled
 * streaming-assets file, starting a network request whenever nothing was cached or some entry was
 * stale. Init builds the dictionary from a JSON object whose keys are achievement ids, and Save
 * writes the key list, each achievement and the whole catalogue file, which are the sources Get
 * reads back.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.Unity;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    public class AchievementsCatalogue : JSONBasedClass
    {
        public const string KEYS_CACHE_KEY = "ACHIEVEMENT_KEYS";
        public const string ADMIN_KEYS_CACHE_KEY = "ACHIEVEMENT_KEYS_ADMIN";
        public const string CACHE_KEY = "ACHIEVEMENTS";
        public const string ADMIN_CACHE_KEY = "ACHIEVEMENTS_ADMIN";
        
        public const string FILE_PATH = "achievements.json";
        public const string ADMIN_FILE_PATH = "achievements_admin.json";


        //---- STATIC ----
        private static AchievementsCatalogue Instance;
        /// <summary>
        /// Records which flag Instance was loaded for; only one instance is kept, so asking for the
        /// other flag reloads and replaces it.
        /// </summary>
        private static bool InstanceIsAdmin;
        // ---- GETTERS ----

        public static IPromise<AchievementsCatalogue> Get(bool isAdmin,
            bool forceReset = false)
        {
            if (Instance != null && InstanceIsAdmin == isAdmin && !forceReset) return Promise<AchievementsCatalogue>.Resolved(Instance);


            // Local CACHE
            var catalogue = new AchievementsCatalogue();
            CachedData keysJSONobject = null;
            DataCache.GetJSONArray(isAdmin ? ADMIN_KEYS_CACHE_KEY : KEYS_CACHE_KEY, out keysJSONobject);
            // Each id in the cached key list is read from its own entry. A missing entry marks the
            // catalogue outdated and is skipped; an expired one is still used but also marks it
            // outdated.
            if (keysJSONobject != null && keysJSONobject.Data != null && keysJSONobject.Data.AsArray != null)
            {
                var keysJSONarray = keysJSONobject.Data.AsArray;
                for (var i = 0; i < keysJSONarray.Count; i++)
                {
                    var achievementKey = keysJSONarray[i].AsString;
                    var cacheKey = isAdmin ? ADMIN_CACHE_KEY : CACHE_KEY;
                    cacheKey = $"{cacheKey}_{achievementKey}";
                    CachedData achievementCache = null;
                    DataCache.GetOne<Achievement>(cacheKey, out achievementCache);
                    if (achievementCache == null)
                    {
                        catalogue.IsOutDated = true;
                        continue;
                    }

                    if (!achievementCache.IsValid()) catalogue.IsOutDated = true;

                    catalogue.Achievements[achievementKey] = achievementCache.Extract<Achievement>(achievementKey);
                    catalogue.IsEmpty = false;
                }
            }


            // Old style local CACHE fallback
            if (catalogue.IsEmpty)
            {
                // Nothing came from the per-achievement entries, so the whole catalogue stored
                // under one key is tried; when found it is re-saved in the per-achievement form
                // and marked outdated if that entry was no longer valid.
                CachedData cachedData = null;
                DataCache.GetOne<AchievementsCatalogue>(isAdmin ? ADMIN_CACHE_KEY : CACHE_KEY, out cachedData);
                if (cachedData != null && cachedData.Data != null)
                {
                    var achievements = cachedData.Extract<AchievementsCatalogue>();
                    if (achievements != null)
                    {
                        catalogue = achievements;
                        catalogue.IsEmpty = false;
                        catalogue.Save(isAdmin);
                        catalogue.IsOutDated = !cachedData.IsValid();
                    }
                }
            }


            IPromise<AchievementsCatalogue> internetPromise = null;
            // The request starts here even when cached data is returned below; when it resolves it
            // replaces Instance and saves it, so a stale catalogue is refreshed later.
            if (catalogue.IsEmpty || catalogue.IsOutDated)
            {
                // Internet
                var apiUrl = isAdmin ? "/admin/achievements/get" : "/achievements/get";

                internetPromise = DataLoader.GetOne<AchievementsCatalogue>(apiUrl,
                        "achievements", null, null, true, null, isAdmin, false, false, true, null, 3,
                        TIME_UNIT.Hours)
                    .Then(internetCatalogue =>
                    {
                        Instance = internetCatalogue;
                        InstanceIsAdmin = isAdmin;
                        Instance.Save(isAdmin);
                        return Promise<AchievementsCatalogue>.Resolved(Instance);
                    });
            }

            // Any cached data is returned at once, without waiting for the network.
            if (!catalogue.IsEmpty)
            {
                Instance = catalogue;
                InstanceIsAdmin = isAdmin;
                return Promise<AchievementsCatalogue>.Resolved(Instance);
            }

            // File System
            return StreamingAssets.GetObject(isAdmin ? ADMIN_FILE_PATH : FILE_PATH).Then(achievementCatalogueJSON =>
            {
                // With nothing cached the network request was always started, so a missing file
                // defers to it; a read error does the same through Catch.
                if (achievementCatalogueJSON == null && internetPromise != null) return internetPromise;

                // Data from the file becomes the instance and is saved, though the network result
                // replaces it when it arrives.
                catalogue.Init(achievementCatalogueJSON);
                Instance = catalogue;
                InstanceIsAdmin = isAdmin;
                Instance.Save(isAdmin);
                return Promise<AchievementsCatalogue>.Resolved(Instance);
            }).Catch(error => internetPromise);
        }

        // ---- CLASS ----

        public AchievementsCatalogue()
        {
            Achievements = new Dictionary<string, Achievement>();
            IsEmpty = true;
            IsOutDated = false;
        }

        public AchievementsCatalogue(JSONObject json) : this() => Init(json);

        public AchievementsCatalogue(JSONObject json, bool sortThresholds) : this() => Init(json, sortThresholds);


        public readonly Dictionary<string, Achievement> Achievements;

        public bool IsEmpty { get; private set; }
        public bool IsOutDated { get; private set; }

        public override void Init(JSONObject json) => Init(json, true);

        /// <summary>
        /// Each top-level key is an achievement id, and entries that are not objects are skipped.
        /// The id is written into the object so Achievement.Init and a later ToJSON agree with the
        /// dictionary key. Existing entries are cleared first, and IsEmpty becomes false even for
        /// an object with no keys, while a null json changes nothing.
        /// </summary>
        public void Init(JSONObject json, bool sortThresholds)
        {
            if (json == null) return;
            Achievements.Clear();
            foreach (var achievementId in json.Keys)
            {
                if (json[achievementId] == null || json[achievementId].AsObject == null) continue;
                var achievementObject = json[achievementId].AsObject;
                achievementObject["id"] = achievementId;
                Achievements[achievementId] = new Achievement(achievementObject, achievementId, sortThresholds);
            }

            IsEmpty = false;
        }

        /// <summary>
        /// Expects a map of achievement id to value; unknown ids and entries whose AsString is not
        /// null are skipped. Each value replaces UserValue rather than adding to it, and whether
        /// thresholds were crossed is not used.
        /// </summary>
        public void UpdateWithUserValues(JSONObject json)
        {
            if (json == null) return;

            foreach (var achievementId in json.Keys)
            {
                if (!Achievements.ContainsKey(achievementId) || json[achievementId].AsString != null) continue;
                Achievements[achievementId].UpdateUserValueAndCheckReward(json[achievementId].AsInt, false);
            }
        }

        /// <summary>
        /// Unknown ids are logged and ignored; the threshold index is checked again inside
        /// Achievement.
        /// </summary>
        public void RegisterActionToken(string achievementId, string actionId, string actionToken, int thresholdIndex)
        {
            if (!Achievements.ContainsKey(achievementId))
            {
                Debug.Log("Achievement not found with id : " + achievementId);
                return;
            }

            Achievements[achievementId].RegisterActionToken(actionId, actionToken, thresholdIndex);
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject();
            foreach (var a in Achievements.Values) json[a.Id] = a.ToJSON();
            return json;
        }

        /// <summary>
        /// Writes the key list, one cache entry per achievement and the full JSON file, the three
        /// sources Get reads, using the same key forms.
        /// </summary>
        public void Save(bool isAdmin = false)
        {
            var keysArray = new JSONArray();
            foreach (var achievementKey in Achievements.Keys)
            {
                keysArray.Add(achievementKey);
                Achievements[achievementKey].Save(isAdmin);
            }

            DataCache.CacheJSONArray(isAdmin ? ADMIN_KEYS_CACHE_KEY : KEYS_CACHE_KEY, keysArray);
            StreamingAssets.SaveObject(isAdmin ? ADMIN_FILE_PATH : FILE_PATH, ToJSON());
        }
    }
}
