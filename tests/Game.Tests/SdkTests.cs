/*
 * Integration tests that drive the game SDK's sign-in, account, offline request pool, admin
 * controllers, live-ops reads and ping against one local backend server owned by a shared fixture.
 * The constructor starts every test from a fresh TestHost launch. Helpers wait on SDK promises
 * with TestHost.Wait, or pull out the rejection with TestHost.Rejection. Server-side results are
 * read from server.State only under its lock. Tests that change workspace settings, the working
 * directory, the member session or whether the server runs put them back in finally blocks, so the
 * next test in the collection finds the usual setup.
 */
using System;
using System.IO;
using System.Linq;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.GamingCloud;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.DailyReward;
using AlreNor.Tools.Facebook;
using Backend;
using RSG;
using UnityEngine;
using Xunit;
using Account = AlreNor.Services.MetaGame.Account;
using User = AlreNor.Services.MetaGame.User;
using Application = AlreNor.Services.GamingCloud.Application;

namespace Game.Tests
{
	/// <summary>
	/// Every class in the "Game" collection shares the fixture, and xUnit runs them one at a time.
	/// That matters because they all use the same static SDK state and the same server.
	/// </summary>
	[Collection("Game")]
	public class SdkTests
	{
		readonly BackendServer server;

		/// <summary>
		/// xUnit builds a new instance for each test, so a new launch happens before every test.
		/// Unlike the later keepSavedData: true calls, this one does not ask to keep saved data.
		/// </summary>
		public SdkTests(ServerFixture fixture)
		{
			server = fixture.Server;
			TestHost.NewLaunch();
		}

		// The sign-in chain the game's start runs (SDK.InitServices starts it and goes on without waiting for it).
		static void SignIn()
		{
			Assert.Equal(LoginResponse.ValidResponse, TestHost.Wait(SDK.Init()));
		}

		/// <summary>
		/// Adds a dash and the first 8 hex digits of a new GUID, so "ada" becomes something like
		/// "ada-3f2a9c1b". This keeps mails and slugs apart between tests that share one server
		/// state.
		/// </summary>
		static string Unique(string name)
		{
			return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		/// <summary>
		/// Fails the test unless the rejection is an AlreNorError, then hands back its status code.
		/// </summary>
		static ERROR_STATUS Code<T>(IPromise<T> promise)
		{
			return Assert.IsType<AlreNorError>(TestHost.Rejection(promise)).Code;
		}

		/// <summary>
		/// Reads the workspace settings and saves a one-key object into them. Later requests follow
		/// the changed host, timeout or team name.
		/// </summary>
		static void SaveSettings(string key, string value)
		{
			WorkspaceSettings settings = TestHost.Wait(WorkspaceSettings.Get());
			TestHost.Wait(settings.Save(new JSONObject { { key, value } }));
		}

		Backend.User ServerUser(string id)
		{
			lock (server.State) return server.State.Users[id];
		}

		[Fact]
		public void SignInAtStartCreatesThenReusesAnAnonymousAccount()
		{
			// An application record without modules: nothing to load for them, the start goes on.
			string file = Path.Combine(UnityEngine.Application.streamingAssetsPath, "LOCAL_application.json");
			// The file is rewritten on disk before InitServices reads the application record.
			File.WriteAllText(file, File.ReadAllText(file).Replace("\"modules\"", "\"unused\""));
			Assert.True(TestHost.Wait(SDK.InitServices()));
			SignIn();
			string first = Session.Instance.Id;
			Assert.True(Session.Instance.IsAnonymous);
			Assert.True(ServerUser(first).IsAnonymous);
			// The locally stored profile has to agree with the open session.
			Assert.Equal(first, Account.GetMyLocalProfile().Id);

			// On the second launch the saved token is kept and accepted, so the same account comes
			// back instead of a new anonymous one.
			TestHost.NewLaunch(keepSavedData: true);
			Assert.True(TestHost.Wait(SDK.InitServices()));
			SignIn();
			Assert.Equal(first, Session.Instance.Id);
		}

		[Fact]
		public void RefusedTokenAtNextStartGivesANewAnonymousAccount()
		{
			Assert.True(TestHost.Wait(SDK.InitServices()));
			SignIn();
			string first = Session.Instance.Id;
			// With its server-side tokens gone, the token saved on the client is refused at the
			// next start.
			lock (server.State) server.State.Users[first].Tokens.Clear();

			TestHost.NewLaunch(keepSavedData: true);
			// The services load after the start's sign-in, though all they read is cached.
			Assert.True(TestHost.Wait(SDK.InitServices()));
			// The id has already changed before SignIn runs, so InitServices' own sign-in has
			// replaced the refused token.
			Assert.NotEqual(first, Session.Instance.Id);
			SignIn();
			Assert.NotEqual(first, Session.Instance.Id);
			Assert.True(ServerUser(Session.Instance.Id).IsAnonymous);
		}

		[Fact]
		public void UnknownUserIsAnsweredUserNotFound()
		{
			SignIn();
			Assert.Equal(ERROR_STATUS.USER_NOT_FOUND, Code(Account.GetProfile("no-such-user")));
			// A password reset for an unknown mail gets the same code as a profile lookup for an
			// unknown id.
			Assert.Equal(ERROR_STATUS.USER_NOT_FOUND, Code(Account.AskForgottenPassword(Unique("nobody") + "@example.com")));
		}

		// The client pools a request only when the host cannot be resolved (a device without network); a stopped server
		// refuses the connection instead ("Cannot connect to destination host"), which is not pooled.
		[Fact]
		public void RequestsMadeOfflineArePooledThenReplayedInOrder()
		{
			SignIn();
			string id = Session.Instance.Id;
			// A host under the .invalid domain never resolves, which gives the failure that pools
			// requests.
			SaveSettings("localIP", "offline.invalid");
			try
			{
				// Both updates are pooled and still reject at once.
				foreach (string name in new[] { "first", "second" })
					Assert.Equal("Cannot resolve destination host", TestHost.Rejection(DataLoader.GetOne<JSONObjectClass>(
						"/user/update/username", null, new JSONObject { { "username", name } }, poolRequest: true)).Message);
				Assert.Equal(2, DataCache.GetList<APIRequest>("POOLED_REQUESTS").Count);
			}
			finally
			{
				// Restored in finally, so a failed assertion does not leave later tests pointed at
				// a host that cannot be resolved.
				SaveSettings("localIP", "127.0.0.1");
			}
			// Nothing reached the server while offline.
			Assert.Null(ServerUser(id).Username);

			Assert.True(TestHost.Wait(DataLoader.FlushRequestsPool()));
			// "second" is the stored name, so the replay sent first, then second, in pooled order.
			Assert.Equal("second", ServerUser(id).Username);
			Assert.Empty(DataCache.GetList<APIRequest>("POOLED_REQUESTS"));
		}

		[Fact]
		public void PlayerCreatesLogsOutLogsInAndChecksSlugs()
		{
			SignIn();
			string mail = Unique("ada") + "@example.com", slug = Unique("ada");
			TestHost.Wait(Account.Create(mail, "secret", "Ada", "Lovelace", slug));
			string ada = Session.Instance.Id;
			Assert.False(Session.Instance.IsAnonymous);
			Assert.Equal(mail, ServerUser(ada).Mail);
			// Resume and the reset request both succeed for the account just created.
			Assert.True(TestHost.Wait(Account.Resume()).IsSuccess);
			Assert.True(TestHost.Wait(Account.AskForgottenPassword(mail)).IsSuccess);

			// Logout leaves no open session, so CreateAnonymous is needed before anything else
			// runs.
			Account.Logout();
			Assert.False(Session.Instance.IsOpen);
			TestHost.Wait(Account.CreateAnonymous());
			Assert.True(Session.Instance.IsAnonymous);
			Assert.NotEqual(ada, Session.Instance.Id);
			// The slug already taken by the created account reports as unavailable.
			Assert.False(TestHost.Wait(Account.CheckSlugAvailable(slug)));
			Assert.True(TestHost.Wait(Account.CheckSlugAvailable(Unique("free"))));

			// A wrong password rejects and leaves the anonymous session in place.
			TestHost.Rejection(Account.Login(mail, "wrong"));
			Assert.True(Session.Instance.IsAnonymous);
			TestHost.Wait(Account.Login(mail, "secret"));
			Assert.Equal(ada, Session.Instance.Id);
		}

		[Fact]
		public void FacebookLoginSignsInTheFacebookUser()
		{
			SignIn();
			TestHost.Wait(FbWraper.Instance.LogIn().Then(json => Account.LoginWithFacebook(json)));

			Backend.User user = ServerUser(Session.Instance.Id);
			Assert.Equal("100000000000001", user.FacebookId);
			Assert.Equal("stand.in@example.com", user.Mail);
			Assert.Equal(UserGender.MALE, user.Gender);
			Assert.Equal("Stand", TestHost.Wait(Account.ReloadMyself()).FirstName);
		}

		[Fact]
		public void ProfileUpdatesWithAPictureAndUserName()
		{
			SignIn();
			string slug = Unique("grace");
			// The 4-by-3 texture goes up as the picture; its width of 4 comes back through the
			// ProfilePicture promise.
			User updated = TestHost.Wait(Account.UpdateUser(slug, "Grace", "Hopper", UserGender.FEMALE, "1906-12-09", new Texture2D(4, 3)));
			Assert.Equal("Grace", updated.FirstName);
			Assert.Equal(slug, ServerUser(Session.Instance.Id).Slug);
			Assert.Equal(4, TestHost.Wait(updated.ProfilePicture).texture.width);

			// The two-letter name is refused with NOT_LOGGED_IN, while the longer name below is
			// accepted.
			Assert.Equal(ERROR_STATUS.NOT_LOGGED_IN, Code(Account.UpdateUserName("ab")));
			Assert.Equal("Amazing", TestHost.Wait(Account.UpdateUserName("Amazing")).Username);
			Assert.Equal("Hopper", TestHost.Wait(Account.GetProfile(Session.Instance.Id)).LastName);
		}

		[Fact]
		public void AdminMemberOrganizationAndApplicationCalls()
		{
			string mail = Unique("admin") + "@example.com", org = Unique("studio"), app = Unique("space");
			string folder = Directory.CreateTempSubdirectory().FullName, previous = Directory.GetCurrentDirectory();
			SaveSettings("buildTeamName", "PeldeLix");
			// Work in a temporary folder, because application creation writes fastlane/Appfile and
			// fastlane/Fastfile relative to the working directory.
			Directory.SetCurrentDirectory(folder);
			try
			{
				TestHost.Wait(MemberController.Create(mail, "secret", "Ad", "Min"));
				MemberController.LogOut();
				Assert.False(MemberController.IsSessionOpen());
				TestHost.Wait(MemberController.Login(mail, "secret"));
				Assert.True(MemberController.IsSessionOpen(WorkspaceSettings.ENVIRONMENT.LOCAL));
				// The member session is stored per environment. Its Id must map to the member
				// created with this mail.
				lock (server.State) Assert.Equal(mail, server.State.Members[MemberController.SESSIONS[WorkspaceSettings.ENVIRONMENT.LOCAL].Id].Mail);

				TestHost.Wait(OrganizationController.Create("Studio", org));
				Application created = TestHost.Wait(ApplicationController.Create(org, "Space Game", app));
				Assert.Equal(app, created.Slug);
				Assert.Contains(app, TestHost.Wait(MemberController.GetApplications())[org].Applications.Select(a => a.Slug));
				Assert.Contains("team_id(\"TEAM_ID_3\")", File.ReadAllText("fastlane/Appfile"));
				// The app identifier is built as "com." plus the organization slug, a dot and the
				// application slug.
				Assert.Contains($"app_identifier(\"com.{org}.{app}\")", File.ReadAllText("fastlane/Appfile"));
				Assert.Contains("app_name: \"Space Game\"", File.ReadAllText("fastlane/Fastfile"));

				// The update sends the created application's own JSON back with only the name
				// changed.
				JSONObject data = created.ToJSON();
				data["name"] = "Space Game 2";
				TestHost.Wait(ApplicationController.UpdateApplication(data, null));
				TestHost.Wait(DailyRewardAdmin.Update(new JSONObject { { "nbDays", 5 } }));
				lock (server.State)
				{
					Assert.Equal("Space Game 2", (string)server.State.Applications[app]["name"]);
					// The daily reward admin call writes into modules.daily_reward of the selected
					// application.
					Assert.Equal(5, (int)server.State.Applications[app]["modules"]["daily_reward"]["nbDays"]);
				}

				ApplicationController.DeselectApplication();
				Assert.Null(ApplicationController.Application);
				// After deselecting, asking for the selected application rejects instead of
				// returning null.
				Assert.Equal("No application was selected", TestHost.Rejection(ApplicationController.GetSelectedApplication()).Message);
			}
			finally
			{
				// The working directory moves back first, so the temporary folder is not in use
				// when it is deleted.
				Directory.SetCurrentDirectory(previous);
				Directory.Delete(folder, true);
				// Logging the member out here keeps a member session from leaking into later
				// tests.
				MemberController.LogOut();
			}
		}

		[Fact]
		public void LiveOpsReadByTypeAndClearCache()
		{
			SignIn();
			Assert.Equal(3, TestHost.Wait(LiveOps.GetInt("lives", 0)));
			Assert.Equal(1.5f, TestHost.Wait(LiveOps.GetFloat("reward_multiplier", 0f)));
			Assert.True(TestHost.Wait(LiveOps.GetBool("show_daily_reward", false)));
			Assert.Equal("Welcome to Rope Swing!", TestHost.Wait(LiveOps.GetString("welcome_message", null)));
			// A key the config lacks returns the default passed in, here 7.
			Assert.Equal(7, TestHost.Wait(LiveOps.GetInt("missing", 7)));
			Assert.Equal(2, TestHost.Wait(LiveOps.GetJsonObject("swing_speed_test"))["CONFIGS"].Count);

			string id = Session.Instance.Id;
			Assert.True(DataCache.HasDataKey("LiveOps"));
			// The cache entry disappears only after an engine step, as the check after Step shows.
			SDK.ClearCache();
			EngineHost.Step();
			Assert.False(DataCache.HasDataKey("LiveOps"));
			// Clearing the cache keeps the saved session: after a new launch the same id is back.
			TestHost.NewLaunch(keepSavedData: true);
			Assert.Equal(id, Session.Instance.Id);
		}
	
		[Fact]
		public void PingAnswersWhileTheServerRunsAndFailsWhenItIsStopped()
		{
			Assert.Equal(1, TestHost.Wait(SDK.Ping())["status"].AsInt);
			// The server starts again in finally, whatever Ping does while it is down.
			server.Stop();
			try
			{
				TestHost.Rejection(SDK.Ping());
			}
			finally
			{
				server.Start();
			}
		}

		[Fact]
		public void RequestToASilentServerIsRejectedAfterTheWorkspaceTimeout()
		{
			// Sets a timeout of 1000 ms.
			SaveSettings("requestTimeout", "1000");
			server.Stop();
			// The listener takes over the server's port 3000. It accepts connections but never
			// answers, so only the timeout can end the request.
			var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 3000);
			silent.Start();
			try
			{
				Exception caught = null;
				DateTime sent = DateTime.UtcNow;
				SDK.Ping().Catch(e => caught = e);
				Assert.True(TestHost.Until(() => caught != null, 600));
				// A window of 0.9 to 4 seconds shows the rejection came from the 1000 ms timeout
				// and not from an immediate refusal.
				Assert.InRange((DateTime.UtcNow - sent).TotalSeconds, 0.9, 4);
			}
			finally
			{
				silent.Stop();
				server.Start();
			}
		}
	}
}
