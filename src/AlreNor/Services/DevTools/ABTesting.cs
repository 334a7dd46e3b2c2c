/*
 * Works out which variant of a remotely configured A/B test the player is in and returns that
 * variant's settings. One static instance holds a map from test key to group, seeded from the
 * persisted "ABTestGroup" cache entry when the class is first used. GetMyConfig takes the group
 * from the server's GROUP field when one is set. Failing that, it uses a group stored earlier, and
 * otherwise it picks one at random. On success it reports the chosen config as an analytics event
 * and writes the whole map back with keepOnLogout, so assignments survive logout.
 */
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Analytics;
using RSG;

namespace AlreNor.Services.DevTools
{
    public class ABTesting
    {
        private const string CACHE_KEY_AB_GROUP = "ABTestGroup";

        /// <summary>
        /// Maps a test key to the index of the player's entry in that test's CONFIGS array.
        /// </summary>
        private Dictionary<string, int> AbGroups;
        
        public ABTesting()
        {
            AbGroups = new Dictionary<string, int>();

            var cachedAbTestGroup = DataCache.GetJSONObject(CACHE_KEY_AB_GROUP);
            if (cachedAbTestGroup != null)
            {
                foreach (var groupName in cachedAbTestGroup.Keys)
                    AbGroups.Add(groupName, cachedAbTestGroup[groupName]);
            }
        }

        /// <summary>
        /// Built on first use of the class, which is when the cached groups are read from
        /// DataCache.
        /// </summary>
        private static ABTesting Instance = new ABTesting();
        
        public static IPromise<JSONObject> GetMyConfig(string key)
        {
            return LiveOps.GetJsonObject(key).Then(abConfig =>
            {
                if (abConfig == null)
                    return Promise<JSONObject>.Rejected(new System.Exception($"No data for ab {key}"));
                
                int group;
                
                // A missing GROUP, or a GROUP of -1, leaves the choice to the client; any other
                // value overrides and replaces the stored group.
                if (abConfig["GROUP"] != null && abConfig["GROUP"] != -1)
                {
                    group = abConfig["GROUP"].AsInt;    
                    Instance.AbGroups[key] = group;
                }
                else if (!Instance.AbGroups.TryGetValue(key, out group) && abConfig["CONFIGS"] != null)
                {
                    var random = new System.Random();
                    // Uniform over the indexes: with three configs this yields 0, 1 or 2.
                    group = random.Next(abConfig["CONFIGS"].Count);
                    Instance.AbGroups[key] = group;
                }

                if (abConfig["CONFIGS"] == null || abConfig["CONFIGS"][group] == null)
                    return Promise<JSONObject>.Rejected(new System.Exception($"No configuration found for group {group}"));

                var config = abConfig["CONFIGS"][group].AsObject;

                // Each config entry becomes an event parameter, so the event carries the variant's
                // actual values.
                var analyticsParams = new Dictionary<string, object>();
                foreach(var configKey in config.Keys)
                    analyticsParams.Add(configKey, config[configKey]);

                // The whole map is rewritten each time, so groups already assigned for other keys
                // stay in the cache.
                var newCachedAbGroup = new JSONObject();
                foreach(var testGroup in Instance.AbGroups)
                    newCachedAbGroup.Add(testGroup.Key, testGroup.Value);
                
                AnalyticsCenter.SendEvent($"ABTEST_{key}", analyticsParams,
                    AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
                DataCache.CacheJSONObject(CACHE_KEY_AB_GROUP, newCachedAbGroup, keepOnLogout: true);
                return Promise<JSONObject>.Resolved(config);
            });
        }
    }
}
