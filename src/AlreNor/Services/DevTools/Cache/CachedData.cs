/*
 * Holds one cache entry: a JSON payload, a lifetime and the timestamp from DataCache.GetTimeStamp
 * at which it was created, which together decide whether it is still valid. ToJSON and Init are
 * the persisted round trip, using the fields data, lifetime and date. FromCache marks a payload
 * read back from storage, whose elements are still raw JSON and are converted into typed objects.
 * A payload built in memory is read with SetIntoList or a direct cast instead.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.DevTools.Cache
{
    public class CachedData : JSONBasedClass
    {
        public JSONNode Data { get; internal set; }

        public bool FromCache { get; internal set; }

        private long _lifetime;
        private double _date;

        internal CachedData() { }

        internal CachedData(JSONObject obj) { Init(obj); }

        internal CachedData(JSONNode data, long lifetime, double date)
        {
            Data = data;
            _lifetime = lifetime;
            _date = date;
            FromCache = false;
        }

        public bool IsValid()
        {
            double timeStamp = DataCache.GetTimeStamp();
            // A negative lifetime never expires. Otherwise the entry is valid while its age is
            // below the lifetime: with date 1000 and lifetime 60000, it is valid at 50000 (age
            // 49000) and expired at 61000.
            return Data != null && (_lifetime < 0 || timeStamp - _date < _lifetime);
        }

        public bool IsValid(out JSONNode data)
        {
            if (IsValid())
            {
                data = Data;
                return true;
            }

            data = null;
            return false;
        }

        public override void Init(JSONObject json)
        {
            Data = json["data"];
            _lifetime = json["lifetime"];
            _date = json["date"];
            FromCache = true;

            if (Data == null)
                return;

            // A single stored object is wrapped in a one-element array, so callers can always
            // treat Data as an array.
            if (Data.AsObject != null)
            {
                var newArray = new JSONArray();
                newArray.Add(Data);
                Data = newArray;
            }
            else if (Data.AsArray == null && Data.AsString != null)
            {
                // A payload that was stored as a JSON string is parsed back into structured JSON.
                Data = JSON.Parse(Data.AsString);
            }
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject()
            {
                {"data", Data},
                {"lifetime", _lifetime},
                {"date", _date}
            };
        }

        public JSONArray GetJSONArray()
        {
            return Data.IsArray ? Data.AsArray : null;
        }

        public List<T> ConvertToList<T>() where T : JSONBasedClass, new()
        {
            if (!Data.IsArray)
                return null;

            // FromCache is cleared after the first conversion, so later calls take the SetIntoList
            // path.
            var list = FromCache ? Data.AsArray.ConvertIntoList<T>() : Data.AsArray.SetIntoList<T>();

            FromCache = false;

            return list;
        }

        public T Extract<T>(string id = null) where T : JSONBasedClass, new()
        {
            if(Data == null || Data.AsArray == null || Data.AsArray.Count == 0)
                return null;
            // The result is written back into element 0 of the payload.
            var result = FromCache ? Data.AsArray[0].AsObject.ConvertInto<T>(id) : (T)Data.AsArray[0];
            Data.AsArray[0] = result;
            return result;
        }
    }
}
