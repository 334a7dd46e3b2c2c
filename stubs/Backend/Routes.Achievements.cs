// Stand-in for the studio's game server: achievement routes (catalogue with the user's values, values sent, prizes claimed by action token). Not the real backend.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	public partial class User
	{
		// Achievement id -> the value last sent.
		public Dictionary<string, int> AchievementValues { get; } = new Dictionary<string, int>();
		// "achievementId/thresholdIndex" of the prizes granted.
		public HashSet<string> AchievementPrizes { get; } = new HashSet<string>();
	}

	public partial class BackendServer
	{
		const string ACHIEVEMENT_ACTION = "ACHIEVEMENT_REWARD";

		partial void RegisterAchievementRoutes()
		{
			Route("/achievements/get", r => new JsonObject { ["achievements"] = Achievements(r.NeedUser()) });
			Route("/admin/achievements/get", r => { r.NeedMember(); return new JsonObject { ["achievements"] = Achievements(null) }; });
			Route("/achievements/send", r => SendAchievements(r.NeedUser(), new JsonObject { [r.Require("key")] = r.Int("value", 0) }, r["increment"] == "true"));
			Route("/achievements/send/multiple", r => SendAchievements(r.NeedUser(), AchievementValues(r), false));
			Route("/achievements/claim", ClaimAchievement);
			Route("/achievements/send/claim", r => SendAndClaimAchievements(r.NeedUser(), new JsonObject { [r.Require("key")] = r.Int("value", 0) }));
			Route("/achievements/send/claim/multiple", r => SendAndClaimAchievements(r.NeedUser(), AchievementValues(r)));
		}

		// Data/achievements.json, thresholds in ascending value as the client sorts them (action tokens name a threshold by index).
		JsonObject AchievementCatalogue()
		{
			JsonObject catalogue = ReadData("achievements.json").AsObject();
			foreach (KeyValuePair<string, JsonNode> achievement in catalogue)
				achievement.Value["thresholds"] = new JsonArray(achievement.Value["thresholds"].AsArray().OrderBy(t => (int)t["value"]).Select(t => t.DeepClone()).ToArray());
			return catalogue;
		}

		JsonArray Thresholds(string id)
		{
			JsonNode achievement = AchievementCatalogue()[id];
			if (achievement == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown achievement " + id);
			return achievement["thresholds"].AsArray();
		}

		// {id: {name, description, user_value, thresholds[{xp, description, value, prize, actionToken?}]}}; the user's values and waiting tokens when a user is given.
		JsonObject Achievements(User user)
		{
			JsonObject catalogue = AchievementCatalogue();
			foreach (KeyValuePair<string, JsonNode> achievement in catalogue)
			{
				int value;
				achievement.Value["user_value"] = user != null && user.AchievementValues.TryGetValue(achievement.Key, out value) ? value : 0;
				JsonArray thresholds = achievement.Value["thresholds"].AsArray();
				for (int i = 0; user != null && i < thresholds.Count; i++)
				{
					JsonObject token = AchievementToken(user, achievement.Key, i);
					if (token != null) thresholds[i]["actionToken"] = new JsonObject { ["action_id"] = (string)token["action_id"], ["action_token"] = (string)token["action_token"] };
				}
			}
			return catalogue;
		}

		// The `data` field: JSON text of {id: value}.
		static JsonObject AchievementValues(Request r)
		{
			JsonObject values = r.Json("data") as JsonObject;
			if (values == null) throw new ApiError(ApiError.UNGIVEN_X, "data not given");
			return values;
		}

		// Stores the values and records an action token for each threshold reached whose prize is neither granted nor waiting.
		JsonObject SendAchievements(User user, JsonObject values, bool increment)
		{
			JsonObject achievements = new JsonObject();
			JsonArray tokens = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> sent in values)
			{
				JsonArray thresholds = Thresholds(sent.Key);
				int value = (int)sent.Value + (increment && user.AchievementValues.ContainsKey(sent.Key) ? user.AchievementValues[sent.Key] : 0);
				achievements[sent.Key] = user.AchievementValues[sent.Key] = value;
				for (int i = 0; i < thresholds.Count; i++)
					if (value >= (int)thresholds[i]["value"] && !user.AchievementPrizes.Contains(sent.Key + "/" + i) && AchievementToken(user, sent.Key, i) == null)
						tokens.Add(NewActionToken(user, ACHIEVEMENT_ACTION, new JsonObject { ["achievement"] = sent.Key, ["threshold"] = i }).DeepClone());
			}
			return new JsonObject { ["achievements"] = achievements, ["action_tokens"] = tokens };
		}

		// Stores the values and grants at once the prize of every threshold reached and not granted yet.
		JsonObject SendAndClaimAchievements(User user, JsonObject values)
		{
			JsonObject achievements = new JsonObject();
			JsonArray products = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> sent in values)
			{
				JsonArray thresholds = Thresholds(sent.Key);
				int value = (int)sent.Value;
				achievements[sent.Key] = user.AchievementValues[sent.Key] = value;
				for (int i = 0; i < thresholds.Count; i++)
					if (value >= (int)thresholds[i]["value"] && !user.AchievementPrizes.Contains(sent.Key + "/" + i))
						products.Add(GrantAchievementPrize(user, sent.Key, i, thresholds));
			}
			return new JsonObject { ["achievements"] = achievements, ["products"] = products, ["profile"] = user.ToProfile(true) };
		}

		JsonObject ClaimAchievement(Request r)
		{
			User user = r.NeedUser();
			JsonObject token = TakeActionToken(user, r.Require("action_token"), ACHIEVEMENT_ACTION);
			string id = (string)token["data"]["achievement"];
			return new JsonObject { ["products"] = new JsonArray(GrantAchievementPrize(user, id, (int)token["data"]["threshold"], Thresholds(id))), ["profile"] = user.ToProfile(true) };
		}

		// Grants the threshold's prize as an owned product, drops its waiting token; answers the product.
		JsonObject GrantAchievementPrize(User user, string id, int index, JsonArray thresholds)
		{
			JsonObject token = AchievementToken(user, id, index);
			if (token != null) user.ActionTokens.Remove((string)token["action_token"]);
			user.AchievementPrizes.Add(id + "/" + index);
			JsonNode prize = thresholds[index]["prize"];
			return GrantProduct(user, (string)prize["category_id"], (string)prize["product_id"], prize["quantity"] == null ? 1 : (int)prize["quantity"]);
		}

		JsonObject AchievementToken(User user, string id, int index)
		{
			return user.ActionTokens.Values.FirstOrDefault(t => (string)t["action_id"] == ACHIEVEMENT_ACTION && (string)t["data"]["achievement"] == id && (int)t["data"]["threshold"] == index);
		}

		// Records a server-issued token {action_id, action_token, data, date (s since the epoch)} for the user to claim later.
		static JsonObject NewActionToken(User user, string actionId, JsonObject data)
		{
			JsonObject token = new JsonObject
			{
				["action_id"] = actionId,
				["action_token"] = Guid.NewGuid().ToString(),
				["data"] = data,
				["date"] = DateTimeOffset.Now.ToUnixTimeSeconds()
			};
			user.ActionTokens[(string)token["action_token"]] = token;
			return token;
		}

		// Removes and answers the user's token of that action; refused when unknown or already used.
		static JsonObject TakeActionToken(User user, string actionToken, string actionId)
		{
			JsonObject token;
			if (!user.ActionTokens.TryGetValue(actionToken, out token) || (string)token["action_id"] != actionId)
				throw new ApiError(ApiError.ALREADY_OPERATED, "Unknown or already used action token");
			user.ActionTokens.Remove(actionToken);
			return token;
		}
	}
}
