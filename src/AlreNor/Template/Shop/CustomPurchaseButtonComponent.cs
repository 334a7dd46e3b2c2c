/*
 * Sets up one price button for a product. After the base Init, it finds the ShopProductComponent
 * on Parent, gives AmountCurrencyComponent the currency, and tints the button with that currency's
 * BaseColor when active settings exist. It then writes the product's price in that currency before
 * calling AmountCurrencyComponent.Init.
 */
using System;
using AlreNor.Services.MetaGame.Money.Unity;
using AlreNor.Services.MetaGame.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Shop
{
    public class CustomPurchaseButtonComponent : PurchaseButtonComponent
    {
        public AmountCurrencyComponent AmountCurrencyComponent;
        
        public override void Init(GameObject parent, CURRENCY currency)
        {
            base.Init(parent, currency);
            
            // A parent without a ShopProductComponent throws here, before any text or colour is
            // changed.
            ShopProductComponent productComponent = Parent.GetComponent<ShopProductComponent>();
            if (productComponent == null)
                throw new Exception("The ShopProduct Prefab does not have a ShopProductComponent script attached");
            
            //Init Amount Component
            this.AmountCurrencyComponent.Currency = currency;
            var setting = this.AmountCurrencyComponent.GetActiveSettings();
            if (setting != null)
            {
                // An Image on this button is required. Without one, GetComponent returns null and
                // setting the colour throws.
                var image = this.gameObject.GetComponent<Image>();
                image.color = setting.BaseColor;
            }
            this.AmountCurrencyComponent.CurrencyAmount.text = productComponent.Product.GetPrice(Currency).ToString();
            AmountCurrencyComponent.Init();
        }
    }
}
