/*
 * Builds the inventory screen. On Start it clears the container, fetches the catalogue from
 * ShopController, and adds one shelf for each category that is listed in ValidCat and is not
 * Buyable. After each shelf is created, every product component already under any shelf gets
 * Master pointed back here, which lets a product click call Refresh to clear the other selections
 * in its category. Errors from the fetch are only logged.
 */
using System;
using System.Collections.Generic;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Inventory
{
    public class CustomInventoryShelvesComponent : MonoBehaviour
    {
        public GameObject ShelvesContainer;
        public GameObject DefaultInventoryShelfPrefab;
        /// <summary>
        /// These are the category ids allowed on the inventory screen. A catalogue category missing
        /// from this list gets no shelf, whatever its Buyable flag.
        /// </summary>
        public List<string> ValidCat = new List<string>()
            { "character_outfits", "spells", "maps", "flag_shapes", "flag_icons", "character_shapes" };

        void Start()
        {
            //Check Component values are provided
            if(this.DefaultInventoryShelfPrefab == null)
                throw new Exception("ShopProduct Prefab was not defined");
            
            //Cleaning Shelves
            foreach (var child in this.ShelvesContainer.GetChildren())
                Destroy(child);
            
            //Init
            InitCatalogue().Catch(Debug.LogError);
        }
        
        /// <summary>
        /// reset is passed straight to GetCatalogue; Start uses the default value, false.
        /// </summary>
        private RSG.IPromise InitCatalogue(bool reset = false)
        {
            return AlreNor.Services.MetaGame.Shop.ShopController.GetCatalogue(reset).Then(catalogue =>
            {
                foreach (var productCategory in catalogue.Catalogue.Values)
                {
                    // IndexOf does an exact, case-sensitive string match, so a category id of
                    // "Spells" would not match "spells".
                    if (ValidCat.IndexOf(productCategory.CategoryId) < 0)
                        continue;
                    InitShelf(productCategory);
                }
            });
        }

        private void InitShelf(ShopCategory shopCategory)
        {
            // Buyable categories are shown by the shop screen, so the inventory only shows the
            // others.
            if (shopCategory.Buyable)
                return;

            var shop = Instantiate(DefaultInventoryShelfPrefab, ShelvesContainer.transform);
            var shopShelfComponent = shop.GetComponent<CustomInventoryShelfComponent>();
            
            if (shopShelfComponent == null)
                throw new Exception("The ShopSelf Prefab does not have a CustomShopShelfComponent script attached");

            shopShelfComponent.Init(shopCategory.CategoryId);

            // Update View
            foreach (var shelf in ShelvesContainer.GetChildren())
            {
                // The loop covers every shelf, not just the new one. Shelves created earlier are
                // visited again on each call: with six valid categories, the first shelf can be
                // walked up to six times.
                var productCategory = shelf.GetComponent<CustomInventoryShelfComponent>();
                if(productCategory == null)
                    continue;
                foreach (var customShopProduct in productCategory.ProductsContainer.GetChildren())
                {
                    var productComponent = customShopProduct.GetComponent<CustomInventoryProductComponent>();
                    if(productComponent == null)
                        continue;
                    productComponent.Master = this;
                }
            }
            // Forces the layout to recalculate now rather than later in the frame, so the new
            // shelf is sized right away.
            LayoutRebuilder.ForceRebuildLayoutImmediate(ShelvesContainer.transform as RectTransform);
        }

        /// <summary>
        /// Clears the selection in one category only. Shelves are matched by CategoryId, and only
        /// products whose Selected is true are unselected, so other categories keep their
        /// highlight.
        /// </summary>
        public void Refresh(ShopCategory productCategory)
        {
            // Update View
            foreach (var shelf in ShelvesContainer.GetChildren())
            {
                var customCategory = shelf.GetComponent<CustomInventoryShelfComponent>();
                if(customCategory == null || customCategory.CategoryId != productCategory.CategoryId)
                    continue;
                    
                foreach (var customShopProduct in customCategory.ProductsContainer.GetChildren())
                {
                    var productComponent = customShopProduct.GetComponent<CustomInventoryProductComponent>();
                    if(productComponent == null || !productComponent.Selected)
                        continue;
                    productComponent.UnSelect();
                }
            }
        }
    }
}
