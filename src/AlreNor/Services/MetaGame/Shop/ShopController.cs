/*
 * Reads the shop catalogue and changes what the player owns by buying, activating, using and
 * unlocking products. The read methods forward to ShopSDK with false as the first flag, and the
 * compound queries are built on GetCategory or GetCatalogue promises. Most changing methods start
 * a DataLoader request without waiting for it and update the local product or catalogue at once.
 * So their returned promise settles from local state, and the server reply is merged later through
 * catalogue.AddProduct or UpdateProducts. Buy and BuyUnique first settle payment through
 * IAPManager or MoneyController and report each step to GameEvents.
 */
using AlreNor.Services.DevTools;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Money;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Services.DevTools.Cache;
using RSG;


namespace AlreNor.Services.MetaGame.Shop
{
    public static class ShopController
    {
        
        //--State

        public static IPromise<ShopCatalogue> SyncCatalogue() { return ShopSDK.SyncCatalogue(false); }


        public static IPromise<ShopCatalogue> GetCatalogue(bool forceReset = false)
        {
            // forceReset is passed through as the second argument.
            return ShopSDK.GetCatalogue( false, forceReset);
        }


        public static IPromise<List<ShopCategory>> GetCategories()
        {
            return ShopSDK.GetCategories(false);
        }


        public static IPromise<ShopCategory> GetCategory(string categoryId)
        {
            return ShopSDK.GetCategory(categoryId, false);
        }


        public static IPromise<Dictionary<string, ShopProduct>>GetMineCategory (string categoryId)
        {
            // Resolves to the dictionary that GetOwnedProducts returns for the category. A
            // rejection from GetCategory passes through unchanged.
            return GetCategory(categoryId)
            .Then( category => category.GetOwnedProducts());
        }
        


        public static IPromise<ShopProduct> GetProduct(string categoryId, string productId)
        {
            return ShopSDK.GetProduct(categoryId, productId, false);
        }


        public static IPromise<T> GetProduct<T>(string categoryId, string productId) where T : ShopProduct, new()
        {
            return ShopSDK.GetProduct<T>(categoryId, productId, false);
        }

        /// <summary>
        /// Resolves to the first active product of the category. If none is active and productId is
        /// given, that product is fetched and handed to ActivateProduct, which rejects when the
        /// product is null or its Quantity is below 1. With no active product and no productId the
        /// promise rejects.
        /// </summary>
        public static IPromise<ShopProduct> GetCategoryActivated(string categoryId, string productId = null)
        {
            return GetCategoryAllActivated(categoryId)
            .Then( (products) => {
                // Takes the first entry in whatever order GetActiveProdcuts returns; later entries
                // are ignored here.
                if(products.Count > 0) return Promise<ShopProduct>.Resolved(products[0]);
                if (productId != null) return GetProduct(categoryId, productId).Then(ActivateProduct);
                return Promise<ShopProduct>.Rejected(new Exception("No product is activated in this category : " + categoryId));
            });

        }


        public static IPromise<List<ShopProduct>> GetCategoryAllActivated(string categoryId)
        {
            // Wraps the category's active-product list in an already resolved promise, so callers
            // get it only after the category lookup completes.
            return GetCategory(categoryId)
            .Then( shopCategory => Promise<List<ShopProduct> > .Resolved(shopCategory.GetActiveProdcuts()));
        }

        public static IPromise<Dictionary<string, ShopProduct>> GetActivated()
        {
            // Keeps one product per category, the first of its active list, and omits categories
            // whose list is empty. For example, {"skins":[a,b],"hats":[]} becomes {"skins":a}.
            return GetAllActivated().Then(activatedLists =>
            {
                Dictionary<string, ShopProduct> activated = new Dictionary<string, ShopProduct>();
                foreach(KeyValuePair<string, List<ShopProduct>> entry in activatedLists)
                {
                    if (entry.Value.Count == 0)
                        continue;
                    activated[entry.Key] = entry.Value[0];
                }
                return Promise<Dictionary<string, ShopProduct>>.Resolved(activated);
            });
        }


        public static IPromise<Dictionary<string, List<ShopProduct> > > GetAllActivated()
        {
            return GetCatalogue()
            .Then( shopCatalogue =>
            {
                var activated = new Dictionary<string, List<ShopProduct>>();
                // Every category in the catalogue gets an entry, even one with an empty list. Two
                // categories with the same CategoryId would overwrite each other, and the later
                // one wins.
                foreach (var shopCategory in shopCatalogue.Catalogue.Values)
                {
                    activated[shopCategory.CategoryId] = shopCategory.GetActiveProdcuts();
                }
                return Promise<Dictionary<string, List<ShopProduct>>>.Resolved(activated);
            });
        }
        //--Buy
        public static IPromise<ShopProduct> Buy(ShopProduct shopProduct, CURRENCY currency, int quantity = 1)
        {
            IPromise<bool> pay = Promise<bool>.Rejected(new Exception("IAP is not supported"));

            // TryBuy is reported before payment starts, so it fires even when the payment later
            // fails.
            GameEvents.TryBuy(shopProduct.ProductId);
            if (currency == CURRENCY.IAP)
            {
                pay = IAPManager.Instance.BuyProductID(shopProduct.ProductId).Then(res=> true);
            }
            else
            {
                // Charges the unit price times quantity. For example, a price of 50 with quantity
                // 3 calls MockPayment with 150.
                pay = MoneyController.MockPayment(currency, shopProduct.GetPrice(currency) * quantity).Then(res=> true);
            }
            // The local quantity is raised only after payment resolves. The caller receives the
            // same shopProduct instance once AddQuantity resolves, without waiting for the server
            // buy request.
            return pay
            .Then( succeeded => {
                GameEvents.Bought(shopProduct.ProductId);
                return shopProduct.AddQuantity(quantity)
                .Then( productQuantity =>
                {
                    if(currency == CURRENCY.IAP)
                    {
                    }
                    else
                    {
                        // Only non-IAP purchases post to /shop/product/buy. Its product list is
                        // merged into the catalogue by UpdateProducts whenever it arrives, after
                        // this promise may already have resolved.
                        var jParameters = new JSONObject()
                            .Add("category_id",shopProduct.CategoryId)
                            .Add("product_id",shopProduct.ProductId)
                            .Add("quantity",quantity)
                            .Add("currency",currency.ToString().ToLower());
                        DataLoader.GetList<ShopProduct>("/shop/product/buy", "products", jParameters, null, true, null, false, true)
                        .Then(UpdateProducts)
                        ;
                    }
                    return Promise<ShopProduct>.Resolved(shopProduct);
                });
            }).Catch(err => {
                GameEvents.FailBuy(shopProduct.ProductId, err.Message);
                return Promise<ShopProduct>.Rejected(err);
            });
        }


        /// <summary>
        /// Unlike Buy, this does not change the local quantity itself. After payment it waits for
        /// the server buy request and resolves to the product list returned by UpdateProducts.
        /// </summary>
        public static IPromise<List<ShopProduct>> BuyUnique(ShopProduct shopProduct, CURRENCY currency, int quantity = 1)
        {
            IPromise<bool> pay = Promise<bool>.Rejected(new Exception("IAP is not supported"));

            GameEvents.TryBuy(shopProduct.ProductId);
            if (currency == CURRENCY.IAP)
            {
                pay = IAPManager.Instance.BuyProductID(shopProduct.ProductId).Then(res=> true);
            }
            else
            {
                pay = MoneyController.MockPayment(currency, shopProduct.GetPrice(currency) * quantity).Then(res=> true);
            }
            return pay
            .Then( succeeded => {
                GameEvents.Bought(shopProduct.ProductId);
                var jParameters = new JSONObject()
                    .Add("category_id",shopProduct.CategoryId)
                    .Add("product_id",shopProduct.ProductId)
                    .Add("quantity",quantity)
                    .Add("currency",currency.ToString().ToLower());
                // This chain is returned, so a failed server request also reaches the Catch and is
                // reported as FailBuy.
                return DataLoader.GetList<ShopProduct>("/shop/product/buy", "products", jParameters, null, true, null, false, false)
                .Then(UpdateProducts);
            }).Catch(err => {
                GameEvents.FailBuy(shopProduct.ProductId, err.Message);
                return Promise<List<ShopProduct>>.Rejected(err);
            });
        }

        public static IPromise<ShopProduct> ActivateProduct(ShopProduct shopProduct)
        {
            // An unowned product is refused before any request is sent.
            if (shopProduct == null || shopProduct.Quantity < 1)
            {
                return Promise<ShopProduct>.Rejected(new Exception("Trying to activate a product that is not owned"));
            }


            var jParameters = new JSONObject()
                .Add("category_id",shopProduct.CategoryId)
                .Add("product_id",shopProduct.ProductId);

            // The activate request is not awaited. Its returned product is merged into the
            // catalogue by AddProduct when it arrives, separately from the local flag change
            // below.
            DataLoader.GetOne<ShopProduct>("/shop/product/activate", "product", jParameters)
            .Then(product =>
                ShopSDK.GetCatalogue( false, false, true)
                .Then(catalogue => catalogue.AddProduct(product))
            );



            IPromise multiActivationPromise;
            // AlwaysAllow skips the lookup of products that are already active.
            if (shopProduct.Category.MultiActivations == ShopCategory.MULTI_ACTIVATION_TYPE.AlwaysAllow)
            {
                multiActivationPromise = Promise.Resolved();
            }
            else
            {
                multiActivationPromise = GetCategoryAllActivated(shopProduct.CategoryId)
                .Then(activatedProducts =>
                {
                    // With nothing active yet, every policy lets the activation through.
                    if (activatedProducts.Count == 0)
                    {
                        return Promise.Resolved();
                    }
                    if (shopProduct.Category.MultiActivations == ShopCategory.MULTI_ACTIVATION_TYPE.AlwaysDeny)
                    {
                        return Promise.Rejected(new Exception("Multi activations are not allowed"));
                    }

                    // Clears Activated on every currently active product, including shopProduct
                    // itself if it was already active. It is set back to true in the next step.
                    if (shopProduct.Category.MultiActivations == ShopCategory.MULTI_ACTIVATION_TYPE.DeactivatePrevious)
                    {
                        foreach (var activatedProduct in activatedProducts)
                        {
                            activatedProduct.Activated = false;
                        }
                        return Promise.Resolved();
                    }
                    // Any other MULTI_ACTIVATION_TYPE value rejects, so no product is activated
                    // and nothing is saved.
                    return Promise.Rejected(new Exception("Your multi activation type is not common : " + shopProduct.Category.MultiActivations));
                });
            }

            return multiActivationPromise
            .Then(() =>
            {
                // Set only after the policy check resolves; on rejection the product stays as it
                // was.
                shopProduct.Activated = true;
                return GetCatalogue();
            })
            .Then(catalogue =>
            {
                // Saves the whole catalogue, which persists both this activation and any
                // deactivations made above.
                catalogue.Save();
                return Promise<ShopProduct>.Resolved(shopProduct);
            });
        }


        public static IPromise<ShopProduct> UseProduct(ShopProduct shopProduct, int quantity = 1)
        {
            // Throws synchronously instead of returning a rejected promise, so callers need
            // try/catch. For example, with Quantity 2, asking to use 3 throws before any request
            // is made.
            if(shopProduct.Quantity < quantity)
            {
                throw new Exception("Trying to consume more products than owned");
            }

            var jParameters = new JSONObject();
            jParameters.Add("category_id", shopProduct.CategoryId);
            jParameters.Add("product_id", shopProduct.ProductId).Add("quantity", quantity);

            // A fire-and-forget request; the server's product is merged into the catalogue later
            // through AddProduct.
            DataLoader.GetOne<ShopProduct>("/shop/product/use", "product", jParameters)
            .Then(product =>
                ShopSDK.GetCatalogue( false, false, true)
                .Then( catalogue => catalogue.AddProduct(product))
            );
            // Uses a negative AddQuantity to take the used amount off the local count.
            return shopProduct.AddQuantity(-quantity)
            .Then( productQuantity => Promise<ShopProduct>.Resolved(shopProduct));
        }
        public static IPromise<List<ShopProduct>> UpdateProducts(List<ShopProduct> newProducts)
        {
            // Merges each received product into the catalogue through AddProduct. Promise.All
            // waits for every merge and rejects if any of them rejects.
            return GetCatalogue()
            .Then( shopCatalogue => {
                var lProductsPromises = new List<IPromise<ShopProduct>>();
                foreach (var newProduct in newProducts)
                {
                    lProductsPromises.Add(shopCatalogue.AddProduct(newProduct));
                }
                return Promise<ShopProduct>.All(lProductsPromises)
                    .Then(products => products.ToList())
                    ;
            });
        }

        public static IPromise<ShopCatalogue> LoadStartingInventory()
        {
            // Fills the starting inventory at most once. The DataCache flag STARTING_INVENTORY is
            // cached only after every quantity has been set, so a failed run is tried again on the
            // next call.
            return ApplicationController.GetSelectedApplication()
                .Then(application =>
                ShopSDK.GetCatalogue( false, false, true)
                .Then(shopCatalogue =>
                {
                    // Both a "shop" modules entry and an unset cache flag are needed; otherwise
                    // the catalogue is returned unchanged.
                    if (application.ModulesConfig.ContainsKey("shop") && DataCache.GetValue("STARTING_INVENTORY") == null)
                    {
                        string startingInventory = application.ModulesConfig["shop"]["starting_inventory"];
                        return GetProduct<ShopProductPack>("product_packs", startingInventory)
                        .Then(productPack =>
                        {
                            var lPromises = new List<IPromise<ShopProduct>>();
                            foreach (var productRef in productPack.Content)
                            {
                                // Sets each product's quantity from one entry of the pack's
                                // Content.
                                lPromises.Add(shopCatalogue.SetProductQuantity(productRef));
                            }
                            return Promise<ShopProduct>.All(lPromises)
                                .Then(products => { DataCache.CacheValue("STARTING_INVENTORY", true); return shopCatalogue; });
                        });
                    }
                    else
                    {
                        return Promise<ShopCatalogue>.Resolved(shopCatalogue);
                    }
                }));
        }

        public static IPromise<ShopProduct> UnlockShopProduct(string categoryId, string productId, int quantity = 1, bool useCompensation = true)
        {
            // Zero or negative quantities are refused before any request is sent.
            if(quantity < 1)
            {
                return Promise<ShopProduct>.Rejected(new Exception("Quantity value can not be less than 1"));
            }

            JSONObject jParameters = new JSONObject()
                .Add("category_id", categoryId)
                .Add("product_id", productId)
                .Add("quantity",quantity)
                ;
            // The signed unlock request is not awaited, and its result is not used here.
            DataLoader.GetOne<ShopProduct>("/signed/shop/product/unlock", "product", jParameters);
            // Builds a separate object with the same fields, so the ref is not made from the
            // object handed to DataLoader.
            jParameters = new JSONObject()
                .Add("category_id", categoryId)
                .Add("product_id", productId)
                .Add("quantity",quantity)
                ;
            ShopProductRef shopProductRef = new ShopProductRef(jParameters);
            // Resolves to the product whatever boolean TryAddProductQuantity returns, so a refused
            // add still looks like a success to the caller.
            return GetCatalogue()
                .Then(catalogue => 
                shopProductRef.GetShopProduct()
                .Then(product => catalogue.TryAddProductQuantity(product, shopProductRef.Quantity, useCompensation)
                .Then( canAddQuantity => product))
                );
        }

        public static IPromise<List<ShopProduct>> UnlockMultipleShopProducts(List<ShopProductRef> listShopProductRefs, bool useCompensation = true)
        {
            var jParameters = new JSONObject()
                .Add("products", listShopProductRefs.ConvertIntoJSONArray());
            // This request is not awaited either; the local catalogue is updated on its own below.
            DataLoader.GetList<ShopProduct>("/signed/shop/product/unlock/multiple", "products", jParameters, null, true, null, false, false);

            return GetCatalogue()
                .Then(catalogue => 
                    UnlockMultipleShopProductSequential(catalogue, listShopProductRefs, useCompensation)
                );
        }

        /// <summary>
        /// Handles one ref per call and recurses with index + 1 only after AddProductQuantity
        /// resolves, so the adds run in list order. With three refs, indexes 0 to 2 add products
        /// and index 3 saves once and resolves. A rejection at any step ends the chain before Save.
        /// </summary>
        internal static IPromise<List<ShopProduct>> UnlockMultipleShopProductSequential(ShopCatalogue catalogue, List<ShopProductRef> listShopProductRefs, bool useCompensation, List<ShopProduct> shopProducts = null, int index = 0)
        {
            if(shopProducts == null)
            {
                shopProducts = new List<ShopProduct>();
            }
            if(index >= listShopProductRefs.Count)
            {
                catalogue.Save();
                return Promise<List<ShopProduct>>.Resolved(shopProducts);
            }
            return catalogue.AddProductQuantity(listShopProductRefs[index], useCompensation: useCompensation, force: true)
            .Then(shopProduct =>
            {
                // Null results are skipped, so the returned list can be shorter than
                // listShopProductRefs.
                if(shopProduct != null)
                {
                    shopProducts.Add(shopProduct);
                }
                return UnlockMultipleShopProductSequential(catalogue, listShopProductRefs, useCompensation, shopProducts, index + 1);
            });
        }
    }
}
