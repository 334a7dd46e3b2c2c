/*
 * Drives achievement progress and rewards as promise chains over a cached achievements catalogue
 * and the shop. Lookups go through the catalogue loader and retry once with a forced reload when
 * an id is missing. Progress and claim calls update the cached achievement locally, save it, and
 * resolve from that local result. A server request sent in the same call updates values, action
 * tokens, account and shop data when its response arrives. Claimed prizes are turned into shop
 * products through the shop catalogue and wrapped, with the local profile, into an
 * AchievementReward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using Newtonsoft.Json;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements
{
    public static class AchievementsController
    {
        #region Actions
        static Action<APIResponse> OnReload;
        #endregion

        #region Promises error
        static Func<Exception, IPromise<AchievementReward>> PromiseErrorAchievement;
        static Func<List<ShopProductRef>, IPromise<AchievementReward>> PromiseResolvedAchievementReward;
        static Func<List<ShopProduct>, IPromise<AchievementReward>> PromiseResolvedAchievementRewardFromShop;
        #endregion

        #region Get methods
        /// <summary>
        /// Always passes isAdmin as false; forceReset goes through to the catalogue load unchanged.
        /// </summary>
        public static IPromise<AchievementsCatalogue> GetAll(bool forceReset = false) => AchievementsSDK.GetAll(false, forceReset);
        
        /// <summary>
        /// Resolves the achievement with this id from the catalogue. For example, GetOne("x") with
        /// a cached catalogue lacking "x" calls GetOne("x", true), which reloads the catalogue; if
        /// "x" is still absent, the promise rejects.
        /// </summary>
        public static IPromise<Achievement> GetOne(string achievementId, bool forceReset = false)
        {
            return GetAll(forceReset).Then(achievementsCatalogue =>
            {
                // With forceReset already set, a missing id is final. Otherwise the lookup
                // recurses once with forceReset true, so one call makes at most two catalogue
                // loads.
                if(!achievementsCatalogue.Achievements.ContainsKey(achievementId) && forceReset)
                    return Promise<Achievement>.Rejected(new Exception($"Achievement {achievementId} not found"));
                else if(!achievementsCatalogue.Achievements.ContainsKey(achievementId))
                    return GetOne(achievementId, true);

                return Promise<Achievement>.Resolved(achievementsCatalogue.Achievements[achievementId]);
            });
        }
        #endregion

        #region Save methods
        public static IPromise<bool> SetUserValue(string          achievementId, int userValue) => SendUserValue(achievementId, userValue, false);
        public static IPromise<bool> IncrementUserValue(string    achievementId, int userValue) => SendUserValue(achievementId, userValue, true);
        /// <summary>
        /// Sends the value to the server and, separately, applies it to the cached achievement. The
        /// returned promise resolves from the local update only and does not wait for the server
        /// response. It is true when a prize threshold is reached.
        /// </summary>
        static IPromise<bool> SendUserValue(string     achievementId, int userValue, bool isIncrement)
        {
            // The increment flag tells the server whether value is added or set; the same flag is
            // passed to the local update below.
            var json = new JSONObject
            {
                {"key", achievementId},
                {"value", userValue},
                {"increment", isIncrement}
            };

            DataLoader.GetOne<JSONObjectClass>("/achievements/send", null, json).Then(result =>
            {
                return GetOne(achievementId).Then(achievement =>
                {
                    // When the response carries a value for this id, it is applied to the cached
                    // achievement, after the local update made by the returned chain has already
                    // run.
                    if(result.Data != null && result.Data["achievements"] != null && result.Data["achievements"].AsObject != null && result.Data["achievements"].AsObject[achievementId] != null)
                        achievement.UpdateUserValueAndCheckReward(result.Data["achievements"].AsObject[achievementId].AsInt);
                    // If the response has no action_tokens array, no tokens are recorded and this
                    // handler does not save the achievement.
                    if(result.Data["action_tokens"] == null || result.Data["action_tokens"].AsArray == null) return;

                    var items = result.Data["action_tokens"].AsArray;

                    for(var i = 0; i < items.Count; i++)
                    {
                        if(items[i] == null || items[i].AsObject == null) continue;

                        var j = items[i].AsObject;
                        // Each token is stored against the threshold named in its data.
                        // ClaimReward later sends these id and token pairs back to the server.
                        achievement.RegisterActionToken(j["action_id"].AsString, j["action_token"].AsString, j["data"].AsObject["threshold"].AsInt);
                    }

                    achievement.Save();
                });
            });

            return GetOne(achievementId).Then(achievement =>
            {
                var prizesReachThreshold = achievement.UpdateUserValueAndCheckReward(userValue, isIncrement);
                achievement.Save();
                return Promise<bool>.Resolved(prizesReachThreshold);
            });
        }
        
        /// <summary>
        /// Posts every value in one request and only logs the response. The returned promise comes
        /// from local updates across the catalogue and is true if any listed achievement reached a
        /// prize threshold.
        /// </summary>
        public static IPromise<bool> SetMultipleUserValues(Dictionary<string, int> achievementsJson)
        {
            Debug.LogWarning("This feature should not be used for the moment !");
            var json = new JSONObject {{"data", JsonConvert.SerializeObject(achievementsJson)}};

            RequestHandler.Post("/achievements/send/multiple", json).Then(result =>
            {
                Debug.Log(result);
            });

            return GetAll().Then(catalogue =>
            {
                var prizesReachThreshold = false;

                foreach(var key in achievementsJson.Keys)
                {
                    // Keys missing from the catalogue are logged and skipped instead of failing
                    // the batch.
                    var achievement = catalogue.Achievements.GetValueOrDefault(key);
                    if(achievement == null) { Debug.Log($"Achievement not found with key : {key}"); continue; }
                    // The update call sits before the ||, so every achievement is still updated
                    // after an earlier one has returned true.
                    prizesReachThreshold = achievement.UpdateUserValueAndCheckReward(achievementsJson[key]) || prizesReachThreshold;
                }

                // One save of the whole catalogue covers all achievements updated in the loop.
                catalogue.Save();
                return Promise<bool>.Resolved(prizesReachThreshold);
            });
        }
        #endregion

        #region Prizes methods
        public static IPromise<AchievementReward> ClaimReward(string achievementId, bool useCompensation = false)
        {
            return GetOne(achievementId).Then(achievement =>
            {
                var json      = new JSONObject();
                var prize     = (ShopProductRef) null;

                // Only the first threshold holding both an action id and a token is claimed per
                // call, so a second claimable threshold needs another call.
                foreach(var threshold in achievement.Thresholds)
                {
                    if(threshold.ActionId == null || threshold.ActionToken == null) continue;
                    json.Add("action_id", threshold.ActionId);
                    json.Add("action_token", threshold.ActionToken);
                    // The token is cleared before the save below, so this threshold is not picked
                    // again on a later local claim.
                    threshold.ClearActionToken();
                    prize = threshold.Prize;
                    break;
                }

                // With no threshold holding a token, nothing is sent to the server and the promise
                // rejects.
                if(prize == null)
                {
                    Debug.LogError("No reward available");
                    return Promise<AchievementReward>.Rejected(new Exception("No reward available"));
                }

                achievement.Save();
                
                // The server response updates account and shop data when it arrives. Its result
                // does not feed the promise this method returns.
                DataLoader.GetOne<AchievementReward>("/achievements/claim", null, json).Then(achievementReward =>
                {
                    Account.UpdateUserData(achievementReward.User);
                    ShopController.UpdateProducts(achievementReward.Products);

                    return Promise<AchievementReward>.Resolved(achievementReward);
                });

                // The returned reward comes from adding the prize to the local shop catalogue,
                // with useCompensation passed through, paired with the local profile.
                return ShopController.GetCatalogue().Then(shopCatalogue => shopCatalogue.AddProductQuantity(prize, true, useCompensation))
                    .Then(shopProduct => new AchievementReward(new List<ShopProduct>{shopProduct}, Account.GetMyLocalProfile()));
            });
        }
        
        public static IPromise<AchievementReward> SetUserValueAndClaim(string achievementId, int userValue, bool claimFromScratch = false) => SendUserValueAndClaim(achievementId, userValue, false, claimFromScratch);

        public static IPromise<AchievementReward> IncrementUserValueAndClaim(string achievementId, int userValue) => SendUserValueAndClaim(achievementId, userValue, true);
        
        static IPromise<AchievementReward> SendUserValueAndClaim(string achievementId, int userValue, bool increment, bool claimFromScratch = false)
        {
            return GetOne(achievementId).Then(achievement =>
            {
                // Returns the thresholds that this update makes claimable; claimFromScratch is
                // passed through as given.
                var thresholds = achievement.UpdateUserValueAndGetThresholds(userValue, increment, claimFromScratch);
                achievement.Save();

                // Sends the achievement's value after the local update, with no increment flag, so
                // an increment reaches the server as the resulting total.
                var json = new JSONObject
                {
                    {"key", achievementId},
                    {"value", achievement.UserValue}
                };

                // The request goes out before the threshold check below. The value therefore
                // reaches the server even when this promise then rejects for having no reward.
                DataLoader.GetOne<JSONObjectClass>("/achievements/send/claim", null, json).Then(result =>
                {
                    var shopProducts = new List<ShopProduct>(result.Data["products"].AsArray.ConvertIntoList<ShopProduct>());
                    return Account.GetProfile().Then(newSelfUser =>
                    {
                        // An empty profile in the response falls back to the freshly fetched
                        // profile. Only a non-empty one overwrites the account data.
                        var selfUser = result.Data["profile"].Count != 0 ? result.Data["profile"].AsObject.ConvertInto<SelfUser>() : newSelfUser;
                        var achievementReward = new AchievementReward(shopProducts, selfUser);

                        if (result.Data["profile"].Count != 0) Account.UpdateUserData(achievementReward.User);
                        ShopController.UpdateProducts(achievementReward.Products);

                        return Promise<AchievementReward>.Resolved(achievementReward);
                    });
                });

                if(thresholds.Count == 0)
                    return Promise<AchievementReward>.Rejected(new Exception("No reward for this achievement"));

                var prizes = new List<ShopProductRef>();

                // Each claimable threshold clears its token, adds its prize and raises an unlock
                // event carrying the threshold's Max.
                foreach(var threshold in thresholds)
                {
                    threshold.ClearActionToken();
                    prizes.Add(threshold.Prize);
                    GameEvents.AchievementUnlocked(achievement.Name, threshold.Max);
                }

                if(prizes.Count == 0)
                    return Promise<AchievementReward>.Rejected(new Exception("No reward for this achievement"));

                achievement.Save();
                // Prizes are unlocked in the shop one after another, and the resulting products
                // are paired with the local profile.
                return ShopController.GetCatalogue().Then(shopCatalogue => ShopController.UnlockMultipleShopProductSequential(shopCatalogue, prizes, false))
                    .Then(shopProducts => Promise<AchievementReward>.Resolved(new AchievementReward(new List<ShopProduct>(shopProducts), Account.GetMyLocalProfile())));
            })
            .Catch(error =>
            {
                // Any rejection in the chain, including the no-reward cases above, is logged and
                // passed on as a rejection.
                Debug.LogError(error);
                return Promise<AchievementReward>.Rejected(error);
            });
        }

        public static IPromise<AchievementReward> SetUserValueAndClaimMultiple(Dictionary<string, int> achievements)
        {
            var json = new JSONObject{{"data", JsonConvert.SerializeObject(achievements)}};

            // The batch request runs alongside the local work. When it completes, each sent
            // achievement takes the server's value if one is present, and then account and shop
            // data are updated from the response.
            DataLoader.GetOne<JSONObjectClass>("/achievements/send/claim/multiple", null, json).Then(result =>
            {
                var products = new List<ShopProduct>(result.Data["products"].AsArray.ConvertIntoList<ShopProduct>());
                var promiseList = new List<IPromise>();
                foreach(var sentAchievement in achievements)
                {
                    promiseList.Add(GetOne(sentAchievement.Key).Then(achievement =>
                    {
                        if(result.Data != null && result.Data["achievements"] != null && result.Data["achievements"].AsObject != null && result.Data["achievements"].AsObject[sentAchievement.Key] != null)
                        {
                            achievement.UpdateUserValueAndCheckReward(result.Data["achievements"].AsObject[sentAchievement.Key].AsInt);
                            achievement.Save();
                        }
                    }));
                }
                // Waits for every per-achievement update before reading the profile, so the
                // account update follows the local saves.
                return Promise.All(promiseList).Then(() => Account.GetProfile().Then(selfUser =>
                {
                    var userData       = result.Data["profile"].Count != 0 ? result.Data["profile"].AsObject.ConvertInto<SelfUser>() : selfUser;
                    var achievementReward = new AchievementReward(products, userData);

                    if(result.Data["profile"].Count != 0) Account.UpdateUserData(achievementReward.User);
                    ShopController.UpdateProducts(achievementReward.Products);

                    return Promise<AchievementReward>.Resolved(achievementReward);
                }));
            });

            // The returned reward comes from collecting prizes locally across all entries and
            // unlocking them sequentially in the shop.
            return GetAchievementPrizesSequential(achievements).Then(prizes => ShopController.GetCatalogue()
                .Then(shopCatalogue => ShopController.UnlockMultipleShopProductSequential(shopCatalogue, prizes, false))
                .Then(shopProducts => Promise<AchievementReward>.Resolved(new AchievementReward(new List<ShopProduct>(shopProducts), Account.GetMyLocalProfile()))));
        }

        /// <summary>
        /// Walks the dictionary one entry at a time and appends prizes to one shared list. For
        /// example, {a: 3, b: 5} handles a at index 0, then b at index 1, and resolves the list at
        /// index 2.
        /// </summary>
        static IPromise<List<ShopProductRef>> GetAchievementPrizesSequential(Dictionary<string, int> achievements, List<ShopProductRef> prizes = null, int index = 0)
        {
            if(prizes == null)
                prizes = new List<ShopProductRef>();

            // Also covers an empty dictionary, which resolves at once with an empty list.
            if(index >= achievements.Count) return Promise<List<ShopProductRef>>.Resolved(prizes);

            return GetOne(achievements.Keys.ElementAt(index)).Then(achievement =>
            {
                // Values are set, not incremented. Keys and Values of an unchanged dictionary
                // enumerate in the same order, so the same index pairs a key with its value.
                var thresholds = achievement.UpdateUserValueAndGetThresholds(achievements.Values.ElementAt(index), false);
                achievement.Save();

                // An achievement with no claimable thresholds is skipped with a warning instead of
                // rejecting the whole batch.
                if(thresholds.Count == 0)
                {
                    Debug.LogWarning(new Exception($"No reward for achievement {achievement.Name}"));
                    return GetAchievementPrizesSequential(achievements, prizes, index + 1);
                }

                // As in SendUserValueAndClaim, each threshold clears its token, contributes its
                // prize and raises an unlock event.
                foreach(var threshold in thresholds)
                {
                    threshold.ClearActionToken();
                    prizes.Add(threshold.Prize);
                    GameEvents.AchievementUnlocked(achievement.Name, threshold.Max);
                }

                if(prizes.Count == 0)
                {
                    Debug.LogWarning(new Exception($"No reward for achievement {achievement.Name}"));
                    return GetAchievementPrizesSequential(achievements, prizes, index + 1);
                }
                
                achievement.Save();
                return GetAchievementPrizesSequential(achievements, prizes, index + 1);
            });
        }
        #endregion
    }
}
