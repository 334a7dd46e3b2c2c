/*
 * Models one shop category and its products, built from JSON and merged with later data. Init
 * reads the fields and builds each product through the private AddProduct, which picks the product
 * class from the category id. Merge and the internal AddProduct update a product of the same id in
 * place and keep the existing object. A category can be complete as a whole (IsComplete) or only
 * for some product levels (_completedLevels), and IsLevelComplete checks both. The Extract helpers
 * return new dictionaries keyed by ProductId and leave Products unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Chest;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.Shop
{
    // A category of the catalogue and its products. JSON: {category_id, name, buyable, multi_ownership,
    // multi_activations (a MULTI_ACTIVATION_TYPE name), is_complete, completed_levels [int], products [ShopProduct]}.
    // A category without is_complete counts as complete; one holding only some levels is not.
    public class ShopCategory : JSONBasedClass
    {
        // What activating a product does while others of the category are active.
        public enum MULTI_ACTIVATION_TYPE
        {
            AlwaysAllow,
            AlwaysDeny,
            DeactivatePrevious
        }

        /// <summary>
        /// Levels known to be fully loaded while the category as a whole is incomplete.
        /// </summary>
        private readonly HashSet<ShopProduct.LEVELS> _completedLevels = new HashSet<ShopProduct.LEVELS>();

        public ShopCategory()
        {
            Products = new Dictionary<string, ShopProduct>();
        }

        public ShopCategory(JSONObject json) : this()
        {
            Init(json);
        }

        public string CategoryId { get; private set; }
        public string Name { get; private set; }
        public bool Buyable { get; private set; }
        public bool MultiOwnership { get; private set; }
        public MULTI_ACTIVATION_TYPE MultiActivations { get; private set; }
        public bool IsComplete { get; private set; }
        public Dictionary<string, ShopProduct> Products { get; private set; }

        public override void Init(JSONObject json)
        {
            CategoryId = json["category_id"];
            Name = json["name"];
            Buyable = json["buyable"];
            MultiOwnership = json["multi_ownership"];
            // A missing or unknown name fails TryParse, which leaves the default, AlwaysAllow
            // (value 0). A numeric string such as "2" parses to DeactivatePrevious.
            Enum.TryParse((string)json["multi_activations"], out MULTI_ACTIVATION_TYPE multiActivations);
            MultiActivations = multiActivations;
            IsComplete = !json.Has("is_complete") || json["is_complete"];
            // Cleared first, so a second Init does not keep levels from an earlier JSON.
            _completedLevels.Clear();
            foreach (var level in json["completed_levels"].Children) _completedLevels.Add((ShopProduct.LEVELS)level.AsInt);
            // A new dictionary: products from an earlier Init are dropped, not merged. Merge is
            // the way to keep them.
            Products = new Dictionary<string, ShopProduct>();
            foreach (var product in json["products"].Children) AddProduct(product.AsObject);
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "category_id", CategoryId },
                { "name", Name },
                { "buyable", Buyable },
                { "multi_ownership", MultiOwnership },
                { "multi_activations", MultiActivations.ToString() },
                { "is_complete", IsComplete },
                { "completed_levels", _completedLevels.Select(level => (JSONNode)(int)level).SetIntoJSONArray() },
                { "products", Products.Values.ConvertIntoJSONArray() }
            };
        }

        public void SetToIncomplete()
        {
            IsComplete = false;
        }

        /// <summary>
        /// For example, when IsComplete is false and _completedLevels holds only level L, this is
        /// true for L and false for every other level.
        /// </summary>
        public bool IsLevelComplete(ShopProduct.LEVELS level) => IsComplete || _completedLevels.Contains(level);

        public void AddCompletedLevel(ShopProduct.LEVELS level) => _completedLevels.Add(level);

        public Dictionary<string, ShopProduct> ExtractLevel(ShopProduct.LEVELS level) => Extract(product => product.Level == level);

        public Dictionary<string, ShopProduct> ExtractTag(string tag) => Extract(product => product.Tags.Contains(tag));

        // Tag -> the products having it.
        public Dictionary<string, Dictionary<string, ShopProduct>> GroupByTag()
        {
            var groups = new Dictionary<string, Dictionary<string, ShopProduct>>();
            // One ExtractTag pass per distinct tag, so a product with two tags appears in both
            // groups.
            foreach (var tag in Products.Values.SelectMany(product => product.Tags).Distinct()) groups[tag] = ExtractTag(tag);
            return groups;
        }

        public Dictionary<string, ShopProduct> GetOwnedProducts() => Extract(product => product.IsOwned);

        public List<ShopProduct> GetActiveProdcuts() => Products.Values.Where(product => product.Activated).ToList();

        /// <summary>
        /// Sorts with ShopProduct's default comparer, and only when the result is enumerated.
        /// </summary>
        public IEnumerable<ShopProduct> GetOrderedProducts() => Products.Values.OrderBy(product => product);

        private Dictionary<string, ShopProduct> Extract(Func<ShopProduct, bool> predicate) => Products.Values.Where(predicate).ToDictionary(product => product.ProductId);

        // Takes the other's fields and adds or updates its products; complete when either is.
        internal void Merge(ShopCategory other)
        {
            Name = other.Name;
            Buyable = other.Buyable;
            MultiOwnership = other.MultiOwnership;
            MultiActivations = other.MultiActivations;
            IsComplete = IsComplete || other.IsComplete;
            // Union, so a level known on either side stays known after the merge.
            _completedLevels.UnionWith(other._completedLevels);
            foreach (var product in other.Products.Values) AddProduct(product);
        }

        // Updates the product of the same id with the fields the given one has, or adds a copy built with the class this category needs.
        internal ShopProduct AddProduct(ShopProduct product)
        {
            if (Products.TryGetValue(product.ProductId, out var current))
            {
                // If it is the same object there is nothing to merge. Either way the stored
                // instance is returned, so callers hold the catalogue's object.
                if (!ReferenceEquals(current, product)) current.MergeFrom(product, this);
                return current;
            }
            // The given object is never stored: the new one is built from its JSON with this
            // category passed in.
            return AddProduct(product.ToJSON());
        }

        private ShopProduct AddProduct(JSONObject json)
        {
            ShopProduct product;
            switch (CategoryId)
            {
                case "chests": product = new ChestProduct(json, this); break;
                case "product_packs": product = new ShopProductPack(json, this); break;
                default: product = new ShopProduct(json, this); break;
            }
            // Stored under the new product's own ProductId, replacing any product with that id,
            // and returned.
            return Products[product.ProductId] = product;
        }
    }
}
