// Stand-in for the studio's game server: daily reward routes (check-in per day, strike, restore, reset, claims by action token). Not the real backend.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	// The strike: its first day (User.DailyRewardStrikeStart) has reward 0, each consecutive check-in day the next one,
	// wrapping around the list. A check-in after a missed day is held until the strike is restored or reset.
	public partial class BackendServer
	{
		const string DAILY_REWARD_ACTION = "DAILY_REWARD";

		partial void RegisterDailyRewardRoutes()
		{
			Route("/daily_reward/get", GetDailyRewards);
			Route("/admin/daily_reward/get", r => { r.NeedMember(); return new JsonObject { ["daily_reward"] = DailyRewards(r) }; });
			Route("/daily_reward/checkin", Checkin);
			Route("/daily_reward/restore", RestoreDailyRewards);
			Route("/daily_reward/reset", ResetDailyRewards);
			Route("/daily_reward/claim", r =>
			{
				User user = r.NeedUser();
				JsonObject token = TakeActionToken(user, r.Require("action_token"), DAILY_REWARD_ACTION);
				return new JsonObject { ["product"] = GrantDailyReward(user, DailyRewards(r), token) };
			});
			Route("/daily_reward/claim_all", r => new JsonObject { ["products"] = ClaimDailyRewards(r.NeedUser(), DailyRewards(r)) });
		}

		// {rewards: [{category_id, product_id, quantity}], restore_price: {iap, premium_currency, soft_currency, coins: {price}}}:
		// the app's module as the admin last saved it, else Data/daily_rewards.json.
		JsonObject DailyRewards(Request r)
		{
			JsonNode module = FindApplication(r)["modules"]?["daily_reward"];
			return (module?["rewards"] is JsonArray ? module : ReadData("daily_rewards.json")).DeepClone().AsObject();
		}

		static DateTime Day(long ms)
		{
			return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.Date;
		}

		// True when days were skipped since the last check-in.
		static bool MissedDailyReward(User user)
		{
			return user.LastCheckin != 0 && Day(user.LastCheckin) < DateTime.Now.Date.AddDays(-1);
		}

		static IEnumerable<JsonObject> DailyRewardTokens(User user)
		{
			return user.ActionTokens.Values.Where(t => (string)t["action_id"] == DAILY_REWARD_ACTION);
		}

		// The rewards with the token waiting for each day, if any.
		JsonObject GetDailyRewards(Request r)
		{
			User user = r.NeedUser();
			JsonArray rewards = DailyRewards(r)["rewards"].AsArray();
			for (int i = 0; i < rewards.Count; i++)
			{
				JsonObject token = DailyRewardTokens(user).FirstOrDefault(t => (int)t["data"]["day"] == i);
				if (token != null) rewards[i]["action_token"] = token.DeepClone();
			}
			return new JsonObject { ["daily_reward"] = rewards.DeepClone() };
		}

		// Records today's check-in and a token for today's reward, once per day; after a missed day, only answers should_restore (action_token {}).
		JsonObject Checkin(Request r)
		{
			User user = r.NeedUser();
			if (user.LastCheckin != 0 && Day(user.LastCheckin) == DateTime.Now.Date) throw new ApiError(ApiError.ALREADY_OPERATED, "Already checked in today");
			bool missed = MissedDailyReward(user);
			if (user.LastCheckin == 0) user.DailyRewardStrikeStart = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			JsonObject token = missed ? new JsonObject() : TodaysDailyReward(user, DailyRewards(r));
			return new JsonObject { ["should_restore"] = missed, ["should_claim"] = DailyRewardTokens(user).Any(), ["action_token"] = token.DeepClone() };
		}

		// Pays nothing (no wallet here) but checks the currency has a price; an in-app purchase answers unpaid, as the
		// billing stand-in does. Moves the strike start by the days missed.
		JsonObject RestoreDailyRewards(Request r)
		{
			User user = r.NeedUser();
			JsonObject config = DailyRewards(r);
			string type = r.Require("restore_type");
			if (config["restore_price"]?[type] == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "No restore price in " + type);
			if (!MissedDailyReward(user)) throw new ApiError(ApiError.ALREADY_OPERATED, "Nothing to restore");
			if (type == "iap") throw new ApiError(ApiError.UNKNOWN_ERROR, "Purchase failed: unpaid");
			int missed = (DateTime.Now.Date - Day(user.LastCheckin)).Days - 1;
			user.DailyRewardStrikeStart = new DateTimeOffset(DateTimeOffset.FromUnixTimeMilliseconds(user.DailyRewardStrikeStart).LocalDateTime.AddDays(missed)).ToUnixTimeMilliseconds();
			return new JsonObject { ["action_token"] = TodaysDailyReward(user, config).DeepClone() };
		}

		// Grants what is waiting and starts a new strike today, with a token for its first reward unless today's was already given.
		JsonObject ResetDailyRewards(Request r)
		{
			User user = r.NeedUser();
			JsonObject config = DailyRewards(r);
			JsonArray products = ClaimDailyRewards(user, config);
			bool rewardedToday = user.LastCheckin != 0 && Day(user.LastCheckin) == DateTime.Now.Date;
			user.DailyRewardStrikeStart = user.LastCheckin = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			JsonObject token = rewardedToday ? new JsonObject() : NewActionToken(user, DAILY_REWARD_ACTION, new JsonObject { ["day"] = 0 });
			return new JsonObject { ["products"] = products, ["action_token"] = token.DeepClone() };
		}

		// Checks in today; the token for the day of the strike reached.
		JsonObject TodaysDailyReward(User user, JsonObject config)
		{
			user.LastCheckin = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			int day = (DateTime.Now.Date - Day(user.DailyRewardStrikeStart)).Days % config["rewards"].AsArray().Count;
			return NewActionToken(user, DAILY_REWARD_ACTION, new JsonObject { ["day"] = day });
		}

		JsonArray ClaimDailyRewards(User user, JsonObject config)
		{
			JsonArray products = new JsonArray();
			foreach (JsonObject token in DailyRewardTokens(user).ToList())
				products.Add(GrantDailyReward(user, config, TakeActionToken(user, (string)token["action_token"], DAILY_REWARD_ACTION)));
			return products;
		}

		JsonObject GrantDailyReward(User user, JsonObject config, JsonObject token)
		{
			JsonNode reward = config["rewards"][(int)token["data"]["day"]];
			return GrantProduct(user, (string)reward["category_id"], (string)reward["product_id"], reward["quantity"] == null ? 1 : (int)reward["quantity"]);
		}
	}
}
