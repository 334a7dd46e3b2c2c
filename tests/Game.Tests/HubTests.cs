/*
 * Opens the hub from the main menu, the cross-promotion views and the template scene through
 * player commands. It checks pages, tabs, login, profile editing, ranks, tracked links and video
 * playback against scene objects, analytics events, printed console output and the backend's
 * recorded state. OpenHub relaunches on the main scene, sets the hub layout on HubAccessBehaviour
 * and waits until the home page has listed apps; LogInFromTheLoginPage starts from the profile
 * icon, so it runs on an open hub. Backend state is read through Server, which holds the lock on
 * State, and Me looks up the current session's user there.
 */
using System;
using System.IO;
using System.Linq;
using AlreNor.Hub;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Template;
using Backend;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using UnityAnalyticsSdk = UnityEngine.Analytics.Analytics;
using User = Backend.User;

namespace Game.Tests
{
	// The hub, cross-promotion and template scenes, opened from the scenes the start builds and driven by the player's commands.
	[Collection("Game")]
	public class HubTests
	{
		const string StandInFacebookId = "100000000000001";

		readonly BackendServer server;
		readonly Commands player = new Commands(TextWriter.Null);

		public HubTests(ServerFixture fixture)
		{
			server = fixture.Server;
		}

		static bool Shown(string name) => GameObject.Find(name) != null;
		/// <summary>
		/// Throws if no object has the name, so a missing view fails the test at the lookup.
		/// </summary>
		static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();
		/// <summary>
		/// A selected tab shows as a white image colour.
		/// </summary>
		static Color TabColour(string name) => Find<Image>(name).color;

		T Server<T>(Func<State, T> read)
		{
			// Every read of server state in this class goes through this lock on State.
			lock (server.State) return read(server.State);
		}

		/// <summary>
		/// Session.Instance.Id changes on logout, so Me is looked up again at each use.
		/// </summary>
		User Me => Server(s => s.Users[Session.Instance.Id]);

		// The main scene until its menu shows, then the hub from its button until its home page has listed the apps.
		void OpenHub(HUB_CHOOSED hub = HUB_CHOOSED.PORTRAIT)
		{
			TestHost.NewLaunch();
			UnityAnalyticsSdk.Events.Clear();
			SceneBuilder.RegisterScenes();
			SceneManager.LoadScene(SceneBuilder.MainScene);
			Assert.True(TestHost.Until(() => GameManager.Instance.uiManager.mainMenuCanvas.activeSelf, 1200));
			// Writes the private _choosenHub field so that the chosen layout, portrait by default,
			// opens on the Hub click.
			SceneBuilder.Set(UnityEngine.Object.FindObjectOfType<HubAccessBehaviour>(), "_choosenHub", hub);
			player.Execute("click Hub");
			// The hub counts as ready once an app line has been cloned and the loader is gone.
			Assert.True(TestHost.Until(() => Shown("AppLine(Clone)") && !Shown("Loader")));
		}

		void LogInFromTheLoginPage()
		{
			player.Execute("click ProfileIcon");
			player.Execute("click FacebookLogin");
			// The login has completed once the profile page shows a non-empty slug.
			Assert.True(TestHost.Until(() => Shown("ProfilePage") && Find<InputField>("Slug").text != ""));
		}

		// What the game prints while the action runs (Application.OpenURL prints the URL it opens).
		static string Printed(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try
			{
				action();
			}
			finally
			{
				// Restored in finally so output is not captured after an action that throws.
				Console.SetOut(console);
			}
			return printed.ToString();
		}

		[Fact]
		public void TheHubOpensAsSetStartsOnItsHomePageSwitchesTabsAndCloses()
		{
			OpenHub(HUB_CHOOSED.LANDSCAPE);
			Assert.True(Shown("HubLandscape") && Shown("AppsPage") && !Shown("RanksPage"));
			Assert.False(Shown("HubCamera"));
			// Only the hub's own analytics events are compared, in the order they were sent.
			Assert.Equal(new[] { "HUB_OPEN", "HUB_SHOWPAGE" }, UnityAnalyticsSdk.Events.Select(e => e.name).Where(n => n.StartsWith("HUB")));
			Assert.Equal(Color.white, TabColour("AppsTab"));

			player.Execute("click RanksTab");
			Assert.True(Shown("RanksPage") && !Shown("AppsPage"));
			Assert.Equal(Color.white, TabColour("RanksTab"));
			// The previously selected tab loses its white colour.
			Assert.NotEqual(Color.white, TabColour("AppsTab"));

			player.Execute("click CloseHub");
			Assert.True(TestHost.Until(() => !Shown("HubLandscape")));
		}

		[Fact]
		public void TheAppsPageListsTheOtherAppsWhoseClickOpensTheTrackedLink()
		{
			OpenHub();
			Text[] names = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.name == "AppName").ToArray();
			Assert.Equal(new[] { "Jelly Jump", "Tower Drop" }, names.Select(t => t.text));
			// The app icons arrive after the names, so their sprites are awaited.
			Assert.True(TestHost.Until(() => names.All(t => t.transform.parent.GetComponent<Image>().sprite != null)));
			// Clicking the first app line prints the OpenURL of a tracked click link; Contains
			// matches its start, up to and including the advertising_id= parameter.
			Assert.Contains("OpenURL: http://127.0.0.1:3000/ropeswing/public/cross_promotion/click?app=jellyjump&format=apps&platform=android&advertising_id=",
				Printed(() => player.Execute("click AppLine(Clone)")));
		}

		[Fact]
		public void FacebookLoginOnTheLoginPageImportsTheFriendsThenShowsTheProfile()
		{
			OpenHub();
			LogInFromTheLoginPage();
			Assert.Equal(StandInFacebookId, Me.FacebookId);
			// The friends are compared by their slugs, sorted, from the backend's user table.
			Assert.Equal(new[] { "ann", "bob" }, Server(s => Me.Friends.Select(id => s.Users[id].Slug).OrderBy(slug => slug).ToArray()));
			Assert.Equal(Me.FirstName, Find<InputField>("FirstName").text);
		}

		[Fact]
		public void TheProfileChecksTheSlugAsTypedValidatesWithItsPictureAndLogsOut()
		{
			OpenHub();
			LogInFromTheLoginPage();
			// The slug check reacts to typing: after wait 1 the first slug shows red and the one
			// built from Environment.TickCount green.
			player.Execute("type Slug carla");
			player.Execute("wait 1");
			Assert.Equal(Color.red, Find<InputField>("Slug").textComponent.color);
			// TickCount makes this slug differ from those of earlier runs against the same
			// backend.
			string slug = "swing" + Environment.TickCount;
			player.Execute("type Slug " + slug);
			player.Execute("wait 1");
			Assert.Equal(Color.green, Find<InputField>("Slug").textComponent.color);

			player.Execute("click Validate");
			Assert.True(TestHost.Until(() => Shown("AppsPage")));
			Assert.Equal(slug, Me.Slug);
			// Validating also stores the picture on the backend under the user's id with .png.
			Assert.NotNull(Server(s => s.Media[Me.Id + ".png"]));

			string id = Me.Id;
			player.Execute("click ProfileIcon");
			player.Execute("click Logout");
			// Logout replaces the session with a new id whose backend user is anonymous.
			Assert.True(TestHost.Until(() => Shown("AppsPage") && Session.Instance.Id != id));
			Assert.True(Me.IsAnonymous);
		}

		[Fact]
		public void RanksFillPodiumLinesAndOwnLineOnceLoggedInFromThePage()
		{
			OpenHub();
			player.Execute("click RanksTab");
			// Before login the global tab shows a login prompt and an anonymous line for the
			// player.
			Assert.True(Shown("GlobalLoginNeeded") && Shown("YourGlobalAnonymous"));
			player.Execute("click RankLogin");
			Assert.True(TestHost.Until(() => Shown("GlobalRanks") && Shown("YourGlobal")));
			Assert.Equal(StandInFacebookId, Me.FacebookId);

			// Opened again, the ranks are the logged-in player's.
			player.Execute("click CloseHub");
			Assert.True(TestHost.Until(() => !Shown("HubPortrait")));
			player.Execute("click Hub");
			Assert.True(TestHost.Until(() => Shown("AppLine(Clone)")));
			player.Execute("click RanksTab");
			Assert.True(TestHost.Until(() => Shown("GlobalPodium3")));
			// Reads the PlayerName text under a rank line.
			Text Line(string name) => GameObject.Find(name).transform.Find("PlayerName").GetComponent<Text>();
			Assert.Equal("Carla Reyes", Line("GlobalPodium1").text);
			// The player's own line shows first and last name joined by a space.
			Assert.Equal(Me.FirstName + " " + Me.LastName, Line("YourGlobalLine").text);
			player.Execute("click FriendsTab");
			Assert.True(TestHost.Until(() => Shown("FriendsPodium2")));
			// The friends podium lists the two imported friends in order.
			Assert.Equal(new[] { "Ann Lee", "Bob Stone" }, new[] { Line("FriendsPodium1").text, Line("FriendsPodium2").text });
		}

		[Fact]
		public void CrossPromotionImagesShowAndTrackClicksAndTheMediaViewPlaysThePreloadedVideo()
		{
			OpenHub();
			Assert.True(Find<Image>("FeatureImage").enabled && Find<Image>("FeatureImage").sprite != null);
			player.Execute("click CloseHub");
			Assert.True(TestHost.Until(() => !Shown("HubPortrait")));
			// Activates the end screen directly so its cross-promotion image loads without playing
			// a level.
			GameManager.Instance.uiManager.endGameCanvas.SetActive(true);
			Assert.True(TestHost.Until(() => Find<Image>("CrossPromo").enabled));
			// The click prints a link carrying site_id and records a CROSSPROMO_CLICKED event of
			// type hub_feature.
			Assert.Contains("site_id=ropeswing", Printed(() => player.Execute("click CrossPromo")));
			Assert.Contains(UnityAnalyticsSdk.Events, e => e.name == "CROSSPROMO_CLICKED" && (string)e.data["TYPE"] == "hub_feature");

			// The video is keyed by app and format, prepared ahead, and stays unplayed until the
			// scene opens.
			VideoPlayer video = CrossPromotionManager.CrossPromotionVideoPlayer["jellyjump_video_404_434"];
			Assert.True(video.isPrepared && !video.isPlaying);
			player.Execute("click CrossPromoScene");
			Assert.True(TestHost.Until(() => Shown("PopUpPanel") && Shown("VideoFrame")));
			// Playing renders into a target texture, which closing the video clears again.
			Assert.True(video.isPlaying && video.targetTexture != null);
			Assert.Equal("Jelly Jump", Find<Text>("VideoTitle").text);
			player.Execute("click Store");
			player.Execute("click CloseVideo");
			Assert.False(video.isPlaying || video.targetTexture != null);
			// The click and the impression reach the backend as separate events; the click is
			// awaited, then the impression is checked.
			Assert.True(TestHost.Until(() => Server(s => s.CrossPromotionEvents.Any(e => (string)e["kind"] == "click" && (string)e["site_id"] == "ropeswing"))));
			Assert.Contains(Server(s => s.CrossPromotionEvents), e => (string)e["kind"] == "impression" && (string)e["format"] == "video_404_434");
		}

		[Fact]
		public void TheTemplateSceneOpensTheHubAndItsPagesSwitchAndRecordTheStatus()
		{
			TestHost.NewLaunch();
			SceneBuilder.RegisterScenes();
			SceneManager.LoadScene(SceneBuilder.TemplateScene);
			// The template scene's hub lists apps and its page controller is enabled before the
			// pages are driven.
			Assert.True(TestHost.Until(() => Shown("AppLine(Clone)") && UnityEngine.Object.FindObjectOfType<HubPageController>().enabled));
			PageManager pages = UnityEngine.Object.FindObjectOfType<PageManager>();
			Assert.Equal(PAGE_STATUS.MENU, pages.Status);
			player.Execute("click Play");
			// Each button moves the status and shows only its page: MENU to GAME to ENDGAME and
			// back to MENU.
			Assert.True(pages.Status == PAGE_STATUS.GAME && Shown("Game") && !Shown("Menu"));
			player.Execute("click End");
			Assert.True(pages.Status == PAGE_STATUS.ENDGAME && Shown("EndGame") && !Shown("Game"));
			player.Execute("click Home");
			Assert.True(pages.Status == PAGE_STATUS.MENU && Shown("Menu") && !Shown("EndGame"));
		}

		// The rules the pages rest on: a login or profile page closes back home once, then the hub closes; the rank tabs
		// shown are the anonymous ones until the player logs in.
		[Fact]
		public void PageStackAndRankTabChoice()
		{
			OpenHub();
			HubPageController hub = UnityEngine.Object.FindObjectOfType<HubPageController>();
			// Opens two pages in a row; one Close goes back to the home page at index 0, not to
			// page 2.
			hub.SwitchPage(2);
			hub.SwitchPage(3);
			hub.Close();
			Assert.Equal(0, HubPageController.IndexPage);
			// A Close on the home page closes the hub.
			hub.Close();
			Assert.True(TestHost.Until(() => !Shown("HubPortrait")));

			player.Execute("click Hub");
			Assert.True(TestHost.Until(() => Shown("AppLine(Clone)")));
			player.Execute("click RanksTab");
			player.Execute("click FriendsTab");
			// While still anonymous, the friends tab shows its own login prompt, hides the global
			// one and lists no ranks.
			Assert.True(TestHost.Until(() => Shown("FriendsLoginNeeded") && !Shown("GlobalLoginNeeded") && !Shown("FriendsRanks")));
			Assert.Equal(Color.white, TabColour("FriendsTab"));
		}
	}
}
