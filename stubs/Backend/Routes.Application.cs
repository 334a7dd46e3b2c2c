// Stand-in for the studio's game server: app, admin (member, organization, app), live ops, custom user data, user names and ad reward routes. Not the real backend.
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend
{
	public partial class BackendServer
	{
		void RegisterApplicationRoutes()
		{
			Route("/", r => new JsonObject());
			Route("/application/get", r => new JsonObject { ["application"] = FindApplication(r).DeepClone() });
			Route("/admin/application/get", r => { r.NeedMember(); return new JsonObject { ["application"] = FindApplication(r).DeepClone() }; });
			Route("/admin/application/update", UpdateApplication);
			Route("/admin/application/create", CreateApplication);
			Route("/admin/application/module/update", UpdateModule);
			Route("/admin/member/create", CreateMember);
			Route("/admin/member/login", LoginMember);
			Route("/admin/member/get/applications", MemberApplications);
			Route("/admin/organization/create", CreateOrganization);
			Route("/application/liveops/get", r => new JsonObject { ["liveOps"] = ReadData("liveops.json") });
			Route("/public/user/get/usernames", Usernames);
			Route("/custom_user_data/get", GetCustomData);
			Route("/custom_user_data/send", SendCustomData);
			Route("/signed/ads/reward/video/create", CreateAdReward);
		}

		// The app named by the appSlug field, else by the URL's slug.
		JsonObject FindApplication(Request r)
		{
			string slug = r["appSlug"] ?? r.Slug;
			if (slug == null) throw new ApiError(ApiError.UNGIVEN_X, "appSlug not given");
			JsonObject app;
			if (!State.Applications.TryGetValue(slug, out app)) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown application " + slug);
			return app;
		}

		JsonObject UpdateApplication(Request r)
		{
			r.NeedMember();
			JsonObject app = FindApplication(r);
			foreach (string key in new[] { "name", "icon_url", "iosAppId", "androidAppId", "versionNumber", "keystoreName", "keystorePass" })
				if (r.Has(key)) app[key] = r[key];
			if (r.Has("buildNumber")) app["buildNumber"] = r.Int("buildNumber", 0);
			if (r.Json("modules") is JsonObject modules) app["modules"] = modules;
			Organization org;
			if (r.Has("orgSlug") && State.Organizations.TryGetValue(r["orgSlug"], out org))
				app["organization"] = new JsonObject { ["slug"] = org.Slug, ["name"] = org.Name };
			return new JsonObject { ["application"] = app.DeepClone() };
		}

		JsonObject CreateApplication(Request r)
		{
			Member member = r.NeedMember();
			Organization org = MemberOrganization(member, r.Require("orgSlug"));
			string name = r.Require("name");
			string slug = r["appSlug"] ?? Slugify(name);
			if (State.Applications.ContainsKey(slug)) throw new ApiError(ApiError.UNKNOWN_ERROR, "Application " + slug + " already exists");
			State.AddApplication(new JsonObject
			{
				["slug"] = slug,
				["name"] = name,
				["versionNumber"] = "0.0.1",
				["buildNumber"] = 0,
				["organization"] = new JsonObject { ["slug"] = org.Slug, ["name"] = org.Name },
				["icon_url"] = "",
				["modules"] = new JsonObject()
			});
			return new JsonObject { ["appSlug"] = slug };
		}

		// The posted fields become modules[module]; the only caller (DailyRewardAdmin) names no module, so it is "daily_reward" by default.
		JsonObject UpdateModule(Request r)
		{
			r.NeedMember();
			JsonObject app = FindApplication(r);
			JsonObject content = r.Params();
			string module = r["module"] ?? "daily_reward";
			content.Remove("module");
			content.Remove("appSlug");
			if (!(app["modules"] is JsonObject)) app["modules"] = new JsonObject();
			app["modules"][module] = content;
			return new JsonObject { ["modules"] = app["modules"].DeepClone() };
		}

		Organization MemberOrganization(Member member, string orgSlug)
		{
			Organization org;
			if (!State.Organizations.TryGetValue(orgSlug, out org)) throw new ApiError(ApiError.UNKNOWN_ERROR, "Unknown organization " + orgSlug);
			if (!org.Members.Contains(member.Id)) throw new ApiError(ApiError.UNKNOWN_ERROR, "You are not a member of " + orgSlug);
			return org;
		}

		static string Slugify(string name)
		{
			StringBuilder slug = new StringBuilder();
			foreach (char c in name.ToLowerInvariant())
				slug.Append(char.IsLetterOrDigit(c) ? c : '-');
			return slug.ToString().Trim('-');
		}

		JsonObject CreateMember(Request r)
		{
			string mail = r.Require("mail");
			string password = r.Require("password");
			if (State.FindMemberByMail(mail) != null) throw new ApiError(ApiError.UNKNOWN_ERROR, "This mail is already used");
			Member member = new Member { Mail = mail, Password = password, FirstName = r["firstname"], LastName = r["lastname"], DeviceId = r["deviceId"] };
			State.Members[member.Id] = member;
			return new JsonObject { ["id"] = member.Id, ["token"] = member.NewToken(), ["deviceId"] = member.DeviceId };
		}

		JsonObject LoginMember(Request r)
		{
			Member member = State.FindMemberByMail(r.Require("mail"));
			if (member == null || member.Password != r.Require("password")) throw new ApiError(ApiError.UNKNOWN_ERROR, "Wrong mail or password");
			return new JsonObject { ["id"] = member.Id, ["token"] = member.NewToken() };
		}

		// {memberships: {orgSlug: {name, slug, icon_url, applications: [app]}}} for the caller's organizations.
		JsonObject MemberApplications(Request r)
		{
			Member member = r.NeedMember();
			JsonObject memberships = new JsonObject();
			foreach (Organization org in State.Organizations.Values.Where(o => o.Members.Contains(member.Id)))
			{
				JsonObject json = org.ToJson();
				json["applications"] = new JsonArray(State.Applications.Values
					.Where(app => (string)app["organization"]?["slug"] == org.Slug)
					.Select(app => app.DeepClone()).ToArray());
				memberships[org.Slug] = json;
			}
			return new JsonObject { ["memberships"] = memberships };
		}

		JsonObject CreateOrganization(Request r)
		{
			Member member = r.NeedMember();
			string name = r.Require("name");
			string slug = r.Require("slug");
			if (State.Organizations.ContainsKey(slug)) throw new ApiError(ApiError.UNKNOWN_ERROR, "Organization " + slug + " already exists");
			Organization org = new Organization { Slug = slug, Name = name };
			org.Members.Add(member.Id);
			State.Organizations[slug] = org;
			return new JsonObject { ["organization"] = org.ToJson() };
		}

		// {usernames: [..]}: names from Data/usernames.json and players' user names, minus the excluded ones, shuffled, at most `limit`.
		JsonObject Usernames(Request r)
		{
			string[] exclude = Strings(r.Json("exclude"));
			string[] excludePrefix = Strings(r.Json("excludePrefix"));
			string[] names = Strings(ReadData("usernames.json"))
				.Concat(State.Users.Values.Select(u => u.Username))
				.Where(n => !string.IsNullOrEmpty(n) && !exclude.Contains(n) && !excludePrefix.Any(p => n.StartsWith(p)))
				.Distinct()
				.OrderBy(n => random.Next())
				.Take(r.Int("limit", 50))
				.ToArray();
			return new JsonObject { ["usernames"] = new JsonArray(names.Select(n => (JsonNode)n).ToArray()) };
		}

		static string[] Strings(JsonNode array)
		{
			return array is JsonArray list ? list.Select(n => n?.ToString()).Where(n => n != null).ToArray() : new string[0];
		}

		// {custom_user_data: {key: value}}: the keys asked in containers_id, or every key when none is asked.
		JsonObject GetCustomData(Request r)
		{
			User user = r.NeedUser();
			string[] asked = Strings(r.Json("containers_id"));
			JsonObject data = new JsonObject();
			foreach (var entry in user.CustomData)
				if (asked.Length == 0 || asked.Contains(entry.Key))
					data[entry.Key] = entry.Value?.DeepClone();
			return new JsonObject { ["custom_user_data"] = data };
		}

		// Merges custom_user_data {key: value} into the stored data; a null value removes the key.
		JsonObject SendCustomData(Request r)
		{
			User user = r.NeedUser();
			JsonObject sent = r.Json("custom_user_data") as JsonObject;
			if (sent == null) throw new ApiError(ApiError.UNGIVEN_X, "custom_user_data not given");
			foreach (var entry in sent)
			{
				if (entry.Value == null) user.CustomData.Remove(entry.Key);
				else user.CustomData[entry.Key] = entry.Value.DeepClone();
			}
			return new JsonObject();
		}

		// Records the action token the client made for a watched rewarded video and answers it under "action_token".
		JsonObject CreateAdReward(Request r)
		{
			User user = r.NeedUser();
			r.Require("signature");
			r.Require("timestamp");
			string token = r.Require("action_token");
			if (user.ActionTokens.ContainsKey(token)) throw new ApiError(ApiError.ALREADY_OPERATED, "Action token already recorded");
			JsonObject record = new JsonObject
			{
				["action_id"] = r.Require("action_id"),
				["action_token"] = token,
				["data"] = r.Json("data"),
				["date"] = r.Int("date", 0)
			};
			user.ActionTokens[token] = record;
			return new JsonObject { ["action_token"] = record.DeepClone() };
		}
	}
}
