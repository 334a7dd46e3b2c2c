/*
 * Drives the game's menus, skin shop, remove-ads flow, scene behaviours, timeline camera clips,
 * sound test screen, pooling, haptics and store link. It uses player commands and direct calls,
 * then checks scene objects, static managers, the data cache and the backend's state. Most tests
 * begin with Start or Play from the other part of GameTests, which relaunch on the main scene;
 * keepSavedData: true carries the cache across a relaunch. The helpers here read visibility by
 * name, list shop cells in child order, pick a cell by product ID and capture Unity log messages
 * around an action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GameTools.FeedbackHaptic;
using AlreNor.Services.GameTools.Pooling;
using AlreNor.Services.GameTools.Sound;
using AlreNor.Services.GameTools.Sound.models;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;
using Object = UnityEngine.Object;
using UnityAnalyticsSdk = UnityEngine.Analytics.Analytics;

namespace Game.Tests
{
	// The menus, the skin shop, the remove-ads purchase, the scene behaviours and the sound tool.
	public partial class GameTests
	{
		/// <summary>
		/// True when GameObject.Find returns an object for the name; in Unity that search skips
		/// inactive objects, so the tests read it as whether the object shows.
		/// </summary>
		static bool Shown(string name) => GameObject.Find(name) != null;

		/// <summary>
		/// Walks the holder's direct children in order, skips those without a PlayerCell and yields
		/// each cell's product ID, so the assertions also check the order the shop laid the cells
		/// out in.
		/// </summary>
		static IEnumerable<string> Cells(Transform holder) => holder.Cast<Transform>().Select(t => t.GetComponent<PlayerCell>()).Where(c => c != null).Select(c => c.skin.product.ProductId);

		/// <summary>
		/// Single throws when no cell or more than one cell carries the ID, so a missing or
		/// duplicated skin fails the test at this lookup.
		/// </summary>
		static PlayerCell Cell(string productId) => Object.FindObjectsOfType<PlayerCell>().Single(c => c.skin.product.ProductId == productId);

		/// <summary>
		/// Runs the action with a handler on Application.logMessageReceived and returns the message
		/// texts it received, dropping stack traces and log types.
		/// </summary>
		static List<string> Logged(Action action)
		{
			var logs = new List<string>();
			UnityEngine.Application.LogCallback log = (text, stack, type) => logs.Add(text);
			UnityEngine.Application.logMessageReceived += log;
			try
			{
				action();
			}
			finally
			{
				// Removed in finally so that an action that throws does not leave the handler
				// collecting messages during later tests.
				UnityEngine.Application.logMessageReceived -= log;
			}
			return logs;
		}

		[Fact]
		public void MenusSwitchByTheirButtonsAndTheEscapeKey()
		{
			Start();
			// Settings toggles: the first click shows its three buttons and the second click hides
			// them again.
			player.Execute("click Settings");
			Assert.True(Shown("RemoveAds") && Shown("Restore") && Shown("Privacy"));
			player.Execute("click Settings");
			Assert.False(Shown("RemoveAds"));
			player.Execute("click ShopMenu");
			Assert.True(UI.shopCanvas.activeSelf && !UI.mainMenuCanvas.activeSelf);
			// Escape on the shop goes back to the main menu rather than quitting.
			player.Execute("key Escape");
			Assert.True(UI.mainMenuCanvas.activeSelf && !UI.shopCanvas.activeSelf);

			Play();
			player.Execute("click PauseButton");
			// Pausing freezes time with a timeScale of 0; Escape while paused sets it back to 1
			// and brings back the pause button.
			Assert.True(UI.pauseCanvas.activeSelf && Time.timeScale == 0);
			player.Execute("key Escape");
			Assert.True(!UI.pauseCanvas.activeSelf && Time.timeScale == 1 && UI.pauseButton.activeSelf);
			player.Execute("key Escape");
			player.Execute("click Resume");
			Assert.True(!UI.pauseCanvas.activeSelf && Time.timeScale == 1);
			player.Execute("click PauseButton");
			player.Execute("click Home");
			Assert.True(UI.mainMenuCanvas.activeSelf && !UI.inGameCanvas.activeSelf);
			// Going home leaves the static PlayerController.player null, so no playing character
			// remains.
			Assert.Null(PlayerController.player);

			Play();
			player.Execute("hit Finish");
			// The end screen comes only after the finish sequence, so Until gets a limit of 600
			// here.
			Assert.True(TestHost.Until(() => UI.endGameCanvas.activeSelf, 600));
			player.Execute("click Next");
			Assert.True(TestHost.Until(() => PlayerController.player != null && PlayerController.player.transform.position.x > -500f));
			// A default start is on level 1, so finishing it and pressing Next makes the label
			// read 2.
			Assert.Equal("2", GameObject.Find("LevelNumber").GetComponent<TextMeshProUGUI>().text);
			player.Execute("hit Finish");
			Assert.True(TestHost.Until(() => UI.endGameCanvas.activeSelf, 600));
			// From the end screen Escape returns to the main menu, and a second Escape there
			// requests the application to quit.
			player.Execute("key Escape");
			Assert.True(TestHost.Until(() => UI.mainMenuCanvas.activeSelf));
			player.Execute("key Escape");
			Assert.True(UnityEngine.Application.quitRequested);
		}

		[Fact]
		public void RemoveAdsIsUnpaidSoAdsStayUntilThePurchaseFlagTurnsThemOff()
		{
			Start();
			player.Execute("click Settings");
			Button removeAds = GameObject.Find("RemoveAds").GetComponent<Button>();
			// Invoking onClick directly starts the purchase; the button stays disabled only while
			// it is pending.
			removeAds.onClick.Invoke();
			Assert.False(removeAds.interactable);
			Assert.True(TestHost.Until(() => removeAds.interactable));
			// No purchase is recorded, so hasNoAds stays false and RestorePurchases must end in a
			// rejection.
			Assert.False(Game.adsManager.hasNoAds);
			TestHost.Rejection(Game.adsManager.RestorePurchases());

			// As a paid purchase leaves it: the flag in the cache.
			DataCache.CacheValue("DidBuyNoAds", true);
			// keepSavedData keeps the cached DidBuyNoAds flag across the relaunch, and the ads
			// manager reads it from there.
			Start(keepSavedData: true);
			player.Execute("click Settings");
			Assert.False(Shown("RemoveAds"));
			// The null-conditional lets this pass both when no EndGame object is found and when it
			// has no RemoveAdsEnd child.
			Assert.Null(GameObject.Find("EndGame")?.transform.Find("RemoveAdsEnd"));
			// wait 31 covers the wait 10 start delay plus the wait 21 interstitial pacing used in
			// AfterAGameTheDisplayTableByGamesPlayed, so the false results below come from the
			// no-ads flag, not a delay.
			player.Execute("wait 31");
			Assert.False(TestHost.Wait(Game.adsManager.ShowEndGameDisplay()));
			Assert.False(TestHost.Wait(Game.adsManager.ShowInterstitial()));
			Assert.Equal(0, Sent("shown Interstitial"));
		}

		[Fact]
		public void SkinShopListsSelectsAndUnlocksSkinsThatThePlayerWears()
		{
			// Started at level 5, the first start's patch unlocks the level-5 skin.
			Start(level: 5);
			Assert.True(TestHost.Until(() => (bool)DataCache.GetValue("ShopAchievementLevelPatchKey2", false)));
			player.Execute("click ShopMenu");
			Assert.True(TestHost.Until(() => Game.shopManager.IsReady()));
			// Level skins and rewarded skins sit in separate holders, each listed in child order.
			Assert.Equal(new[] { "basic", "skin_level_5", "skin_level_10", "skin_level_20" }, Cells(Game.shopManager.levelPlayerCellHolder));
			Assert.Equal(new[] { "skin_ad_1", "skin_ad_2", "skin_daily_7" }, Cells(Game.shopManager.rewardedPlayerCellHolder));
			Assert.True(Cell("basic").selectedObj.activeSelf);
			// skin_level_5 turns unlocked only once the start's patch has claimed it, hence the
			// wait.
			Assert.True(TestHost.Until(() => Cell("skin_level_5").unlockedObj.activeSelf));
			Assert.Equal("10", Cell("skin_level_10").levelUnlockText.text);
			Assert.Equal("3", Cell("skin_ad_1").adUnlockText.text);
			Assert.NotNull(Cell("skin_ad_1").playerImg.sprite);
			// Two of the seven listed skins are owned here, basic and skin_level_5, out of four
			// level cells and three rewarded cells.
			Assert.Equal("2/7", Game.shopManager.nbUnlockedText.text);

			// With no skin selected yet, a tap on an owned skin selects it.
			typeof(ShopManager).GetProperty("selected").SetValue(Game.shopManager, null);
			Cell("basic").GetComponent<Button>().onClick.Invoke();
			Assert.True(TestHost.Until(() => Game.shopManager.selected?.product.ProductId == "basic"));

			Cell("skin_level_5").GetComponent<Button>().onClick.Invoke();
			Assert.True(TestHost.Until(() => Game.shopManager.selected.product.ProductId == "skin_level_5" && Cell("skin_level_5").selectedObj.activeSelf));
			// Selecting an owned skin is also recorded on the backend as an activated item under
			// skins/; the read holds the lock on State like every server read in these tests.
			Assert.True(TestHost.Until(() => { lock (server.State) return server.State.Users.Values.Any(u => u.ShopActivated.Contains("skins/skin_level_5")); }));

			// Three rewarded views unlock the ad skin, which is then selected.
			Cell("skin_ad_1").GetComponent<Button>().onClick.Invoke();
			Assert.True(Game.shopManager.watchAdButton.activeSelf);
			// The ad skin starts at 3 views; the first two views lower the counter to 2, then 1,
			// and each next click waits until a rewarded ad is ready again.
			foreach (string left in new[] { "2", "1" })
			{
				player.Execute("click WatchAd");
				Assert.True(TestHost.Until(() => Cell("skin_ad_1").adUnlockText.text == left && AlreNor.Services.ExternalServices.Ads.AdsCenter.Instance.IsRewardedReady));
			}
			// The third view unlocks skin_ad_1, and the shop then selects it.
			player.Execute("click WatchAd");
			Assert.True(TestHost.Until(() => Game.shopManager.selected.product.ProductId == "skin_ad_1"));

			// Tapping the selected skin starts a game, where the player wears it.
			Cell("skin_ad_1").GetComponent<Button>().onClick.Invoke();
			Assert.True(TestHost.Until(() => PlayerController.player != null && PlayerController.player.transform.position.x > -500f));
			// Assert.Same requires the very controller object of the selected skin, not merely an
			// equal one.
			Assert.Same(Game.shopManager.selected.GetAnimatorController(), PlayerController.player.GetComponent<Animator>().runtimeAnimatorController);
			// Guards against both sides being null, which Assert.Same above would accept.
			Assert.NotNull(PlayerController.player.GetComponent<Animator>().runtimeAnimatorController);
		}

		// The colour theme changes per band of NbLevelsToChange levels; the shop shows the first theme while open.
		[Fact]
		public void ColourThemeFollowsTheBandOfLevelsAndTheShopTheme()
		{
			Start(level: 3);
			// Themes 0 and 1 are read before playing so they can be compared with the camera
			// background later.
			Color first = Game.colorChanger.levelColors[0].CameraBackgroundColor, second = Game.colorChanger.levelColors[1].CameraBackgroundColor;
			Play();
			player.Execute("hit Finish");
			Assert.True(TestHost.Until(() => UI.endGameCanvas.activeSelf, 600));
			// From level 3, Next goes to level 4, still in the first band, so the camera keeps
			// theme 0.
			player.Execute("click Next");
			Assert.Equal(first, Game.camera.backgroundColor);

			Start(keepSavedData: true, level: 10);
			Play();
			player.Execute("hit Finish");
			Assert.True(TestHost.Until(() => UI.endGameCanvas.activeSelf, 600));
			// From level 10, Next goes to level 11, the first level of the next band, so the
			// camera takes theme 1 and SelectedStringKey holds index 1.
			player.Execute("click Next");
			Assert.Equal(second, Game.camera.backgroundColor);
			Assert.Equal(1, (int)DataCache.GetValue("SelectedStringKey", 0));
			player.Execute("click PauseButton");
			player.Execute("click Home");
			player.Execute("click ShopMenu");
			// The short wait lets the shop apply its theme before the colour is read; Back then
			// restores the level's theme.
			player.Execute("wait 0.1");
			Assert.Equal(first, Game.camera.backgroundColor);
			player.Execute("click Back");
			Assert.Equal(second, Game.camera.backgroundColor);
			Assert.Equal("Level 11 / 20", GameObject.Find("LevelLabel").GetComponent<TextMeshProUGUI>().text);
		}

		[Fact]
		public void MenuAndLevelBehavioursRunInTheScene()
		{
			Start(level: 2);
			// The menu's character hangs on its hook; the title casts a shadow; only the Android badge stays, and its copy made on iOS goes.
			PlayerController balancing = Object.FindObjectsOfType<PlayerController>().Single(p => !p.isReal);
			Assert.True(TestHost.Until(() => balancing.GetComponent<SpringJoint2D>().enabled));
			Assert.Same(balancing.balancingHook, balancing.GetComponent<SpringJoint2D>().connectedBody);
			Transform title = GameObject.Find("Title").transform;
			// The shadow sits 4 units right of and 4 units below the title.
			Assert.Equal(title.position + new Vector3(4, -4, 0), title.Find("Shadow").position);
			Assert.True(Shown("AndroidBadge") && !Shown("IOSBadge"));
			// Only the instantiation runs with the platform set to iPhone; the platform goes back
			// to Android straight after, and the copy must be gone after a short wait.
			UnityEngine.Application.platform = RuntimePlatform.IPhonePlayer;
			GameObject badgeOnIOS = Object.Instantiate(GameObject.Find("AndroidBadge"));
			UnityEngine.Application.platform = RuntimePlatform.Android;
			player.Execute("wait 0.1");
			// Compared with == because Unity's overloaded equality reports a destroyed object as
			// null, which Assert.Null would not.
			Assert.True(badgeOnIOS == null);
			var deform = Object.FindObjectOfType<Graphic.Deform>();
			// Reads the private material field by reflection to check that Deform set its _Force
			// to 0.2.
			Assert.Equal(0.2f, ((Material)typeof(Graphic.Deform).GetField("material", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(deform)).GetFloat("_Force"));

			// The VR cursor follows the mouse, and submits a click to the button it is over.
			Input.mousePosition = new Vector3(300, 500, 0);
			player.Execute("wait 0.1");
			Assert.Equal(new Vector3(3, 4, 0), VRInputModule.cursorPosition);
			GameObject play = GameObject.Find("Play");
			// Adds a collider to the Play button and sends OnTriggerEnter with it, as the cursor's
			// trigger would on touching the button; the press then submits the click that starts
			// the game.
			Object.FindObjectOfType<VRCursor>().gameObject.SendMessage("OnTriggerEnter", play.AddComponent<Collider>());
			player.Execute("press");
			Assert.True(TestHost.Until(() => PlayerController.player != null));
			player.Execute("release");
			Object.FindObjectOfType<VRCursor>().gameObject.SendMessage("OnTriggerExit", play.GetComponent<Collider>());

			// A bumper bounces the player away with its impulse; the hooked state follows the player around its target.
			Assert.True(TestHost.Until(() => PlayerController.player.transform.position.x > -500f));
			player.Execute("hit Bumper");
			// The bounce sets the velocity outright to the bumper's impulse, here (2, 6), and
			// raises the bumper animator's Bounce flag.
			Assert.Equal(new Vector2(2, 6), PlayerController.player._rb.velocity);
			Assert.True(GameObject.Find("Bumper").GetComponent<Animator>().GetBool("Bounce"));
			// While pressed, moving at (3, 0) reads as RunningForward and standing still as
			// HookStopped, each checked after half a second.
			player.Execute("press");
			PlayerController.player._rb.velocity = new Vector2(3, 0);
			PlayerController.player.transform.position = new Vector3(0, 0, 0);
			player.Execute("wait 0.5");
			Assert.Equal(PlayerState.RunningForward, PlayerController.player.animationController.currentState);
			PlayerController.player._rb.velocity = Vector2.zero;
			player.Execute("wait 0.5");
			Assert.Equal(PlayerState.HookStopped, PlayerController.player.animationController.currentState);

			// The end screen's cross-promotion button opens its scene.
			player.Execute("hit Finish");
			Assert.True(TestHost.Until(() => UI.endGameCanvas.activeSelf, 600));
			player.Execute("click CrossPromoScene");
			Assert.Equal("CrossPromoMediasPrefabScene", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void TimelineClipsAddAndRemoveCameraTargetsWhenPlaybackCrossesThem()
		{
			Start();
			// One target transform is shared by both clips, so the add and the remove act on the
			// same camera target.
			Transform target = new GameObject("CameraTarget").transform;
			var track = ScriptableObject.CreateInstance<PC2DAddOrRemoveCameraTargetTrack>();
			// An Add clip starting at 1.0 and a Remove clip starting at 2.0; clip durations are
			// left at their defaults.
			foreach (var (start, action) in new[] { (1.0, PC2DAddOrRemoveCameraTarget.Add), (2.0, PC2DAddOrRemoveCameraTarget.Remove) })
			{
				TimelineClip clip = track.CreateClip<PC2DAddOrRemoveCameraTargetClip>();
				clip.start = start;
				var asset = (PC2DAddOrRemoveCameraTargetClip)clip.asset;
				asset.template.action = action;
				// The target goes in the reference's defaultValue, since the graph is created
				// without a resolver to look it up.
				asset.cameraTarget = new ExposedReference<Transform> { defaultValue = target };
			}
			PlayableGraph graph = PlayableGraph.Create();
			// The track builds its mixer playable with no bound GameObject.
			Playable mixer = track.CreatePlayable(graph, null);
			graph.Play();
			Assert.Equal(new[] { "Add Camera Target", "Remove Camera Target" }, track.GetClips().Select(c => c.displayName));
			var camera = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance;
			// 0.5 is before any clip and has no target; 1.5 and 1.8 come after the Add clip and
			// have it, 1.8 checking it stays; 2.5 comes after the Remove clip and has it removed.
			foreach (var (time, added) in new[] { (0.5, false), (1.5, true), (1.8, true), (2.5, false) })
			{
				// Sets the time on the graph's root and then calls the mixer's ProcessFrame by
				// hand, so each asserted state follows one frame at that time.
				graph.GetRootPlayable(0).SetTime(time);
				((ScriptPlayable<PC2DAddOrRemoveCameraTargetMixerBehaviour>)mixer).GetBehaviour().ProcessFrame(mixer, default(FrameData), null);
				Assert.Equal(added, camera.CameraTargets.Any(t => t.TargetTransform == target));
			}
		}

		[Fact]
		public void SoundTestScreenPlaysPausesMutesAndStopsSounds()
		{
			TestHost.NewLaunch();
			// The mute state lives in the static SoundManager, so it is cleared before the sound
			// test scene loads.
			SoundManager.UnMuteAll();
			SceneBuilder.RegisterScenes();
			SceneManager.LoadScene(SceneBuilder.SoundTestScene);
			var logs = Logged(() =>
			{
				player.Execute("click PlayMusic");
				player.Execute("click PlayFx");
			});
			// The music source is looked up under either of two names, and the test goes on with
			// whichever exists.
			AudioSource music = GameObject.Find("AlreNorAudioSource_MusicTheme")?.GetComponent<AudioSource>() ?? GameObject.Find("AlreNorAudioSource_MusicCalm").GetComponent<AudioSource>();
			AudioSource drum = GameObject.Find("AlreNorAudioSource_FxDrum").GetComponent<AudioSource>();
			Assert.True(music.isPlaying && drum.isPlaying);

			// Muted by type: the music only, then all; the mute button shows and toggles the state.
			player.Execute("click MuteMusic");
			Assert.True(music.mute && !drum.mute);
			player.Execute("click Mute");
			Assert.True(SoundManager.IsFXMuted && SoundManager.IsMusicMuted && drum.mute);
			player.Execute("click Mute");
			Assert.False(SoundManager.IsFXMuted || SoundManager.IsMusicMuted || music.mute);

			player.Execute("click Pause");
			Assert.False(music.isPlaying);
			player.Execute("click Resume");
			Assert.True(music.isPlaying);
			// Resumed while playing, it stays registered once.
			player.Execute("click Resume");
			// UnMute with a filter returns the sources it matched, so a single match for the music
			// source shows the second Resume did not register it twice.
			Assert.Single(SoundManager.UnMute(source => source.AudioSource == music));
			player.Execute("click SnapshotMute");
			Assert.Equal("MUTE", SoundManager.ActiveSnapshot.ID);

			// The effect ends by itself; the music is stopped.
			Assert.Contains("ONEND FX", Logged(() => player.Execute("wait 1.5")));
			Assert.False(Shown("AlreNorAudioSource_FxDrum"));
			// Changed to an effect's clip, it takes the effects' mute.
			SoundManager.MuteFX();
			// Moving the music source onto the Fx type while effects are muted mutes it at once.
			SoundManagerComponent.ChangeAudioOn(music.GetComponent<AlreNorAudioSource>(), "Fx", "Drum");
			Assert.True(music.mute);
			player.Execute("click Stop");
			player.Execute("wait 0.1");
			// Compared with == because the stopped source's object is destroyed.
			Assert.True(music == null);

			// A filtered stop ends every source it picks.
			player.Execute("click PlayFx");
			player.Execute("click PlayFx");
			// Stops every source with an always-true filter; Pause with the same filter then finds
			// none left.
			SoundManager.Stop(source => true);
			Assert.Empty(SoundManager.Pause(source => true));
		}

		/// <summary>
		/// A minimal PoolObject that counts its spawns and deactivates itself when handed back to
		/// the pool.
		/// </summary>
		class Coin : PoolObject
		{
			public int spawns;
			public override void AfterSpawn() => spawns++;
			public override void BeforeDespawn() => gameObject.SetActive(false);
		}

		[Fact]
		public void PooledObjectsAreReusedHapticsVibrateForStrongTypesAndTheStorePageOpens()
		{
			Start();
			Coin prefab = new GameObject("Coin").AddComponent<Coin>();
			Coin first = PoolingManager.Instance.Spawn(prefab);
			first.Despawn();
			// The short wait lets the despawn take effect before the next Spawn looks for a free
			// instance.
			player.Execute("wait 0.1");
			// The free instance is reused and moved to the requested position.
			Assert.Same(first, PoolingManager.Instance.Spawn(prefab, new Vector3(1, 2, 0)));
			Assert.Equal(new Vector3(1, 2, 0), first.transform.position);
			// With the first instance taken again, a further Spawn must create a second one.
			Assert.NotSame(first, PoolingManager.Instance.Spawn(prefab));
			// The spawn by type takes a registered prefab of a derived type.
			SceneBuilder.Set(PoolingManager.Instance, "prefabs", new List<PoolObject> { prefab });
			// Sets the manager's prefabs list through SceneBuilder.Set; Spawn<PoolObject>() then
			// returns the Coin, a derived type.
			Assert.IsType<Coin>(PoolingManager.Instance.Spawn<PoolObject>());

			// Console output is captured because the vibration shows only as the Handheld: vibrate
			// line printed there.
			StringWriter console = new StringWriter();
			TextWriter original = Console.Out;
			Console.SetOut(console);
			try
			{
				// With Android haptics switched on, Selection triggers no vibration while Failure
				// does.
				FeedbackHapticHandler.EnableForAndroid = true;
				FeedbackHapticHandler.Trigger(FeedbackHapticType.Selection);
				Assert.DoesNotContain("Handheld: vibrate", console.ToString());
				FeedbackHapticHandler.Trigger(FeedbackHapticType.Failure);
				Assert.Contains("Handheld: vibrate", console.ToString());
			}
			finally
			{
				// Both settings are restored in finally so a failed assertion does not leave
				// haptics on or the console redirected.
				FeedbackHapticHandler.EnableForAndroid = false;
				Console.SetOut(original);
			}

			SceneManager.LoadScene(SceneBuilder.AppstoreTestScene);
			// The store link's action is read from the log message it leaves, naming the app whose
			// page it would open.
			Assert.Contains("App store: would open the store page of com.example.app", Logged(() => player.Execute("click ViewApp")));
		}
	}
}
