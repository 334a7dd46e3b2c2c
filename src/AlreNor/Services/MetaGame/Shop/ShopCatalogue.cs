using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using RSG;

namespace AlreNor.Services.MetaGame.Shop
{
    // The shop's categories with the player's ownership. JSON: {categories [ShopCategory], is_complete, skipped_empty_categories};
    // a catalogue without is_complete (one from the server) counts as complete.
    public class ShopCatalogue : JSONBasedClass
    {
        public const string CACHE_KEY = "SHOP_CATALOGUE";
        public const string ADMIN_CACHE_KEY = "SHOP_ADMIN_CATALOGUE";

        public ShopCatalogue()
        {
            Catalogue = new Dictionary<string, ShopCategory>();
        }

        public Dictionary<string, ShopCategory> Catalogue { get; private set; }
        public bool IsComplete { get; private set; }
        // Set when the server left out the empty categories: they are then asked for separately.
        public bool SkippedEmptyCategories { get; private set; }

        public override void Init(JSONObject json)
        {
            Catalogue = new Dictionary<string, ShopCategory>();
            foreach (var node in json["categories"].Children)
            {
                var category = new ShopCategory(node.AsObject);
                Catalogue[category.CategoryId] = category;
            }
            IsComplete = !json.Has("is_complete") || json["is_complete"];
            SkippedEmptyCategories = json["skipped_empty_categories"];
        }

        public override JSONObject ToJSON()
        {
            var categories = new JSONArray();
            foreach (var category in Catalogue.Values) categories.Add(category.ToJSON());
            return new JSONObject
            {
                { "categories", categories },
                { "is_complete", IsComplete },
                { "skipped_empty_categories", SkippedEmptyCategories }
            };
        }

        public void SetToComplete()
        {
            IsComplete = true;
            SkippedEmptyCategories = false;
        }

        public void Save(bool isAdmin = false)
        {
            DataCache.CacheOne(isAdmin ? ADMIN_CACHE_KEY : CACHE_KEY, this, 3, TIME_UNIT.Hours);
        }

        // Merges the category into the one of the same id, or adds it; then saves.
        public void AddCategory(ShopCategory category, bool isAdmin)
        {
            if (Catalogue.TryGetValue(category.CategoryId, out var current)) current.Merge(category);
            else Catalogue[category.CategoryId] = category;
            Save(isAdmin);
        }

        // Merges the product into its category (an incomplete one is made when missing) and saves; resolves the catalogue's product.
        public IPromise<ShopProduct> AddProduct(ShopProduct product, bool isAdmin = false)
        {
            if (product == null) return Promise<ShopProduct>.Resolved(null);
            if (!Catalogue.TryGetValue(product.CategoryId, out var category))
            {
                category = new ShopCategory(new JSONObject { { "category_id", product.CategoryId }, { "is_complete", false } });
                Catalogue[product.CategoryId] = category;
            }
            if (category.Products.TryGetValue(product.ProductId, out var current) && ReferenceEquals(current, product))
                return Promise<ShopProduct>.Resolved(current);
            var added = category.AddProduct(product);
            Save(isAdmin);
            return Promise<ShopProduct>.Resolved(added);
        }

        // Gives the quantity to a product not owned yet; an owned product keeps what it has.
        public IPromise<ShopProduct> SetProductQuantity(ShopProductRef productRef)
        {
            return productRef.GetShopProduct().Then(product => product.IsOwned
                ? Promise<ShopProduct>.Resolved(product)
                : product.AddQuantity(productRef.Quantity).Then(quantity => product));
        }

        // Adds the quantity when the product may take more (CheckAuthorizedToAddQuantity) and resolves whether it did.
        // No currency is kept on this side, so a refused add is not compensated here whatever useCompensation says.
        public IPromise<bool> TryAddProductQuantity(ShopProduct product, int quantity, bool useCompensation)
        {
            return product.CheckAuthorizedToAddQuantity().Then(authorized => authorized
                ? product.AddQuantity(quantity).Then(productQuantity => true)
                : Promise<bool>.Resolved(false));
        }

        // Adds the ref's quantity to its product: always when forced, else as TryAddProductQuantity does. Resolves the product.
        public IPromise<ShopProduct> AddProductQuantity(ShopProductRef productRef, bool force = false, bool useCompensation = true)
        {
            return productRef.GetShopProduct().Then(product => force
                ? product.AddQuantity(productRef.Quantity).Then(quantity => product)
                : TryAddProductQuantity(product, productRef.Quantity, useCompensation).Then(added => product));
        }
    }
}
