/*
 * Builds the shop screen. Start checks the shelf prefab, clears ShelvesContainer, fetches the
 * catalogue, and adds one CustomShopShelfComponent for each Buyable category in catalogue order.
 * Errors from the fetch or from shelf building are logged instead of being thrown out of Start.
 */
using System;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Template.Shop
{
    public class CustomShopShelvesComponent : MonoBehaviour
    {
        public GameObject ShelvesContainer;
        public GameObject DefaultShopShelfPrefab;


        void Start()
        {
            //Check Component values are provided
            if(this.DefaultShopShelfPrefab == null)
                throw new Exception("ShopProduct Prefab was not defined");
            
            //Cleaning Shelves
            foreach (var child in this.ShelvesContainer.GetChildren())
                Destroy(child);
            
            //Init
            AlreNor.Services.MetaGame.Shop.ShopController.GetCatalogue().Then(catalogue =>
            {
                foreach (var productCategory in catalogue.Catalogue.Values)
                {
                    if (productCategory.Buyable)
                        InitShelf(productCategory);
                }
            }).Catch(Debug.Log);
        }

        private void InitShelf(ShopCategory shopCategory)
        {
            // Non-buyable categories are shown on the inventory screen instead, so they are
            // skipped here.
            if (!shopCategory.Buyable)
                return;
            var shop = Instantiate(DefaultShopShelfPrefab, ShelvesContainer.transform);
            var shopShelfComponent = shop.GetComponent<CustomShopShelfComponent>();
            
            // Inside Start's Then callback, this exception rejects the promise and ends up in
            // Debug.Log. Categories after the failing one then get no shelf.
            if (shopShelfComponent == null)
                throw new Exception("The ShopSelf Prefab does not have a CustomShopShelfComponent script attached");
            
            shopShelfComponent.Init(shopCategory.CategoryId);
        }
    }
}
