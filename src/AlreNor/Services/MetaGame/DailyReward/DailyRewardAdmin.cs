using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.MetaGame.DailyRewards.Model;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.DailyReward
{
    public class DailyRewardAdmin
    {
        public static IPromise<DailyRewards.Model.DailyReward> Get(bool forceReset = false)
        {
            string uri = "/admin/daily_reward/get";
            string jsonKeyObject = "daily_reward";
            string cacheKey = "DAILY_REWARD_ADMIN";
            bool loadFromCache = true;
            bool fallbackCache = true; // Will load the Local cache or the File cache if the WEB call fails for any reasons
            bool forceWebReset =
                forceReset; // When not loading data from Cache, this will cause the DataLoader to call the Web to renew the cache. This will only work if you use loadFromCache = 'false' otherwise there is nothing to reset...
            TIME_UNIT timeUnit = TIME_UNIT.Hours;
            int timeValue = 3; // Accepted value are positive int
            return DataLoader.GetOne<DailyRewards.Model.DailyReward>(
                uri,
                jsonKeyObject,
                null,
                cacheKey,
                loadFromCache,
                null,
                fallbackCache,
                false,
                forceWebReset,
                true,
                null,
                timeValue,
                timeUnit);
        }

        public static IPromise<DailyRewards.Model.DailyReward> Update(JSONObject dailyRewardsJson)
        {
            return DataLoader.GetOne<JSONObjectClass>("/admin/application/module/update", null, dailyRewardsJson, null,
                    true, null, true, false, false, true)
                .Then(dailyRewards =>
                {
                    return Get(true);
                });
        }
    }
}
