using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop
{
    // An asset bundle of a product, JSON {url}; the product keeps its assets by name.
    public class ShopProductAsset : JSONBasedClass
    {
        public string Url { get; private set; }

        public override void Init(JSONObject json)
        {
            Url = json["url"];
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject { { "url", Url } };
        }

        public IPromise<AssetBundle> GetAssetBundle()
        {
            return Media.GetAssetBundle(Url);
        }
    }
}
