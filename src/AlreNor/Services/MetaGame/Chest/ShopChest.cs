/*
 * Models chest products from the shop's "chests" category and the chests a user owns, each
 * readable from and writable to JSON. ChestSDK fetches chest products through ShopSDK and casts
 * them to ChestProduct. ChestProduct adds a list of ChestElement drop tables and an activation
 * time on top of ShopProduct. Each ChestElement holds Probability entries plus per-level weights,
 * and UserChest adds ownership and activation state. ChestProduct, ChestElement and Probability
 * read in Init the same keys their ToJSON writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
namespace AlreNor.Services.MetaGame.Chest
{
  
    class ChestSDK
    {
        /// <summary>
        /// Loads the "chests" category in its ordered product order and casts each product to
        /// ChestProduct, so every product there must have been built as a ChestProduct; isAdmin
        /// goes to ShopSDK unchanged.
        /// </summary>
        internal static IPromise<List<ChestProduct>> GetChests(bool isAdmin = false)
        {
            return AlreNor.Services.MetaGame.Shop.ShopSDK.GetCategory("chests", isAdmin).Then(category => category.GetOrderedProducts().Select(e => (ChestProduct)e).ToList());
        }

        /// <summary>
        /// Fetches one product by id from the "chests" category, typed as ChestProduct by ShopSDK.
        /// </summary>
        internal static IPromise<ChestProduct> GetChest(string productId, bool isAdmin = false)
        {
            return AlreNor.Services.MetaGame.Shop.ShopSDK.GetProduct<ChestProduct>("chests", productId, isAdmin);
        }
    }

    public class ChestProduct : ShopProduct
    {
        public List<ChestElement> ChestElements { get; private set; }
        public int ActivationTime { get; private set; }
        public ChestProduct() : base()
        {

        }
        public ChestProduct(AlreNor.Libs.JSON.JSONObject json, AlreNor.Services.MetaGame.Shop.ShopCategory category) : base(json, category)
        {
        }

        public override void Init(AlreNor.Libs.JSON.JSONObject json, ShopCategory category)
        {
            base.Init(json, category);
            // Each entry of the "probabilities" array becomes one ChestElement; ToJSON writes the
            // list back under the same key.
            ChestElements = json["probabilities"].AsArray.ConvertIntoList<ChestElement>();
            ActivationTime = json["activationTime"];
        }
        public override JSONObject ToJSON()
        {
            var json = base.ToJSON();
            json.Add("probabilities", ChestElements.ConvertIntoJSONArray<ChestElement>());
            json.Add("activationTime", ActivationTime);
            return json;
        }
        /// <summary>
        /// Resolves true only while the summed Quantity of all owned chests is below the
        /// application's chests.nbSlots. For example, with 3 slots and owned quantities 2 and 1 the
        /// sum is 3, so it logs a warning and resolves false.
        /// </summary>
        public override IPromise<bool> CheckAuthorizedToAddQuantity()
        {
            return ApplicationController.GetSelectedApplication(true).Then(app => ShopController.GetMineCategory("chests").Then(chests =>
                {
                    if (chests.Values.Sum(c => c.Quantity) < (int)app.ModulesConfig["chests"]["nbSlots"])
                    {
                        return true;
                    }
                    else
                    {
                        Debug.LogWarning(new Exception("Your slots are full"));
                        return false;
                    }
                }));
        }
    }

    public class ChestElement : JSONBasedClass
    {
        /// <summary>
        /// LevelProbabilities starts as four zeros, so an element built without Init still has one
        /// weight per level.
        /// </summary>
        public ChestElement()
        {
            Items = new List<Probability>();
            LevelProbabilities = new List<int>() { 0, 0, 0, 0 };
        }

        public List<Probability> Items { get; private set; }
        public List<int> LevelProbabilities { get; private set; }

        public override void Init(JSONObject json)
        {
            // If the "type" conversion yields null, an empty list is used instead.
            Items = json["type"].AsArray.ConvertIntoList<Probability>() ?? new List<Probability>();
            var otherLevels = json["level"].AsArray;
            // Replaces the old weights with the "level" array, then pads with zeros up to four
            // entries. For example, [10, 20] becomes [10, 20, 0, 0], while an array longer than
            // four is kept whole.
            LevelProbabilities.Clear();
            for (var i = 0; i < otherLevels.Count; i++)
            {
                LevelProbabilities.Add(otherLevels[i]);
            }
            for (var i = LevelProbabilities.Count; i < 4; i++)
            {
                LevelProbabilities.Add(0);
            }
        }

        /// <summary>
        /// Writes the items under "type" and every level weight, padding included, under "level".
        /// </summary>
        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject();
            json.Add("type", Items.ConvertIntoJSONArray<Probability>());
            var levels = new JSONArray();
            foreach (var item in LevelProbabilities) levels.Add(item);
            json.Add("level", levels);
            return json;
        }
    }

    public class Probability : JSONBasedClass
    {
        public Probability()
        {
        }

        public string CategoryId { get; private set; }
        public int Quantity { get; private set; }
        public int ItemProbability { get; private set; }

        /// <summary>
        /// Reads one drop entry: the category it draws from, how many, and its weight.
        /// </summary>
        public override void Init(JSONObject json)
        {
            CategoryId = json["category_id"];
            Quantity = json["quantity"];
            ItemProbability = json["probability"];
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "category_id", CategoryId },
                { "quantity", Quantity },
                { "probability", ItemProbability },
            };
        }
    }

    public class UserChest : ChestProduct
    {
        public UserChest() : base()
        {
        }
        public string UserCategoryProductOwnerShipId { get; private set; }
        public string UserCategoryActivatedId { get; private set; }
        public bool IsActivated { get; private set; }
        public double ActivatedAt { get; private set; }
        public List<ShopProductRef> Products { get; private set; }

        /// <summary>
        /// Products is set only when the JSON has a "products" key; otherwise it keeps its previous
        /// value, which is null after the default constructor.
        /// </summary>
        public override void Init(JSONObject json, ShopCategory category)
        {
            base.Init(json, category);
            UserCategoryProductOwnerShipId = json["user_category_product_ownership_id"];
            UserCategoryActivatedId = json["user_category_activated_id"];
            IsActivated = json["activated"];
            ActivatedAt = json["activatedAt"];
            if (json.Has("products"))
            {
                Products = json["products"].AsArray.ConvertIntoList<ShopProductRef>();
            }
        }
        public override JSONObject ToJSON()
        {
            var json = base.ToJSON();
            json.Add("user_category_product_ownership_id", UserCategoryProductOwnerShipId);
            json.Add("user_category_activated_id", UserCategoryActivatedId);
            json.Add("activated", IsActivated);
            json.Add("activatedAt", ActivatedAt);
            return json;
        }
    }

}
