/*
 * Admin-side chest operations: listing goes through ChestSDK with its admin flag set, while
 * remove, update and create post to admin endpoints with the chest data and an optional file.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools;
using RSG;

namespace AlreNor.Services.MetaGame.Chest
{
    public static class ChestAdmin
    {
        public static IPromise<List<ChestProduct>> GetChests() => ChestSDK.GetChests(true);

        public static IPromise<ChestProduct> GetChest(string productId) => ChestSDK.GetChest(productId, true);

        /// <summary>
        /// After the server removes the chest the shop catalogue is synced again, and the returned
        /// promise resolves only once that sync is done, carrying no value.
        /// </summary>
        public static IPromise RemoveChest(ChestProduct chest)
        {
            var jsonRequest = new JSONObject {{"product_id", chest.ProductId}};

            return DataLoader.GetOne<JSONObjectClass>("/admin/chest/remove", "chests", jsonRequest, null,
                    true, null,
                    true)
                .Then(result =>
                {
                    return ShopSDK.SyncCatalogue(true).Then(catalog => Promise.Resolved());
                });
        }

        public static IPromise<ChestProduct> UpdateChest(JSONObject chestObject, FormFile file) =>
            DataLoader.GetOne<ChestProduct>("/admin/chest/update", "product", chestObject, null, true, null,
                true, false, false, true, file);

        /// <summary>
        /// Like RemoveChest, this waits for a catalogue sync before resolving, then yields the
        /// created chest; UpdateChest resolves without a sync.
        /// </summary>
        public static IPromise<ChestProduct> CreateChest(JSONObject chestObject, FormFile file)
        {
            return DataLoader.GetOne<ChestProduct>("/admin/chest/create", "chest", chestObject, null, true, null, true, false,
                    false, true, file)
                .Then(chest => ShopSDK.SyncCatalogue(true).Then(catalog => chest));
        }
    }
}
