/*
 * Shows one product on an inventory shelf. Init fills in the title, quantity, badge and selection
 * state, then swaps the placeholder for the icon once the icon promise resolves. A click asks the
 * Master shelves component to clear every selection in the product's category, marks this item as
 * selected, and asks ShopController to activate the product. _clicked stays true until that
 * activation promise resolves.
 */
using AlreNor.Services.MetaGame.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Inventory
{
    public class CustomInventoryProductComponent : ShopProductComponent
    {
        public TextMeshProUGUI            ProductTitle;
        public Image                      ProductImage;
        public Image                      ProductPlaceHolder;
        public Image                      Overlay;
        public CustomInventoryShelvesComponent Master;
        public Image                      SelectedOverlay;
        public GameObject                 Badge;
        public TextMeshProUGUI            Amount;

        /// <summary>
        /// Mirrors whether SelectedOverlay is shown. Master.Refresh reads this value to find which
        /// items to unselect.
        /// </summary>
        public bool Selected { get; private set; }
        private bool _clicked = false;

        public CustomInventoryProductComponent(ShopProduct product) : base(product){}

        public override void Init(ShopProduct product)
        {
            base.Init(product);
            
            // The overlay is hidden only for owned products; otherwise it keeps whatever state the
            // prefab gave it.
            if (product.IsOwned)
                Overlay.gameObject.SetActive(false);

            Amount.text = product.Quantity.ToString();
            
            if(product.Activated)
                SetSelected();
            
            // The badge appears only when the product is owned and its category allows owning more
            // than one.
            if(product.IsOwned && product.Category.MultiOwnership)
                ShowBadge();
            
            ProductTitle.text = this.Product.ProductId;
            
            this.Product.GetIcon()
                .Then(sprite => {
                    ProductPlaceHolder.gameObject.SetActive(false);
                    ProductImage.gameObject.SetActive(true);
                    return ProductImage.sprite = sprite;
                });
        }

        public void ShowBadge()
        {
            Badge.SetActive(true);
        }
        
        public void SetSelected()
        {
            Selected = true;
            SelectedOverlay.gameObject.SetActive(true);
        }

        public void UnSelect()
        {
            Selected = false;
            SelectedOverlay.gameObject.SetActive(false);
        }

        public void OnClick()
        {
            if (!Product.IsOwned && !Product.Category.MultiOwnership && !_clicked)
                return;
            
            _clicked = true;
            // Refresh must run before SetSelected, because it clears every selected item in the
            // category, this one included. In the other order, nothing would end up selected.
            Master.Refresh(Product.Category);
            SetSelected();
            ShopController.ActivateProduct(Product).Then(catalog => { _clicked = false; });
        }
    }
}
