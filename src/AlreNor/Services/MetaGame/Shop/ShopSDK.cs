/*
 * Loads the shop catalogue through DataLoader, with separate cache keys for the admin and player
 * views, and fills in missing parts on demand. GetCatalogue reloads an incomplete catalogue and
 * fetches categories when empty ones were skipped. The category, level, tag and product getters
 * look in the local catalogue first and call the server only when data is missing. Fetched
 * categories and products are merged into the catalogue with AddCategory or AddProduct, then read
 * back from it, so callers get the catalogue's own entries. Reset removes both cached catalogues
 * and the file.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using RSG;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.MetaGame.Shop
{
    internal static class ShopSDK
    {
        /// <summary>
        /// Same as GetCatalogue with forceReset set to true.
        /// </summary>
        public static IPromise<ShopCatalogue> SyncCatalogue(bool isAdmin)
        {
            return GetCatalogue(isAdmin, true);
        }
        /// <summary>
        /// allowIncomplete also skips the follow-up loads. This is what ends the recursion:
        /// GetCatalogue calls GetCategories, which calls GetCatalogue with allowIncomplete true,
        /// and that inner call returns after its first load.
        /// </summary>
        public static IPromise<ShopCatalogue> GetCatalogue(bool isAdmin, bool forceReset = false, bool allowIncomplete = false)
        {
            var url = (isAdmin) ? "/admin/shop/product/get/all" : "/shop/product/get/all/ownership";
            var cacheKey = (isAdmin) ? "SHOP_ADMIN_CATALOGUE" : "SHOP_CATALOGUE";
            ShopCatalogue catalogue = null;
            return DataLoader.GetOne<ShopCatalogue>(url, "products", null, cacheKey, true, "shop_catalogue.json", isAdmin, forceReset:forceReset)
                .Then((newCatalogue) =>
                {
                    // The DataLoader does not currently check for catalogue completeness which needs to be kept in the JSON
                    // Here if we don't have the complete catalogue then we reload it (the post request inside the dataloader changed the completeness to true)
                    if(newCatalogue.IsComplete || allowIncomplete)
                    {
                        return Promise<ShopCatalogue>.Resolved(newCatalogue);
                    }
                    // The reload passes allowIncomplete true, so it resolves with whatever the
                    // second load returns; there is at most one retry.
                    return GetCatalogue(isAdmin, true, allowIncomplete:true);
                }).Then((newCatalogue) =>
                {
                    catalogue = newCatalogue;
                    // If the Catalogue has been loaded using an optimized method that skip empty categories then the categories must be loaded from the server
                    if (catalogue != null && catalogue.SkippedEmptyCategories && !allowIncomplete)
                    {
                        // Inside a reload allowIncomplete is true, so only the outermost call gets
                        // here. GetCategories adds the downloaded categories to the catalogue,
                        // then SetToComplete marks it.
                        return GetCategories(isAdmin).Then((categories) =>
                        {
                            catalogue.SetToComplete();
                        });
                    }

                    return Promise.Resolved();
                }).Then(() =>
                {
                    // The categories promise yields no value, so this stage resolves the catalogue
                    // captured in the previous stage.
                    return Promise<ShopCatalogue>.Resolved(catalogue);
                });
        }
        /// <summary>
        /// Answers from memory only when the catalogue is complete and no empty categories were
        /// skipped. Otherwise it downloads the full category list, adds each category to the
        /// catalogue and returns the downloaded list, not the catalogue's entries.
        /// </summary>
        public static IPromise<List<ShopCategory>> GetCategories(bool isAdmin)
        {
            return GetCatalogue(isAdmin, false, true).Then((catalogue) =>
            {
                if(catalogue.IsComplete && !catalogue.SkippedEmptyCategories)
                {
                    var rawList = new List<ShopCategory>();
                    foreach(var category in catalogue.Catalogue.Values)
                    {
                        rawList.Add(category);
                    }
                    return Promise<List<ShopCategory>>.Resolved(rawList);
                }
                else
                {
                    var url = "/shop/category/get/all";
                    if (isAdmin)
                    {
                        url = "/admin" + url;
                    }
                    return DataLoader.GetList<ShopCategory>(url, "categories", adminUse:isAdmin).Then((categories) =>
                    {
                        foreach (var category in categories)
                        {
                            catalogue.AddCategory(category, isAdmin);
                        }
                        return categories;
                    });
                }
            });
        }
        public static IPromise<ShopCategory> GetCategory(string categoryId, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetLocalCategory(categoryId, isAdmin, fallbackJSON, requestingProduct).Then((localCategory) =>
            {
                if (localCategory != null && localCategory.IsComplete)
                {
                    return Promise<ShopCategory>.Resolved(localCategory);
                }
                var param = new JSONObject()
                                .Add("category_id", categoryId);
                // The admin response wraps the category in a "category" field; the player response
                // is parsed whole, hence the null field name.
                var endPoint = (isAdmin) ? "/admin/shop/category/get/one" : "/shop/product/get/category";
                var jsonField = (isAdmin) ? "category" : null;
                return DataLoader.GetOne<ShopCategory>(endPoint, jsonField, param, adminUse:isAdmin).Then((category) =>
                {
                    if (category == null)
                    {
                        return Promise<ShopCategory>.Resolved(null);
                    }
                    return GetCatalogue(isAdmin).Then((shopCatalogue) => {
                        shopCatalogue.AddCategory(category, isAdmin);
                        // The catalogue's entry is returned after the merge, so all callers share
                        // one instance.
                        return shopCatalogue.Catalogue[categoryId];
                    });
                });
            });
        }

        /// <summary>
        /// Answers from the local category when that level is complete. Otherwise it fetches the
        /// category filtered by level, merges it, records the level as completed and extracts it
        /// from the catalogue. It resolves to null when the server returns no category.
        /// </summary>
        public static IPromise<Dictionary<string, ShopProduct>> GetCategoryLevel(string categoryId, ShopProduct.LEVELS level, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetLocalCategory(categoryId, isAdmin, fallbackJSON, requestingProduct).Then((localCategory) =>
            {
                if(localCategory != null && localCategory.IsLevelComplete(level))
                {
                    return Promise<Dictionary<string, ShopProduct>>.Resolved(localCategory.ExtractLevel(level));
                }
                var param = new JSONObject()
                                .Add("category_id", categoryId)
                                .Add("level", (int)level);
                var url = (isAdmin ? "/admin" : string.Empty) + "/shop/product/get/category/level";
                return DataLoader.GetOne<ShopCategory>(url, null, param, adminUse: isAdmin).Then((category) =>
                {
                    if (category == null)
                    {
                        return Promise<Dictionary<string, ShopProduct>>.Resolved(null);
                    }
                    return GetCatalogue(isAdmin).Then((shopCatalogue) => {
                        shopCatalogue.AddCategory(category, isAdmin);
                        shopCatalogue.Catalogue[categoryId].AddCompletedLevel(level);
                        return shopCatalogue.Catalogue[categoryId].ExtractLevel(level);
                    });
                });
            });
        }
        /// <summary>
        /// Goes through GetCategory so the category is complete before filtering, then reads the
        /// merged entry from the catalogue.
        /// </summary>
        public static IPromise<Dictionary<string, ShopProduct>> GetCategoryTag(string categoryId, string tag, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetCategory(categoryId, isAdmin, fallbackJSON, requestingProduct).Then((category) =>
            {
                if (category == null)
                {
                    return Promise<Dictionary<string, ShopProduct>>.Resolved(null);
                }
                return GetCatalogue(isAdmin).Then((shopCatalogue) => {
                    return shopCatalogue.Catalogue[categoryId].ExtractTag(tag);
                });
            });
        }
        /// <summary>
        /// Same path as GetCategoryTag, but returns all products grouped by tag.
        /// </summary>
        public static IPromise<Dictionary<string, Dictionary<string, ShopProduct>>> GetCategoryByTag(string categoryId, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetCategory(categoryId, isAdmin, fallbackJSON, requestingProduct).Then((category) =>
            {
                if (category == null)
                {
                    return Promise<Dictionary<string, Dictionary<string, ShopProduct>>>.Resolved(null);
                }
                return GetCatalogue(isAdmin).Then((shopCatalogue) => {
                    return shopCatalogue.Catalogue[categoryId].GroupByTag();
                });
            });
        }
        public static IPromise<ShopProduct> GetProduct(string categoryId, string productId, bool isAdmin)
        {
            return GetProduct<ShopProduct>(categoryId, productId, isAdmin);
        }
        /// <summary>
        /// A product already in the category resolves at once. A missing one marks its category
        /// incomplete, then the product is fetched from the "product" field.
        /// </summary>
        public static IPromise<T> GetProduct<T>(string categoryId, string productId, bool isAdmin)
            where T : ShopProduct, new()
        {
            return GetCategory(categoryId, isAdmin).Then((category) =>
            {
                if (category != null)
                {
                    if(category.Products.ContainsKey(productId))
                    {
                        return Promise<T>.Resolved((T)category.Products[productId]);
                    }
                    category.SetToIncomplete();
                }
                var param = new JSONObject()
                                .Add("category_id", categoryId)
                                .Add("product_id", productId);
                var endPoint = "/shop/product/get/one";
                if (isAdmin)
                {
                    endPoint = "/admin" + endPoint;
                }
                return DataLoader.GetOne<T>(endPoint, "product", param, adminUse:isAdmin);
            }).Then((product) =>
            {
                // Both paths end here, so even a local hit goes through AddProduct and is read
                // back from the catalogue; the cast needs the stored entry to be a T.
                return GetCatalogue(isAdmin).Then((shopCatalogue) => {
                    shopCatalogue.AddProduct(product, isAdmin);
                    return (T)shopCatalogue.Catalogue[categoryId].Products[productId];
                });
            });
        }


        /// <summary>
        /// Resolves null when the category is absent and no fallbackJSON is given. Otherwise it may
        /// insert a category built from fallbackJSON, and the requesting product if its ProductId
        /// is not listed. The catalogue is saved only when one of these changes was made.
        /// </summary>
        public static IPromise<ShopCategory> GetLocalCategory(string categoryId, bool isAdmin, JSONObject fallbackJSON = null, ShopProduct requestingProduct = null)
        {
            return GetCatalogue(isAdmin).Then((shopCatalogue) =>
            {
                var needSave = false;
                if (!shopCatalogue.Catalogue.ContainsKey(categoryId))
                {
                    if(fallbackJSON != null)
                    {
                        needSave = true;
                        shopCatalogue.Catalogue.Add(categoryId, new ShopCategory(fallbackJSON));
                    }
                    else
                    {
                        return null;
                    }
                }
                var category = shopCatalogue.Catalogue[categoryId];
                if (requestingProduct != null && !category.Products.ContainsKey(requestingProduct.ProductId))
                {
                    needSave = true;
                    category.Products.Add(requestingProduct.ProductId, requestingProduct);
                }
                if (needSave)
                {
                    shopCatalogue.Save(isAdmin);
                }
                return category;
            });
        }
        public static void Reset()
        {
            // Removes the same cache keys and file name that GetCatalogue passes to DataLoader,
            // for both the admin and the player views.
            DataCache.RemoveOne("SHOP_CATALOGUE");
            DataCache.RemoveOne("SHOP_ADMIN_CATALOGUE");
            Tools.Unity.StreamingAssets.RemoveFile("shop_catalogue.json");
        }
    }
}
