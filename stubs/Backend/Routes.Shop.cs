// Stand-in for the studio's game server: shop routes (catalogue with the user's ownership, buy, activate, use, unlock) over Data/shop_catalogue.json. Not the real backend.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend
{
	public partial class State
	{
		// Data/shop_catalogue.json: {categories: [{category_id, name, buyable, multi_ownership, multi_activations, products: [..]}]}. The admin chest routes change it.
		public JsonObject ShopCatalogue { get; set; }
	}

	public partial class User
	{
		// Owned quantities by "category_id/product_id" (chests are counted from ShopChests).
		public Dictionary<string, int> ShopQuantities { get; } = new Dictionary<string, int>();
		// "category_id/product_id" of the activated products.
		public HashSet<string> ShopActivated { get; } = new HashSet<string>();
		// Set once the app's starting inventory was given.
		public bool ShopStarted { get; set; }
	}

	public partial class BackendServer
	{
		// The host the catalogue file's URLs name; they are answered with this server's own prefix.
		const string DataPrefix = "http://127.0.0.1:3000/";
		// A 1x1 transparent PNG, served for every /media/ icon of the catalogue.
		static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

		partial void RegisterShopRoutes()
		{
			State.ShopCatalogue = ReadData("shop_catalogue.json").AsObject();
			foreach (JsonObject category in ShopCategories())
				foreach (JsonNode product in category["products"].AsArray())
				{
					ServeIcon((string)product["icon_url"]);
					foreach (KeyValuePair<string, JsonNode> asset in product["assets"]?.AsObject() ?? new JsonObject())
						ServeSkinBundle((string)asset.Value["url"], (string)product["product_id"]);
				}

			Route("/shop/product/get/all/ownership", r => new JsonObject { ["products"] = CatalogueJson(r.NeedUser()) });
			Route("/admin/shop/product/get/all", r => { r.NeedMember(); return new JsonObject { ["products"] = CatalogueJson(null) }; });
			Route("/shop/category/get/all", r => new JsonObject { ["categories"] = CategoriesJson(r.NeedUser()) });
			Route("/admin/shop/category/get/all", r => { r.NeedMember(); return new JsonObject { ["categories"] = CategoriesJson(null) }; });
			Route("/shop/product/get/category", r => CategoryJson(r.NeedUser(), ShopCategory(r.Require("category_id")), null));
			Route("/admin/shop/category/get/one", r => { r.NeedMember(); return new JsonObject { ["category"] = CategoryJson(null, ShopCategory(r.Require("category_id")), null) }; });
			Route("/shop/product/get/category/level", r => CategoryJson(r.NeedUser(), ShopCategory(r.Require("category_id")), r.Int("level", 0)));
			Route("/admin/shop/product/get/category/level", r => { r.NeedMember(); return CategoryJson(null, ShopCategory(r.Require("category_id")), r.Int("level", 0)); });
			Route("/shop/product/get/one", r => new JsonObject { ["product"] = ProductJson(r.NeedUser(), r.Require("category_id"), r.Require("product_id")) });
			Route("/admin/shop/product/get/one", r => { r.NeedMember(); return new JsonObject { ["product"] = ProductJson(null, r.Require("category_id"), r.Require("product_id")) }; });
			Route("/shop/product/buy", BuyProduct);
			Route("/shop/product/activate", ActivateProduct);
			Route("/shop/product/use", UseProduct);
			Route("/signed/shop/product/unlock", r => new JsonObject { ["product"] = GrantProduct(SignedUser(r), r.Require("category_id"), r.Require("product_id"), r.Int("quantity", 1)) });
			Route("/signed/shop/product/unlock/multiple", UnlockProducts);
		}

		// The product as the client reads it, with that user's quantity and activation (none for a null user).
		internal JsonObject ProductJson(User user, string categoryId, string productId)
		{
			JsonObject category = ShopCategory(categoryId);
			return ProductJson(user, category, ShopProduct(category, productId));
		}

		// Adds quantity to what the user owns and answers the product as ProductJson does.
		internal JsonObject GrantProduct(User user, string categoryId, string productId, int quantity)
		{
			JsonObject category = ShopCategory(categoryId);
			ShopProduct(category, productId);
			AddQuantity(user, category, productId, quantity);
			return ProductJson(user, categoryId, productId);
		}

		JsonObject ProductJson(User user, JsonObject category, JsonObject product)
		{
			JsonObject json = JsonNode.Parse(product.ToJsonString().Replace(DataPrefix, Prefix)).AsObject();
			string categoryId = (string)category["category_id"], productId = (string)product["product_id"];
			json["category_id"] = categoryId;
			json["quantity"] = Quantity(user, categoryId, productId);
			json["activated"] = user != null && user.ShopActivated.Contains(categoryId + "/" + productId);
			return json;
		}

		// A category without its products, then its products (only those of `level` when one is given: the answer is then incomplete).
		JsonObject CategoryJson(User user, JsonObject category, int? level)
		{
			JsonObject json = new JsonObject();
			foreach (KeyValuePair<string, JsonNode> field in category)
				if (field.Key != "products") json[field.Key] = field.Value?.DeepClone();
			json["is_complete"] = level == null;
			if (level != null) json["completed_levels"] = new JsonArray(level.Value);
			json["products"] = new JsonArray(category["products"].AsArray()
				.Where(p => level == null || ((int?)p["level"] ?? 0) == level)
				.Select(p => (JsonNode)ProductJson(user, category, p.AsObject())).ToArray());
			return json;
		}

		JsonArray CategoriesJson(User user)
		{
			return new JsonArray(ShopCategories().Select(c => (JsonNode)CategoryJson(user, c, null)).ToArray());
		}

		// The catalogue object; an empty category is left out and flagged, as the client then asks for the categories.
		JsonObject CatalogueJson(User user)
		{
			JsonArray categories = new JsonArray();
			foreach (JsonObject category in ShopCategories())
				if (category["products"].AsArray().Count > 0) categories.Add(CategoryJson(user, category, null));
			return new JsonObject { ["categories"] = categories, ["is_complete"] = true, ["skipped_empty_categories"] = categories.Count < ShopCategories().Count() };
		}

		IEnumerable<JsonObject> ShopCategories()
		{
			return State.ShopCatalogue["categories"].AsArray().OfType<JsonObject>();
		}

		JsonObject ShopCategory(string categoryId)
		{
			JsonObject category = ShopCategories().FirstOrDefault(c => (string)c["category_id"] == categoryId);
			if (category == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown category " + categoryId);
			return category;
		}

		static JsonObject ShopProduct(JsonObject category, string productId)
		{
			JsonObject product = category["products"].AsArray().OfType<JsonObject>().FirstOrDefault(p => (string)p["product_id"] == productId);
			if (product == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown product " + productId);
			return product;
		}

		void ServeIcon(string url)
		{
			int media = url == null ? -1 : url.IndexOf("/media/");
			if (media >= 0) State.Media[url.Substring(media + "/media/".Length)] = BlankPng;
		}

		// A product's asset bundle (a zip archive, as the engine stand-in reads bundles): the game's skin scriptable
		// with its two animator controllers and its falling sprite, all blank.
		void ServeSkinBundle(string url, string productId)
		{
			int media = url == null ? -1 : url.IndexOf("/media/");
			if (media < 0) return;
			MemoryStream bundle = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(bundle, ZipArchiveMode.Create, true))
			{
				JsonObject scriptable = new JsonObject
				{
					["type"] = "PlayerSkinScriptable",
					["name"] = productId,
					["animatorController"] = productId,
					["danceAnimatorController"] = productId + "_dance",
					["fallingSprite"] = productId + "_falling"
				};
				AddEntry(zip, "assets/prefabs/players/scriptableskins/" + productId + ".asset", Encoding.UTF8.GetBytes(scriptable.ToJsonString()));
				AddEntry(zip, productId + ".controller", new byte[0]);
				AddEntry(zip, productId + "_dance.controller", new byte[0]);
				AddEntry(zip, productId + "_falling.png", BlankPng);
			}
			State.Media[url.Substring(media + "/media/".Length)] = bundle.ToArray();
		}

		static void AddEntry(ZipArchive zip, string name, byte[] content)
		{
			using (Stream stream = zip.CreateEntry(name).Open())
				stream.Write(content, 0, content.Length);
		}

		int Quantity(User user, string categoryId, string productId)
		{
			StartShop(user);
			int quantity;
			if (user == null) return 0;
			if (categoryId == "chests") return user.ShopChests.Count(c => c.ProductId == productId);
			return user.ShopQuantities.TryGetValue(categoryId + "/" + productId, out quantity) ? quantity : 0;
		}

		// A unique product (no multi_ownership) is owned once at most, chests become chest records within the slots, and a product no longer owned is no longer activated.
		void AddQuantity(User user, JsonObject category, string productId, int delta)
		{
			string categoryId = (string)category["category_id"], key = categoryId + "/" + productId;
			int quantity = Math.Max(0, Quantity(user, categoryId, productId) + delta);
			if ((bool?)category["multi_ownership"] != true) quantity = Math.Min(quantity, 1);
			if (categoryId == "chests") AddChests(user, productId, quantity - Quantity(user, categoryId, productId));
			else user.ShopQuantities[key] = quantity;
			if (Quantity(user, categoryId, productId) == 0) user.ShopActivated.Remove(key);
		}

		// Gives a user, on first sight, the content of the pack the app record names in modules.shop.starting_inventory.
		void StartShop(User user)
		{
			if (user == null || user.ShopStarted) return;
			user.ShopStarted = true;
			string packId = State.Applications.Values.Select(a => (string)a["modules"]?["shop"]?["starting_inventory"]).FirstOrDefault(id => id != null);
			if (packId == null) return;
			foreach (JsonNode item in ShopProduct(ShopCategory("product_packs"), packId)["content"].AsArray())
				GrantProduct(user, (string)item["category_id"], (string)item["product_id"], (int?)item["quantity"] ?? 1);
		}

		// "soft", "premium", "coins", "iap" (the client's CURRENCY in lower case) name the prices soft_currency, premium_currency, coins, iap.
		static int Price(JsonObject product, string currency)
		{
			string key = currency == "soft" || currency == "premium" ? currency + "_currency" : currency;
			return (int?)product["prices"]?[key] ?? 0;
		}

		User SignedUser(Request r)
		{
			User user = r.NeedUser();
			r.Require("signature");
			r.Require("timestamp");
			return user;
		}

		// The payment is the client's; the product must have a price in that currency. {products: [product]}
		JsonObject BuyProduct(Request r)
		{
			User user = r.NeedUser();
			JsonObject category = ShopCategory(r.Require("category_id"));
			JsonObject product = ShopProduct(category, r.Require("product_id"));
			string currency = r.Require("currency");
			if (Price(product, currency) <= 0) throw new ApiError(ApiError.UNKNOWN_ERROR, "This product has no price in " + currency);
			AddQuantity(user, category, (string)product["product_id"], Math.Max(1, r.Int("quantity", 1)));
			return new JsonObject { ["products"] = new JsonArray(ProductJson(user, category, product)) };
		}

		// Applies the category's multi_activations rule: AlwaysAllow, AlwaysDeny (refused while another product is active) or DeactivatePrevious.
		JsonObject ActivateProduct(Request r)
		{
			User user = r.NeedUser();
			JsonObject category = ShopCategory(r.Require("category_id"));
			string categoryId = (string)category["category_id"], productId = (string)ShopProduct(category, r.Require("product_id"))["product_id"];
			if (Quantity(user, categoryId, productId) < 1) throw new ApiError(ApiError.UNKNOWN_ERROR, "Trying to activate a product that is not owned");
			string key = categoryId + "/" + productId;
			List<string> others = user.ShopActivated.Where(k => k.StartsWith(categoryId + "/") && k != key).ToList();
			string rule = (string)category["multi_activations"];
			if (rule == "AlwaysDeny" && others.Count > 0) throw new ApiError(ApiError.ALREADY_OPERATED, "Multi activations are not allowed");
			if (rule == "DeactivatePrevious") others.ForEach(k => user.ShopActivated.Remove(k));
			user.ShopActivated.Add(key);
			return new JsonObject { ["product"] = ProductJson(user, categoryId, productId) };
		}

		JsonObject UseProduct(Request r)
		{
			User user = r.NeedUser();
			JsonObject category = ShopCategory(r.Require("category_id"));
			string categoryId = (string)category["category_id"], productId = (string)ShopProduct(category, r.Require("product_id"))["product_id"];
			int quantity = Math.Max(1, r.Int("quantity", 1));
			if (Quantity(user, categoryId, productId) < quantity) throw new ApiError(ApiError.UNKNOWN_ERROR, "Trying to consume more products than owned");
			AddQuantity(user, category, productId, -quantity);
			return new JsonObject { ["product"] = ProductJson(user, categoryId, productId) };
		}

		// products: JSON text of [{category_id, product_id, quantity}]. {products: [product]}
		JsonObject UnlockProducts(Request r)
		{
			User user = SignedUser(r);
			JsonArray refs = r.Json("products") as JsonArray;
			if (refs == null) throw new ApiError(ApiError.UNGIVEN_X, "products not given");
			return new JsonObject { ["products"] = new JsonArray(refs.Select(p => (JsonNode)GrantProduct(user, (string)p["category_id"], (string)p["product_id"], (int?)p["quantity"] ?? 1)).ToArray()) };
		}
	}
}
