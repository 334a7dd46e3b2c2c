/*
 * Key-value cache for JSON data, with an in-memory dictionary in front of Unity PlayerPrefs. Every
 * value is held as a CachedData that wraps a JSON array. The typed Cache helpers turn objects,
 * dictionaries, lists and single values into an array, where one object becomes a one-element
 * array, before CacheJSONArray. Their getters go through GetJSONArray, which answers from memory
 * first and otherwise loads, parses and keeps the persisted entry. Persisted keys are prefixed
 * with the product name and the environment. Keys cached without keepOnLogout go into a persisted
 * list that RemoveAll deletes, and PlayerPrefs writes are routed onto the main thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using AlreNor.Libs.JSON;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.Unity;
using UnityEngine;
using Application = UnityEngine.Application;

namespace AlreNor.Services.DevTools.Cache
{
    public static class DataCache
    {
        /// <summary>
        /// Captured when the class's static fields are initialized; ExecuteOnMainThread compares
        /// against it to decide whether PlayerPrefs may be called right away.
        /// </summary>
        private static readonly Thread MainThread = Thread.CurrentThread;
        
        /// <summary>
        /// Keyed by the caller's unprefixed key and not split by environment, so the environment
        /// parameter only affects the persisted key.
        /// </summary>
        private static Dictionary<string, CachedData> _cacheData = new Dictionary<string, CachedData>();

        private static readonly DateTime JAN1_ST1970 = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

        /// <summary>
        /// Keys to delete on logout, mirrored in PlayerPrefs under KEY_FOR_KEYS; null until
        /// Initialize runs.
        /// </summary>
        private static JSONArray _keysToRemove;

        private const string KEY_FOR_KEYS = "key_for_keys";

        public static bool IsInitiliazed = false;

        private static void Initialize()
        {
            // Loads the logout list only once. If nothing is stored, or parsing yields null, the
            // list starts empty.
            if (_keysToRemove != null)
                return;

            _keysToRemove = new JSONArray();
            var cacheKeys = GetData(KEY_FOR_KEYS);
            if (!string.IsNullOrEmpty(cacheKeys))
            {
                var json = JSON.Parse(cacheKeys);
                if (json != null)
                {
                    _keysToRemove = json.AsArray;
                }
            }

            IsInitiliazed = true;
        }

        /// <summary>
        /// Cache a value with a specific lifetime
        /// Lifetime in the given time unit (milliseconds by default)
        /// If lifetime = -1 the data will stay forever
        /// If keepOnLogout = false the data will be removed on Logout
        /// </summary>
        public static void CacheValue(string key, JSONNode value, long time = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, bool keepOnLogout = false, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            var obj = new JSONObject() {{"value", value}};
            CacheJSONObject(key, obj, time, timeUnit, keepOnLogout, environment);
        }

        public static JSONNode GetValue(string key, JSONNode defaultValue = null, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            var jsonObj = GetJSONObject(key, forceReset, environment);
            // defaultValue is returned only when there is no valid entry for the key.
            return jsonObj == null ? defaultValue : jsonObj["value"];
        }

        public static void CacheDictionary<T>(string key, Dictionary<string, T> dictionary, long time = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, bool keepOnLogout = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass
        {
            CacheJSONObject(key, dictionary.ConvertToJSON(), time, timeUnit, keepOnLogout, environment);
        }

        public static Dictionary<string, T> GetDictionary<T>(string key, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass, new()
        {
            var jsonObj = GetJSONObject(key, forceReset, environment);
            if (jsonObj == null)
                return null;

            return jsonObj.ConvertIntoDictionary<T>();
        }

        public static void CacheListedDictionary<T>(string key, Dictionary<string, List<T>> dictionary, long time = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, bool keepOnLogout = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass
        {
            CacheJSONObject(key, dictionary.ConvertToJSON(), time, timeUnit, keepOnLogout, environment);
        }

        public static Dictionary<string, List<T>> GetListedDictionary<T>(string key, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass, new()
        {
            var jsonObj = GetJSONObject(key, forceReset, environment);
            if (jsonObj == null)
                return null;

            return jsonObj.ConvertIntoListedDictionary<T>();
        }

        public static void CacheOne<T>(string key, T obj, long time = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, bool keepOnLogout = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass, new()
        {
            var list = new List<T> {obj};
            CacheList(key, list, time, timeUnit, keepOnLogout, environment);
        }


        /// <summary>
        /// Goes through GetList so a persisted entry is loaded into memory and its validity
        /// checked, then Extract takes the first element.
        /// </summary>
        public static T GetOne<T>(string key, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass, new()
        {
            GetList<T>(key, out var cachedList, forceReset, environment);
            return cachedList != null && cachedList.IsValid() ? cachedList.Extract<T>() : null;
        }

        public static T GetOne<T>(string key, out CachedData cachedData, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass, new()
        {
            GetList<T>(key, out cachedData, forceReset, environment);
            return cachedData != null && cachedData.IsValid() ? cachedData.Extract<T>() : null;
        }


        public static void CacheList<T>(string key, List<T> list, long time = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, bool keepOnLogout = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass
        {
            CheckIfInitialized();
            var jsonArray = list.SetIntoJSONArray();
            // A list that converts to null deletes the existing entry instead of caching nothing.
            if (jsonArray == null)
            {
                RemoveOne(key, environment);
                return;
            }

            CacheJSONArray(key, jsonArray, time, timeUnit, keepOnLogout, environment);
        }

        /// <summary>
        /// Get a value from the cache
        /// </summary>
        public static List<T> GetList<T>(string key, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass, new()
        {
            return GetList<T>(key, out _, forceReset, environment);
        }

        /// <summary>
        /// Get a value from the cache
        /// </summary>
        public static List<T> GetList<T>(string key, out CachedData cachedData, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null) where T : JSONBasedClass, new()
        {
            GetJSONArray(key, out cachedData, forceReset, environment);
            return cachedData != null && cachedData.IsValid() ? cachedData.ConvertToList<T>() : null;
        }

        public static void CacheJSONObject(string key, JSONObject jsonObj, long time = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, bool keepOnLogout = false, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            var jsonArray = new JSONArray {jsonObj};
            CacheJSONArray(key, jsonArray, time, timeUnit, keepOnLogout, environment);
        }

        public static JSONObject GetJSONObject(string key, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            return GetJSONObject(key, out _, forceReset, environment);
        }

        public static JSONObject GetJSONObject(string key, out CachedData cachedData, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            GetJSONArray(key, out cachedData, forceReset, environment);
            // Missing, expired and empty entries all read as null.
            if (cachedData == null || !cachedData.IsValid() || cachedData.Data.Count == 0)
                return null;

            // Reads from the entry's own Data rather than from the copy that GetJSONArray returns.
            return cachedData.Data[0].AsObject;
        }

        public static void CacheJSONArray(string key, JSONArray array, long time = -1, TIME_UNIT timeUnit = TIME_UNIT.Milliseconds, bool keepOnLogout = false, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            CheckIfInitialized();

            // time is multiplied by the numeric value of timeUnit to give the lifetime. The memory
            // entry is replaced at once, before anything is persisted.
            _cacheData[key] = new CachedData(array, time * (long)timeUnit, GetTimeStamp());
           
            void CacheIt()
            {
                StoreData(key, _cacheData[key].ToString(), environment);

                // A key already in the list is not added twice. keepOnLogout only prevents adding,
                // so a key listed by an earlier call stays listed.
                if (keepOnLogout || _keysToRemove.Contains(key))
                    return;
                _keysToRemove.Add(key);
                StoreData(KEY_FOR_KEYS, _keysToRemove.ToString(), environment);
            }
            
            // Persisting may wait for a later main-thread update, so reads on this thread can see
            // the memory entry before PlayerPrefs holds it.
            ExecuteOnMainThread(CacheIt);
        }
        
        public static JSONArray GetJSONArray(string key, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            return GetJSONArray(key, out _, forceReset, environment);
        }

        public static JSONArray GetJSONArray(string key, out CachedData cachedData, bool forceReset = false, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            CheckIfInitialized();

            cachedData = null;
            // A memory hit never touches PlayerPrefs.
            if (_cacheData.ContainsKey(key))
            {
                cachedData = _cacheData[key];
                // A null entry is treated as corrupt and removed together with its persisted key.
                if (cachedData == null)
                {
                    RemoveOne(key, environment);
                    return null;
                }

                // Valid data comes back as a reparsed copy, so changing the result leaves the
                // cached entry unchanged. Expired entries stay in memory and return null.
                return cachedData.IsValid(out var data) ? JSONNode.Parse(data.ToString()).AsArray : null;
            }

            if (!HasDataKey(key, environment))
                return null;

            var stringData = GetData(key, environment);
            if (string.IsNullOrEmpty(stringData))
                return null;

            try
            {
                // The stored string is the CachedData JSON. Init marks the entry FromCache and
                // turns its payload into an array.
                var jsonObj = JSONNode.Parse(stringData).AsObject;
                cachedData = new CachedData(jsonObj);
                
                _cacheData[key] = cachedData;

                // An expired persisted entry is still kept in memory and returns null without
                // being deleted. This path returns the cached array itself, not a copy.
                return _cacheData[key].IsValid(out var data) ? data.AsArray : null;
            }
            catch (Exception e)
            {
                Debug.LogError("Error : " + e.Message);
            }
            
            // Reached only after parsing or construction threw; the unreadable entry is deleted so
            // it is not parsed again.
            RemoveOne(key, environment);
            
            return null;
        }

        /// <summary>
        /// Drops only the memory layer, so persisted entries are reloaded on the next read.
        /// </summary>
        public static void ClearLists()
        {
            CheckIfInitialized();
            _cacheData.Clear();
        }

        /// <summary>
        /// Call this method after loging out
        /// </summary>
        public static void RemoveAll(WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            CheckIfInitialized();

            if (_keysToRemove == null || _keysToRemove.Count == 0)
                return;

            // Goes backwards because each RemoveOne deletes its key from _keysToRemove during the
            // loop. A failure on one key is logged and the loop moves on to the rest.
            for (int i = _keysToRemove.Count - 1; i >= 0; i--)
            {
                try
                {
                    RemoveOne(_keysToRemove[i].AsString, environment);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.GetBaseException());
                }
            }
        }

        public static void RemoveOne(string key, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            CheckIfInitialized();
            // With no persisted key for the environment, nothing is removed: not the memory entry
            // and not the logout-list entry.
            if (!HasDataKey(key, environment))
                return;
            
            for (int i = _keysToRemove.Count - 1; i >= 0; i--)
            {
                try
                {
                    if (!_keysToRemove[i].AsString.Equals(key))
                        continue;

                    // Only the first match is removed; CacheJSONArray never adds a key that is
                    // already listed.
                    _keysToRemove.Remove(i);
                    break;
                }
                catch (Exception e)
                {
                    Debug.LogError(e.GetBaseException());
                }
            }

            if(_cacheData.ContainsKey(key))
                _cacheData.Remove(key);

            // Memory and the list change at once, while deleting the PlayerPrefs key and saving
            // the rewritten list may wait for the main thread.
            ExecuteOnMainThread(() =>
            {
                DeleteKey(key, environment);
                StoreData(KEY_FOR_KEYS, _keysToRemove.ToString(), environment);
            });
        }
        
        /// <summary>
        /// Whole milliseconds since the Unix epoch in UTC; CachedData checks entry age against this
        /// value.
        /// </summary>
        public static double GetTimeStamp()
        {
            return Math.Truncate((DateTime.UtcNow - JAN1_ST1970).TotalMilliseconds);
        }

        #region Private

        private static string GetData(string key, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            key = GetCacheKey(key, environment);
            // Returns null when the key is absent.
            return PlayerPrefs.GetString(key, null);
        }
        
        private static void StoreData(string key, string value, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            key = GetCacheKey(key, environment);
            PlayerPrefs.SetString(key, value);
            // Save flushes PlayerPrefs after every write.
            PlayerPrefs.Save();
        }

        private static void DeleteKey(string key, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            key = GetCacheKey(key, environment);
            PlayerPrefs.DeleteKey(key);
            PlayerPrefs.Save();
        }

        public static bool HasDataKey(string key, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            key = GetCacheKey(key, environment);
            return PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// A null environment falls back to WorkspaceSettings.GetEnvironment().
        /// </summary>
        private static string GetCacheKey(string key, WorkspaceSettings.ENVIRONMENT? environment = null)
        {
            if (environment == null)
                environment = WorkspaceSettings.GetEnvironment();

            // Production uses productName_key and other environments productName_environment_key,
            // with spaces in the product name turned into underscores. For example, product "My
            // Game" and key "foo" give "My_Game_foo" in production. "WORKSPACE_SETTINGS" is always
            // stored without the environment part.
            return (environment == WorkspaceSettings.ENVIRONMENT.PRODUCTION && environment != null) || "WORKSPACE_SETTINGS" == key
                ? new StringBuilder().Append(Application.productName.Replace(" ", "_")).Append('_').Append(key).ToString()
                : new StringBuilder().Append(Application.productName.Replace(" ", "_")).Append('_').Append(environment).Append("_").Append(key).ToString();
        }

        private static void CheckIfInitialized()
        {
            if (!IsInitiliazed)
                Initialize();
        }
        
        /// <summary>
        /// PlayerPrefs is a Unity API for the main thread, so calls from other threads are queued
        /// through MainThreadExecutor.ExecuteInUpdate.
        /// </summary>
        private static void ExecuteOnMainThread(Action action)
        {
            if (MainThread.Equals(Thread.CurrentThread))
                action();
            else
                MainThreadExecutor.ExecuteInUpdate(action);
        }

        #endregion

    }
}
