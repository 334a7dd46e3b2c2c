// Stand-in for the studio's game server: chest routes (buy, free chest, activate, open, claim) and the admin chest routes, over the shop's "chests" category. Not the real backend.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	public partial class User
	{
		// The chests the user holds (one per slot), until claimed.
		public List<OwnedChest> ShopChests { get; } = new List<OwnedChest>();
		// Milliseconds since the epoch of the last free chest; 0 when never.
		public long FreeChestClaimedAt { get; set; }
	}

	public class OwnedChest
	{
		public string Id { get; } = State.NewId();
		public string ProductId { get; set; }
		// Set when the unlock timer starts.
		public string ActivationId { get; set; }
		public long ActivatedAt { get; set; }
		// The products drawn when opened ([{category_id, product_id, quantity}]); null before.
		public JsonArray Content { get; set; }
	}

	public partial class BackendServer
	{
		const long FreeChestDelay = 24 * 3600 * 1000L;
		// The action_id of the tokens /signed/ads/reward/video/create records for a watched rewarded ad.
		const string AD_REWARD_ACTION = "DISPLAY_REWARDED";

		partial void RegisterChestRoutes()
		{
			Route("/chest/get/mine", r => new JsonObject { ["chests"] = ChestsJson(r.NeedUser()) });
			Route("/chest/buy", BuyChest);
			Route("/chest/claim/free", ClaimFreeChest);
			Route("/chest/activate", ActivateChest);
			Route("/chest/open", OpenChest);
			Route("/chest/claim", ClaimChest);
			Route("/admin/chest/create", r => SaveChest(r, true));
			Route("/admin/chest/update", r => SaveChest(r, false));
			Route("/admin/chest/remove", RemoveChest);
		}

		static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		// modules.chests.nbSlots of the app record (4 when none says).
		int ChestSlots()
		{
			return State.Applications.Values.Select(a => (int?)a["modules"]?["chests"]?["nbSlots"]).FirstOrDefault(n => n != null) ?? 4;
		}

		// Adds chests within the free slots, or removes the not activated ones first.
		void AddChests(User user, string productId, int delta)
		{
			for (int i = 0; i < delta && user.ShopChests.Count < ChestSlots(); i++)
				user.ShopChests.Add(new OwnedChest { ProductId = productId });
			foreach (OwnedChest chest in user.ShopChests.Where(c => c.ProductId == productId).OrderBy(c => c.ActivationId != null).Take(-delta).ToList())
				user.ShopChests.Remove(chest);
		}

		// A UserChest: the chest product with the ownership, activation and drawn products.
		JsonObject ChestJson(User user, OwnedChest chest)
		{
			JsonObject json = ProductJson(user, "chests", chest.ProductId);
			json["user_category_product_ownership_id"] = chest.Id;
			json["user_category_activated_id"] = chest.ActivationId;
			json["activated"] = chest.ActivationId != null;
			json["activatedAt"] = chest.ActivatedAt;
			if (chest.Content != null) json["products"] = chest.Content.DeepClone();
			return json;
		}

		JsonArray ChestsJson(User user)
		{
			return new JsonArray(user.ShopChests.Select(c => (JsonNode)ChestJson(user, c)).ToArray());
		}

		OwnedChest FindChest(User user, Request r)
		{
			string id = r.Require("user_category_product_ownership_id");
			OwnedChest chest = user.ShopChests.FirstOrDefault(c => c.Id == id);
			if (chest == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown chest " + id);
			return chest;
		}

		void CheckSlots(User user, int quantity)
		{
			if (user.ShopChests.Count + quantity > ChestSlots()) throw new ApiError(ApiError.UNKNOWN_ERROR, "Your slots are full");
		}

		// product_id, currency, quantity: the payment is the client's; refused past the slots. {chests: [..]}
		JsonObject BuyChest(Request r)
		{
			User user = r.NeedUser();
			JsonObject product = ShopProduct(ShopCategory("chests"), r.Require("product_id"));
			string currency = r.Require("currency");
			int quantity = Math.Max(1, r.Int("quantity", 1));
			if (Price(product, currency) <= 0) throw new ApiError(ApiError.UNKNOWN_ERROR, "This chest has no price in " + currency);
			CheckSlots(user, quantity);
			AddChests(user, (string)product["product_id"], quantity);
			return new JsonObject { ["chests"] = ChestsJson(user) };
		}

		// The chest product marked "free", once a day. {chests: chest}
		JsonObject ClaimFreeChest(Request r)
		{
			User user = r.NeedUser();
			if (Now() - user.FreeChestClaimedAt < FreeChestDelay) throw new ApiError(ApiError.ALREADY_OPERATED, "The free chest was already claimed today");
			JsonObject product = ShopCategory("chests")["products"].AsArray().OfType<JsonObject>().FirstOrDefault(p => (bool?)p["free"] == true);
			if (product == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "No free chest");
			CheckSlots(user, 1);
			AddChests(user, (string)product["product_id"], 1);
			user.FreeChestClaimedAt = Now();
			return new JsonObject { ["chests"] = ChestJson(user, user.ShopChests.Last()) };
		}

		// Starts the chest's timer (activationTime seconds); one chest unlocks at a time. {chests: [..]}
		JsonObject ActivateChest(Request r)
		{
			User user = r.NeedUser();
			OwnedChest chest = FindChest(user, r);
			if (chest.ActivationId != null) throw new ApiError(ApiError.ALREADY_OPERATED, "This chest is already activated");
			if (user.ShopChests.Any(c => c.ActivationId != null && c.Content == null)) throw new ApiError(ApiError.ALREADY_OPERATED, "Another chest is being unlocked");
			chest.ActivationId = State.NewId();
			chest.ActivatedAt = Now();
			return new JsonObject { ["chests"] = ChestsJson(user) };
		}

		// Opens an activated chest whose time is over, or any chest at once with the token of a rewarded ad the user watched (each once); draws its products. {chest, chests}
		JsonObject OpenChest(Request r)
		{
			User user = r.NeedUser();
			OwnedChest chest = FindChest(user, r);
			if (chest.Content != null) throw new ApiError(ApiError.ALREADY_OPERATED, "This chest is already open");
			JsonObject product = ShopProduct(ShopCategory("chests"), chest.ProductId);
			string token = r["action_token"];
			if (token != null) TakeActionToken(user, token, AD_REWARD_ACTION);
			else if (chest.ActivationId == null || Now() < chest.ActivatedAt + 1000L * ((int?)product["activationTime"] ?? 0))
				throw new ApiError(ApiError.UNKNOWN_ERROR, "This chest is not ready");
			chest.Content = DrawChest(product);
			return new JsonObject { ["chest"] = ChestJson(user, chest), ["chests"] = ChestsJson(user) };
		}

		// Gives an open chest's products and frees its slot. {chest}
		JsonObject ClaimChest(Request r)
		{
			User user = r.NeedUser();
			OwnedChest chest = FindChest(user, r);
			if (chest.Content == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "This chest is not open");
			JsonObject json = ChestJson(user, chest);
			user.ShopChests.Remove(chest);
			foreach (JsonNode item in chest.Content)
				GrantProduct(user, (string)item["category_id"], (string)item["product_id"], (int)item["quantity"]);
			return new JsonObject { ["chest"] = json };
		}

		// One product per element of "probabilities": a category drawn by its weights ({type: [{category_id, quantity, probability}]}),
		// a level drawn by the weights of "level", then a product of that category at that level (any level when none is).
		JsonArray DrawChest(JsonObject chest)
		{
			JsonArray content = new JsonArray();
			foreach (JsonNode element in chest["probabilities"]?.AsArray() ?? new JsonArray())
			{
				List<JsonNode> types = element["type"]?.AsArray().ToList() ?? new List<JsonNode>();
				JsonNode type = types.Count == 0 ? null : types[Draw(types.Select(t => (int?)t["probability"] ?? 0).ToList())];
				if (type == null) continue;
				int level = Draw((element["level"]?.AsArray().Select(l => (int)l) ?? new int[0]).ToList());
				List<JsonNode> products = ShopCategory((string)type["category_id"])["products"].AsArray().ToList();
				List<JsonNode> atLevel = products.Where(p => ((int?)p["level"] ?? 0) == level).ToList();
				if (atLevel.Count > 0) products = atLevel;
				if (products.Count == 0) continue;
				content.Add(new JsonObject
				{
					["category_id"] = (string)type["category_id"],
					["product_id"] = (string)products[random.Next(products.Count)]["product_id"],
					["quantity"] = (int?)type["quantity"] ?? 1
				});
			}
			return content;
		}

		// An index drawn by weight (0 when all weights are 0).
		int Draw(List<int> weights)
		{
			int total = weights.Sum(), pick = total > 0 ? random.Next(total) : 0;
			for (int i = 0; i < weights.Count; i++)
			{
				if (pick < weights[i]) return i;
				pick -= weights[i];
			}
			return 0;
		}

		// The posted chest fields (ChestProduct.ToJSON; ownership fields dropped); an uploaded `file` becomes its icon. create: {chest}, update: {product}
		JsonObject SaveChest(Request r, bool create)
		{
			r.NeedMember();
			JsonArray products = ShopCategory("chests")["products"].AsArray();
			string id = r.Require("product_id");
			JsonObject product = products.OfType<JsonObject>().FirstOrDefault(p => (string)p["product_id"] == id);
			if (create && product != null) throw new ApiError(ApiError.ALREADY_OPERATED, "Chest " + id + " already exists");
			if (!create && product == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown product " + id);
			if (product == null) products.Add(product = new JsonObject());
			foreach (KeyValuePair<string, JsonNode> field in r.Params())
				if (field.Key != "category_id" && field.Key != "quantity" && field.Key != "activated" && field.Key != "appSlug")
					product[field.Key] = field.Value?.DeepClone();
			byte[] icon;
			if (r.Files.TryGetValue("file", out icon))
			{
				State.Media[id + ".png"] = icon;
				product["icon_url"] = Prefix + "media/" + id + ".png";
			}
			return new JsonObject { [create ? "chest" : "product"] = ProductJson(null, "chests", id) };
		}

		// product_id. {chests: [the chest products left]}
		JsonObject RemoveChest(Request r)
		{
			r.NeedMember();
			JsonArray products = ShopCategory("chests")["products"].AsArray();
			products.Remove(ShopProduct(ShopCategory("chests"), r.Require("product_id")));
			return new JsonObject { ["chests"] = new JsonArray(products.Select(p => (JsonNode)ProductJson(null, ShopCategory("chests"), p.AsObject())).ToArray()) };
		}
	}
}
