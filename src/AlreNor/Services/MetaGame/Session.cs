/*
 * Keeps the player's backend session as one shared instance, built on first access from the JSON
 * cached under SESSION. Init takes its fields from a JSON reply and caches the result. Close
 * clears the id, the token and the anonymous flag, then caches that too. Save writes the whole
 * object through ToJSON, which leaves out null fields.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using UnityEngine;

namespace AlreNor.Services.MetaGame
{
    /// <summary>
    /// The player's session with the backend, kept in the cache across launches.
    /// </summary>
    public class Session : JSONBasedClass
    {
        private const string CACHE_KEY = "SESSION";

        private static Session _instance;

        public static Session Instance
        {
            get { return _instance ?? (_instance = new Session(DataCache.GetJSONObject(CACHE_KEY))); }
        }

        public Session()
        {
        }

        private Session(JSONObject json)
        {
            Read(json);
        }

        public string DeviceId { get; private set; }
        public string Id { get; private set; }
        public string Token { get; private set; }
        public bool IsAnonymous { get; private set; }

        /// <summary>
        /// Open needs both the id and the token, and Close nulls both.
        /// </summary>
        public bool IsOpen { get { return Id != null && Token != null; } }

        public override void Init(JSONObject json)
        {
            Read(json);
            Save();
        }

        private void Read(JSONObject json)
        {
            if (json == null) json = new JSONObject();
            Id = json["id"];
            Token = json["token"];
            IsAnonymous = json["isAnonymous"].AsBool;

            // The device is queried only when the JSON has no deviceId, so a cached id survives
            // later Inits, and Close never clears it.
            if (json.Has("deviceId")) DeviceId = json["deviceId"];
            else DeviceId = SystemInfo.deviceUniqueIdentifier;
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject();

            if (Id != null) json["id"] = Id;
            if (Token != null) json["token"] = Token;
            if (DeviceId != null) json["deviceId"] = DeviceId;
            json["isAnonymous"] = IsAnonymous;

            return json;
        }

        public void Close()
        {
            Id = null;
            Token = null;
            IsAnonymous = false;
            Save();
        }

        public void Save()
        {
            DataCache.CacheOne(CACHE_KEY, this, -1L, TIME_UNIT.Milliseconds, true);
        }
    }
}
