/*
 * Player-side chest operations, each sending the product id and, for owned chests, the ownership
 * id to a chest endpoint. GetMine, ActivateOne, AccelerateOne and Buy read back the player's chest
 * list under the MY_CHESTS cache key with forceReset set, and ClaimOne passes the same key for a
 * single chest. OpenOne and ClaimFreeOne pass no cache key.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools;
using RSG;
using UnityEngine;
using AlreNor.Services.MetaGame.Money;

namespace AlreNor.Services.MetaGame.Chest
{
    public static class ChestController
    {
        private static string CACHE_KEY = "MY_CHESTS";

        public static IPromise<List<ChestProduct>> GetChests() => ChestSDK.GetChests();

        public static IPromise<ChestProduct> GetChest(string productId) => ChestSDK.GetChest(productId);

        public static IPromise<List<UserChest>> GetMine() =>
            DataLoader.GetList<UserChest>("/chest/get/mine", "chests", cacheKey: CACHE_KEY,
                forceReset: true);

        public static IPromise<List<UserChest>> ActivateOne(UserChest chest)
        {
            var jsonRequest = new JSONObject
            {
                {"product_id", chest.ProductId},
                {"user_category_product_ownership_id", chest.UserCategoryProductOwnerShipId}
            };

            return DataLoader.GetList<UserChest>("/chest/activate", "chests", jsonRequest, CACHE_KEY,
                forceReset: true);
        }

        /// <summary>
        /// Unlike OpenOne, this passes the list's cache key for the one chest it returns.
        /// </summary>
        public static IPromise<UserChest> ClaimOne(UserChest chest)
        {
            var jsonRequest = new JSONObject
            {
                {"product_id", chest.ProductId},
                {"user_category_product_ownership_id", chest.UserCategoryProductOwnerShipId}
            };

            return DataLoader.GetOne<UserChest>("/chest/claim", "chest", jsonRequest, CACHE_KEY, true, null,
                false, false,
                true);
        }

        public static IPromise<UserChest> OpenOne(UserChest chest)
        {
            var jsonRequest = new JSONObject
            {
                {"product_id", chest.ProductId},
                {"user_category_product_ownership_id", chest.UserCategoryProductOwnerShipId}
            };

            return DataLoader.GetOne<UserChest>("/chest/open", "chest", jsonRequest, null);
        }

        public static IPromise<UserChest> ClaimFreeOne() =>
            DataLoader.GetOne<UserChest>("/chest/claim/free", "chests", null, null);

        /// <summary>
        /// Uses the same "/chest/open" endpoint as OpenOne but adds the action token and reads the
        /// full chest list back rather than one chest.
        /// </summary>
        public static IPromise<List<UserChest>> AccelerateOne(UserChest chest, string actionToken)
        {
            var jsonRequest = new JSONObject
            {
                {"product_id", chest.ProductId},
                {"user_category_product_ownership_id", chest.UserCategoryProductOwnerShipId},
                {"action_token", actionToken}
            };

            return DataLoader.GetList<UserChest>("/chest/open", "chests", jsonRequest,
                CACHE_KEY, forceReset: true);
        }

        /// <summary>
        /// The currency is sent as the lowercased enum name. The local balance is charged only
        /// after the server answers: price 50 and quantity 3 pay 150 through MoneyController.Pay,
        /// and a rejected request pays nothing.
        /// </summary>
        public static IPromise<List<UserChest>> Buy(ChestProduct chest, CURRENCY currency, int quantity)
        {
            var jsonRequest = new JSONObject
            {
                {"product_id", chest.ProductId},
                {"currency", currency.ToString().ToLower()},
                {"quantity", quantity}
            };

            return DataLoader.GetList<UserChest>("/chest/buy", "chests", jsonRequest, CACHE_KEY,
                forceReset: true)
                .Then(chests =>
                {
                    MoneyController.Pay(currency, chest.GetPrice(currency) * quantity, TransactionSource.NONE);
                    return chests;
                });
        }
    }
}
