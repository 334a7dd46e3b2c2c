/*
 * Follows the seven-day daily reward against the backend server: the check-in during sign-in, the
 * state of each day, claims paid for with action tokens, restoring a missed day, the reset, the
 * claim-all popup and the admin edits. Time passes by rewriting the signed-in user's LastCheckin
 * and DailyRewardStrikeStart on the server, then starting the app again. Server reads and writes
 * go through OnServer, under the lock on server.State. The constructor already makes a fresh
 * launch, so Launch(false) only runs the sign-in chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.DailyReward;
using AlreNor.Services.MetaGame.DailyRewards.Model;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Template.DailyReward;
using Backend;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static AlreNor.Services.MetaGame.DailyRewards.Model.DailyRewardProduct.STATE;

namespace Game.Tests
{
	[Collection("Game")]
	public class DailyRewardTests
	{
		readonly BackendServer server;

		public DailyRewardTests(ServerFixture fixture)
		{
			server = fixture.Server;
			TestHost.NewLaunch();
		}

		// Starts the app and waits for the sign-in chain, which checks in for the day.
		static void Launch(bool keepSavedData = true)
		{
			// With false there is no new launch, because the constructor's fresh one is used.
			if (keepSavedData) TestHost.NewLaunch(true);
			Assert.True(TestHost.Wait(SDK.InitServices()));
			TestHost.Wait(SDK.Init());
		}

		static List<DailyRewardProduct> Days(bool forceReset = false)
		{
			// forceReset makes the controller fetch the days again instead of using the answer it
			// keeps, which the tests need after claims.
			return TestHost.Wait(DailyRewardController.Get(forceReset));
		}

		static DailyRewardProduct.STATE[] States(bool forceReset = false)
		{
			return Days(forceReset).Select(d => d.State).ToArray();
		}

		static DailyRewardProduct.STATE[] Week(params DailyRewardProduct.STATE[] first)
		{
			// Pads with UNAVAILABLE to seven entries: Week(CLAIMED, CLAIMABLE) gives CLAIMED,
			// CLAIMABLE and five UNAVAILABLE. More than seven states gives Repeat a negative
			// count, and it throws.
			return first.Concat(Enumerable.Repeat(UNAVAILABLE, 7 - first.Length)).ToArray();
		}

		T OnServer<T>(Func<Backend.User, T> read)
		{
			// Keyed by Session.Instance.Id, so it works only after the sign-in has run.
			lock (server.State) return read(server.State.Users[Session.Instance.Id]);
		}

		int ServerCoins(string product)
		{
			// GetValueOrDefault gives 0 for a product never granted.
			return OnServer(u => u.ShopQuantities.GetValueOrDefault("coins/" + product));
		}

		int ServerTokens()
		{
			// Counts DAILY_REWARD tokens the server still stores; a claim that uses a token brings
			// the count down.
			return OnServer(u => u.ActionTokens.Values.Count(t => (string)t["action_id"] == "DAILY_REWARD"));
		}

		// Days go by: the last check-in is `checkin` days ago and the strike started `start` days ago; then the app starts again.
		void DaysLater(int checkin, int start)
		{
			// Local midnight of the day `days` ago, in Unix milliseconds. DaysLater(3, 4) puts the
			// last check-in three days back and the strike start four days back.
			Func<int, long> daysAgo = days => new DateTimeOffset(DateTime.Today.AddDays(-days)).ToUnixTimeMilliseconds();
			// The assignment is used as the read function's value; only the write matters here.
			OnServer(u => u.LastCheckin = daysAgo(checkin));
			OnServer(u => u.DailyRewardStrikeStart = daysAgo(start));
			Launch();
		}

		[Fact]
		public void FirstCheckinMakesTodaysRewardClaimableOncePerDay()
		{
			Launch(false);
			List<DailyRewardProduct> days = Days();
			Assert.Equal(Week(CLAIMABLE), days.Select(d => d.State));
			Assert.Equal("coins_50", days[0].Product.ProductId);
			Assert.Equal(DateTime.Today, OnServer(u => DateTimeOffset.FromUnixTimeMilliseconds(u.LastCheckin).LocalDateTime.Date));

			// A second check-in on the same day answers false.
			Assert.False(TestHost.Wait(DailyRewardController.Checkin()));
			Launch();
			// Starting again on the same day leaves one DAILY_REWARD token, not two.
			Assert.Equal(1, ServerTokens());

			// This start kept no check-in answer (e.g. the cache was cleared), and the claim keeps none either.
			DataCache.RemoveOne("DAILY_REWARD_CHECK_IN");
			ShopProduct claimed = TestHost.Wait(DailyRewardController.Claim(Days()[0]));
			Assert.Equal("coins_50", claimed.ProductId);
			Assert.Equal(1, ServerCoins("coins_50"));
			// The claim added one coins_50 to the server, and a fresh fetch shows the week's only
			// open day as claimed.
			Assert.Equal(Week(CLAIMED), States(true));
			Assert.False(DailyRewardController.ShouldRestore());
		}

		[Fact]
		public void EachDayIsClaimableClaimedMissedOrUnavailableAcrossDays()
		{
			Launch(false);
			TestHost.Wait(DailyRewardController.Claim(Days()[0]));
			DaysLater(1, 1);
			// One day later the second day opens.
			Assert.Equal(Week(CLAIMED, CLAIMABLE), States());
			// Day 2 is skipped; day 1 was not claimed.
			DaysLater(3, 4);
			Assert.Equal(Week(CLAIMED, CLAIMABLE, MISSED), States());
			// A missed day is what makes a restore due.
			Assert.True(DailyRewardController.ShouldRestore());
			// Past the week's length the active day wraps around.
			DaysLater(1, 8);
			// Eight days after the start, the active day gives coins_100, the second day's product
			// in the restore test.
			Assert.Equal("coins_100", TestHost.Wait(DailyRewardController.GetActive()).Product.ProductId);
		}

		[Fact]
		public void MissedDayIsRestoredWithACurrencyThenAllAreClaimed()
		{
			Launch(false);
			DaysLater(2, 2);
			// Day one was never claimed and stays claimable, while day two is missed.
			Assert.Equal(Week(CLAIMABLE, MISSED), States());

			// The store answers an in-app purchase unpaid: nothing restored.
			Assert.IsType<AlreNor.Services.DevTools.Request.AlreNorError>(TestHost.Rejection(DailyRewardController.Restore(CURRENCY.IAP)));
			// The failed restore changes nothing, so a restore is still due.
			Assert.True(DailyRewardController.ShouldRestore());
			// A coins restore answers with a DAILY_REWARD token and opens the missed day.
			Assert.Equal("DAILY_REWARD", TestHost.Wait(DailyRewardController.Restore(CURRENCY.COINS)).action_id);
			Assert.False(DailyRewardController.ShouldRestore());
			Assert.Equal(Week(CLAIMABLE, CLAIMABLE), States(true));

			List<ShopProduct> products = TestHost.Wait(DailyRewardController.ClaimAll());
			// Sorted by id length, since the order ClaimAll answers in is not checked.
			Assert.Equal(new[] { "coins_50", "coins_100" }, products.Select(p => p.ProductId).OrderBy(id => id.Length));
			Assert.Equal(1, ServerCoins("coins_100"));
			Assert.Equal(1, TestHost.Wait(ShopController.GetProduct("coins", "coins_100")).Quantity);
			Assert.Equal(Week(CLAIMED, CLAIMED), States(true));

			// With no check-in answer kept (the cache cleared), claiming all still answers.
			DataCache.RemoveOne("DAILY_REWARD_CHECK_IN");
			// Nothing is left to claim, so the answer is an empty list.
			Assert.Empty(TestHost.Wait(DailyRewardController.ClaimAll()));
		}

		[Fact]
		public void ResetGrantsWhatWaitsAndStartsANewStrikeToday()
		{
			Launch(false);
			// On the day of the first check-in there is nothing to reset.
			Assert.Equal("Should not reset daily rewards", TestHost.Rejection(DailyRewardController.Reset()).Message);
			DaysLater(3, 3);

			// Three days later, the unclaimed day-one product is granted, the strike starts over
			// today and only the first day is claimable.
			DailyRewardResetResponse reset = TestHost.Wait(DailyRewardController.Reset());
			Assert.Equal("coins_50", reset.Products.Single().ProductId);
			Assert.Equal(1, TestHost.Wait(ShopController.GetProduct("coins", "coins_50")).Quantity);
			Assert.Equal(DateTime.Today, OnServer(u => DateTimeOffset.FromUnixTimeMilliseconds(u.DailyRewardStrikeStart).LocalDateTime.Date));
			Assert.Equal(Week(CLAIMABLE), States(true));
		}

		[Fact]
		public void ClaimAllPopupClaimsThenHides()
		{
			Launch(false);
			var popupObject = new GameObject("ClaimAll");
			var popup = popupObject.AddComponent<CustomDailyRewardClaimAllPopupComponent>();
			var button = new GameObject("Claim all");
			button.transform.SetParent(popupObject.transform);
			popup.ClaimAllButton = button.AddComponent<Button>();
			// The popup starts inactive; the assertions below show it hidden again after the
			// claim.
			popupObject.SetActive(false);

			IPromise shown = popup.Show();
			// One step between showing and clicking, before the button is pressed.
			EngineHost.Step();
			popup.ClaimAllButton.onClick.Invoke();
			TestHost.Wait(shown);
			Assert.False(popupObject.activeSelf);
			Assert.Equal(1, ServerCoins("coins_50"));
			// Claiming all used up the day's token.
			Assert.Equal(0, ServerTokens());
		}

		[Fact]
		public void ClaimIsRefusedWithoutAToken()
		{
			Launch(false);
			List<DailyRewardProduct> days = Days();
			bool refused = false;
			// The Catch handler has already run when Claim returns, so refused is checked without
			// waiting; day two has no token to claim with.
			DailyRewardController.Claim(days[1]).Catch(e => refused = true);
			Assert.True(refused);

			TestHost.Wait(DailyRewardController.Claim(days[0]));
			// A token that was already spent is refused, and the coins are granted only once.
			Assert.IsType<AlreNor.Services.DevTools.Request.AlreNorError>(TestHost.Rejection(DailyRewardController.Claim(days[0].ActionToken.action_token)));
			Assert.Equal(1, ServerCoins("coins_50"));
		}

		[Fact]
		public void AdminGetsAndUpdatesTheWeek()
		{
			Launch(false);
			// A new Guid makes a unique address, so the member creation cannot collide with an
			// existing member on the shared server.
			TestHost.Wait(MemberController.Create(Guid.NewGuid().ToString("N") + "@example.com", "secret", "Ad", "Min"));
			DailyReward week = TestHost.Wait(DailyRewardAdmin.Get());
			Assert.Equal("skin_daily_7", week.Rewards[6].ProductId);
			// The default week ends with skin_daily_7, and a restore costs 200 coins.
			Assert.Equal(200, week.RestorePrice["coins"].Price);

			var update = new JSONObject
			{
				{ "rewards", JSON.Parse("[{\"category_id\":\"coins\",\"product_id\":\"coins_500\",\"quantity\":1}]") },
				{ "restore_price", JSON.Parse("{\"coins\":{\"price\":10}}") }
			};
			try
			{
				week = TestHost.Wait(DailyRewardAdmin.Update(update));
				Assert.Equal("coins_500", week.Rewards.Single().ProductId);
				Assert.Equal(10, week.RestorePrice["coins"].Price);
			}
			finally
			{
				MemberController.LogOut();
				// Logs out and removes the application's daily_reward module on the server, so the
				// edited week is not left in place for other tests.
				lock (server.State) server.State.Applications["ropeswing"]["modules"].AsObject().Remove("daily_reward");
			}
		}
	}
}
