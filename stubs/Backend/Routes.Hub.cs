// Stand-in for the studio's game server: hub routes (global and friends ranks, Facebook friends import) over Data/ranks.json; Data/players.json seeds a few ranked players. Not the real backend.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	public partial class User
	{
		// Ids of the player's friends; a friendship holds both ways.
		public HashSet<string> Friends { get; } = new HashSet<string>();
	}

	public partial class BackendServer
	{
		partial void RegisterHubRoutes()
		{
			foreach (JsonNode player in ReadData("players.json").AsArray())
			{
				User user = State.AddUser(new User { Slug = (string)player["slug"], FirstName = (string)player["firstname"], LastName = (string)player["lastname"], FacebookId = (string)player["facebook_id"] });
				foreach (KeyValuePair<string, JsonNode> score in player["scores"].AsObject())
					user.AchievementValues[score.Key] = (int)score.Value;
			}

			Route("/rank/get/global", r => Rank(r, false));
			Route("/rank/get/friends", r => Rank(r, true));
			Route("/user/friends/import/facebook", ImportFacebookFriends);
		}

		// {rank: {ranks: [{position, score, user}], mine}}: the players with a score, best first, at most the rank's size.
		// Global: the signed-in players and the caller; friends: the caller and the friends. mine is the caller, after the last when without a score.
		JsonObject Rank(Request r, bool friends)
		{
			User caller = r.NeedUser();
			string rankId = r.Require("rank_id");
			JsonNode definition = ReadData("ranks.json")[rankId];
			if (definition == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown rank " + rankId);
			string achievement = (string)definition["achievement"];
			int score;
			List<User> ranked = State.Users.Values
				.Where(u => u == caller || (friends ? caller.Friends.Contains(u.Id) : !u.IsAnonymous))
				.Where(u => u.AchievementValues.TryGetValue(achievement, out score) && score > 0)
				.OrderByDescending(u => u.AchievementValues[achievement])
				.ToList();
			int mine = ranked.IndexOf(caller);
			JsonArray ranks = new JsonArray(ranked.Take((int)definition["size"]).Select((u, i) => (JsonNode)RankEntry(u, i + 1, achievement)).ToArray());
			return new JsonObject
			{
				["rank"] = new JsonObject
				{
					["ranks"] = ranks,
					["mine"] = RankEntry(caller, mine < 0 ? ranked.Count + 1 : mine + 1, achievement)
				}
			};
		}

		static JsonObject RankEntry(User user, int position, string achievement)
		{
			int score;
			user.AchievementValues.TryGetValue(achievement, out score);
			return new JsonObject { ["position"] = position, ["score"] = score, ["user"] = user.ToProfile(false) };
		}

		// {friends: [profile]}: the players bound to the Facebook ids sent become friends of the caller (replace: instead of the former ones).
		JsonObject ImportFacebookFriends(Request r)
		{
			User user = r.NeedUser();
			if (user.FacebookId == null) throw new ApiError(ApiError.UNKNOWN_ERROR, "Not logged in with Facebook");
			string[] ids = Strings(r.Json("facebook_ids"));
			if (r["replace"] == "true")
			{
				foreach (string id in user.Friends)
					State.Users[id].Friends.Remove(user.Id);
				user.Friends.Clear();
			}
			foreach (User friend in State.Users.Values.Where(u => u != user && u.FacebookId != null && ids.Contains(u.FacebookId)))
			{
				user.Friends.Add(friend.Id);
				friend.Friends.Add(user.Id);
			}
			return new JsonObject { ["friends"] = new JsonArray(user.Friends.Select(id => (JsonNode)State.Users[id].ToProfile(false)).ToArray()) };
		}
	}
}
