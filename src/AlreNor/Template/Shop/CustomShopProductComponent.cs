/*
 * Shows one product in the shop. It sets the title, loads the icon asynchronously and swaps it in
 * for the placeholder, then rebuilds the purchase buttons. Old buttons are destroyed, and one
 * CustomPurchaseButtonComponent is created for each price whose Amount is not zero. Each button
 * receives this game object and that price's currency.
 */
using System;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Shop
{
    public class CustomShopProductComponent : ShopProductComponent
    {
        public Text ProductTitle;
        public Image ProductImage;
        public GameObject PurchaseButtonPrefab;
        
        //The layout Component that we want to inject purchase buttons into.
        public GameObject PurchaseButtonsContainer;
        
        public Image ProductPlaceHolder;
        
        public CustomShopProductComponent(ShopProduct product) : base(product){}
        
        public override void Init(ShopProduct product)
        {
            base.Init(product);

            if (ProductTitle != null)
                ProductTitle.text = this.Product.ProductId;
            
            // Icon failures are only logged. The null checks let a prefab leave out the image or
            // the placeholder.
            this.Product.GetIcon()
                .Then(sprite =>
                {
                    if (this.ProductPlaceHolder != null)
                        this.ProductPlaceHolder.gameObject.SetActive(false);

                    if (this.ProductImage == null) return;
                    this.ProductImage.gameObject.SetActive(true);
                    this.ProductImage.sprite = sprite;
                }).Catch(Debug.Log);

            //Cleaning purchase buttons
            if (this.PurchaseButtonsContainer != null)
                foreach (var child in this.PurchaseButtonsContainer.GetChildren())
                    Destroy(child);
            
            //Filling Ui with purchase button;
            if (PurchaseButtonPrefab == null || PurchaseButtonsContainer == null) return;
            foreach (var productPrice in this.Product.GetPrices().Values)
            {
                // A zero amount gets no button. For example, a product priced 0 in one currency
                // and 50 in another shows a single button.
                if (productPrice.Amount == 0)
                    continue;
                
                var purchaseButton = Instantiate(PurchaseButtonPrefab, PurchaseButtonsContainer.transform);
                var comp = purchaseButton.GetComponent<CustomPurchaseButtonComponent>();
                if (comp == null)
                    throw new Exception(
                        "The ShopProduct Prefab does not have a ShopProductComponent script attached");
                // Passing this game object lets the button find this component and read the
                // product's price for its own currency.
                comp.Init(this.gameObject, productPrice.Currency);
            }
        }
        
    }
}
