/*
 * Builds a pack product: the base product's fields plus a list of product references, read from
 * the JSON and written back into it.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.Shop
{
    // A product of the "product_packs" category: the products it holds, JSON "content": [ShopProductRef].
    public class ShopProductPack : ShopProduct
    {
        public ShopProductPack()
        {
        }

        public ShopProductPack(JSONObject json, ShopCategory category) : base(json, category)
        {
        }

        public List<ShopProductRef> Content { get; private set; }

        public override void Init(JSONObject json, ShopCategory category)
        {
            base.Init(json, category);
            // This override also runs from the base constructor through the virtual Init. A null
            // list becomes an empty one, so ToJSON always has a list to convert.
            Content = json["content"].AsArray.ConvertIntoList<ShopProductRef>() ?? new List<ShopProductRef>();
        }

        public override JSONObject ToJSON()
        {
            var json = base.ToJSON();
            json.Add("content", Content.ConvertIntoJSONArray());
            return json;
        }
    }
}
