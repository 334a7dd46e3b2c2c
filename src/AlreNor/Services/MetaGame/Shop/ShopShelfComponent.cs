/*
 * Abstract shelf whose products come from a subclass's GetProducts. Init, which must be called
 * explicitly, checks the prefab, clears the container, then creates one prefab instance for each
 * returned product and hands the product to that instance's ShopProductComponent.
 */
using System;
using System.Collections.Generic;
using RSG;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop
{
    public abstract class ShopShelfComponent : MonoBehaviour
    {
        public GameObject ProductsContainer;
        public GameObject ShopProductPrefab;
        protected abstract IPromise<List<ShopProduct>> GetProducts();
        public void Init()
        {
            if (ShopProductPrefab == null)
            {
                throw new Exception("ShopProduct Prefab was not defined");
            }
            foreach (var component in ProductsContainer.GetChildren()) Destroy(component);

            // An exception thrown while building items, such as a prefab with no
            // ShopProductComponent, rejects the chain and reaches the Catch, which logs it; items
            // built before the failure stay in place.
            GetProducts().Then((shopProducts) => {
                foreach (var product in shopProducts) {
                    InitProduct(product);
                }
            }).Catch(Debug.Log);
        }
        private void InitProduct(ShopProduct product)
        {
            var shopProduct = Instantiate(ShopProductPrefab, ProductsContainer.transform);
            var shopProductComponent = shopProduct.GetComponent<ShopProductComponent>();

            if (shopProductComponent == null)
            {
                throw new Exception("The ShopProduct Prefab does not have a ShopProductComponent script attached");
            }
            shopProductComponent.Init(product);
        }
    }
}
