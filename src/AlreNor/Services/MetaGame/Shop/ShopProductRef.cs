/*
 * Names a product by its category and product ids, with a quantity. The ref reads and writes these
 * as JSON and looks the product up through ShopController when asked.
 */
using AlreNor.Libs.JSON;
using RSG;

namespace AlreNor.Services.MetaGame.Shop
{
    // A quantity of a product named by its ids, JSON {category_id, product_id, quantity} (one when no quantity is given).
    public class ShopProductRef : JSONBasedClass
    {
        public ShopProductRef()
        {
        }

        public ShopProductRef(JSONObject json)
        {
            Init(json);
        }

        public string CategoryId { get; private set; }
        public string ProductId { get; private set; }
        public int Quantity { get; private set; }

        public override void Init(JSONObject json)
        {
            CategoryId = json["category_id"];
            ProductId = json["product_id"];
            // Only a missing key gives the default of one. A quantity present as 0 stays 0.
            Quantity = json.Has("quantity") ? json["quantity"] : 1;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "category_id", CategoryId },
                { "product_id", ProductId },
                { "quantity", Quantity }
            };
        }

        public IPromise<ShopProduct> GetShopProduct()
        {
            // The ref holds no product itself; each call asks the controller again.
            return ShopController.GetProduct(CategoryId, ProductId);
        }
    }
}
