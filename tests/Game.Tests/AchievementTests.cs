/*
 * Exercises the achievement service end to end against a backend server that the "Game" collection
 * shares. Each test starts a new launch and usually signs in as an anonymous player. It then
 * drives AchievementsController or hand-built UI components, and compares the local achievement
 * with the server's record for the current session's user. Server state is read under a lock on
 * server.State. Many checks poll with TestHost.Until, because server writes and action tokens may
 * land after the call's promise settles. UI tests build prefabs and containers by hand and step
 * the engine loop before reading the copied children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Achievements.Unity;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.UI.Unity;
using AlreNor.Template.Achievements;
using AlreNor.Tools.Extensions;
using Backend;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// xUnit does not run tests of one collection in parallel, so these tests take turns on the one
	/// shared server.
	/// </summary>
	[Collection("Game")]
	public class AchievementTests
	{
		/// <summary>
		/// The server outlives each test, so its users accumulate, and every read goes through the
		/// current session's id.
		/// </summary>
		readonly BackendServer server;

		public AchievementTests(ServerFixture fixture)
		{
			server = fixture.Server;
			TestHost.NewLaunch();
		}

		// Signs in as a new anonymous player (InitServices also loads the achievements).
		void SignIn()
		{
			// TestHost.Wait returns the promise's result, and here that bool must be true.
			Assert.True(TestHost.Wait(SDK.InitServices()));
		}

		/// <summary>
		/// Locking server.State keeps the server from changing the user while the reader runs.
		/// </summary>
		T OnServer<T>(Func<Backend.User, T> read)
		{
			lock (server.State) return read(server.State.Users[Session.Instance.Id]);
		}

		int ServerQuantity(string product)
		{
			// Shop quantities are keyed "skins/" plus the product id, and a missing key counts as
			// 0, so an unclaimed skin reads 0.
			return OnServer(u => u.ShopQuantities.TryGetValue("skins/" + product, out int q) ? q : 0);
		}

		int LocalQuantity(string product)
		{
			// Reads the same product from the local shop controller, for comparison with the
			// server's count.
			return TestHost.Wait(ShopController.GetProduct("skins", product)).Quantity;
		}

		void ServerHas(string id, int value)
		{
			// A missing value maps to -1, so a check for 0 cannot pass before the server stores
			// the value; the failure message names the id and the expected value.
			Assert.True(TestHost.Until(() => OnServer(u => u.AchievementValues.GetValueOrDefault(id, -1)) == value), id + " = " + value);
		}

		void ServerOwns(string product)
		{
			// Demands exactly 1, so a prize granted twice fails as surely as one never granted.
			Assert.True(TestHost.Until(() => ServerQuantity(product) == 1), product);
		}

		static Achievement Get(string id)
		{
			// Rejects for an unknown id, as the first test shows with "Achievement nope not
			// found".
			return TestHost.Wait(AchievementsController.GetOne(id));
		}

		// Sets the value and waits for the server's action tokens to reach the thresholds.
		static bool SetAndWaitTokens(string id, int value, int tokens)
		{
			// reached is the promise's result: whether the new value reached a threshold.
			bool reached = TestHost.Wait(AchievementsController.SetUserValue(id, value));
			// Polls until the number of thresholds that carry an ActionToken equals tokens; for
			// example, levels set to 5 gives 1.
			Assert.True(TestHost.Until(() => Get(id).Thresholds.Count(t => t.ActionToken != null) == tokens));
			return reached;
		}

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			return go.AddComponent<T>();
		}

		static void WriteFileCatalogue()
		{
			// Writes a one-entry catalogue, "from_file", whose only threshold is 1 with a
			// skins/basic prize.
			File.WriteAllText(Path.Combine(UnityEngine.Application.streamingAssetsPath, "LOCAL_achievements.json"),
				"[{\"from_file\":{\"name\":\"File\",\"thresholds\":[{\"value\":1,\"prize\":{\"category_id\":\"skins\",\"product_id\":\"basic\"}}]}}]");
		}

		[Fact]
		public void CatalogueIsReadFromTheCacheElseTheFileElseTheServer()
		{
			WriteFileCatalogue();
			// Before the server answers, GetAll holds only the file's entry.
			Assert.Equal(new[] { "from_file" }, TestHost.Wait(AchievementsController.GetAll()).Achievements.Keys);
			// The server's catalogue replaces it once it answers.
			Assert.True(TestHost.Until(() => TestHost.Wait(AchievementsController.GetAll()).Achievements.ContainsKey("levels")));

			Achievement levels = Get("levels");
			// The thresholds come back ascending, so index 1 is the 10 threshold and its prize is
			// skin_level_10.
			Assert.Equal(new[] { 5, 10, 20 }, levels.Thresholds.Select(t => t.ThresholdValue));
			Assert.Equal("skin_level_10", levels.Thresholds[1].Prize.ProductId);
			Assert.Equal("skin_ad_2", Get("skin_ad_2").Thresholds[0].Prize.ProductId);
			Assert.Equal("Achievement nope not found", TestHost.Rejection(AchievementsController.GetOne("nope")).Message);

			// Next launch: the cached catalogue, although the file and the server now hold others.
			WriteFileCatalogue();
			// Sets the server's value to 9 before relaunching; after the relaunch the cached
			// catalogue still shows 0 for levels.
			lock (server.State) server.State.Users[Session.Instance.Id].AchievementValues["levels"] = 9;
			TestHost.NewLaunch(keepSavedData: true);
			// The keys are those of the server's catalogue cached earlier, not from_file, even
			// though the file was rewritten.
			Assert.Equal(new[] { "levels", "skin_ad_1", "skin_ad_2" }, TestHost.Wait(AchievementsController.GetAll()).Achievements.Keys);
			Assert.Equal(0, Get("levels").UserValue);

			// The admin's catalogue (no player's values) is kept apart from the player's, in memory and saved.
			SignIn();
			TestHost.Wait(AchievementsController.SetMultipleUserValues(new Dictionary<string, int> { { "levels", 4 } }));
			// Creating a member with a random address makes AchievementsSDK.GetAll(true) return a
			// catalogue whose levels value is 0, while the player's own Get still shows 4.
			TestHost.Wait(MemberController.Create(Guid.NewGuid().ToString("N") + "@example.com", "secret", "Ad", "Min"));
			try
			{
				Assert.Equal(0, TestHost.Wait(AchievementsSDK.GetAll(true)).Achievements["levels"].UserValue);
				Assert.Equal(4, Get("levels").UserValue);
			}
			finally
			{
				// Logging out in finally ends the member session even when an assertion above
				// fails.
				MemberController.LogOut();
			}
		}

		[Fact]
		public void ValuesSetIncrementedAndSentTogetherReportReachedThresholds()
		{
			SignIn();
			// 4 is below the first threshold of 5, so the call reports false.
			Assert.False(TestHost.Wait(AchievementsController.SetUserValue("levels", 4)));
			ServerHas("levels", 4);
			Assert.True(SetAndWaitTokens("levels", 5, 1));
			// 5 plus 6 gives 11, which crosses 10, so the call reports true.
			Assert.True(TestHost.Wait(AchievementsController.IncrementUserValue("levels", 6)));
			ServerHas("levels", 11);
			// 11 plus 1 gives 12, which crosses nothing new.
			Assert.False(TestHost.Wait(AchievementsController.IncrementUserValue("levels", 1)));
			ServerHas("levels", 12);
			Assert.True(TestHost.Until(() => Get("levels").UserValue == 12));

			var values = new Dictionary<string, int> { { "skin_ad_1", 3 }, { "skin_ad_2", 4 } };
			// Both values go in one call, which returns a single bool for the whole map.
			Assert.True(TestHost.Wait(AchievementsController.SetMultipleUserValues(values)));
			Assert.Equal(4, Get("skin_ad_2").UserValue);
			ServerHas("skin_ad_2", 4);
			ServerHas("skin_ad_1", 3);
		}

		[Fact]
		public void ClaimsMakeThePrizesOwnedHereAndOnTheServer()
		{
			SignIn();
			// skin_ad_1 at 3 yields one token, and the claim grants only that skin.
			SetAndWaitTokens("skin_ad_1", 3, 1);
			AchievementReward reward = TestHost.Wait(AchievementsController.ClaimReward("skin_ad_1"));
			Assert.Equal("skin_ad_1", reward.Products.Single().ProductId);
			Assert.Equal(1, LocalQuantity("skin_ad_1"));
			ServerOwns("skin_ad_1");

			// Setting 12 reaches both 5 and 10, so one claim returns both prizes, in threshold
			// order.
			reward = TestHost.Wait(AchievementsController.SetUserValueAndClaim("levels", 12));
			Assert.Equal(new[] { "skin_level_5", "skin_level_10" }, reward.Products.Select(p => p.ProductId));
			ServerOwns("skin_level_10");
			// 12 plus 8 gives 20, which reaches the last threshold and its single prize.
			reward = TestHost.Wait(AchievementsController.IncrementUserValueAndClaim("levels", 8));
			Assert.Equal("skin_level_20", reward.Products.Single().ProductId);
			ServerOwns("skin_level_20");
			// 20 plus 1 reaches nothing, so the claim is rejected, yet the server still stores 21.
			Assert.Equal("No reward for this achievement", TestHost.Rejection(AchievementsController.IncrementUserValueAndClaim("levels", 1)).Message);
			ServerHas("levels", 21);

			reward = TestHost.Wait(AchievementsController.SetUserValueAndClaimMultiple(new Dictionary<string, int> { { "skin_ad_2", 5 } }));
			Assert.Equal("skin_ad_2", reward.Products.Single().ProductId);
			ServerOwns("skin_ad_2");
			// Every prize must appear exactly once, both locally and on the server, so a double
			// grant from any claim fails here.
			foreach (string skin in new[] { "skin_ad_1", "skin_level_5", "skin_level_10", "skin_level_20", "skin_ad_2" })
			{
				Assert.Equal(1, LocalQuantity(skin));
				Assert.Equal(1, ServerQuantity(skin));
			}
		}

		class AchievementRow : AchievementComponent
		{
			/// <summary>
			/// Passes null to the base constructor; the test only reads the Achievement each copied
			/// row receives.
			/// </summary>
			public AchievementRow() : base(null)
			{
			}
		}

		class AchievementList : AchievementsContainerComponent
		{
			/// <summary>
			/// The container's only override: it supplies the controller's full catalogue.
			/// </summary>
			protected override IPromise<AchievementsCatalogue> GetAchievements()
			{
				return AchievementsController.GetAll();
			}
		}

		static List<T> Items<T>(GameObject container) where T : Component
		{
			// Takes the T component of each child that GetChildren yields, in that order.
			return container.GetChildren().Select(c => c.GetComponent<T>()).ToList();
		}

		[Fact]
		public void SdkContainerGivesEachAchievementToTheComponentOfACopiedPrefab()
		{
			SignIn();
			var list = new GameObject("List").AddComponent<AchievementList>();
			list.AchievementsContainer = list.gameObject;
			// A leftover child. If it remained, Items would give a null row and the Id check below
			// would throw, so after the step only copies of the prefab may be left.
			new GameObject("Old").transform.SetParent(list.transform);
			list.AchievementPrefab = EngineHost.CreatePrefab("Row");
			list.AchievementPrefab.AddComponent<AchievementRow>();
			list.Init();
			EngineHost.Step();
			Assert.Equal(new[] { "levels", "skin_ad_1", "skin_ad_2" }, Items<AchievementRow>(list.gameObject).Select(r => r.Achievement.Id));
		}

		[Fact]
		public void TemplateListShowsProgressAndClaimsThroughThePopup()
		{
			SignIn();
			// levels at 5 with its token, so the first threshold is complete and claimable from
			// the popup.
			SetAndWaitTokens("levels", 5, 1);

			GameObject prefab = EngineHost.CreatePrefab("Achievement");
			GameObject bar = new GameObject("Bar");
			bar.transform.SetParent(prefab.transform);
			var progress = bar.AddComponent<ProgressBarComponent>();
			progress.ProgressContent = Child<Image>(bar, "Fill");
			progress.ProgressText = Child<Text>(bar, "Text");
			prefab.AddComponent<Button>();
			var item = prefab.AddComponent<CustomAchievementComponent>();
			item.Name = Child<Text>(prefab, "Name");
			item.ProgressBar = bar;
			item.RewardIcon = Child<Image>(prefab, "Icon");

			var popupObject = new GameObject("Popup");
			var popup = popupObject.AddComponent<CustomAchievementPopupComponent>();
			popup.Title = Child<Text>(popupObject, "Title");
			popup.Description = Child<Text>(popupObject, "Description");
			popup.RewardIcon = Child<Image>(popupObject, "Icon");
			popup.CloseButton = Child<Button>(popupObject, "Close");
			popup.ClaimButton = Child<Button>(popupObject, "Claim");
			popupObject.SetActive(false);

			var screen = new GameObject("Achievements").AddComponent<CustomAchievementsContainerComponent>();
			screen.AchievementsContainer = new GameObject("List");
			screen.AchievementPrefab = prefab;
			screen.Popup = popup;
			EngineHost.Step();
			// The screen is read only after two engine steps.
			EngineHost.Step();

			var items = Items<CustomAchievementComponent>(screen.AchievementsContainer);
			CustomAchievementComponent levels = items.Single(i => i.Achievement.Id == "levels"), ad = items.Single(i => i.Achievement.Id == "skin_ad_2");
			Assert.Equal(3, items.Count);
			Assert.Equal("Levels", levels.Name.text);
			// A value of 5 over the first threshold of 5 gives "5 / 5".
			Assert.Equal("5 / 5", levels.ProgressBar.GetComponent<ProgressBarComponent>().ProgressText.text);
			// skin_ad_2 is still 0 for this player, so its fill is 0.
			Assert.Equal(0f, ad.ProgressBar.GetComponent<ProgressBarComponent>().ProgressContent.fillAmount);
			// The reward icon's sprite is polled because it is set later than the text.
			Assert.True(TestHost.Until(() => levels.RewardIcon.sprite != null));

			// Clicking the row opens the popup, which shows the threshold's description.
			levels.GetComponent<Button>().onClick.Invoke();
			Assert.True(popupObject.activeSelf);
			Assert.Equal("Clear 5 levels", popup.Description.text);
			EngineHost.Step();
			popup.ClaimButton.onClick.Invoke();
			// A successful claim closes the popup, and the skin becomes owned locally.
			Assert.True(TestHost.Until(() => !popupObject.activeSelf));
			Assert.Equal(1, LocalQuantity("skin_level_5"));

			// An incomplete threshold is not claimed; closing rejects the pop-up's promise.
			IPromise shown = popup.Show(ad.Achievement.GetNextThreshold());
			popup.ClaimButton.onClick.Invoke();
			Assert.True(popupObject.activeSelf);
			popup.CloseButton.onClick.Invoke();
			Assert.False(popupObject.activeSelf);
			Assert.Equal("User Cancelled", Assert.Throws<RejectedException>(() => TestHost.Wait(shown)).InnerException.Message);
			Assert.Equal(0, LocalQuantity("skin_ad_2"));
		}

		[Fact]
		public void SetterSendsTheTypedValueAndANonNumberThrows()
		{
			SignIn();
			GameObject prefab = EngineHost.CreatePrefab("Setter");
			var setter = prefab.AddComponent<CustomAchievementSetterComponent>();
			setter.Name = Child<Text>(prefab, "Name");
			setter.ValueField = Child<InputField>(prefab, "Value");
			setter.SetButton = Child<Button>(prefab, "Set");
			var screen = new GameObject("Setters").AddComponent<CustomAchievementsSetterContainerComponent>();
			screen.AchievementSettersContainer = screen.gameObject;
			screen.AchievementSetterPrefab = prefab;
			EngineHost.Step();
			EngineHost.Step();

			CustomAchievementSetterComponent levels = Items<CustomAchievementSetterComponent>(screen.gameObject).Single(s => s.Name.text == "Levels");
			// The text is parsed as an integer and sent both locally and to the server.
			levels.ValueField.text = "7";
			levels.SetButton.onClick.Invoke();
			Assert.Equal(7, Get("levels").UserValue);
			ServerHas("levels", 7);

			levels.ValueField.text = "seven";
			// A non-number throws FormatException out of the click itself, and the stored value
			// stays 7.
			Assert.Throws<FormatException>(() => levels.SetButton.onClick.Invoke());
			Assert.Equal(7, Get("levels").UserValue);
		}

		[Fact]
		public void ThresholdsAreReachedWhenTheValueCrossesThem()
		{
			// The thresholds arrive unordered; the constructor orders them by Max as 5, 10, 20.
			var json = JSON.Parse("{\"thresholds\":[{\"value\":10},{\"value\":5},{\"value\":20}]}").AsObject;
			var achievement = new Achievement(json, "a", true);
			Assert.Equal(new[] { 5, 10, 20 }, achievement.Thresholds.Select(t => t.Max));

			Assert.Empty(achievement.UpdateUserValueAndGetThresholds(4, false));
			// Going from 4 to 5 crosses 5. Then 9 returns nothing, because 5 was already reached.
			Assert.Equal(new[] { 5 }, achievement.UpdateUserValueAndGetThresholds(5, false).Select(t => t.Max));
			Assert.Empty(achievement.UpdateUserValueAndGetThresholds(9, false));
			// With the second argument true, 11 returns both 10 and 20. Afterward 25 returns none,
			// and the third argument true returns all three.
			Assert.Equal(new[] { 10, 20 }, achievement.UpdateUserValueAndGetThresholds(11, true).Select(t => t.Max));
			Assert.Empty(achievement.UpdateUserValueAndGetThresholds(25, false));
			Assert.Equal(new[] { 5, 10, 20 }, achievement.UpdateUserValueAndGetThresholds(25, false, true).Select(t => t.Max));

			// A threshold shows complete only once reached and its token has come.
			AchievementThreshold first = achievement.Thresholds[0];
			// Ratio is already 1, but IsComplete stays false until a token is registered.
			Assert.Equal(1f, first.Ratio);
			Assert.False(first.IsComplete);
			// Registering a token with 0 as the last argument completes the first threshold, which
			// GetNextThreshold then returns.
			achievement.RegisterActionToken("id", "token", 0);
			Assert.True(first.IsComplete);
			Assert.Same(first, achievement.GetNextThreshold());
		}

		[Fact]
		public void ClaimIsRefusedWithoutAToken()
		{
			SignIn();
			// Before any threshold is reached there is no token, so the claim is refused.
			Assert.Equal("No reward available", TestHost.Rejection(AchievementsController.ClaimReward("levels")).Message);

			SetAndWaitTokens("levels", 5, 1);
			string token = Get("levels").Thresholds[0].ActionToken;
			TestHost.Wait(AchievementsController.ClaimReward("levels"));
			// Once the token is used, a second claim finds none.
			Assert.Equal("No reward available", TestHost.Rejection(AchievementsController.ClaimReward("levels")).Message);
			ServerOwns("skin_level_5");

			// The server takes a token once only.
			var used = new JSONObject { { "action_id", "ACHIEVEMENT_REWARD" }, { "action_token", token } };
			// Resending the used token straight to the claim endpoint is rejected with
			// AlreNorError, and the quantity stays 1.
			Assert.IsType<AlreNor.Services.DevTools.Request.AlreNorError>(TestHost.Rejection(DataLoader.GetOne<AchievementReward>("/achievements/claim", null, used)));
			Assert.Equal(1, ServerQuantity("skin_level_5"));
		}
	}
}
