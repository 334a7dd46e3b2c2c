using System;
using System.Collections.Generic;
using UnityEngine;
using RSG;
using AlreNor.Tools.Extensions;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.Security;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.MetaGame.DailyRewards.Model;

namespace AlreNor.Services.MetaGame.DailyReward
{
    public static class DailyRewardController
    {
        /// <summary>
        /// The reward list is cached under this key for 3 hours by GetList.
        /// </summary>
        private static string CACHE_KEY = "DAILY_REWARD";
        /// <summary>
        /// Holds the last check-in reply; every write passes a lifetime of -1 milliseconds.
        /// </summary>
        private static string CHECK_IN_CACHE_KEY = "DAILY_REWARD_CHECK_IN";

        /// <summary>
        /// A failed check-in becomes false, so the list still loads. A new check-in sets forceReset
        /// to true for GetList and the profile load, whatever the caller passed.
        /// </summary>
        public static IPromise<List<DailyRewardProduct>> Get(bool forceReset = false, bool needSDKInitialized = true)
        {
            return Checkin (needSDKInitialized)
                .Catch (delegate(Exception error) {
                    return Promise<bool>.Resolved (false);
                })
                .Then (delegate(bool hasCheckedin) {
                    if (hasCheckedin)
                    {
                        forceReset = true;
                    }

                    return GetList (forceReset, needSDKInitialized);
                });
        }

        private static IPromise<List<DailyRewardProduct>> GetList(bool forceReset = false, bool needSDKInitialized = true)
        { 
            return DataLoader.GetList<DailyRewardProduct> ("/daily_reward/get", "daily_reward", null, CACHE_KEY, true, "daily_reward.json", false, false, forceReset, needSDKInitialized, null, 3, TIME_UNIT.Hours, null)
                .Then (delegate(List<DailyRewardProduct> dailyRewardProducts) {
                    return Account.GetProfile (forceReset, !needSDKInitialized)
                        .Then (delegate(SelfUser selfUser) {
                            // Example with 7 products: strike start on day 1 and last check-in on
                            // day 4 give nbConsecutiveDays 3 and lastClaimedIndex 3, and today
                            // being day 5 gives daysSinceLastCheckin 1. The loop then marks
                            // indices 0 to 3 CLAIMED, 4 MISSED and 5 to 6 UNAVAILABLE, except that
                            // any product with an ActionToken becomes CLAIMABLE. A 10-day streak
                            // wraps to 10 % 7 = 3.
                            int nbConsecutiveDays = (selfUser.LastCheckin.Date - selfUser.DailyRewardStrikeStart.Date).Days;
                            int lastClaimedIndex = nbConsecutiveDays % dailyRewardProducts.Count;
                            int daysSinceLastCheckin = (DateTime.Now.Date - selfUser.LastCheckin.Date).Days;

                            // The order of checks matters. A token outranks the claimed range.
                            // MISSED applies only to the one slot after the last claimed index,
                            // and only when the last check-in was before today.
                            for (int i = 0; i < dailyRewardProducts.Count; i++)
                            {
                                if (dailyRewardProducts [i].ActionToken != null)
                                    dailyRewardProducts [i].SetState (DailyRewardProduct.STATE.CLAIMABLE);
                                else if (i <= lastClaimedIndex)
                                    dailyRewardProducts [i].SetState (DailyRewardProduct.STATE.CLAIMED);
                                else if (daysSinceLastCheckin > 0 && i == lastClaimedIndex + 1)
                                    dailyRewardProducts [i].SetState (DailyRewardProduct.STATE.MISSED);
                                else
                                    dailyRewardProducts [i].SetState (DailyRewardProduct.STATE.UNAVAILABLE);
                            }

                            DataCache.CacheList<DailyRewardProduct> (CACHE_KEY, dailyRewardProducts, 3L, TIME_UNIT.Hours, false, null);
                            return Promise<List<DailyRewardProduct>>.Resolved (dailyRewardProducts);
                        });
                });
        }

        /// <summary>
        /// Counts whole calendar days from strike start to last check-in, because .Date drops the
        /// time of day. Both on the same day gives 0.
        /// </summary>
        public static IPromise<int> GetUserNbConsecutiveDays()
        {
            return Account.GetProfile (false, false)
                .Then (delegate(SelfUser selfUser) {
                    int nbConsecutiveDays = (selfUser.LastCheckin.Date - selfUser.DailyRewardStrikeStart.Date).Days;
                    return Promise<int>.Resolved (nbConsecutiveDays);
                });
        }

        /// <summary>
        /// Resolves the smaller of the days since strike start and the streak plus one. Example:
        /// start on day 1, last check-in on day 4 and today day 5 give min(4, 4) = 4, while today
        /// being day 4 gives min(3, 4) = 3. The dates come from the profile read before Get runs,
        /// and the result is not wrapped to the list length.
        /// </summary>
        public static IPromise<int> GetCurrentIndex()
        {
            return Account.GetProfile (false, false)
                .Then (delegate(SelfUser selfUser) {
                    return Get (false, true)
                        .Then (delegate(List<DailyRewardProduct> dailyRewardProducts) {
                            int nbConsecutiveDays = (selfUser.LastCheckin.Date - selfUser.DailyRewardStrikeStart.Date).Days;
                            int daysSinceStart = (DateTime.Now.Date - selfUser.DailyRewardStrikeStart.Date).Days;
                            return Promise<int>.Resolved (Mathf.Min (daysSinceStart, nbConsecutiveDays + 1));
                        });
                });
        } 

        public static IPromise<DailyRewardProduct> GetActive()
        { 
            return Get (false, true)
                .Then (delegate(List<DailyRewardProduct> dailyRewardProducts) {
                    return GetCurrentIndex ()
                        .Then (delegate(int activeIndex) {
                            // Wraps the index so long streaks cycle: index 9 with 7 products
                            // selects product 2.
                            return Promise<DailyRewardProduct>.Resolved (dailyRewardProducts [activeIndex % dailyRewardProducts.Count]);
                        });
                });
        }

        public static DailyRewardCheckinResponse GetCheckinResponse()
        {
            return DataCache.GetOne<DailyRewardCheckinResponse> (CHECK_IN_CACHE_KEY, false, null);
        }

		/// <summary>
		/// Both flag readers return false when no check-in reply is cached. Otherwise they return
		/// the flag as last written to the cache.
		/// </summary>
		public static bool ShouldRestore()
		{
			if (GetCheckinResponse () == null)
				return false;

			return GetCheckinResponse ().ShouldRestore;
		}
		public static bool ShouldClaim()
		{
			if (GetCheckinResponse () == null)
				return false;

			return GetCheckinResponse ().ShouldClaim;
		}

        /// <summary>
        /// Resolves true at the first product carrying an ActionToken, the same test GetList uses
        /// for CLAIMABLE. An empty list resolves false.
        /// </summary>
        public static IPromise<bool> NeedToClaim()
        {
            return Get (false, true)
                .Then (delegate(List<DailyRewardProduct> dailyRewardProducts) {
                    bool needToClaim = false;
                    foreach (DailyRewardProduct dailyRewardProduct in dailyRewardProducts)
                    {
                        if (dailyRewardProduct.ActionToken != null)
                        {
                            needToClaim = true;
                            break;
                        }
                    }

                    return Promise<bool>.Resolved (needToClaim);
                });
        }

        /// <summary>
        /// If the profile's last check-in date is already today, it resolves false without a
        /// request. Otherwise it calls the check-in endpoint, caches the reply and resolves true,
        /// which makes Get force a reload.
        /// </summary>
        public static IPromise<bool> Checkin(bool needSDKInitialized = true)
        { 
            return Account.GetProfile (true, !needSDKInitialized)
                .Then (delegate(SelfUser selfUser) {
                    if (selfUser.LastCheckin.Date == DateTime.Now.Date)
                        return Promise<bool>.Resolved (false);

                    return DataLoader.GetOne<DailyRewardCheckinResponse> ("/daily_reward/checkin", null, null, null, true, null, false, false, false, needSDKInitialized, null, 3, TIME_UNIT.Hours, null)
                        .Then (delegate(DailyRewardCheckinResponse checkin) {
                            DataCache.CacheOne<DailyRewardCheckinResponse> (CHECK_IN_CACHE_KEY, checkin, -1L, TIME_UNIT.Milliseconds, false, null);
                            return Promise<bool>.Resolved (true);
                        });
                });
        }

        /// <summary>
        /// Rejects before any request unless the cached ShouldRestore flag is set, which also means
        /// a cached reply exists for the lines after the call. On success the flag is cleared and
        /// the reply written back, so a repeat call is rejected.
        /// </summary>
        public static IPromise<ActionToken> Restore(CURRENCY currencyRestoreType)
        {  
            if (!ShouldRestore ())
                return Promise<ActionToken>.Rejected (new SystemException ("Should not restore daily rewards"));

            JSONObject payload = new JSONObject ();
            payload.Add ("restore_type", CURRENCY_METHODS.GetString (currencyRestoreType));

            return DataLoader.GetOne<ActionToken> ("/daily_reward/restore", "action_token", payload, null, true, null, false, false, false, true, null, 3, TIME_UNIT.Hours, null)
                .Then (delegate(ActionToken response) {
                    GetCheckinResponse ().SetShouldRestore (false);
                    DataCache.CacheOne<DailyRewardCheckinResponse> (CHECK_IN_CACHE_KEY, GetCheckinResponse (), -1L, TIME_UNIT.Milliseconds, false, null);
                    return Promise<ActionToken>.Resolved (response);
                });
        }

        /// <summary>
        /// Uses the same ShouldRestore guard as Restore. The reset products pass through
        /// ShopController.UpdateProducts and the returned list replaces them. The restore flag is
        /// cleared only after both calls succeed.
        /// </summary>
        public static IPromise<DailyRewardResetResponse> Reset()
        { 
            if (!ShouldRestore ())
                return Promise<DailyRewardResetResponse>.Rejected (new SystemException ("Should not reset daily rewards"));

            return DataLoader.GetOne<DailyRewardResetResponse> ("/daily_reward/reset", null, null, null, true, null, false, false, false, true, null, 3, TIME_UNIT.Hours, null)
                .Then (delegate(DailyRewardResetResponse response) {
                    return ShopController.UpdateProducts (response.Products)
                        .Then (delegate(List<ShopProduct> products) {
                            response.SetProducts (products);
                            GetCheckinResponse ().SetShouldRestore (false);
                            DataCache.CacheOne<DailyRewardCheckinResponse> (CHECK_IN_CACHE_KEY, GetCheckinResponse (), -1L, TIME_UNIT.Milliseconds, false, null);
                            return Promise<DailyRewardResetResponse>.Resolved (response);
                        });
                });
        }
            
        public static IPromise<List<ShopProduct>> ClaimAll()
        { 
            // Claims every pending reward and clears ShouldClaim on any cached reply. It then
            // reloads the profile and list to decide whether the cycle has ended.
            return DataLoader.GetList<ShopProduct> ("/daily_reward/claim_all", "products", null, null, true, null, false, false, false, true, null, 3, TIME_UNIT.Hours, null)
                .Then (delegate(List<ShopProduct> claimAllResponse) {
                    if (GetCheckinResponse () != null)
                    {
                        GetCheckinResponse ().SetShouldClaim (false);
                        DataCache.CacheOne<DailyRewardCheckinResponse> (CHECK_IN_CACHE_KEY, GetCheckinResponse (), -1L, TIME_UNIT.Milliseconds, false, null);
                    }

                    return Account.GetProfile (false, false)
                        .Then (delegate(SelfUser selfUser) {
                            int daysBtwStartAndNow = (DateTime.Now.Date - selfUser.DailyRewardStrikeStart.Date).Days;

                            return Get (false, true)
                                .Then (delegate(List<DailyRewardProduct> dailyRewardProducts) {
                                    // Example with 7 products: a strike that started 5 days ago
                                    // gives 5 < 7, so only the claimed products are applied. At 7
                                    // or more days the strike is reset first.
                                    if (daysBtwStartAndNow < dailyRewardProducts.Count)
                                        return ShopController.UpdateProducts (claimAllResponse);

                                    // Reset rejects unless ShouldRestore is set, so the flag is
                                    // raised here before the call, and Reset clears it again on
                                    // success.
                                    GetCheckinResponse ().SetShouldRestore (true);
                                    return Reset ()
                                        .Then (delegate(DailyRewardResetResponse resetResponse) {
                                            return ShopController.UpdateProducts (claimAllResponse);
                                        });
                                });
                        });
                });
        }

        public static IPromise<ShopProduct> Claim(DailyRewardProduct dailyRewardProduct)
        {  
            // Only a product whose State is CLAIMABLE, from GetList or from JSON, goes on. Any
            // other rejects with a null reason before any request.
            if (dailyRewardProduct.State != DailyRewardProduct.STATE.CLAIMABLE)
                return Promise<ShopProduct>.Rejected (null);

            return Claim (dailyRewardProduct.ActionToken.action_token);
        }

        /// <summary>
        /// After success the cached check-in reply, if present, is written back unchanged.
        /// Get(true, true) then starts a forced reload whose promise is not chained, so the product
        /// resolves without waiting for that refresh.
        /// </summary>
        public static IPromise<ShopProduct> Claim(string actionToken)
        { 
            JSONObject payload = new JSONObject ();
            payload.Add ("action_token", actionToken);

            return DataLoader.GetOne<ShopProduct> ("/daily_reward/claim", "product", payload, null, true, null, false, false, false, true, null, 3, TIME_UNIT.Hours, null)
                .Then (delegate(ShopProduct response) {
                    if (GetCheckinResponse () != null)
                        DataCache.CacheOne<DailyRewardCheckinResponse> (CHECK_IN_CACHE_KEY, GetCheckinResponse (), -1L, TIME_UNIT.Milliseconds, false, null);
                    Get (true, true);
                    return Promise<ShopProduct>.Resolved (response);
                });
        }
    }
}
