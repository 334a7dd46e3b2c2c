/*
 * A record of one user action: an action id, optional data, a Unix time in seconds and a random
 * GUID token. It can be built fresh or from JSON, and it serializes back to the same four keys.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame;
using System;

namespace AlreNor.Services.Security
{
    public class ActionToken : JSONBasedClass
    {
        public string action_id;
        public string action_token { get; private set; }
        public JSONObject data;
        public int date;

        /// <summary>
        /// The new values go through Init, so a fresh token fills its fields exactly as one loaded
        /// from JSON does.
        /// </summary>
        public ActionToken(string actionId, JSONObject data = null)
        {
            var json = new JSONObject();
            json["data"] = data;

            json["action_id"] = actionId;

            json["date"] = DateTimeOffset.Now.ToUnixTimeSeconds();

            json["action_token"] = Guid.NewGuid().ToString();

            Init(json);
        }

        public ActionToken(JSONObject data)
        {
            Init(data);
        }

        public ActionToken() { }

        /// <summary>
        /// No separator comes before the suffix: session "s1" and action "buy" give
        /// "s1_buyaction_token".
        /// </summary>
        public string user_token_id => (Session.Instance.Id + "_" + action_id + "action_token");

        public override void Init(JSONObject json)
        {
            action_token = json["action_token"].AsString;
            action_id = json["action_id"].AsString;
            data = json["data"].AsObject;
            date = json["date"].AsInt;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject()
            {
                {"data", data},
                {"action_id", action_id},
                {"date", date},
                {"action_token", action_token}

            };
        }
    }
}
