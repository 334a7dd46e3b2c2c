/*
 * Pairs a list of shop products with a user profile. Init reads the "products" array and the
 * "profile" object, and ToJSON writes them back under the same keys, so the object round-trips
 * through JSON.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    public class AchievementReward : JSONBasedClass
    {
        public AchievementReward()
        {
        }

        public AchievementReward(List<ShopProduct> products, SelfUser user)
        {
            Products = products;
            User = user;
        }

        public List<ShopProduct> Products { get; private set; }
        public SelfUser User { get; private set; }

        public override void Init(JSONObject json)
        {
            Products = json["products"].AsArray.ConvertIntoList<ShopProduct>();
            User = json["profile"].AsObject.ConvertInto<SelfUser>();
        }

        public override JSONObject ToJSON()
        {
            var productsObjects = new JSONArray();
            // Each product is added to the array as the object itself.
            foreach (var product in Products)
                productsObjects.Add(product);

            var json = new JSONObject
            {
                {"products", productsObjects},
                {"profile", User}
            };

            return json;
        }
    }
}
