/*
 * Keeps per-key user data as JSON strings in two layers, an in-memory dictionary and persistent
 * DataCache entries, and syncs them with a server. Set serializes a value into both layers,
 * records its key in a persisted key list and may start an automatic Push, based on a count of Set
 * calls and the time elapsed. Get reads memory first and loads from the cache on demand. Pull
 * sends the persisted key list and writes the returned values into both layers, while Push uploads
 * the whole in-memory map. GlobalSaveModule stores free-form JSON pairs through the obsolete
 * DataSaveModule cache wrapper.
 */
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using Newtonsoft.Json;
using RSG;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using System;
using System.Collections.Generic;

namespace AlreNor.Services.CustomUserData
{
    /// <summary>
    /// All state lives in one lazily created instance, but every public member is static, so
    /// callers never hold a DataSave object.
    /// </summary>
    public class DataSave
    {
        /// <summary>
        /// Cache entry holding the JSON array of every key that Set or Pull has registered; Pull
        /// sends this stored array, so keys from earlier sessions are requested too.
        /// </summary>
        const string CACHE_KEY = "data_save_key";
        /// <summary>
        /// Prefix for the per-key cache entries; see DataCacheKey.
        /// </summary>
        const string CACHE_USER_KEY = "user_data";
        const string PULL_URL = "/custom_user_data/get";
        const string PUSH_URL = "/custom_user_data/send";

        /// <summary>
        /// Auto-push defaults: 30 seconds since the last automatic push, or 10 Set calls.
        /// </summary>
        const int DEFAULT_MAX_TIME_PUSH = 30;
        const int DEFAULT_MAX_SET_PUSH = 10;
        /// <summary>
        /// Known keys in insertion order, mirrored into the CACHE_KEY array whenever a new key
        /// appears; Clear never removes from it.
        /// </summary>
        private readonly List<string> _cachedKey = new List<string>();
        /// <summary>
        /// Maps each key to its serialized JSON string; this is the map Push uploads.
        /// </summary>
        private readonly Dictionary<string, string> _cachedData = new Dictionary<string, string>();
        private static DataSave _instance;
        /// <summary>
        /// Counts Set calls since the last automatic push; a manual Push or Clear does not reset
        /// it.
        /// </summary>
        static int _currentNbSet = 0;
        /// <summary>
        /// Initialized with the type, so the first time window is measured from when DataSave is
        /// first used.
        /// </summary>
        static DateTime _lastPushDateTime = DateTime.Now;

        static DataSave()
        {
            TimePushEnabled = true;
            SetPushEnabled = true;
            MAX_SET_PUSH = DEFAULT_MAX_SET_PUSH;
            MAX_TIME_PUSH = DEFAULT_MAX_TIME_PUSH;
        }

        public static bool TimePushEnabled { get; private set; }
        public static bool SetPushEnabled { get; private set; }
        public static int MAX_TIME_PUSH { get; protected set; }
        public static int MAX_SET_PUSH { get; protected set; }

        static DataSave _Instance
        {
            get
            {
                return _instance ?? (_instance = new DataSave());
            }
        }

        /// <summary>
        /// Writes to memory and cache with duration -1, registers a new key, then checks both
        /// auto-push triggers; data is returned unchanged so the call can be used inline.
        /// </summary>
        public static T Set<T>(string key, T data)
        {
            _Instance._cachedData[key] = JsonConvert.SerializeObject(data);
            DataCache.CacheValue(_Instance.DataCacheKey(key), _Instance._cachedData[key], -1L, TIME_UNIT.Milliseconds);
            if(!_Instance._cachedKey.Contains(key))
            {
                _Instance._cachedKey.Add(key);
                // The array is rebuilt from _cachedKey rather than appended to, so the stored list
                // always matches the in-memory list.
                JSONArray newJsonArray = new JSONArray();
                foreach(var keyElement in _instance._cachedKey)
                {
                    newJsonArray.Add(keyElement);
                }
                DataCache.CacheJSONArray(CACHE_KEY, newJsonArray, -1L, TIME_UNIT.Milliseconds);
            }



            _currentNbSet++;

            // With the defaults, the tenth Set since the last automatic push gives 10 >= 10 and
            // pushes; a Set made 31 seconds after it also pushes because 31 >= 30.
            var nbSetChanged = SetPushEnabled && _currentNbSet >= MAX_SET_PUSH;
            var timePassed = TimePushEnabled && DateTime.Now.Subtract(_lastPushDateTime).TotalSeconds >= MAX_TIME_PUSH;
            if (nbSetChanged || timePassed)
            {
                // Push's promise is not awaited; both counters reset as soon as the request
                // starts, whatever its outcome.
                Push();
                _currentNbSet = 0;
                _lastPushDateTime = DateTime.Now;
            }


            return data;
        }

        /// <summary>
        /// Only values already in memory are sent; a key that is still only in the cache, because
        /// Get has not loaded it, is left out.
        /// </summary>
        public static IPromise<APIResponse> Push()
        {
            var param = new JSONObject()
                .Add("custom_user_data", _Instance._cachedData.ConvertToJSON());
            return DataLoader.GetOne<APIResponse>(PUSH_URL, null, param);
        }

        /// <summary>
        /// Loads the cached string into memory on first access, then deserializes it; throws
        /// UndefinedKeyException when neither layer has the key.
        /// </summary>
        public static T Get<T>(string key)
        {
            if(!ExistInRam(key) && ExistInCache(key))
            {
                RetrieveFromCache(key);
            }
            if (ExistInRam(key))
            {
                return JsonConvert.DeserializeObject<T>(_Instance._cachedData[key]);
            }
            throw new UndefinedKeyException(key);
        }

        /// <summary>
        /// The default is returned only when both layers lack the key; otherwise this defers to the
        /// single-argument Get.
        /// </summary>
        public static T Get<T>(string key, T defaultValue)
        {
            if (!ExistInRam(key) && !ExistInCache(key))
            {
                return defaultValue;
            }
            return Get<T>(key);
        }

        /// <summary>
        /// For each key in the response's "custom_user_data" object, registers the key and
        /// overwrites the local value in memory and cache; a response without that field changes
        /// nothing, and the response is passed on unchanged.
        /// </summary>
        public static IPromise<APIResponse> Pull()
        {
            var param = new JSONObject();
            var cachedKeyArray = DataCache.GetJSONArray(CACHE_KEY);
            param.Add("containers_id", cachedKeyArray);
            return RequestHandler.Post(PULL_URL, param).Then((response) =>
            {
                var jsonData = response.Data;
                if (jsonData.Has("custom_user_data"))
                {
                    foreach (var key in ((JSONObject)jsonData["custom_user_data"]).Keys)
                    {
                        if (!_Instance._cachedKey.Contains(key))
                        {
                            _Instance._cachedKey.Add(key);
                            JSONArray newJsonArray = new JSONArray();
                            foreach (var keyElement in _instance._cachedKey)
                            {
                                newJsonArray.Add(keyElement);
                            }
                            DataCache.CacheJSONArray(CACHE_KEY, newJsonArray, -1L, TIME_UNIT.Milliseconds);
                        }
                        // The value is stored as its string form, which Get later deserializes
                        // with JsonConvert.
                        _Instance._cachedData[key] = jsonData["custom_user_data"][key].AsString;
                        DataCache.CacheValue(_Instance.DataCacheKey(key), _Instance._cachedData[key], -1L, TIME_UNIT.Milliseconds);
                    }
                }
                return response;
            });
        }

        /// <summary>
        /// Removes the value from both layers and pushes at once; the key stays in _cachedKey and
        /// in the stored array, so a later Pull still asks for it.
        /// </summary>
        public static void Clear(string key)
        {
            _Instance._cachedData.Remove(key);
            DataCache.RemoveOne(_Instance.DataCacheKey(key));
            Push();
        }

        /// <summary>
        /// Empties memory, then runs Clear for each known key, and each Clear sends its own Push;
        /// with three known keys, three requests are sent.
        /// </summary>
        public static void ClearCache()
        {
            _Instance._cachedData.Clear();
            foreach(var key in _Instance._cachedKey)
            {
                Clear(key);
            }
        }

        private static string RetrieveFromCache(string cacheKey)
        {
            _Instance._cachedData[cacheKey] = DataCache.GetValue(_Instance.DataCacheKey(cacheKey));
            return _Instance._cachedData[cacheKey];
        }

        static bool ExistInCache(string key)
        {
            return DataCache.HasDataKey(_Instance.DataCacheKey(key));
        }

        /// <summary>
        /// A value serialized from null is the string "null", so a key set to null counts as absent
        /// from memory.
        /// </summary>
        static bool ExistInRam(string key)
        {
            return _Instance._cachedData.ContainsKey(key) && _Instance._cachedData[key] != null && _Instance._cachedData[key] != "null";
        }
        /// <summary>
        /// For example, key "score" maps to cache entry "user_data_score".
        /// </summary>
        string DataCacheKey(string key)
        {
            return CACHE_USER_KEY + "_" + key;
        }
        public static bool Exist(string key)
        {
            return ExistInRam(key) || ExistInCache(key);
        }

        /// <summary>
        /// int.MaxValue turns the time trigger off; any other value re-enables it, and 0 makes
        /// every Set push, since elapsed seconds are normally at least 0.
        /// </summary>
        public static void SetMaxTimePush(int timePush)
        {
            if (timePush == int.MaxValue)
            {
                DisableTimePush();
                return;
            }
            TimePushEnabled = true;
            MAX_TIME_PUSH = timePush;
        }

        /// <summary>
        /// int.MaxValue turns the count trigger off; any other value re-enables it, and 1 makes
        /// every Set push.
        /// </summary>
        public static void SetMaxSetPush(int setPush)
        {
            if (setPush == int.MaxValue)
            {
                DisableSetPush();
                return;
            }
            SetPushEnabled = true;
            MAX_SET_PUSH = setPush;
        }

        /// <summary>
        /// Only clears the flag and leaves MAX_TIME_PUSH unchanged.
        /// </summary>
        public static void DisableTimePush()
        {
            TimePushEnabled = false;
        }

        public static void DisableSetPush()
        {
            SetPushEnabled = false;
        }
    }

    /// <summary>
    /// Persists a JSON-serializable object as one DataCache JSON object, using the delay, unit and
    /// logout flag given at construction; the base Init and ToJSON throw, so a subclass must
    /// override them before Restore or Cache can work.
    /// </summary>
    [Obsolete("DataSaveModule Module has been deprecated. Please use the DataSave module", false)]
    public abstract class DataSaveModule : JSONBasedClass
    {
        long Delay;
        Services.DevTools.Cache.TIME_UNIT TimeUnit;
        bool KeepOnLogout;
        /// <summary>
        /// The virtual Reset runs the subclass override before the subclass constructor body;
        /// GlobalSaveModule relies on this to create obj.
        /// </summary>
        protected DataSaveModule(long delay, TIME_UNIT timeUnit, bool keepOnLogout)
        {
            Delay = delay;
            TimeUnit = timeUnit;
            KeepOnLogout = keepOnLogout;
            Reset();
        }

        public virtual void Reset() { }

        protected void Save()
        {
            UserDataSaver.Cache(this);
        }

        /// <summary>
        /// If nothing is stored under key, the current state is kept; otherwise Reset runs before
        /// Init, so fields missing from the stored JSON fall back to their reset values.
        /// </summary>
        public void Restore(string key, bool forceReset = false)
        {
            var json = DataCache.GetJSONObject(key, forceReset);
            if (json == null) return;
            Reset();
            Init(json);
        }

        public void Cache(string key)
        {
            DataCache.CacheJSONObject(key, ToJSON(), Delay, TimeUnit, KeepOnLogout);
        }

        public override void Init(JSONObject json)
        {
            throw new NotImplementedException();
        }

        public override JSONObject ToJSON()
        {
            throw new NotImplementedException();
        }

        public override string GetPageIndex(string pageIndexKey)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The default hook resolves to true at once.
        /// </summary>
        internal virtual IPromise<bool> CustomInit()
        {
            return Promise<bool>.Resolved(true);
        }
    }

    /// <summary>
    /// Holds arbitrary key/JSON pairs in a single JSONObject, cached with duration -1 in
    /// milliseconds and not kept on logout.
    /// </summary>
    public class GlobalSaveModule : DataSaveModule
    {
        internal JSONObject obj;

        public GlobalSaveModule() : base(-1, TIME_UNIT.Milliseconds, false) { }

        internal void Set(string key, JSONNode value)
        {
            // Null values are ignored, so Set cannot store a null.
            if (value == null) return;
            obj.Add(key, value);
        }

        internal JSONNode Get(string key, JSONNode defaultValue)
        {
            if(!obj.Has(key))
            {
                return defaultValue;
            }
            return (obj[key]);
        }

        internal bool HasKey(string key)
        {
            return obj.Has(key);
        }

        internal void DeleteKey(string key)
        {
            if(key == null)
            {
                return;
            }
            obj.Remove(key);
        }

        public override void Reset()
        {
            obj = new JSONObject();
        }

        /// <summary>
        /// Keeps the given object itself, and ToJSON returns the live obj, so later Set and
        /// DeleteKey calls change that same object.
        /// </summary>
        public override void Init(JSONObject json)
        {
            obj = json;
        }
        public override JSONObject ToJSON()
        {
            return obj;
        }
    }
}
