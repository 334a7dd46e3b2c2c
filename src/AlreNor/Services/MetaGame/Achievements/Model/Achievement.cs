/*
 * Holds one achievement parsed from JSON: its id, texts, the player's current value and a list of
 * thresholds, each given a back-reference to this achievement. Progress updates go through
 * UpdateUserValueAndGetThresholds, which compares the old and new value against the thresholds to
 * find those newly crossed, while the other queries read the same list. ToJSON writes the keys
 * Init reads, and Save stores the object under a per-id cache key that AchievementsCatalogue.Get
 * builds when reading back.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    public class Achievement : JSONBasedClass
    {
        public Achievement()
        {
        }

        public Achievement(string id) => Init(null, id);

        public Achievement(JSONObject json) => Init(json: json);

        public Achievement(JSONObject json, string id, bool sortThresholds) =>
            Init(json, id, sortThresholds);

        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public int UserValue { get; private set; }
        public List<AchievementThreshold> Thresholds { get; private set; }

        /// <summary>
        /// A null json becomes an empty object so the three-argument Init still runs and the given
        /// id can still be set; thresholds are sorted.
        /// </summary>
        public override void Init(JSONObject json, string id)
        {
            if (json == null) json = new JSONObject();
            Init(json, id, true);
        }

        public override void Init(JSONObject json)
        {
            if (json == null) return;
            Init(json, json["id"], true);
        }

        /// <summary>
        /// A field is only overwritten when its key is present, so calling Init on an existing
        /// instance merges. An explicit id wins over json["id"], and if both are null Id keeps its
        /// old value. When "thresholds" is absent the method returns before touching Thresholds, so
        /// the previous list stays.
        /// </summary>
        public void Init(JSONObject json, string id, bool sortThresholds)
        {
            if (json == null) return;

            if (id == null) id = json["id"];
            if (id != null) Id = id;

            if (json["name"] != null) Name = json["name"].AsString;

            if (json["description"] != null) Description = json["description"].AsString;

            if (json["user_value"] != null) UserValue = json["user_value"].AsInt;

            if (!json.Has("thresholds")) return;

            Thresholds = json["thresholds"].AsArray.ConvertIntoList<AchievementThreshold>();
            if (sortThresholds) Thresholds.Sort();
            // The back-reference lets each threshold's Progress read this achievement's UserValue.
            foreach (var t in Thresholds)
                t.Achievement = this;
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject()
            {
                {"id", Id},
                {"name", Name},
                {"description", Description},
                {"user_value", UserValue},
                {"thresholds", Thresholds.ConvertIntoJSONArray()}
            };
            return json;
        }

        /// <summary>
        /// Returns the first threshold in list order that holds an action token or is not yet
        /// reached by UserValue; if none qualifies, the last one.
        /// </summary>
        public AchievementThreshold GetNextThreshold()
        {
            foreach (var t in Thresholds)
                if (t.ActionToken != null || UserValue < t.ThresholdValue)
                    return t;
            return Thresholds.Last();
        }

        /// <summary>
        /// True when the update crosses at least one threshold.
        /// </summary>
        public bool UpdateUserValueAndCheckReward(int achievementValue, bool isIncrement = false)
        {
            return UpdateUserValueAndGetThresholds(achievementValue, isIncrement).Count > 0;
        }

        /// <summary>
        /// A threshold counts as unlocked when it is reached or already carries an action token;
        /// list order is kept.
        /// </summary>
        public List<AchievementThreshold> GetUnlockedThresholds()
        {
            var result = new List<AchievementThreshold>();

            foreach (var t in Thresholds)
                if (t.ActionToken != null || UserValue >= t.ThresholdValue)
                    result.Add(t);

            return result;
        }

        /// <summary>
        /// Both scans stop at the first threshold not reached, so they depend on Thresholds being
        /// sorted ascending. With values 10, 50, 100: UserValue 30 gives initThreshold 0, a new
        /// value of 60 gives newThreshold 1, so only the 50 threshold is returned and UserValue
        /// becomes 60. With isIncrement, 30 added to 30 gives the same result; claimFromScratch
        /// resets initThreshold to -1 and returns 10 and 50.
        /// </summary>
        public List<AchievementThreshold> UpdateUserValueAndGetThresholds(int achievementValue,
            bool isIncrement,
            bool claimFromScratch = false)
        {
            if (isIncrement) achievementValue += UserValue;

            var initThreshold = -1;
            var newThreshold = -1;

            while (initThreshold + 1 < Thresholds.Count &&
                   UserValue >= Thresholds[initThreshold + 1].ThresholdValue)
                initThreshold++;

            while (newThreshold + 1 < Thresholds.Count &&
                   achievementValue >= Thresholds[newThreshold + 1].ThresholdValue)
                newThreshold++;

            if (claimFromScratch) initThreshold = -1;

            var unlockedThresholds = new List<AchievementThreshold>();
            for (var i = initThreshold + 1; i < newThreshold + 1; i++) unlockedThresholds.Add(Thresholds[i]);
            UserValue = achievementValue;

            return unlockedThresholds;
        }

        /// <summary>
        /// An index past the end of Thresholds is logged and ignored.
        /// </summary>
        public void RegisterActionToken(string actionId, string actionToken, int thresholdIndex)
        {
            if (thresholdIndex >= Thresholds.Count)
            {
                Debug.Log("Got action token for a threshold that does not exist : " + thresholdIndex);
                return;
            }

            Thresholds[thresholdIndex].RegisterActionToken(actionId, actionToken);
        }

        internal void Save(bool isAdmin = false)
        {
            // The key is "ACHIEVEMENTS_<Id>" or "ACHIEVEMENTS_ADMIN_<Id>", the same form
            // AchievementsCatalogue.Get builds from its cached key list.
            var cacheKey = isAdmin ? "ACHIEVEMENTS_ADMIN" : "ACHIEVEMENTS";
            cacheKey = $"{cacheKey}_{Id}";
            DataCache.CacheOne(cacheKey, this);
        }
    }
}
