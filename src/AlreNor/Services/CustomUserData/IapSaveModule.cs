/*
 * A save module holding one flag, stored under the "noads" JSON key and cleared to false on Reset.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;

namespace AlreNor.Services.CustomUserData
{
    public class IapSaveModule : DataSaveModule
    {
        public bool NoAds;

        public IapSaveModule() : base(-1, TIME_UNIT.Seconds, false)
        {
        }

        public override void Init(JSONObject json)
        {
            NoAds = json["noads"].AsBool;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject()
            {
                {"noads", NoAds}
            };
        }

        public override void Reset()
        {
            base.Reset();
            NoAds = false;
        }
    }
}
