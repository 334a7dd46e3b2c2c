/*
 * Runs the ads center against the ad provider that SceneBuilder puts in the scene, steps frames
 * through TestHost, and checks results through promises, readiness flags, recorded analytics
 * events and log messages. The constructor makes a fresh launch for each test and empties the
 * recorded analytics events, so Sent counts only what the test itself caused. Most tests call
 * StartAds first, because it initializes AdsCenter and waits until both ads are loaded. Raise and
 * DropPendingAnswers reach the manager's private static members by reflection. Tests call them in
 * the order drop, then raise, so a queued answer cannot arrive on top of the event the test
 * raises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.Security;
using Backend;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using UnityAnalyticsSdk = UnityEngine.Analytics.Analytics;

namespace Game.Tests
{
	/// <summary>
	/// The Game collection keeps these tests from running in parallel with the other classes in it,
	/// which matters because AdsCenter.Instance and the recorded analytics events are static.
	/// </summary>
	[Collection("Game")]
	public class AdsTests
	{
		/// <summary>
		/// The fixture's backend server; its State is read under a lock on the same object.
		/// </summary>
		readonly BackendServer server;

		public AdsTests(ServerFixture fixture)
		{
			server = fixture.Server;
			// Saved data is dropped, so consent, pacing counts and readiness start from nothing in
			// every test.
			Launch(keepSavedData: false);
		}

		/// <summary>
		/// keepSavedData true keeps persisted data, such as the end-game count, across the new
		/// launch. The event list is cleared after the launch, so events sent while starting up are
		/// never counted.
		/// </summary>
		static void Launch(bool keepSavedData)
		{
			TestHost.NewLaunch(keepSavedData);
			UnityAnalyticsSdk.Events.Clear();
		}

		// The ads center over the scene's provider, once both ads are loaded.
		static AdsCenter StartAds(float minDelay = 0, float maxDelay = 30, int nbGames = 3)
		{
			SceneBuilder.AdsProvider();
			AdsCenter.Init(minDelay, maxDelay, nbGames);
			// Asserting on Until makes the test fail here if the two readiness flags never turn
			// true together within the wait.
			Assert.True(TestHost.Until(() => AdsCenter.Instance.IsInterstitialReady && AdsCenter.Instance.IsRewardedReady));
			return AdsCenter.Instance;
		}

		// Test switches of the ad network's stand-in: its pending answers dropped, an answer of the tests' choosing raised.
		static void DropPendingAnswers()
		{
			((MonoBehaviour)typeof(MoPubManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).StopAllCoroutines();
		}

		/// <summary>
		/// Reads the private static delegate field named sdkEvent and invokes it with args, so
		/// every subscriber, AdsCenter included, gets the event as if the SDK had raised it. args
		/// must match the delegate's parameters in count and type, or DynamicInvoke throws.
		/// </summary>
		static void Raise(string sdkEvent, params object[] args)
		{
			((Delegate)typeof(MoPubManager).GetField(sdkEvent, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).DynamicInvoke(args);
		}

		/// <summary>
		/// Exact name match; because Launch clears the list, a count covers only the current
		/// launch.
		/// </summary>
		static int Sent(string name) => UnityAnalyticsSdk.Events.Count(e => e.name == name);

		/// <summary>
		/// The three children are named Accept, Reject and Close, and each gets a Button that is
		/// wired into the popup's fields. The tests later find the buttons by these same names on
		/// the copy shown under the canvas.
		/// </summary>
		static GDPRPopup PopupPrefab()
		{
			GameObject prefab = EngineHost.CreatePrefab("GDPRPopup");
			foreach (string name in new[] { "Accept", "Reject", "Close" })
				new GameObject(name).transform.SetParent(prefab.transform);
			GDPRPopup popup = prefab.AddComponent<GDPRPopup>();
			popup.AcceptButton = prefab.transform.Find("Accept").gameObject.AddComponent<Button>();
			popup.RejectButton = prefab.transform.Find("Reject").gameObject.AddComponent<Button>();
			popup.CloseButton = prefab.transform.Find("Close").gameObject.AddComponent<Button>();
			return popup;
		}

		[Fact]
		public void InitLoadsTheAdsThenTheCustomPopupSetsTheConsentAndCloses()
		{
			// The popup's copies are placed under this canvas, so its childCount tells whether a
			// popup is open.
			Transform canvas = new GameObject("Canvas").transform;
			// Set before StartAds, so the custom popup is in place when the ads center starts.
			AdsCenter.SetCustomGDPR(PopupPrefab(), canvas);
			AdsCenter ads = StartAds();
			// Without the force flag, and with nothing that needs consent, the promise rejects
			// with this message.
			Assert.Equal("No PopUp needed.", TestHost.Rejection(ads.ShowGDPRPopUp()).Message);

			// Each row pairs a button with the consent it must store and the promise's answer. The
			// (bool?) cast gives both rows the same nullable type, which Assert.Equal then
			// compares with the result.
			foreach (var (button, consent, accepted) in new[] { ("Accept", GDPREvents.CONSENT_TYPE.ACCEPTED, (bool?)true), ("Reject", GDPREvents.CONSENT_TYPE.DENIED, false) })
			{
				var shown = ads.ShowGDPRPopUp(true);
				Assert.True(TestHost.Until(() => canvas.childCount == 1));
				canvas.GetChild(0).Find(button).GetComponent<Button>().onClick.Invoke();
				Assert.Equal(accepted, TestHost.Wait(shown));
				// The popup is removed and the consent stored before the next forced showing
				// starts.
				Assert.True(TestHost.Until(() => canvas.childCount == 0 && ads.GetGDPRConsent() == consent));
			}
			var closed = ads.ShowGDPRPopUp(true);
			Assert.True(TestHost.Until(() => canvas.childCount == 1));
			canvas.GetChild(0).Find("Close").GetComponent<Button>().onClick.Invoke();
			// Close answers by rejecting; no consent is checked for it.
			TestHost.Rejection(closed);
			Assert.True(TestHost.Until(() => canvas.childCount == 0));
			// One event for each of the three forced showings: Accept, Reject and Close.
			Assert.Equal(3, Sent("GDPR custom popup"));

			// A platform set inactive starts, and its loads are refused.
			Launch(keepSavedData: false);
			MoPubProvider inactive = SceneBuilder.AdsProvider();
			// Both platform entries are switched off before Init, so no platform is active.
			SceneBuilder.Set(inactive, "androidPhone.isActive", false);
			SceneBuilder.Set(inactive, "androidTablet.isActive", false);
			// Nothing waits for readiness here, because the loads are refused.
			AdsCenter.Init();
			Assert.IsType<InactivePlatformException>(TestHost.Rejection(AdsCenter.Instance.LoadRewarded()));
		}

		[Fact]
		public void ForcedPromptWithoutACustomPopupIsTheProvidersConsentDialog()
		{
			AdsCenter ads = StartAds();
			// With no custom popup set, the provider's dialog answers true and stores ACCEPTED,
			// and it sends "GDPR popup" rather than "GDPR custom popup".
			Assert.True(TestHost.Wait(ads.ShowGDPRPopUp(true)));
			Assert.Equal(GDPREvents.CONSENT_TYPE.ACCEPTED, ads.GetGDPRConsent());
			Assert.Equal(1, Sent("GDPR popup"));
		}

		[Fact]
		public void InterstitialShowsWhenReadyAndLoadsWhenNot()
		{
			AdsCenter ads = StartAds();
			Assert.True(TestHost.Wait(ads.DisplayInterstitial("Death")));
			Assert.Equal(1, Sent("print Interstitial"));
			Assert.Equal(1, Sent("shown Interstitial"));

			// Dismissed: the next one is requested at once, so it is not ready on the same frame.
			Assert.False(ads.IsInterstitialReady);
			// Not ready, so the promise answers false without showing anything; the load already
			// requested makes it ready again a few frames later.
			Assert.False(TestHost.Wait(ads.DisplayInterstitial()));
			Assert.True(TestHost.Until(() => ads.IsInterstitialReady && ads.IsRewardedReady));

			// Expired ads are no longer ready, and the next loads request new ones.
			Raise("OnInterstitialExpiredEvent", "INTER_ID");
			Raise("OnRewardedVideoExpiredEvent", "REWARDED_ID");
			Assert.False(ads.IsInterstitialReady || ads.IsRewardedReady);
			// Each Load promise answers true once its ad is loaded again, which the readiness
			// check then confirms.
			Assert.True(TestHost.Wait(ads.LoadInterstitial()) && TestHost.Wait(ads.LoadRewarded()));
			Assert.True(ads.IsInterstitialReady && ads.IsRewardedReady);
		}

		[Fact]
		public void EndGameInterstitialPacingByDelaysAndGamesPlayed()
		{
			// Pacing set to a minimum of 5 seconds, a maximum of 60 seconds and every third game.
			AdsCenter ads = StartAds(minDelay: 5, maxDelay: 60, nbGames: 3);
			// Before the minimum delay since start nothing plays, but the game is counted.
			Assert.False(TestHost.Wait(ads.DisplayEndGameInterstitial()));
			// Steps up to 1000 frames until the unscaled clock passes 6 seconds, one second past
			// minDelay. The result is not asserted.
			TestHost.Until(() => Time.unscaledTime > 6, 1000);
			// Past the minimum delay: the third game plays it, once, and the count starts over.
			Assert.False(TestHost.Wait(ads.DisplayEndGameInterstitial()));
			// Third end-game call in all, the first one counted before minDelay included, so the
			// count reaches 3 and the ad plays.
			Assert.True(TestHost.Wait(ads.DisplayEndGameInterstitial()));
			Assert.Equal(1, Sent("shown Interstitial"));
			Assert.True(TestHost.Until(() => ads.IsInterstitialReady));
			// Just after an ad, with the count started over and maxDelay not yet reached, nothing
			// is due.
			Assert.False(ads.ShouldPlayInterstitial());

			// The count survives a new start: two games, then the third of the new start plays it.
			TestHost.Wait(ads.DisplayEndGameInterstitial());
			TestHost.Wait(ads.DisplayEndGameInterstitial());
			// Two games are counted before the relaunch. Saved data is kept, so the count of 2
			// carries over and the next game would be the third, which ShouldPlayInterstitial
			// reports as true.
			Launch(keepSavedData: true);
			ads = StartAds(minDelay: 0, maxDelay: 60, nbGames: 3);
			Assert.True(ads.ShouldPlayInterstitial());
			// Past the maximum delay it plays whatever the count.
			TestHost.Wait(ads.DisplayInterstitial());
			Assert.True(TestHost.Until(() => ads.IsInterstitialReady));
			Assert.False(ads.ShouldPlayInterstitial());
			// The condition never turns true, so the whole limit of 61 * 60 = 3660 runs out; after
			// that wait the 60 second maxDelay has passed.
			TestHost.Until(() => false, (int)(61 * 60));
			Assert.True(ads.ShouldPlayInterstitial());
		}

		[Fact]
		public void FailedLoadsRetryAfterAGrowingDelayAndASuccessStartsOver()
		{
			AdsCenter ads = StartAds();
			// Baseline, so FailThenRetry waits only for requests made after this point.
			int seen = Sent("request Rewarded");

			// Fails the request once it is made, before the stand-in fills it; the seconds until the next request.
			float FailThenRetry()
			{
				// Waits for the next request, then takes its count as the new baseline for the
				// retry that follows.
				Assert.True(TestHost.Until(() => Sent("request Rewarded") > seen));
				seen = Sent("request Rewarded");
				// Drops the queued fill before failing the request, so only the failure reaches
				// AdsCenter.
				DropPendingAnswers();
				Raise("OnRewardedVideoFailedEvent", "REWARDED_ID", "no fill");
				float failed = Time.realtimeSinceStartup;
				// Waits up to 6000 steps; the time measured from the raised failure to the new
				// request is the retry delay.
				Assert.True(TestHost.Until(() => Sent("request Rewarded") > seen, 6000));
				return Time.realtimeSinceStartup - failed;
			}

			ads.LoadRewarded();
			// The delays grow from 1 second to 2 seconds; each range allows 0.2 seconds of frame
			// slack.
			Assert.InRange(FailThenRetry(), 1f, 1.2f);
			Assert.InRange(FailThenRetry(), 2f, 2.2f);
			// The third request is not failed, so the queued answer fills it and the video becomes
			// ready.
			Assert.True(TestHost.Until(() => ads.IsRewardedReady));

			// After a success the next failure waits one second again.
			seen = Sent("request Rewarded");
			ads.LoadRewarded();
			// The success resets the delay, so this failure waits 1 second again rather than 4.
			Assert.InRange(FailThenRetry(), 1f, 1.2f);
		}

		[Fact]
		public void RewardedAnswersTheTokenAndTheServerRecordsIt()
		{
			AdsCenter ads = StartAds();
			ActionToken token = TestHost.Wait(ads.DisplayRewarded(AdsCenter.AdsLocation.SKIN));
			// Tokens of this display carry action_id DISPLAY_REWARDED and a date in Unix seconds
			// within the last minute.
			Assert.Equal("DISPLAY_REWARDED", (string)token.ToJSON()["action_id"]);
			Assert.InRange(DateTimeOffset.Now.ToUnixTimeSeconds() - token.date, 0, 60);
			Assert.Equal(1, Sent("shown Rewarded"));
			// The server must end up storing the same token string under one of its users.
			Assert.True(TestHost.Until(() => { lock (server.State) return server.State.Users.Values.Any(user => user.ActionTokens.ContainsKey(token.action_token)); }));

			// Closed before the end: no reward, no token, nothing shown counted.
			Assert.True(TestHost.Until(() => ads.IsRewardedReady));
			var closedEarly = ads.DisplayRewarded();
			// One step lets the display start before its queued answers are dropped.
			EngineHost.Step();
			DropPendingAnswers();
			Raise("OnRewardedVideoClosedEvent", "REWARDED_ID");
			// A close with no reward answers null, and no "shown Rewarded" is added.
			Assert.Null(TestHost.Wait(closedEarly));
			Assert.Equal(1, Sent("shown Rewarded"));

			// Not ready, with a loading screen: it loads, plays, and answers the token.
			AdsCenter.SetLoadingScreen(new GameObject("Loading"), null);
			// Right after the early close the next video is not loaded yet, so DisplayRewarded
			// first loads it and only then plays it.
			Assert.False(ads.IsRewardedReady);
			Assert.NotNull(TestHost.Wait(ads.DisplayRewarded()));
			Assert.Equal(2, Sent("shown Rewarded"));

			// Leaving the app through the ad, then the reward and the close: the token is answered.
			Assert.True(TestHost.Until(() => ads.IsRewardedReady));
			var leftApp = ads.DisplayRewarded();
			EngineHost.Step();
			DropPendingAnswers();
			Raise("OnRewardedVideoLeavingApplicationEvent", "REWARDED_ID");
			// The reward event takes the ad id, an empty string and an amount of 1.
			Raise("OnRewardedVideoReceivedRewardEvent", "REWARDED_ID", "", 1f);
			Raise("OnRewardedVideoClosedEvent", "REWARDED_ID");
			Assert.NotNull(TestHost.Wait(leftApp));
		}

		[Fact]
		public void BannerHidesDuringAVideoAndTheNotificationsSwitchTheRewardedLoader()
		{
			AdsCenter ads = StartAds();
			var logs = new List<string>();
			// Captures every log line; the handler is removed in finally so it does not outlive
			// the test.
			UnityEngine.Application.LogCallback log = (text, stack, type) => logs.Add(text);
			UnityEngine.Application.logMessageReceived += log;
			try
			{
				TestHost.Wait(ads.DisplayBanner());
				// The banner's load is detected only through this log line from the provider.
				Assert.True(TestHost.Until(() => logs.Contains("onAdLoadedEvent. height: 50")));

				GameObject loader = new GameObject("Loader");
				// The loader stays inactive until both UnityEvents are created and listened to, so
				// they are in place when the component is enabled.
				loader.SetActive(false);
				var behaviour = loader.AddComponent<RewardedLoaderBehaviour>();
				var states = new List<bool>();
				behaviour.RewardedReady = new UnityEngine.Events.UnityEvent();
				behaviour.RewardedNotReady = new UnityEngine.Events.UnityEvent();
				behaviour.RewardedReady.AddListener(() => states.Add(true));
				behaviour.RewardedNotReady.AddListener(() => states.Add(false));
				loader.SetActive(true);
				var closed = new List<bool>();
				// The subscription ends when loader is destroyed; closed gets one entry for each
				// rewarded close.
				EventListenerCenter.Default.SubscribeUntilDestroy<bool>(AdsCenter.Notif_Rewarded_Closed, loader, closed.Add, null);

				logs.Clear();
				TestHost.Wait(ads.DisplayRewarded());
				Assert.True(TestHost.Until(() => ads.IsRewardedReady));
				// The banner went away for the video and came back after it.
				Assert.Single(logs, l => l.StartsWith("onAdLoadedEvent"));
				// Ready when the loader was enabled, not ready once the video was used, then ready
				// again after the reload.
				Assert.Equal(new[] { true, false, true }, states);
				Assert.Single(closed);

				// A video that fails to play answers no token, and the banner comes back.
				logs.Clear();
				var failed = ads.DisplayRewarded();
				EngineHost.Step();
				DropPendingAnswers();
				Raise("OnRewardedVideoFailedToPlayEvent", "REWARDED_ID", "no video");
				// A video that fails to play answers null, with no token.
				Assert.Null(TestHost.Wait(failed));
				Assert.True(TestHost.Until(() => logs.Any(l => l.StartsWith("onAdLoadedEvent"))));

				logs.Clear();
				// Once hidden, the banner is not loaded again after an interstitial, even after 10
				// more steps.
				ads.HideBanner();
				TestHost.Wait(ads.DisplayInterstitial());
				TestHost.Until(() => false, 10);
				Assert.DoesNotContain(logs, l => l.StartsWith("onAdLoadedEvent"));
			}
			finally
			{
				UnityEngine.Application.logMessageReceived -= log;
			}
		}

		[Fact]
		public void AdsTestScreenShowsReadinessAndItsButtonsPlayTheAds()
		{
			SceneBuilder.AdsProvider();
			AdsTest screen = new GameObject("AdsTest").AddComponent<AdsTest>();
			screen.RewardedReady = new GameObject("Rewarded").AddComponent<Image>();
			screen.InterstitialReady = new GameObject("Interstitial").AddComponent<Image>();
			// Runs 60 steps without checking anything, so the screen has had time to color both
			// images.
			TestHost.Until(() => false, 60);
			Assert.Equal(Color.green, screen.InterstitialReady.color);
			Assert.Equal(Color.green, screen.RewardedReady.color);

			screen.DisplayIntertitial();
			screen.DisplayRewarded();
			// The rewarded video has to finish before the interstitial count is checked.
			Assert.True(TestHost.Until(() => Sent("shown Rewarded") == 1));
			Assert.True(TestHost.Until(() => screen.RewardedReady.color == Color.green));
			Assert.Equal(1, Sent("shown Interstitial"));

			screen.DisplayGDPRPopUp();
			// The screen's consent button goes to the provider's dialog, which stores ACCEPTED.
			Assert.True(TestHost.Until(() => AdsCenter.Instance.GetGDPRConsent() == GDPREvents.CONSENT_TYPE.ACCEPTED));
		}
	}
}
