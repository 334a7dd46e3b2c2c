// Stand-in for the studio's game server: player account routes (sign-up, sign-in, profile). Not the real backend.
using System.Text.Json.Nodes;

namespace Backend
{
	public partial class BackendServer
	{
		void RegisterAccountRoutes()
		{
			Route("/user/create", CreateUser);
			Route("/user/create/anonymous", r => SignIn(State.AddUser(new User { IsAnonymous = true, DeviceId = r["deviceId"] }), true, r));
			Route("/user/login", Login);
			Route("/user/login/facebook", LoginWithFacebook);
			Route("/user/auth", r => { r.NeedUser(); return new JsonObject(); });
			Route("/user/forgot/password", ForgotPassword);
			Route("/user/verify/slug", r => new JsonObject { ["available"] = SlugFree(r.Require("slug"), r.User) });
			Route("/stats/resume", r => { r.NeedUser(); return new JsonObject(); });
			Route("/user/update/username", r => { r.NeedUser().Username = r.Require("username"); return new JsonObject(); });
			Route("/user/update", UpdateUser);
			Route("/user/get/profile", GetProfile);
		}

		// {id, token, new_user, mergeFrom?}: a new token; mergeFrom names the anonymous account the caller came from.
		static JsonObject SignIn(User user, bool newUser, Request r)
		{
			JsonObject data = new JsonObject { ["id"] = user.Id, ["token"] = user.NewToken(), ["new_user"] = newUser };
			User caller = r.User;
			if (caller != null && caller != user && caller.IsAnonymous && !user.IsAnonymous)
				data["mergeFrom"] = caller.Id;
			return data;
		}

		bool SlugFree(string slug, User self)
		{
			User owner = State.FindUserBySlug(slug);
			return owner == null || owner == self;
		}

		// The slug, else the slug with the first number that makes it free.
		string FreeSlug(string slug)
		{
			string free = slug;
			for (int i = 2; !SlugFree(free, null); i++)
				free = slug + i;
			return free;
		}

		JsonObject CreateUser(Request r)
		{
			string mail = r.Require("mail");
			string password = r.Require("password");
			if (State.FindUserByMail(mail) != null) throw new ApiError(ApiError.UNKNOWN_ERROR, "This mail is already used");
			if (r.Has("slug") && !SlugFree(r["slug"], null)) throw new ApiError(ApiError.UNKNOWN_ERROR, "This slug is already used");
			User user = State.AddUser(new User
			{
				Mail = mail,
				Password = password,
				FirstName = r["firstname"],
				LastName = r["lastname"],
				Slug = r["slug"],
				DeviceId = r["deviceId"]
			});
			return SignIn(user, true, r);
		}

		JsonObject Login(Request r)
		{
			User user = State.FindUserByMail(r.Require("mail"));
			if (user == null || user.Password != r.Require("password")) throw new ApiError(ApiError.UNKNOWN_ERROR, "Wrong mail or password");
			return SignIn(user, false, r);
		}

		// Finds the account bound to facebook_id, else the one with that mail, else creates one; an account without a slug gets one from its names.
		JsonObject LoginWithFacebook(Request r)
		{
			string facebookId = r.Require("facebook_id");
			User user = null;
			foreach (User u in State.Users.Values)
				if (u.FacebookId == facebookId) user = u;
			if (user == null && r.Has("mail")) user = State.FindUserByMail(r["mail"]);
			bool created = user == null;
			if (created) user = State.AddUser(new User { DeviceId = r["deviceId"] });

			user.FacebookId = facebookId;
			user.Mail = user.Mail ?? r["mail"];
			user.FirstName = user.FirstName ?? r["firstname"];
			user.LastName = user.LastName ?? r["lastname"];
			user.Birthdate = user.Birthdate ?? r["birthdate"];
			if (user.Gender == 0) user.Gender = r.Int("gender", 0);
			if (user.Slug == null) user.Slug = FreeSlug(Slugify(user.FirstName + " " + user.LastName));
			return SignIn(user, created, r);
		}

		JsonObject ForgotPassword(Request r)
		{
			if (State.FindUserByMail(r.Require("mail")) == null) throw new ApiError(ApiError.USER_NOT_FOUND, "No account with this mail");
			return new JsonObject();
		}

		// Fields sent are stored; an image upload in `file` is served at /media/<id>.png.
		JsonObject UpdateUser(Request r)
		{
			User user = r.NeedUser();
			if (r.Has("slug"))
			{
				if (!SlugFree(r["slug"], user)) throw new ApiError(ApiError.UNKNOWN_ERROR, "This slug is already used");
				user.Slug = r["slug"];
			}
			if (r.Has("firstname")) user.FirstName = r["firstname"];
			if (r.Has("lastname")) user.LastName = r["lastname"];
			if (r.Has("birthdate")) user.Birthdate = r["birthdate"];
			if (r.Has("gender")) user.Gender = r.Int("gender", user.Gender);
			byte[] image;
			if (r.Files.TryGetValue("file", out image))
			{
				string name = user.Id + ".png";
				State.Media[name] = image;
				user.Image = r.BaseUrl + "media/" + name;
			}
			return new JsonObject();
		}

		JsonObject GetProfile(Request r)
		{
			User user;
			if (!State.Users.TryGetValue(r.Require("user_id"), out user)) throw new ApiError(ApiError.USER_NOT_FOUND, "User not found");
			return new JsonObject { ["profile"] = user.ToProfile(user == r.User) };
		}
	}
}
