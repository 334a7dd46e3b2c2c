using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Shop
{
    // A product of the catalogue with the player's ownership. JSON: {category_id, product_id, order, level, tags, not_buyable,
    // icon_url, prices {iap|premium_currency|soft_currency|coins: amount}, assets {name: {url}}, quantity, activated};
    // the keys it does not read (e.g. a chest's) are kept as they came.
    public class ShopProduct : JSONBasedClass, IComparable<ShopProduct>
    {
        // Rarity levels, as the chests' level probabilities count them.
        public enum LEVELS
        {
            COMMON,
            RARE,
            EPIC,
            LEGENDARY
        }

        private JSONObject _json;

        public ShopProduct()
        {
            Prices = new Dictionary<CURRENCY, ShopProductPrice>();
            Assets = new Dictionary<string, ShopProductAsset>();
            Tags = new List<string>();
        }

        public ShopProduct(JSONObject json, ShopCategory category) : this()
        {
            Init(json, category);
        }

        public string ProductId { get; private set; }
        public string CategoryId { get; private set; }
        public ShopCategory Category { get; private set; }
        public int Quantity { get; private set; }
        public bool Activated { get; set; }
        public bool IsOwned => Quantity > 0;
        public bool NotBuyable { get; private set; }
        public int Order { get; private set; }
        public LEVELS Level { get; private set; }
        public List<string> Tags { get; private set; }
        public string IconURL { get; private set; }
        public Dictionary<string, ShopProductAsset> Assets { get; private set; }
        public Dictionary<CURRENCY, ShopProductPrice> Prices { get; private set; }

        // Keeps the category the product already has (products built alone have none).
        public override void Init(JSONObject json)
        {
            Init(json, Category);
        }

        public virtual void Init(JSONObject json, ShopCategory category)
        {
            _json = json;
            Category = category;
            ProductId = json["product_id"];
            CategoryId = json.Has("category_id") ? (string)json["category_id"] : category?.CategoryId;
            Quantity = json["quantity"];
            Activated = json["activated"];
            NotBuyable = json["not_buyable"];
            Order = json["order"];
            Level = (LEVELS)json["level"].AsInt;
            IconURL = json["icon_url"];
            Tags = json["tags"].Children.Select(tag => tag.AsString).ToList();
            Assets = json["assets"].AsObject?.ConvertIntoDictionary<ShopProductAsset>() ?? new Dictionary<string, ShopProductAsset>();
            Prices.Clear();
            foreach (CURRENCY currency in Enum.GetValues(typeof(CURRENCY)))
            {
                var amount = json["prices"][CURRENCY_METHODS.GetString(currency)];
                if (amount != null) Prices[currency] = new ShopProductPrice(currency, amount);
            }
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject();
            if (_json != null)
            {
                foreach (var field in _json) json.Add(field.Key, field.Value);
            }
            var prices = new JSONObject();
            foreach (var price in Prices.Values) prices.Add(CURRENCY_METHODS.GetString(price.Currency), price.Amount);
            return json.Add("product_id", ProductId)
                .Add("category_id", CategoryId)
                .Add("quantity", Quantity)
                .Add("activated", Activated)
                .Add("not_buyable", NotBuyable)
                .Add("order", Order)
                .Add("level", (int)Level)
                .Add("tags", Tags.Select(tag => (JSONNode)tag).SetIntoJSONArray())
                .Add("icon_url", IconURL)
                .Add("assets", Assets.ConvertToJSON())
                .Add("prices", prices);
        }

        // Takes the fields the other product was built with (at their current values) and keeps its own other fields.
        internal void MergeFrom(ShopProduct other, ShopCategory category)
        {
            var json = ToJSON();
            var otherJson = other.ToJSON();
            foreach (var key in (other._json ?? otherJson).Keys) json.Add(key, otherJson[key]);
            Init(json, category);
        }

        // By order, then by id.
        public int CompareTo(ShopProduct other)
        {
            if (ReferenceEquals(other, null)) return 1;
            return Order != other.Order ? Order.CompareTo(other.Order) : string.CompareOrdinal(ProductId, other.ProductId);
        }

        // The amount in that currency, 0 when the product has no price in it.
        public int GetPrice(CURRENCY currency)
        {
            return Prices.TryGetValue(currency, out var price) ? price.Amount : 0;
        }

        public Dictionary<CURRENCY, ShopProductPrice> GetPrices()
        {
            return Prices;
        }

        public IPromise<Sprite> GetIcon()
        {
            return Media.GetSprite(IconURL);
        }

        // Whether the product may take more: a product of a category without multi ownership is owned once at most.
        public virtual IPromise<bool> CheckAuthorizedToAddQuantity()
        {
            return Promise<bool>.Resolved(Category == null || Category.MultiOwnership || !IsOwned);
        }

        // Adds (or removes, when negative) a quantity, never below 0; a product no longer owned is no longer activated.
        // Saves the catalogue unless save is false. Resolves the new quantity.
        public IPromise<int> AddQuantity(int quantity, bool save = true)
        {
            Quantity = Math.Max(0, Quantity + quantity);
            if (Quantity == 0) Activated = false;
            if (!save) return Promise<int>.Resolved(Quantity);
            return ShopSDK.GetCatalogue(false, false, true).Then(catalogue =>
            {
                catalogue.Save();
                return Quantity;
            });
        }

        // The achievement threshold whose prize is this product, null when none is.
        public IPromise<AchievementThreshold> GetAchievementThreshold()
        {
            return AchievementsController.GetAll().Then(catalogue => catalogue.Achievements.Values
                .Where(achievement => achievement.Thresholds != null)
                .SelectMany(achievement => achievement.Thresholds)
                .FirstOrDefault(threshold => threshold.Prize != null && threshold.Prize.CategoryId == CategoryId && threshold.Prize.ProductId == ProductId));
        }
    }
}
