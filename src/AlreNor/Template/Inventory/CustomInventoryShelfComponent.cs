/*
 * Fills an inventory shelf with every product of one category, in the order that
 * category.Products.Values yields them. Unlike the shop shelf, it does no Buyable check, no
 * NotBuyable filtering and no sorting.
 */
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using RSG;
using UnityEngine.UI;

namespace AlreNor.Template.Inventory
{
    public class CustomInventoryShelfComponent : ShopShelfComponent
    {
        public string CategoryId;
        public Text   CategoryNameView;

        public void Init(string categoryId)
        {
            // CategoryId is set before the base Init, so GetProducts, which looks the category up
            // by this id, sees the new value.
            this.CategoryId = categoryId;
            Init();
        }

        protected override IPromise<List<ShopProduct>> GetProducts()
        {
            return ShopController.GetCategory(this.CategoryId)
                .Then<List<ShopProduct>>(category =>
                {
                    if (this.CategoryNameView != null) this.CategoryNameView.text = category.Name;
                    var products = new List<ShopProduct>();
                    foreach (var product in category.Products.Values)
                        products.Add(product);
                    return Promise<List<ShopProduct>>.Resolved(products);
                });
        }
    }
}
