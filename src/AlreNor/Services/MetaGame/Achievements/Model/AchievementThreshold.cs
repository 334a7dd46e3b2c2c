/*
 * One step of an achievement: the value to reach, its xp, an optional description and prize, and
 * the action id and token registered for it. It reads progress from the owning Achievement, set by
 * Achievement.Init, exposes that through IProgressor, and orders by ThresholdValue so Achievement
 * can sort its list ascending.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.UI.Model;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    public class AchievementThreshold : JSONBasedClass, IProgressor, System.IComparable<AchievementThreshold>
    {
        public AchievementThreshold()
        {
        }

        public int Xp { get; private set; }
        public string Description { get; private set; }
        public int ThresholdValue { get; private set; }
        public string ActionId { get; private set; }
        public string ActionToken { get; private set; }
        public ShopProductRef Prize { get; set; }

        public Achievement Achievement { get; set; }

        /// <summary>
        /// Description, action token and prize are optional keys; xp and value are read in every
        /// case.
        /// </summary>
        public override void Init(JSONObject json)
        {
            Xp = json["xp"];

            if (json.Has("description")) Description = json["description"];

            ThresholdValue = json["value"];

            if (json.Has("actionToken"))
            {
                ActionId = json["actionToken"]["action_id"];
                ActionToken = json["actionToken"]["action_token"];
            }

            if (!json.Has("prize")) return;
            Prize = json["prize"].AsObject.ConvertInto<ShopProductRef>();
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject
            {
                {"xp", Xp},
                {"description", Description},
                {"value", ThresholdValue},
                {"prize", Prize}
            };
            // The token object is written only when both parts are set, matching the nested
            // "actionToken" shape Init reads.
            if (ActionId != null && ActionToken != null)
            {
                var actionTokenData = new JSONObject
                {
                    {"action_id", ActionId},
                    {"action_token", ActionToken}
                };
                json.Add("actionToken", actionTokenData);
            }

            return json;
        }

        /// <summary>
        /// Progress is 0 while no owning Achievement is set.
        /// </summary>
        public int Progress => Achievement == null ? 0 : Achievement.UserValue;
        public int Max => ThresholdValue;
        /// <summary>
        /// Capped at 1: Progress 30 of Max 50 gives 0.6, Progress 80 gives 1.
        /// </summary>
        public float Ratio => Mathf.Min(1, Progress / (float) Max);
        /// <summary>
        /// Reaching the value is not enough; an action token must also be registered.
        /// </summary>
        public bool IsComplete => Progress >= Max && ActionToken != null;

        public void ClearActionToken()
        {
            ActionToken = null;
        }

        public void RegisterActionToken(string actionId, string actionToken)
        {
            ActionId = actionId;
            ActionToken = actionToken;
        }

        /// <summary>
        /// The sign follows the difference of values, so sorting gives ascending ThresholdValue.
        /// </summary>
        public int CompareTo(AchievementThreshold otherThreshold)
        {
            return ThresholdValue - otherThreshold.ThresholdValue;
        }
    }
}
