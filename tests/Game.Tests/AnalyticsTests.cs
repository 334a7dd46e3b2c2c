/*
 * Sends game, shop, achievement, consent, A/B test and purchase events through the game's
 * analytics code, then checks what each provider's recorded list received: Unity analytics events,
 * FB.AppEvents, GameAnalytics.Events and the Tenjin instance's Events. The constructor starts a
 * fresh launch and empties all of these lists and the store's purchase list, so each test sees
 * only its own events. The store tests swap the static StandInStore.Answer for Paid and put the
 * old answer back in finally, so later tests still get the declining answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.ExternalServices.IAP;
using AlreNor.Tools.Extensions;
using Facebook.Unity;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using UnityAnalyticsSdk = UnityEngine.Analytics.Analytics;
using PROVIDERS = AlreNor.Services.ExternalServices.Analytics.AnalyticsCenter.PROVIDERS;

namespace Game.Tests
{
	[Collection("Game")]
	public class AnalyticsTests
	{
		static BaseTenjin TenjinSdk => Tenjin.getInstance("TENJIN_API_KEY");

		public AnalyticsTests()
		{
			TestHost.NewLaunch();
			UnityAnalyticsSdk.Events.Clear();
			FB.AppEvents.Clear();
			GameAnalytics.Events.Clear();
			TenjinSdk.Events.Clear();
			StandInStore.Purchases.Clear();
		}

		/// <summary>
		/// Single throws when the name was sent zero times or more than once, so every use also
		/// asserts that the event was sent exactly once.
		/// </summary>
		static Dictionary<string, object> Unity(string name) => UnityAnalyticsSdk.Events.Single(e => e.name == name).data;

		// The paid answer of the store, only among the tests: a Google Play shaped receipt, then ProcessPurchase.
		static void Paid(IStoreListener listener, Product product)
		{
			string json = JsonSerializer.Serialize(new Dictionary<string, object> { { "orderId", "GPA.1" }, { "productId", product.definition.storeSpecificId } });
			string payload = JsonSerializer.Serialize(new Dictionary<string, object> { { "json", json }, { "signature", "signed" } });
			product.receipt = JsonSerializer.Serialize(new Dictionary<string, object> { { "Store", GooglePlay.Name }, { "TransactionID", "GPA.1" }, { "Payload", payload } });
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		[Fact]
		public void StageGamesReachEveryProviderAndTheirCountersSurviveARelaunch()
		{
			GameEvents.StartGame(GAME_TYPE.STAGE, 3, "BASIC");
			EngineHost.Step();
			// Stage 3 fails after 120 with a score of 40; its death item is given as "(spikes".
			GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.FAIL, 120f, true, "(spikes", 3, 40);
			GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.COMPLETE, 1f, false, "Yourself", 3, 100);
			EngineHost.Step();
			// The relaunch keeps saved data, so the next completion continues the stage counters:
			// attempt 2 before it, and retry 1 after the relaunch.
			TestHost.NewLaunch(keepSavedData: true);
			GameEvents.EndGame(GAME_TYPE.STAGE, COMPLETION_STATUS.COMPLETE, 1f, false, "Yourself", 3, 100);

			Assert.Equal("BASIC", Unity("play skin")["name"]);
			Assert.Equal(new Dictionary<string, object> { { "progression01", 3 }, { "status", "fail" }, { "score", 40 } }, UnityAnalyticsSdk.Events.First(e => e.name == "END_GAME").data);
			// The best score event carries 120, the value of the failed game, with the stage
			// number as its name.
			Assert.Equal(new Dictionary<string, object> { { "value", 120f }, { "name", "3" } }, Unity("stage bestscore"));
			Assert.Equal(new object[] { 1f, 2f }, UnityAnalyticsSdk.Events.Where(e => e.name == "stage attempt").Select(e => e.data["value"]));
			// The leading "(" of the item name does not reach the event.
			Assert.Equal("spikes", UnityAnalyticsSdk.Events.First(e => e.name == "death item").data["name"]);
			Assert.Equal(1f, Unity("stage retry")["value"]);
			// The value goes to Facebook as valueToSum, and the "value" key is taken out of its
			// parameters.
			Assert.Contains(FB.AppEvents, e => e.name == "stage score" && e.valueToSum == 120f && !e.parameters.ContainsKey("value"));
			// Only the first completion adds "reached"; the completion after the relaunch adds
			// "retry" instead.
			Assert.Equal(new[] { "Progression Start:3", "Progression Fail:3 score 40", "Design stage attempt:3 1", "Progression Complete:3 score 100", "Design stage attempt:3 2", "Design stage reached:3 1", "Progression Complete:3 score 100", "Design stage retry:3 1" },
				GameAnalytics.Events.Where(e => e.StartsWith("Progression") || e.Contains(" attempt") || e.Contains(" reached") || e.Contains(" retry")));
			// Tenjin gets counters as string values, and "reached" with no value. START_GAME is
			// never sent to it.
			Assert.Equal(new[] { ("stage attempt:3", "1"), ("stage attempt:3", "2"), ("stage reached:3", null) }, TenjinSdk.Events.Where(e => e.name.StartsWith("stage attempt") || e.name.StartsWith("stage reached")));
			Assert.DoesNotContain(TenjinSdk.Events, e => e.name == "START_GAME");
		}

		[Fact]
		public void ShopAchievementAndConsentEventsCarryTheNamesTheCodeBuilds()
		{
			GameEvents.TryBuy("skin_red");
			GameEvents.Bought("skin_red");
			GameEvents.FailBuy("skin_red", "Not enough coins");
			GameEvents.AchievementUnlocked("JUMPER", 10);
			GDPREvents.SendGDPRPopupShowEvent(true);
			GDPREvents.SendGDPRStatusChangedEvent(GDPREvents.CONSENT_TYPE.DENIED);

			// Names are joined without a separator: the product and the error message, and the
			// achievement and its points.
			Assert.Equal(new[] { ("try buy", "skin_red"), ("buy", "skin_red"), ("error buy", "skin_redNot enough coins"), ("achievement unlocked", "JUMPER10"), ("GDPR custom popup", "show"), ("GDPR popup", "DENIED") },
				UnityAnalyticsSdk.Events.Select(e => (e.name, (string)e.data["name"])));
			// Every event also goes to GameAnalytics as a design event, "Design <event>:<name>"
			// with a value of 1.
			Assert.Equal(new[] { "Design try buy:skin_red 1", "Design buy:skin_red 1", "Design error buy:skin_redNot enough coins 1", "Design achievement unlocked:JUMPER10 1", "Design GDPR custom popup:show 1", "Design GDPR popup:DENIED 1" },
				GameAnalytics.Events.Where(e => e.StartsWith("Design")));
		}

		[Fact]
		public void AbTestTakesTheServersGroupOrARandomGroupKeptInTheCache()
		{
			// Services must be up before A/B configurations are read.
			Assert.True(TestHost.Wait(SDK.InitServices()));

			JSONObject server = TestHost.Wait(ABTesting.GetMyConfig("rope_length_test"));
			Assert.Equal(4, server["rope_length"]["value"].AsInt);
			// The whole configuration of the server's group goes to Unity analytics under ABTEST_
			// followed by the test name.
			Assert.Equal(4, ((JSONObject)Unity("ABTEST_rope_length_test")["rope_length"])["value"].AsInt);
			Assert.Contains("Design ABTEST_rope_length_test 1", GameAnalytics.Events);

			float[] speeds = { 1f, 1.25f };
			JSONObject random = TestHost.Wait(ABTesting.GetMyConfig("swing_speed_test"));
			// The random group is kept in the cached ABTestGroup object; the index picks the
			// expected speed, for example group 1 gives 1.25.
			int group = DataCache.GetJSONObject("ABTestGroup")["swing_speed_test"].AsInt;
			Assert.Equal(speeds[group], random["swing_speed"]["value"].AsFloat);
			// The server's group for rope_length_test is cached there too.
			Assert.Equal(1, DataCache.GetJSONObject("ABTestGroup")["rope_length_test"].AsInt);

			// The next launch reads its group from the cache (set here to the other one, so a new random pick would show).
			DataCache.CacheJSONObject("ABTestGroup", new JSONObject().Add("swing_speed_test", 1 - group), keepOnLogout: true);
			TestHost.NewLaunch(keepSavedData: true);
			Assert.Equal(speeds[1 - group], TestHost.Wait(ABTesting.GetMyConfig("swing_speed_test"))["swing_speed"]["value"].AsFloat);

			// A configuration's plain values reach the analytics as they are.
			DataCache.CacheList("LiveOps", new List<JSONObjectClass> { JSON.Parse("{\"tip_test\":{\"GROUP\":0,\"CONFIGS\":[{\"tip\":\"swing\"}]}}").AsObject.ConvertInto<JSONObjectClass>() });
			TestHost.Wait(ABTesting.GetMyConfig("tip_test"));
			Assert.Equal("swing", ((JSONNode)Unity("ABTEST_tip_test")["tip"]).AsString);
		}

		[Fact]
		public void StoreSellsItsProductsRefusesUnpaidAndRecordsAPaidPurchase()
		{
			var products = new List<IAPProduct> { new IAPProduct("no_ads", ProductType.NonConsumable), new IAPProduct("coins", ProductType.Consumable) };
			Assert.NotNull(TestHost.Wait(IAPManager.Init(products)));
			JSONObject info = IAPManager.Instance.GetLocalizedInfos("coins");
			// Exact text of the localized information, keys in this order. An id missing from the
			// catalog gives null.
			Assert.Equal("{\"title\":\"coins\",\"description\":\"coins\",\"localizedPrice\":0.99,\"localizedPriceString\":\"$0.99\",\"isoCurrencyCode\":\"USD\"}", info.ToString());
			Assert.Null(IAPManager.Instance.GetLocalizedInfos("gems"));

			Product failed = null, bought = null;
			var shop = new GameObject("shop");
			// Both subscriptions end with the shop object.
			EventListenerCenter.Default.SubscribeUntilDestroy<Product>(IAPManager.ProductPurchaseFailNotification, shop, p => failed = p);
			EventListenerCenter.Default.SubscribeUntilDestroy<Product>(IAPManager.ProductPurchasedNotification, shop, p => bought = p);

			// The default store answer declines, so the purchase rejects, the fail notification
			// carries the product and no analytics event is sent.
			Assert.Contains("PaymentDeclined", TestHost.Rejection(IAPManager.Instance.BuyProductID("no_ads")).Message);
			Assert.Equal("no_ads", failed.definition.id);
			Assert.Null(bought);
			Assert.Empty(UnityAnalyticsSdk.Events);

			Action<IStoreListener, Product> unpaid = StandInStore.Answer;
			StandInStore.Answer = Paid;
			try
			{
				// With Paid in place, processing completes and the promise answers Complete.
				Assert.Equal(PurchaseProcessingResult.Complete, TestHost.Wait(IAPManager.Instance.BuyProductID("coins")));
			}
			finally
			{
				StandInStore.Answer = unpaid;
			}
			Assert.Equal("coins", bought.definition.id);
			// The declined attempt is recorded in Purchases as well as the paid one.
			Assert.Equal(new[] { "no_ads", "coins" }, StandInStore.Purchases);
			var transaction = Unity(CommonEventName.InAppTransactionSucceeded);
			// Quantity 1; price and currency come from the localized information; the signature
			// comes from the receipt's Payload.
			Assert.Equal(("coins", "USD", 1, 0.99, "signed"), (transaction["productId"], transaction["currencyCode"], transaction["quantity"], transaction["unitPrice"], transaction["signature"]));
			Assert.Contains("\"orderId\":\"GPA.1\"", (string)transaction["receipt"]);
			Assert.Contains(FB.AppEvents, e => e.name == CommonEventName.InAppTransactionSucceeded && (string)e.parameters["productId"] == "coins");
			// The purchase event is sent to Facebook but never to GameAnalytics.
			Assert.DoesNotContain(GameAnalytics.Events, e => e.Contains(CommonEventName.InAppTransactionSucceeded));

			// This store cannot restore purchases, so RestorePurchases rejects.
			Assert.Contains("does not support", TestHost.Rejection(IAPManager.Instance.RestorePurchases()).Message);
		}

		[Fact]
		public void EachSelectedReadyProviderGetsItsOwnCopyAndNumbersGoAsAFloatValue()
		{
			// Sent with no provider mask; afterwards the dictionary must still hold only its
			// "value", so each provider got a copy.
			var shared = new Dictionary<string, object> { { "value", 2.5f } };
			AnalyticsCenter.SendEvent("bonus:gold", shared);
			EngineHost.Step();
			// The mask limits this event to Facebook and Tenjin; the plain 5 goes out as 5f and
			// "5".
			AnalyticsCenter.SendEvent("coins", 5, PROVIDERS.FACEBOOK | PROVIDERS.TENJIN);
			AnalyticsCenter.SendEvent("plain", null, PROVIDERS.GAME_ANALYTICS);

			Assert.Equal(new Dictionary<string, object> { { "value", 2.5f } }, shared);
			// "bonus:gold" is split at the colon: "bonus" becomes the event name and "gold" its
			// name parameter. Unity gets only this event.
			Assert.Equal(new[] { "bonus" }, UnityAnalyticsSdk.Events.Select(e => e.name));
			Assert.Equal(new Dictionary<string, object> { { "value", 2.5f }, { "name", "gold" } }, Unity("bonus"));
			Assert.Equal(new (string, float?)[] { ("bonus", 2.5f), ("coins", 5f) }, FB.AppEvents.Select(e => (e.name, e.valueToSum)));
			Assert.Equal(new Dictionary<string, object> { { "name", "gold" } }, FB.AppEvents[0].parameters);
			// With null data, GameAnalytics uses a value of 1; the value 2.5 is written as is.
			Assert.Equal(new[] { "Initialize", "Design bonus:gold 2.5", "Design plain 1" }, GameAnalytics.Events);
			Assert.Equal(new[] { ("coins", "5") }, TenjinSdk.Events);
		}

		[Fact]
		public void StoreRefusesBeforeItIsReadyAndForUnknownProducts()
		{
			// Before Init the store refuses every purchase.
			Assert.Contains("Not initialized", TestHost.Rejection(IAPManager.Instance.BuyProductID("no_ads")).Message);
			TestHost.NewLaunch();
			TestHost.Wait(IAPManager.Init(new List<IAPProduct> { new IAPProduct("no_ads", ProductType.NonConsumable) }));
			// An id that is not in the catalog passed to Init is refused, and nothing is recorded
			// as bought.
			Assert.Contains("not found", TestHost.Rejection(IAPManager.Instance.BuyProductID("gems")).Message);
			Assert.Empty(StandInStore.Purchases);
		}
	}
}
