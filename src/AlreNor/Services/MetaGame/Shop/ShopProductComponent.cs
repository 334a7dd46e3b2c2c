/*
 * Base for shop product views: it holds the ShopProduct given to Init, and an override that skips
 * the base call leaves Product unset.
 */
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop
{
    public abstract class ShopProductComponent : MonoBehaviour
    {
        public ShopProductComponent(ShopProduct product)
        {
            Init(product);
        }
        public ShopProduct Product{ get; private set; }
        public virtual void Init(ShopProduct product)
        {
            Product = product;
        }
    }
}
