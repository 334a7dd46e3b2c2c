/*
 * Relaunches the app on the main scene and plays through levels with player commands. It then
 * checks start-up, level building, hooking, deaths, finishing, skipping and the after-game display
 * order against scene objects, the data cache, analytics events and the backend's state. Start and
 * Play are the shared entry points: Start relaunches, optionally seeding the saved level, and
 * waits for the main menu; Play clicks Play and waits until the player has spawned and reached
 * full scale. [Collection("Game")] puts this class in the same xUnit collection as HubTests, so
 * their tests never run in parallel against the shared scene, statics and backend.
 */
using System.IO;
using System.Linq;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Services.ExternalServices.IAP;
using Backend;
using Com.LuisPedroFonseca.ProCamera2D;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using UnityAnalyticsSdk = UnityEngine.Analytics.Analytics;

namespace Game.Tests
{
	// The game's jobs on the main scene the start builds, driven by the player's commands.
	[Collection("Game")]
	public partial class GameTests
	{
		/// <summary>
		/// The backend that xUnit's ServerFixture provides; tests read its State under a lock to
		/// check what the game sent.
		/// </summary>
		readonly BackendServer server;
		/// <summary>
		/// Runs the player's text commands, such as click, key, hit, press, release and wait, with
		/// its output discarded.
		/// </summary>
		readonly Commands player = new Commands(TextWriter.Null);

		public GameTests(ServerFixture fixture)
		{
			server = fixture.Server;
		}

		static GameManager Game => GameManager.Instance;
		static UIManager UI => GameManager.Instance.uiManager;
		/// <summary>
		/// Counts recorded analytics events with the given name; Start clears the list, so counts
		/// are per launch.
		/// </summary>
		static int Sent(string name) => UnityAnalyticsSdk.Events.Count(e => e.name == name);

		// A start of the app on the main scene, until its menu shows; the saved level first when one is given.
		void Start(bool keepSavedData = false, int level = 0)
		{
			// keepSavedData decides whether the cache from the previous launch survives the
			// relaunch.
			TestHost.NewLaunch(keepSavedData);
			UnityAnalyticsSdk.Events.Clear();
			// The level is cached before the scene loads so the game starts on it; a level of 0 or
			// less keeps whatever level is saved.
			if (level > 0)
				DataCache.CacheValue("CurrentLoadedLevel", level);
			SceneBuilder.RegisterScenes();
			SceneManager.LoadScene(SceneBuilder.MainScene);
			Assert.True(TestHost.Until(() => UI.mainMenuCanvas.activeSelf, 1200));
		}

		// Play, until the player has spawned and grown in.
		void Play()
		{
			player.Execute("click Play");
			// Waits up to 120 for the player to exist and pass x -500, then for its scale to reach
			// 1 within float tolerance.
			Assert.True(TestHost.Until(() => PlayerController.player != null && PlayerController.player.transform.position.x > -500f, 120));
			Assert.True(TestHost.Until(() => Mathf.Approximately(PlayerController.player.transform.localScale.x, 1f)));
		}

		[Fact]
		public void StartShowsTheMenuAfterTheSdkWithAdsAndTheStore()
		{
			Start();
			Assert.Null(Object.FindObjectOfType<SplashManager>());
			// Both one-time patches have set their cache flags by the time the menu is up.
			Assert.True(TestHost.Until(() => (bool)DataCache.GetValue("ShopAchievementLevelPatchKey2", false) && (bool)DataCache.GetValue("PatchRewardedSkinsUnlockKey", false)));
			Assert.True(TestHost.Until(() => AdsCenter.Instance.IsInterstitialReady && AdsCenter.Instance.IsRewardedReady));
			Assert.True(IAPManager.Instance.IsInitialized());
			Assert.NotNull(Game.shopManager.GetSkinWithId("basic"));
		}

		[Fact]
		public void PlayBuildsTheLevelEndToEndAndSpawnsThePlayerAtSpawn()
		{
			Start(level: 2);
			Play();
			var patterns = Game.levelManager.patternManager.SpawnedPatterns;
			Assert.Equal(new[] { "PatternStart(Clone)", "PatternMiddle(Clone)", "PatternEnd(Clone)" }, patterns.Select(p => p.name));
			// Each pattern starts where the previous one's EndObject sits, so the three form one
			// chain.
			Assert.Equal(patterns[0].EndObject.position, patterns[1].transform.position);
			Assert.Equal(patterns[1].EndObject.position, patterns[2].transform.position);
			var bounds = Object.FindObjectOfType<ProCamera2DNumericBoundaries>();
			Assert.Equal(-4f, bounds.LeftBoundary);
			Assert.Equal(26f, bounds.RightBoundary);
			// The player stands at (0, 2, 0), and no object named Spawn is left in the scene.
			Assert.Equal(new Vector3(0, 2, 0), PlayerController.player.transform.position);
			Assert.Null(GameObject.Find("Spawn"));
			Assert.Equal(PlayerState.Fall, PlayerController.player.animationController.currentState);

			// The level's definition is the one whose stages hold it, whatever the order of the list.
			object Hidden(object target, string name) => target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
			var manager = Game.levelManager.patternManager;
			var definitions = (System.Collections.IList)Hidden(Hidden(manager, "secondLaw"), "LevelDefinitions");
			// Moves the first definition to the end of the list, so the spawn below must find the
			// level by its stages and not by its index.
			definitions.Add(definitions[0]);
			definitions.RemoveAt(0);
			// Reset clears the spawned patterns before SpawnLevel(1) builds again, and Wait blocks
			// until it completes.
			manager.Reset();
			TestHost.Wait(manager.SpawnLevel(1));
			Assert.Equal(new[] { "PatternStart(Clone)", "PatternMiddle(Clone)", "PatternEnd(Clone)" }, manager.SpawnedPatterns.Select(p => p.name));

			// A difficulty the picker lacks, or whose pattern is missing, is refused.
			var picker = (AlreNor.Services.GameTools.PatternSpawner.DifficultyPicker)Hidden(manager, "DifficultyPicker");
			// Difficulty 7 is not in the picker, so the request is rejected.
			TestHost.Rejection(picker.GetRandomPattern(new() { { "difficulty", 7 } }));
			((System.Collections.IList)Hidden(((System.Collections.IList)Hidden(picker, "Difficulties"))[1], "Patterns"))[0] = null;
			TestHost.Rejection(picker.GetRandomPattern(new() { { "difficulty", 1 } }));
		}

		[Fact]
		public void PressHooksTheClosestTargetAndReleaseLetsGoWithAnImpulse()
		{
			Start();
			Play();
			PlayerController controller = PlayerController.player;
			player.Execute("press");
			// The press hooks the closest target, here the one at (3, 3, 0).
			Target hooked = controller.hookedTarget;
			Assert.Equal(new Vector3(3, 3, 0), hooked.transform.position);
			Assert.True(controller.GetComponent<SpringJoint2D>().enabled && controller.GetComponent<LineRenderer>().enabled);
			Assert.Same(hooked.rb, controller.GetComponent<SpringJoint2D>().connectedBody);
			Assert.Equal(PlayerState.Hook, controller.animationController.currentState);

			player.Execute("release");
			Assert.Null(controller.hookedTarget);
			Assert.False(controller.GetComponent<SpringJoint2D>().enabled);
			// Release sets the upward velocity to ropeImpulseForce, compared to 3 decimal places.
			Assert.Equal(controller.ropeImpulseForce, controller._rb.velocity.y, 3);
			Assert.True(hooked.halo.activeSelf);

			// The bar follows the player halfway to the finish's left edge (spawn x 0, finish edge 13).
			controller.transform.position = new Vector3(6.5f, 2f, 0f);
			player.Execute("wait 0.1");
			Assert.Equal(0.5f, UI.progressBar.fillAmount, 2);
		}

		[Fact]
		public void DeathsRespawnAfterAnInterstitialAndShowTheSkipButton()
		{
			Start();
			// Waits out the start delay first so that deaths can show interstitials.
			player.Execute("wait 10");
			Play();
			for (int death = 1; death <= 3; death++)
			{
				// Each death moves the player below the level and hits the bottom camera limit,
				// then waits for the respawn at (0, 2, 0).
				PlayerController.player.transform.position = new Vector3(5f, -9f, 0f);
				player.Execute("hit CameraLimitsBottom");
				Assert.True(TestHost.Until(() => PlayerController.player.transform.position == new Vector3(0, 2, 0)));
				Assert.Equal(death, PlayerController.player.deathCount);
				// The skip button shows only at the third of these deaths.
				Assert.Equal(death == 3, UI.skipButtonAnimator.GetBool("Show"));
				player.Execute("wait 1");
			}
			Assert.Equal(3, Sent("shown Interstitial"));

			// Flown out of range: one death and one interstitial, the respawn waiting for the ad.
			PlayerController.player.transform.position = new Vector3(150f, 0f, 0f);
			// No collider is hit here: moving the player to x 150 alone leads to the death and
			// respawn.
			Assert.True(TestHost.Until(() => PlayerController.player.transform.position == new Vector3(0, 2, 0)));
			player.Execute("wait 1");
			Assert.Equal(4, PlayerController.player.deathCount);
			Assert.Equal(4, Sent("shown Interstitial"));
		}

		[Fact]
		public void LandingOnTheFinishEndsTheLevelWithItsRewardsAndRatePopup()
		{
			// The one-time patch claims the levels reached so far at the first start; the finish claims the next ones.
			Start();
			// The patch has run once its flag is set; the relaunch keeps that flag, so the finish
			// below claims only the next rewards.
			Assert.True(TestHost.Until(() => (bool)DataCache.GetValue("ShopAchievementLevelPatchKey2", false)));
			Start(keepSavedData: true, level: 20);
			Play();
			player.Execute("hit Finish");
			Assert.Equal(PlayerState.Finished, PlayerController.player.animationController.currentState);
			// The finish slows time below 1 while its sequence plays, and the end screen restores
			// it to 1.
			Assert.True(Time.timeScale < 1f);
			Assert.True(TestHost.Until(() => UI.endGameCanvas.activeSelf, 600));
			Assert.Equal(1f, Time.timeScale);
			// Finishing level 20 moves on to level 21, shown with the last level of its band, 30.
			Assert.Equal("Level 21 / 30", UI.endText.text);
			Assert.Equal(1, Sent("RATE_POPUP"));
			Assert.Equal(1, Sent("END_GAME"));
			Assert.True(TestHost.Until(() => Object.FindObjectOfType<SkinPopupManager>().animator.GetBool("Show")));
			// skin_level_20 is owned after the finish, checked through the shop controller's
			// product.
			Assert.True(TestHost.Wait(AlreNor.Services.MetaGame.Shop.ShopController.GetProduct("skins", "skin_level_20")).IsOwned);

			Start(keepSavedData: true);
			// A relaunch that keeps the cache resumes on level 21.
			Assert.Equal(21, Game.levelManager.currentLevel);
		}

		[Fact]
		public void ForceFinishTriggerEndsTheLevelToo()
		{
			Start();
			Play();
			player.Execute("hit ForceFinish");
			Assert.True(TestHost.Until(() => UI.endGameCanvas.activeSelf, 600));
			// From the default start on level 1, the forced finish moves on to level 2.
			Assert.Equal("Level 2 / 10", UI.endText.text);
		}

		[Fact]
		public void SkipWithARewardedAdEndsTheLevelAndSendsTheToken()
		{
			Start();
			Play();
			// Sums the action tokens held by all backend users, read under the lock on State.
			int tokens() { lock (server.State) return server.State.Users.Values.Sum(u => u.ActionTokens.Count); }
			int before = tokens();
			player.Execute("click Skip");
			Assert.True(TestHost.Until(() => UI.endGameCanvas.activeSelf));
			// Skipping counts as finishing level 1, so the current level becomes 2.
			Assert.Equal(2, Game.levelManager.currentLevel);
			// The skip is reported as a death item named Rewarded, and END_GAME records
			// progression01 as 1.
			Assert.Equal("Rewarded", UnityAnalyticsSdk.Events.Single(e => e.name == "death item").data["name"]);
			Assert.Equal(1, UnityAnalyticsSdk.Events.Single(e => e.name == "END_GAME").data["progression01"]);
			// The token reaches the backend after the end screen shows, so its arrival is awaited.
			Assert.True(TestHost.Until(() => tokens() == before + 1));
		}

		// After each game the table of displays, read by games played: nothing, the rate popup, then interstitials.
		[Fact]
		public void AfterAGameTheDisplayTableByGamesPlayed()
		{
			Start();
			Play();
			// Before the start delay nothing shows and no game is counted.
			Assert.False(TestHost.Wait(Game.adsManager.ShowEndGameDisplay()));
			Assert.Equal(0, (int)DataCache.GetValue("nubmerOfGamesFinishedKey", 0));
			player.Execute("wait 10");
			// After wait 10, the first counted game shows nothing and the second shows the rate
			// popup.
			Assert.False(TestHost.Wait(Game.adsManager.ShowEndGameDisplay()));
			Assert.True(TestHost.Wait(Game.adsManager.ShowEndGameDisplay()));
			Assert.Equal(1, Sent("RATE_POPUP"));
			// Then an interstitial, as the ads center paces it: here past its maximum delay.
			player.Execute("wait 21");
			Assert.True(TestHost.Wait(Game.adsManager.ShowEndGameDisplay()));
			Assert.Equal(1, Sent("shown Interstitial"));
			// The count of 3 comes from the three calls made after wait 10; the call before it was
			// not counted.
			Assert.Equal(3, (int)DataCache.GetValue("nubmerOfGamesFinishedKey", 0));
		}

		[Fact]
		public void TheFirstLevelHasNoMiddlePatternAndTheLevelLabelShowsItsBand()
		{
			Start(level: 1);
			Assert.Equal("Level 1 / 10", GameObject.Find("LevelLabel").GetComponent<TMPro.TextMeshProUGUI>().text);
			Play();
			// Level 1 spawns only the start and end patterns.
			Assert.Equal(new[] { "PatternStart(Clone)", "PatternEnd(Clone)" }, Game.levelManager.patternManager.SpawnedPatterns.Select(p => p.name));
		}

		[Fact]
		public void WithoutARewardedAdTheSkipButtonWaitsForTheNextDeath()
		{
			Start();
			Play();
			PlayerController controller = PlayerController.player;
			// Marks the rewarded ad as not ready by writing the ad provider's private
			// rewardedReady field.
			typeof(MoPubProvider).GetField("rewardedReady", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(Object.FindObjectOfType<MoPubProvider>(), false);
			for (int death = 1; death <= 4; death++)
			{
				player.Execute("hit CameraLimitsBottom");
				player.Execute("wait 1");
			}
			// Of the four hits of the bottom limit, two count as deaths, and the skip button stays
			// hidden.
			Assert.Equal(2, controller.deathCount);
			Assert.False(UI.skipButtonAnimator.GetBool("Show"));
		}
	}
}
