/*
 * Reads live-ops settings as one JSON object fetched through DataLoader from the backend route,
 * cached under CACHE_KEY with FILE_PATH. Typed getters return a caller-supplied default when a key
 * is missing.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using RSG;

namespace AlreNor.Services.DevTools
{
    public static class LiveOps
    {
        private const string CACHE_KEY = "LiveOps";
        private const string FILE_PATH = "liveops.json";

        public static IPromise<JSONObject> GetAll(bool forceReset = false)
        {
            // Only forceReset is exposed here. The typed getters always pass false, so whether
            // they refetch is up to DataLoader.
            return DataLoader.GetOne<JSONObjectClass>("/application/liveops/get", "liveOps", null, CACHE_KEY, true, FILE_PATH, false, false, forceReset).Then(liveops => liveops.ToJSON().AsObject);
        }
        
        public static IPromise<int> GetInt(string key, int defaultValue)
        {
            // A key counts as missing when its node is null. For example, GetInt("maxLives", 5)
            // yields 5 when the object has no maxLives node.
            return GetAll().Then(liveops => liveops[key] != null ? liveops[key].AsInt : defaultValue);
        }

        public static IPromise<float> GetFloat(string key, float defaultValue)
        {
            return GetAll().Then(liveops => liveops[key] != null ? liveops[key].AsFloat : defaultValue);
        }
        
        public static IPromise<bool> GetBool(string key, bool defaultValue)
        {
            return GetAll().Then(liveops => liveops[key] != null ? liveops[key].AsBool : defaultValue);
        }
        
        public static IPromise<string> GetString(string key, string defaultValue)
        {
            // Also falls back when the node exists but AsString gives null.
            return GetAll().Then(liveops => liveops[key] != null && liveops[key].AsString != null ? liveops[key].AsString : defaultValue);
        }
        
        public static IPromise<JSONObject> GetJsonObject(string key, JSONObject defaultValue = default(JSONObject))
        {
            // Here the test is on the converted value: the default is used when AsObject is null.
            return GetAll().Then(liveops => liveops[key].AsObject != null ? liveops[key].AsObject : defaultValue);
        }
        
        public static IPromise<JSONArray> GetJsonArray(string key, JSONArray defaultValue = default(JSONArray))
        {
            // Same pattern as GetJsonObject, testing AsArray for null.
            return GetAll().Then(liveops => liveops[key].AsArray != null ? liveops[key].AsArray : defaultValue);
        }
    }
}
