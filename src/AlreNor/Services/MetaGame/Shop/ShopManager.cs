/*
 * On Start, clears the products container, then creates one prefab instance for each product in
 * every category of the catalogue returned by ShopController.GetCatalogue, passing the product to
 * that instance's ShopProductComponent.
 */
using System;
using RSG;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop
{
    public class ShopManager : MonoBehaviour
    {
        public GameObject ProductsContainer;
        public GameObject DefaultShopProductPrefab;

        private void Start()
        {
            // The prefab is checked before anything is destroyed, so a missing prefab leaves the
            // container untouched.
            if (DefaultShopProductPrefab == null)
            {
                throw new Exception("ShopProduct Prefab was not defined");
            }
            foreach (var component in ProductsContainer.GetChildren()) Destroy(component);

            ShopController.GetCatalogue(false).Then((catalogue) => {

                foreach(var category in catalogue.Catalogue.Values)
                {
                    foreach(var product in category.Products)
                    {
                        InitProduct(product.Value);
                    }

                }
            });

        }
        private void InitProduct(ShopProduct product)
        {
            var shopProduct = Instantiate(DefaultShopProductPrefab, ProductsContainer.transform);
            var shopProductComponent = shopProduct.GetComponents<ShopProductComponent>();

            if (shopProductComponent.Length == 0)
            {
                throw new Exception("The ShopProduct Prefab does not have a ShopProductComponent script attached");
            }

            // When the instance has several ShopProductComponents, only the first is initialized.
            ShopProductComponent component = shopProductComponent[0];
            component.Init(product);
        }
    }
}
