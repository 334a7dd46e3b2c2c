/*
 * Fills a shop shelf with the buyable products of one category; Init(categoryId) stores the id
 * that GetProducts uses. If the category is not Buyable, the promise is rejected. Otherwise,
 * products flagged NotBuyable are left out and the rest are ordered by List.Sort with
 * ShopProduct's default comparer.
 */
using System;
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using UnityEngine.UI;

namespace AlreNor.Template.Shop
{
    public class CustomShopShelfComponent : ShopShelfComponent
    {
        public string CategoryId;
        public Text   CategoryNameView;

        public void Init(string categoryId)
        {
            this.CategoryId = categoryId;
            Init();
        }

        protected override IPromise<List<ShopProduct>> GetProducts()
        {
            return ShopController.GetCategory(this.CategoryId)
                .Then<List<ShopProduct>>(category =>
                {
                    // The rejection happens before the name is written, so a non-buyable category
                    // leaves CategoryNameView unchanged.
                    if (!category.Buyable)
                        return Promise<List<ShopProduct>>.Rejected(new Exception("This Category is not buyable"));
                    
                    if (this.CategoryNameView != null) this.CategoryNameView.text = category.Name; 
                    var products = new List<ShopProduct>();
                    foreach (var productCategory in category.Products.Values)
                    {
                        if (productCategory.NotBuyable)
                            continue;
                        products.Add(productCategory);
                    }
                    
                    // Sort relies on ShopProduct's default comparison, so the shelf order follows
                    // that comparison rather than catalogue order.
                    products.Sort();
                    return Promise<List<ShopProduct>>.Resolved(products);
                });
        }
    }
}
