// Stand-in for the studio's game server: its in-memory state (accounts, tokens, profiles, members, organizations, apps, user data). Not the real backend.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	// Other parts add their own members in partial files.
	public partial class State
	{
		public Dictionary<string, User> Users { get; } = new Dictionary<string, User>();
		public Dictionary<string, Member> Members { get; } = new Dictionary<string, Member>();
		// By slug.
		public Dictionary<string, Organization> Organizations { get; } = new Dictionary<string, Organization>();
		// App records by slug, as answered under "application".
		public Dictionary<string, JsonObject> Applications { get; } = new Dictionary<string, JsonObject>();
		// Served on GET /media/<name>.
		public Dictionary<string, byte[]> Media { get; } = new Dictionary<string, byte[]>();

		public static string NewId()
		{
			return Guid.NewGuid().ToString("N");
		}

		public User AddUser(User user)
		{
			Users[user.Id] = user;
			return user;
		}

		public User FindUserByMail(string mail)
		{
			return Users.Values.FirstOrDefault(u => u.Mail != null && string.Equals(u.Mail, mail, StringComparison.OrdinalIgnoreCase));
		}

		public User FindUserBySlug(string slug)
		{
			return Users.Values.FirstOrDefault(u => u.Slug == slug);
		}

		public Member FindMemberByMail(string mail)
		{
			return Members.Values.FirstOrDefault(m => string.Equals(m.Mail, mail, StringComparison.OrdinalIgnoreCase));
		}

		// Stores the record and makes sure its organization exists.
		public void AddApplication(JsonObject app)
		{
			Applications[(string)app["slug"]] = app;
			JsonNode org = app["organization"];
			string orgSlug = (string)org?["slug"];
			if (orgSlug != null && !Organizations.ContainsKey(orgSlug))
				Organizations[orgSlug] = new Organization { Slug = orgSlug, Name = (string)org["name"] };
		}
	}

	public abstract class Account
	{
		public string Id { get; set; } = State.NewId();
		public string Mail { get; set; }
		public string Password { get; set; }
		// Every token issued to this account stays valid.
		public HashSet<string> Tokens { get; } = new HashSet<string>();

		public string NewToken()
		{
			string token = Guid.NewGuid().ToString();
			Tokens.Add(token);
			return token;
		}
	}

	// A player. Other parts add their own members in partial files, or keep loose JSON in Parts.
	public partial class User : Account
	{
		public string Slug { get; set; }
		public string Username { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public int Gender { get; set; }
		public string Birthdate { get; set; }
		public string Image { get; set; }
		public bool IsAnonymous { get; set; }
		public string FacebookId { get; set; }
		public string DeviceId { get; set; }
		// Milliseconds since the epoch; 0 when never.
		public long LastCheckin { get; set; }
		public long DailyRewardStrikeStart { get; set; }
		// /custom_user_data: key -> the JSON the client sent.
		public JsonObject CustomData { get; } = new JsonObject();
		// Action tokens the server recorded, by action_token.
		public Dictionary<string, JsonObject> ActionTokens { get; } = new Dictionary<string, JsonObject>();
		// Per-part state (e.g. owned products), by part name.
		public Dictionary<string, JsonNode> Parts { get; } = new Dictionary<string, JsonNode>();

		// The "profile" object of /user/get/profile; the mail only for its owner.
		public JsonObject ToProfile(bool self)
		{
			JsonObject json = new JsonObject
			{
				["id"] = Id,
				["slug"] = Slug,
				["username"] = Username,
				["firstname"] = FirstName,
				["lastname"] = LastName,
				["gender"] = Gender,
				["birthdate"] = Birthdate,
				["image"] = Image,
				["is_anonymous"] = IsAnonymous,
				["last_checkin"] = LastCheckin,
				["daily_reward_strike_start"] = DailyRewardStrikeStart
			};
			if (self) json["mail"] = Mail;
			return json;
		}
	}

	// An admin member (the editor's account).
	public partial class Member : Account
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string DeviceId { get; set; }
	}

	public class Organization
	{
		public string Slug { get; set; }
		public string Name { get; set; }
		public string IconUrl { get; set; } = "";
		// Member ids.
		public HashSet<string> Members { get; } = new HashSet<string>();

		public JsonObject ToJson()
		{
			return new JsonObject { ["name"] = Name, ["slug"] = Slug, ["icon_url"] = IconUrl };
		}
	}
}
