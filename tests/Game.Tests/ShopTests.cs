/*
 * Exercises the shop and chest services end to end against a local server that each test reads
 * directly. Every test constructs afresh: the constructor resets the game's statics and saved
 * data, and SignIn then starts the services and binds the server-side user record. The helpers
 * drive the game's promises to settlement and poll the server's state under its lock, so each
 * assertion compares the client's objects with what the server holds. Tests that build screens
 * assemble prefabs in code, step frames so the components fill themselves, then click them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Chest;
using AlreNor.Services.MetaGame.Money.Unity;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Template.Inventory;
using AlreNor.Template.Shop;
using AlreNor.Tools.Extensions;
using Backend;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using User = Backend.User;

namespace Game.Tests
{
	/// <summary>
	/// Joining the "Game" collection shares one ServerFixture, and so one server and its state,
	/// across every test; the assembly also turns off parallel runs, so no two tests touch the
	/// global engine state at once.
	/// </summary>
	[Collection("Game")]
	public class ShopTests
	{
		/// <summary>
		/// Shared with the server's own threads, so every read of server.State here is taken under
		/// its lock.
		/// </summary>
		readonly BackendServer server;
		/// <summary>
		/// Null until SignIn runs, so OnServer, ServerHas and Activate all require SignIn first.
		/// </summary>
		User user;

		/// <summary>
		/// xUnit builds a new instance per test, so each test starts from a fresh launch: statics
		/// restored, PlayerPrefs deleted and StreamingAssets copied anew.
		/// </summary>
		public ShopTests(ServerFixture fixture)
		{
			server = fixture.Server;
			TestHost.NewLaunch();
		}

		void SignIn()
		{
			// InitServices must resolve truthy; the signed-in session's id is then the key into
			// the server's user table.
			Assert.True(TestHost.Wait(SDK.InitServices()));
			lock (server.State) user = server.State.Users[Session.Instance.Id];
		}

		static ShopProduct Product(string categoryId, string productId)
		{
			// Blocks by stepping frames until the product promise settles, and throws
			// RejectedException if it is rejected.
			return TestHost.Wait(ShopController.GetProduct(categoryId, productId));
		}

		static ShopProductRef Ref(string categoryId, string productId, int quantity)
		{
			// The keys mirror the server's product reference shape; UnlockMultipleShopProducts
			// takes a list of these.
			return new ShopProductRef(new JSONObject { { "category_id", categoryId }, { "product_id", productId }, { "quantity", quantity } });
		}

		// The quantity the server holds for the signed-in user ("category/product").
		int OnServer(string key)
		{
			// A missing key reads as 0, so a product never bought and one used down to zero look
			// the same here.
			lock (server.State) return user.ShopQuantities.TryGetValue(key, out int quantity) ? quantity : 0;
		}

		bool ServerHas(string key, int quantity)
		{
			// Polls for up to the default 3000 frames and returns false rather than failing, so
			// callers wrap it in Assert.True.
			return TestHost.Until(() => OnServer(key) == quantity);
		}

		// Activates, then lets the server's answer arrive before the next step (a late answer would undo the next activation's changes).
		void Activate(ShopProduct product)
		{
			// The local promise settles first; the poll below then waits until the server has
			// recorded the key too.
			TestHost.Wait(ShopController.ActivateProduct(product));
			Assert.True(TestHost.Until(() => { lock (server.State) return user.ShopActivated.Contains(product.CategoryId + "/" + product.ProductId); }));
			// The condition is never true, so this always runs the full 20 frames as a fixed
			// delay, and its false result is ignored.
			TestHost.Until(() => false, 20);
		}

		static IPromise<Dictionary<string, ShopProduct>> CategoryLevel(string categoryId, ShopProduct.LEVELS level)
		{
			// ShopSDK is reached by name through reflection; a missing type or method fails here
			// with a null reference rather than at compile time.
			var shopSdk = typeof(ShopController).Assembly.GetType("AlreNor.Services.MetaGame.Shop.ShopSDK");
			// GetCategoryLevel is static (null target) and takes five arguments; only the category
			// and level vary in these tests.
			return (IPromise<Dictionary<string, ShopProduct>>)shopSdk.GetMethod("GetCategoryLevel").Invoke(null, new object[] { categoryId, level, false, null, null });
		}

		static GameObject Child(GameObject parent, string name, bool active = true)
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform);
			// Created active unless told otherwise; the inventory prefab uses inactive children
			// for parts that start hidden.
			child.SetActive(active);
			return child;
		}

		[Fact]
		public void CatalogueCategoriesLevelsTagsAndTypedProductsComeFromTheServer()
		{
			SignIn();
			var catalogue = TestHost.Wait(ShopController.GetCatalogue());
			// The key order is part of the check, so a catalogue returned in another order fails.
			Assert.Equal(new[] { "skins", "spells", "coins", "product_packs", "chests" }, catalogue.Catalogue.Keys);
			Assert.Equal(5, TestHost.Wait(ShopController.GetCategories()).Count);

			var skins = TestHost.Wait(ShopController.GetCategory("skins"));
			Assert.Equal(7, skins.Products.Count);
			Assert.Equal(500, skins.Products["skin_ad_2"].GetPrice(CURRENCY.SOFT));
			// ExtractTag yields the products tagged "levels", three of the seven skins.
			Assert.Equal(new[] { "skin_level_5", "skin_level_10", "skin_level_20" }, skins.ExtractTag("levels").Keys);
			Assert.Equal(new[] { "skin_ad_1", "skin_ad_2" }, skins.GroupByTag()["rewarded"].Keys);

			// A category the catalogue does not hold: one level is asked for, then the whole category.
			catalogue.Catalogue.Remove("skins");
			// With "skins" removed, asking for the RARE level re-creates the category holding only
			// that level's two products, marked incomplete.
			Assert.Equal(new[] { "skin_ad_1", "skin_ad_2" }, TestHost.Wait(CategoryLevel("skins", ShopProduct.LEVELS.RARE)).Keys);
			Assert.False(catalogue.Catalogue["skins"].IsComplete);
			// A full GetCategory on an incomplete category fetches all seven products and flips
			// IsComplete.
			Assert.Equal(7, TestHost.Wait(ShopController.GetCategory("skins")).Products.Count);
			Assert.True(catalogue.Catalogue["skins"].IsComplete);

			// One product, typed by its category, also when the catalogue lacks it.
			var pack = TestHost.Wait(ShopController.GetProduct<ShopProductPack>("product_packs", "starter_pack"));
			// The pack's content lists the products it grants, in this order.
			Assert.Equal(new[] { "basic", "fireball" }, pack.Content.Select(item => item.ProductId));
			catalogue.Catalogue["chests"].Products.Remove("golden_chest");
			// After golden_chest is removed from the catalogue, GetProduct fetches it again and
			// stores it as a ChestProduct, which is what the IsType check that follows asserts.
			Assert.Equal(3600, TestHost.Wait(ShopController.GetProduct<ChestProduct>("chests", "golden_chest")).ActivationTime);
			Assert.IsType<ChestProduct>(catalogue.Catalogue["chests"].Products["golden_chest"]);
		}

		[Fact]
		public void BuyWithASoftCurrencyAddsTheProductAndTheServerAnswerIsMerged()
		{
			SignIn();
			var skin = Product("skins", "skin_ad_1");
			// Marking the skin active on the server first means skin.Activated can only become
			// true through the server's answer being merged into the local product.
			lock (server.State) user.ShopActivated.Add("skins/skin_ad_1");

			// Buy resolves with the very instance passed in, already incremented locally before
			// the server answers.
			Assert.Same(skin, TestHost.Wait(ShopController.Buy(skin, CURRENCY.SOFT)));
			Assert.Equal(1, skin.Quantity);
			Assert.True(ServerHas("skins/skin_ad_1", 1));
			Assert.True(TestHost.Until(() => skin.Activated));

			// BuyUnique adds nothing itself: the quantity comes with the server's answer.
			var other = Product("skins", "skin_ad_2");
			// No polling is needed here: BuyUnique resolves only after the server answer, so the
			// server quantity is already 1.
			var bought = TestHost.Wait(ShopController.BuyUnique(other, CURRENCY.PREMIUM));
			Assert.Equal(1, OnServer("skins/skin_ad_2"));
			Assert.Same(other, bought.Single());
			Assert.Equal(1, other.Quantity);
		}

		[Fact]
		public void AnUnpaidStorePurchaseOrAMissingPriceIsRefusedAndReportedAsAFailedBuy()
		{
			SignIn();
			// The store is initialised with this one product so the IAP buy reaches the store,
			// which declines the payment.
			TestHost.Wait(IAPManager.Init(new List<IAPProduct> { new IAPProduct("skin_ad_1", ProductType.NonConsumable) }));
			// Cleared so the count below sees only this test's two failed buys.
			UnityEngine.Analytics.Analytics.Events.Clear();
			var skin = Product("skins", "skin_ad_1");

			Assert.Contains("PaymentDeclined", TestHost.Rejection(ShopController.Buy(skin, CURRENCY.IAP)).Message);
			Assert.Contains("skin_ad_1", StandInStore.Purchases);
			// The COINS buy is the missing-price case; only its rejection is required, not its
			// message.
			TestHost.Rejection(ShopController.Buy(skin, CURRENCY.COINS));

			Assert.Equal(0, skin.Quantity);
			// One "error buy" event per refused buy: IAP and COINS make 2.
			Assert.Equal(2, UnityEngine.Analytics.Analytics.Events.Count(e => e.name == "error buy" && ((string)e.data["name"]).StartsWith("skin_ad_1")));
			// A value that must stay 0 cannot be polled for, so 30 frames are stepped to let any
			// late server write land before the check.
			for (int i = 0; i < 30; i++) EngineHost.Step();
			Assert.Equal(0, OnServer("skins/skin_ad_1"));
		}

		[Fact]
		public void ABuyMadeOfflineIsKeptAndSentWithTheNextBuyOnceOnline()
		{
			SignIn();
			var settings = TestHost.Wait(WorkspaceSettings.Get());
			var skin = Product("skins", "skin_ad_1");

			// An unresolvable host makes the request fail; the buy still resolves and the request
			// is pooled in the cache under "POOLED_REQUESTS".
			TestHost.Wait(settings.Save(new JSONObject { { "localIP", "offline.invalid" } }));
			TestHost.Wait(ShopController.Buy(skin, CURRENCY.SOFT));
			Assert.True(TestHost.Until(() => AlreNor.Services.DevTools.Cache.DataCache.GetJSONArray("POOLED_REQUESTS")?.Count == 1));
			// The quantity is applied locally even though the server never saw the buy.
			Assert.Equal(1, skin.Quantity);

			TestHost.Wait(settings.Save(new JSONObject { { "localIP", "127.0.0.1" } }));
			TestHost.Wait(ShopController.Buy(Product("skins", "skin_ad_2"), CURRENCY.SOFT));
			Assert.True(ServerHas("skins/skin_ad_1", 1));
			Assert.True(ServerHas("skins/skin_ad_2", 1));
		}

		[Fact]
		public void StartingInventoryUseAndUnlocksChangeQuantitiesHereAndOnTheServer()
		{
			SignIn();
			var fireball = Product("spells", "fireball");
			var basic = Product("skins", "basic");
			// The starting inventory grants 3 fireballs and the basic skin.
			Assert.Equal(3, fireball.Quantity);
			Assert.Equal(1, basic.Quantity);

			// Using all 3 leaves 0, and the server key is written as 0 rather than removed, so
			// ServerHas sees 0 either way.
			TestHost.Wait(ShopController.UseProduct(fireball, 3));
			Assert.Equal(0, fireball.Quantity);
			Assert.True(ServerHas("spells/fireball", 0));

			var freeze = TestHost.Wait(ShopController.UnlockShopProduct("spells", "freeze", 2));
			Assert.Equal(2, freeze.Quantity);
			Assert.True(ServerHas("spells/freeze", 2));
			// Unlocks add to quantities: freeze goes from 2 to 3 and skin_level_5 from 0 to 1.
			TestHost.Wait(ShopController.UnlockMultipleShopProducts(new List<ShopProductRef> { Ref("spells", "freeze", 1), Ref("skins", "skin_level_5", 1) }));
			Assert.Equal(3, freeze.Quantity);
			Assert.Equal(1, Product("skins", "skin_level_5").Quantity);
			Assert.True(ServerHas("spells/freeze", 3));
			Assert.True(ServerHas("skins/skin_level_5", 1));

			// The starting pack is given once: a later launch keeps what was used.
			TestHost.NewLaunch(keepSavedData: true);
			// keepSavedData steps one frame before the reset and keeps PlayerPrefs and
			// StreamingAssets, so the used-up fireballs persist and the pack is not re-granted.
			SignIn();
			Assert.Equal(0, Product("spells", "fireball").Quantity);
		}

		[Fact]
		public void ActivationFollowsTheCategoryMultiActivationRule()
		{
			SignIn();
			var skin = Product("skins", "skin_ad_1");
			// Activation is refused before ownership; unlocking the product below makes it owned.
			Assert.Contains("not owned", TestHost.Rejection(ShopController.ActivateProduct(skin)).Message);
			TestHost.Wait(ShopController.UnlockShopProduct("skins", "skin_ad_1"));
			TestHost.Wait(ShopController.UnlockShopProduct("spells", "freeze"));
			var wooden = TestHost.Wait(ShopController.UnlockShopProduct("chests", "wooden_chest"));
			var golden = TestHost.Wait(ShopController.UnlockShopProduct("chests", "golden_chest"));
			// The server must hold these unlocks before activations are sent, or the activations
			// could arrive first.
			Assert.True(ServerHas("skins/skin_ad_1", 1) && ServerHas("spells/freeze", 1));

			// DeactivatePrevious (skins)
			var basic = Product("skins", "basic");
			// Activate waits for each server acknowledgement so the second activation's
			// deactivation of basic is not overwritten.
			Activate(basic);
			Activate(skin);
			Assert.False(basic.Activated);
			Assert.True(skin.Activated);

			// AlwaysAllow (spells)
			var fireball = Product("spells", "fireball");
			// Freeze was unlocked above; fireball comes from the starting inventory.
			var freeze = Product("spells", "freeze");
			Activate(fireball);
			Activate(freeze);
			Assert.True(fireball.Activated && freeze.Activated);

			// AlwaysDeny (chests)
			Activate(wooden);
			// With wooden active, a second chest is refused and golden stays inactive.
			Assert.Contains("not allowed", TestHost.Rejection(ShopController.ActivateProduct(golden)).Message);
			Assert.False(golden.Activated);
			// basic is absent because activating skin_ad_1 deactivated it on the server too;
			// sorting makes the set comparison order-free.
			lock (server.State) Assert.Equal(new[] { "chests/wooden_chest", "skins/skin_ad_1", "spells/fireball", "spells/freeze" }, user.ShopActivated.OrderBy(key => key));
		}

		[Fact]
		public void ChestsAreClaimedBoughtActivatedOpenedAcceleratedAndClaimed()
		{
			SignIn();
			var chests = TestHost.Wait(ChestController.GetChests());
			Assert.Equal(new[] { "wooden_chest", "golden_chest" }, chests.Select(chest => chest.ProductId));
			// The wooden chest's activation time is 1 (second), which is what lets the 1100 ms
			// sleep below outlast its timer.
			Assert.Equal(1, TestHost.Wait(ChestController.GetChest("wooden_chest")).ActivationTime);

			var free = TestHost.Wait(ChestController.ClaimFreeOne());
			Assert.Equal("wooden_chest", free.ProductId);
			// Buying one golden chest with PREMIUM resolves with a list of two chests.
			Assert.Equal(2, TestHost.Wait(ChestController.Buy(chests[1], CURRENCY.PREMIUM, 1)).Count);
			Assert.True(TestHost.Wait(ChestController.ActivateOne(free)).Single(chest => chest.ProductId == "wooden_chest").IsActivated);

			// Sleeps in real time past the wooden chest's 1 second timer so OpenOne is allowed.
			Thread.Sleep(1100);
			var opened = TestHost.Wait(ChestController.OpenOne(free));
			Assert.NotEmpty(opened.Products);
			var golden = TestHost.Wait(ChestController.GetMine()).Single(chest => chest.ProductId == "golden_chest");
			// Accelerated with the token of a rewarded ad, once the server has recorded it.
			Example.SceneBuilder.AdsProvider();
			// The server must have recorded the rewarded ad's action token before AccelerateOne
			// presents it, hence the poll on ActionTokens.
			AdsCenter.Init(0, 30, 3);
			Assert.True(TestHost.Until(() => AdsCenter.Instance.IsRewardedReady));
			string token = TestHost.Wait(AdsCenter.Instance.DisplayRewarded()).action_token;
			Assert.True(TestHost.Until(() => { lock (server.State) return user.ActionTokens.ContainsKey(token); }));
			Assert.NotEmpty(TestHost.Wait(ChestController.AccelerateOne(golden, token)).Single(chest => chest.ProductId == "golden_chest").Products);

			TestHost.Wait(ChestController.ClaimOne(opened));
			// Claiming removes the wooden chest, leaving only the golden one.
			Assert.Equal(new[] { "golden_chest" }, TestHost.Wait(ChestController.GetMine()).Select(chest => chest.ProductId));
			// The check is >= because earlier holdings add to the reward: a chest granting 1
			// fireball on top of the starting 3 leaves 4 on the server.
			foreach (var item in opened.Products)
				Assert.True(OnServer(item.CategoryId + "/" + item.ProductId) >= item.Quantity);
		}

		[Fact]
		public void ChestsStopAtTheSlotLimit()
		{
			SignIn();
			var wooden = TestHost.Wait(ChestController.GetChest("wooden_chest"));
			var paid = new List<string>();
			// Collects only log lines starting "Paid", so the paid amounts can be counted across
			// the buys below.
			UnityEngine.Application.LogCallback log = (text, stack, type) => { if (text.StartsWith("Paid")) paid.Add(text); };
			UnityEngine.Application.logMessageReceived += log;
			// Two chests are paid twice the price.
			TestHost.Wait(ChestController.Buy(wooden, CURRENCY.SOFT, 2));
			// Of five unlocks only two take effect: 2 bought plus 2 unlocked reaches the limit of
			// 4.
			for (int i = 0; i < 5; i++) TestHost.Wait(ShopController.UnlockShopProduct("chests", "wooden_chest"));
			Assert.Equal(4, wooden.Quantity);
			Assert.True(TestHost.Until(() => { lock (server.State) return user.ShopChests.Count == 4; }));
			Assert.Equal("Your slots are full", TestHost.Rejection(ChestController.Buy(wooden, CURRENCY.SOFT, 1)).Message);
			// The refused buy is not paid.
			UnityEngine.Application.logMessageReceived -= log;
			// One payment line for the two-chest buy; the refused third buy logged no payment. The
			// handler was detached first because logMessageReceived is static and would otherwise
			// outlive the test.
			Assert.Equal(new[] { "Paid 200 soft_currency (NONE)" }, paid);
		}

		[Fact]
		public void AdminCreatesUpdatesAndRemovesAChest()
		{
			// A fresh address per run keeps account creation from colliding with an existing
			// member.
			TestHost.Wait(MemberController.Create(Guid.NewGuid() + "@example.com", "secret", "Ada", "Admin"));
			try
			{
				// The third argument-free field is left null; creation fills in the chest from
				// product_id, activationTime and prices.
				var created = TestHost.Wait(ChestAdmin.CreateChest(new JSONObject { { "product_id", "silver_chest" }, { "activationTime", 60 }, { "prices", new JSONObject { { "soft_currency", 200 } } } }, null));
				Assert.Equal(60, created.ActivationTime);
				// Three chests: the two shipped ones plus silver_chest.
				Assert.Equal(3, TestHost.Wait(ChestAdmin.GetChests()).Count);

				var updated = TestHost.Wait(ChestAdmin.UpdateChest(new JSONObject { { "product_id", "silver_chest" }, { "activationTime", 120 } }, null));
				Assert.Equal(120, updated.ActivationTime);
				// The update sent only activationTime, yet the soft price of 200 survives, so
				// updates merge into the existing chest.
				Assert.Equal(200, updated.GetPrice(CURRENCY.SOFT));

				TestHost.Wait(ChestAdmin.RemoveChest(updated));
				// After removal only the two shipped chests remain, in their original order.
				Assert.Equal(new[] { "wooden_chest", "golden_chest" }, TestHost.Wait(ChestAdmin.GetChests()).Select(chest => chest.ProductId));
			}
			finally
			{
				// In finally so the admin session ends even when an assertion throws.
				MemberController.LogOut();
			}
		}

		// The shop's product prefab: a CustomShopProductComponent whose purchase buttons show the price tinted by currency.
		static GameObject ShopProductPrefab()
		{
			// Only SOFT gets a colour setting, so buttons in other currencies keep the image's
			// default white, as the screen test checks.
			var button = EngineHost.CreatePrefab("PurchaseButton");
			button.AddComponent<Image>();
			var purchase = button.AddComponent<CustomPurchaseButtonComponent>();
			var amount = Child(button, "Amount").AddComponent<AmountCurrencyComponent>();
			amount.CurrencyAmount = amount.gameObject.AddComponent<Text>();
			amount.Settings.Add(new AmountCurrencyComponent.CurrencySettings { Currency = CURRENCY.SOFT, BaseColor = Color.yellow });
			// The button reads its price text and tint through this reference.
			purchase.AmountCurrencyComponent = amount;

			var product = EngineHost.CreatePrefab("Product");
			var view = product.AddComponent<CustomShopProductComponent>();
			view.PurchaseButtonsContainer = Child(product, "Buttons");
			view.PurchaseButtonPrefab = button;
			return product;
		}

		[Fact]
		public void ShopScreensListTheProductsAndBuyOnClick()
		{
			SignIn();
			var productPrefab = ShopProductPrefab();

			var sdkScreen = new GameObject("SdkShop");
			var manager = sdkScreen.AddComponent<AlreNor.Services.MetaGame.Shop.ShopManager>();
			manager.ProductsContainer = Child(sdkScreen, "Products");
			manager.DefaultShopProductPrefab = productPrefab;

			var shelfPrefab = EngineHost.CreatePrefab("Shelf");
			var shelf = shelfPrefab.AddComponent<CustomShopShelfComponent>();
			shelf.ProductsContainer = Child(shelfPrefab, "Products");
			shelf.ShopProductPrefab = productPrefab;
			var screen = new GameObject("Shop");
			var shelves = screen.AddComponent<CustomShopShelvesComponent>();
			shelves.ShelvesContainer = Child(screen, "Shelves");
			shelves.DefaultShopShelfPrefab = shelfPrefab;
			// Two frames are stepped so the components can start and then fill their containers.
			EngineHost.Step();
			EngineHost.Step();

			// The SDK manager lists products across categories without shelving: 18 entries.
			Assert.Equal(18, manager.ProductsContainer.GetChildren().Count());
			var shelfShown = shelves.ShelvesContainer.GetChildren().Single().GetComponent<CustomShopShelfComponent>();
			Assert.Equal("skins", shelfShown.CategoryId);
			var products = shelfShown.ProductsContainer.GetChildren().Select(p => p.GetComponent<CustomShopProductComponent>()).ToList();
			// Only the skins shelf is shown, holding the two rewarded skins.
			Assert.Equal(new[] { "skin_ad_1", "skin_ad_2" }, products.Select(p => p.Product.ProductId));
			var buttons = products[1].PurchaseButtonsContainer.GetChildren().Select(b => b.GetComponent<CustomPurchaseButtonComponent>()).ToList();
			// Sorted because the button creation order is not fixed by the test.
			Assert.Equal(new[] { CURRENCY.PREMIUM, CURRENCY.SOFT }, buttons.Select(b => b.Currency).OrderBy(c => c));
			var soft = buttons.Single(b => b.Currency == CURRENCY.SOFT);
			// "500" is skin_ad_2's soft price, the same one checked in the catalogue test.
			Assert.Equal("500", soft.AmountCurrencyComponent.CurrencyAmount.text);
			Assert.Equal(Color.yellow, soft.GetComponent<Image>().color);
			Assert.Equal(Color.white, buttons.Single(b => b.Currency == CURRENCY.PREMIUM).GetComponent<Image>().color);

			// Invoking the click runs the same buy as a player tap; the server then records
			// quantity 1.
			soft.GetComponent<Button>().onClick.Invoke();
			Assert.True(ServerHas("skins/skin_ad_2", 1));
			Assert.Equal(1, products[1].Product.Quantity);
		}

		[Fact]
		public void InventoryScreenShowsOwnershipAndActivatesOnClick()
		{
			SignIn();
			var productPrefab = EngineHost.CreatePrefab("Item");
			var item = productPrefab.AddComponent<CustomInventoryProductComponent>();
			item.ProductTitle = productPrefab.AddComponent<TextMeshProUGUI>();
			item.Amount = Child(productPrefab, "Amount").AddComponent<TextMeshProUGUI>();
			item.Overlay = Child(productPrefab, "Overlay").AddComponent<Image>();
			// Selected, Badge and Image start inactive; the component switches them on by
			// ownership and selection.
			item.SelectedOverlay = Child(productPrefab, "Selected", false).AddComponent<Image>();
			item.Badge = Child(productPrefab, "Badge", false);
			item.ProductImage = Child(productPrefab, "Image", false).AddComponent<Image>();
			item.ProductPlaceHolder = Child(productPrefab, "PlaceHolder").AddComponent<Image>();

			var shelfPrefab = EngineHost.CreatePrefab("Shelf");
			var shelf = shelfPrefab.AddComponent<CustomInventoryShelfComponent>();
			shelf.ProductsContainer = Child(shelfPrefab, "Products");
			shelf.ShopProductPrefab = productPrefab;
			var screen = new GameObject("Inventory");
			var shelves = screen.AddComponent<CustomInventoryShelvesComponent>();
			shelves.ShelvesContainer = Child(screen, "Shelves");
			shelves.DefaultInventoryShelfPrefab = shelfPrefab;
			// One frame is enough here for the inventory to fill its single shelf.
			EngineHost.Step();

			var shelfShown = shelves.ShelvesContainer.GetChildren().Single().GetComponent<CustomInventoryShelfComponent>();
			Assert.Equal("spells", shelfShown.CategoryId);
			var items = shelfShown.ProductsContainer.GetChildren().Select(p => p.GetComponent<CustomInventoryProductComponent>()).ToList();
			Assert.Equal(new[] { "fireball", "freeze" }, items.Select(i => i.Product.ProductId));
			// Fireball shows the 3 owned from the starting pack; freeze shows 0.
			Assert.Equal(new[] { "3", "0" }, items.Select(i => i.Amount.text));
			// The overlay covers the unowned freeze only, while the badge marks the owned
			// fireball.
			Assert.Equal(new[] { false, true }, items.Select(i => i.Overlay.gameObject.activeSelf));
			Assert.Equal(new[] { true, false }, items.Select(i => i.Badge.activeSelf));

			// Clicking selects the item and activates it locally before the server records it,
			// hence the poll after the local checks.
			items[0].OnClick();
			Assert.True(items[0].Selected);
			Assert.True(items[0].Product.Activated);
			Assert.True(TestHost.Until(() => { lock (server.State) return user.ShopActivated.Contains("spells/fireball"); }));
		}
	}
}
