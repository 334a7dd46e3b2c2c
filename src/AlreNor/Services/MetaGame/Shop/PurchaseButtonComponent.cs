/*
 * Turns a Button click into a shop purchase: it finds the ShopProductComponent on Parent and buys
 * that product in Currency through ShopController, logging any error. Parent and Currency come
 * from Init or the inspector and must be set before the first click.
 */
using System;
using RSG;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.Shop
{
    [RequireComponent(typeof(Button))]
    public abstract class PurchaseButtonComponent : MonoBehaviour
    {
        public UnityEngine.GameObject Parent;
        public CURRENCY Currency;

        protected void Start()
        {
            var button = gameObject.GetComponent<Button>();
            button.onClick.AddListener(OnClicked);
        }

        public virtual void Init(UnityEngine.GameObject parent,  CURRENCY currency)
        {
            Parent = parent;
            Currency = currency;
        }
        private void OnClicked()
        {
            MakePurchase();
        }

        /// <summary>
        /// A click always buys a quantity of 1. This throws if Parent has no ShopProductComponent.
        /// The returned promise is Buy's own, so a caller would still see a rejection after the
        /// logging Catch.
        /// </summary>
        private IPromise<ShopProduct> MakePurchase(int quantity = 1)
        {
            var shopProductComponent = Parent.GetComponent<ShopProductComponent>();

            if(shopProductComponent == null)
            {
                throw new Exception("The ShopSelf Prefab does not have a ShopProductComponent script attached");
            }

            var promise = ShopController.Buy(shopProductComponent.Product, Currency, quantity);
            promise.Catch((error) => {
                Debug.Log(error);
            });
            return promise;
        }
    }
}
