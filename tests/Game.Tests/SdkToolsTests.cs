/*
 * Tests for the SDK's tools against the shared local server and engine host. The tools covered are
 * sprite and asset-bundle caching by version, translations, custom user data sync, bot names,
 * version patches, scripting symbols, events and the state machine, the asset bundle manager,
 * scene buttons, query strings and form files, and the randomizers. Serve puts bytes into the
 * server's media table and returns their URL. Bundle packs assets into the zip form the engine
 * host reads, so bundles can be served or placed in streaming assets. Some tests change the static
 * Application.version and systemLanguage. Dispose resets them after each test, and the constructor
 * starts each test from a fresh launch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using AlreNor;
using AlreNor.Libs.JSON;
using AlreNor.Services.CustomUserData;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.Event;
using AlreNor.Services.DevTools.Language;
using AlreNor.Services.DevTools.Request;
using AlreNor.Services.DevTools.SceneNavigation.Unity;
using AlreNor.Services.DevTools.StateMachine;
using AlreNor.Services.GameTools;
using AlreNor.Services.MetaGame;
using AlreNor.Tools.AssetBundles;
using AlreNor.Tools.Extensions;
using AlreNor.Tools.NET;
using AlreNor.Tools.Unity;
using Backend;
using Example;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using State = AlreNor.Services.DevTools.StateMachine.State;

namespace Game.Tests
{
	[Collection("Game")]
	public class SdkToolsTests : IDisposable
	{
		readonly BackendServer server;

		public SdkToolsTests(ServerFixture fixture)
		{
			server = fixture.Server;
			TestHost.NewLaunch();
		}

		public void Dispose()
		{
			// xUnit calls Dispose after every test. It puts back the values that the patch and
			// language tests change.
			UnityEngine.Application.version = "1.0";
			UnityEngine.Application.systemLanguage = SystemLanguage.English;
		}

		static void SignIn()
		{
			TestHost.Wait(SDK.Init());
		}

		// Served by the server stand-in at the URL returned.
		string Serve(string name, byte[] bytes)
		{
			// Serving a name again replaces its bytes, which is how a new version of an image is
			// published.
			lock (server.State) server.State.Media[name] = bytes;
			return server.Prefix + "media/" + name;
		}

		static byte[] Png(int width, int height)
		{
			// Encodes a blank texture. Only its width and height are checked later.
			return new Texture2D(width, height).EncodeToPNG();
		}

		// A bundle file as the engine stand-in reads it: a zip archive, one entry per asset.
		static byte[] Bundle(string assetName, byte[] asset)
		{
			// Disposing the archive before ToArray writes its directory into the stream. leaveOpen
			// keeps the MemoryStream usable after that.
			MemoryStream file = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(file, ZipArchiveMode.Create, true))
			using (Stream entry = zip.CreateEntry(assetName).Open())
				entry.Write(asset);
			return file.ToArray();
		}

		static int Width(IPromise<Sprite> sprite)
		{
			return TestHost.Wait(sprite).texture.width;
		}

		string[] StoredKeys()
		{
			// The keys are sorted so the comparisons do not depend on the server's storage order.
			lock (server.State) return server.State.Users[Session.Instance.Id].CustomData.Select(pair => pair.Key).OrderBy(key => key).ToArray();
		}

		static void LoadTranslations()
		{
			// Translations load in the background. The wait ends once the French "Ranks" differs
			// from the key itself, which is what an unknown key falls back to.
			LocalizedTranslate.Init(null, "Translation.json");
			Assert.True(TestHost.Until(() => LocalizedTranslate.GetLocalized("Ranks", "fr") != "Ranks"));
		}

		[Fact]
		public void RemoteSpriteIsDownloadedOnceThenServedFromTheCache()
		{
			string url = Serve("hero.png", Png(3, 2)) + "?v=1";
			Assert.Equal(3, Width(Media.GetSprite(url)));
			// With the file gone from the server, any later success has to come from the client's
			// cache.
			lock (server.State) server.State.Media.Remove("hero.png");

			TestHost.NewLaunch(keepSavedData: true);
			// The cache survived a new launch, so the picture still arrives 3 wide.
			Assert.Equal(3, Width(Media.DownloadProfilePicture(url)));
			Media.RemoveImage(url);
			Assert.Null(Media.GetLocalSprite(url));
			// After RemoveImage nothing is cached and the server no longer has the file, so the
			// request rejects.
			TestHost.Rejection(Media.GetSprite(url));
		}

		[Fact]
		public void AssetBundleComesByVersionFromStreamingAssetsThenFromTheServer()
		{
			// The cache key is host, port and path without the version. The local file for version
			// v1 lives at medias/<key>/v1.assetbundle in streaming assets.
			string key = "127.0.0.1:3000/media/bundles/skins", url = server.Prefix + "media/bundles/skins/";
			string local = Path.Combine(UnityEngine.Application.streamingAssetsPath, "medias", key, "v1.assetbundle");
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			File.WriteAllBytes(local, Bundle("hero.png", Png(3, 2)));
			Serve("bundles/skins/v2", Bundle("hero.png", Png(5, 2)));

			AssetBundle first = TestHost.Wait(Media.GetAssetBundle(url + "v1"));
			Assert.Equal(3, first.LoadAsset<Texture2D>("hero").width);
			// While a bundle for the key is loaded, asking for v2 returns that same object and
			// downloads nothing.
			Assert.Same(first, TestHost.Wait(Media.GetAssetBundle(url + "v2")));

			Media.RemoveAssetBundleVersionName(key);
			// Unity's overloaded == treats the destroyed bundle as null even though the reference
			// remains, which Assert.Null would not see.
			Assert.True(first == null);
			Assert.Equal(5, TestHost.Wait(Media.GetAssetBundle(url + "v2")).LoadAsset<Texture2D>("hero").width);
			// The version cache now records v2 for the key.
			Assert.Equal("v2", DataCache.GetJSONObject("ASSET_VERSIONS_CACHE_KEY")[key].AsString);

			// A bundle that failed to come is asked for again.
			string hats = server.Prefix + "media/bundles/hats/h1";
			// The failed download is not remembered, so once the file is served the next request
			// succeeds.
			TestHost.Rejection(Media.GetAssetBundle(hats));
			Serve("bundles/hats/h1", Bundle("hero.png", Png(2, 2)));
			Assert.Equal(2, TestHost.Wait(Media.GetAssetBundle(hats)).LoadAsset<Texture2D>("hero").width);

			// A file is removed for the environment asked.
			var stage = AlreNor.Services.GamingCloud.WorkspaceSettings.ENVIRONMENT.STAGE;
			StreamingAssets.WriteFile("kept.json", "[]");
			StreamingAssets.WriteFile("kept.json", "[]", stage);
			StreamingAssets.RemoveFile("kept.json", stage);
			// Files without an environment get the LOCAL_ prefix, and only the STAGE_ copy was
			// removed.
			Assert.Equal(new[] { true, false }, new[] { "LOCAL_kept.json", "STAGE_kept.json" }.Select(name => File.Exists(Path.Combine(UnityEngine.Application.streamingAssetsPath, name))));
		}

		// A cached sprite of another version is served at once while the asked version downloads and replaces it.
		[Fact]
		public void SpriteOfANewVersionIsDownloadedBehindTheCachedOne()
		{
			string url = Serve("badge.png", Png(3, 3));
			Assert.Equal(3, Width(Media.GetSprite(url + "?v=1")));
			Serve("badge.png", Png(6, 6));

			Assert.Equal(3, Width(Media.GetSprite(url + "?v=2")));
			// The sprite cached under the URL without its query is replaced once the v2 download
			// finishes.
			Assert.True(TestHost.Until(() => Media.GetLocalSprite(url).texture.width == 6));
			Assert.Equal(6, Width(Media.GetSprite(url + "?v=2")));
		}

		[Fact]
		public void HubTextsAreTranslatedFromTheFileAndWrittenInTheChosenCase()
		{
			UnityEngine.Application.systemLanguage = SystemLanguage.French;
			Assert.Equal("fr", LanguageConverter.GetSystemLanguageFormated());
			Assert.Equal("fr", LanguageConverter.GetSystemLanguageFormatedForBack());
			LoadTranslations();
			Assert.Equal("Connexion", LocalizedTranslate.GetLocalized("Login"));
			// A language passed in explicitly overrides the system language.
			Assert.Equal("Anmelden", LocalizedTranslate.GetLocalized("Login", "de"));

			GameObject label = new GameObject("RanksLabel");
			Text text = label.AddComponent<Text>();
			LocalizedTextBehaviour localized = label.AddComponent<LocalizedTextBehaviour>();
			SceneBuilder.Set(localized, "LocalizedKey", "Ranks");
			SceneBuilder.Set(localized, "CaseType", TEXTCASE_TYPE.UPPER_CASE);
			// One engine step lets the component write its translated, upper-cased text into the
			// Text.
			EngineHost.Step();
			Assert.Equal("CLASSEMENTS", text.text);
		}

		// A language the text lacks falls back to English, an unknown key to itself; the server knows French and English only.
		[Fact]
		public void TranslationsFallBackToEnglishThenToTheKey()
		{
			LoadTranslations();
			UnityEngine.Application.systemLanguage = SystemLanguage.Spanish;
			Assert.Equal("es", LanguageConverter.GetSystemLanguageFormated());
			Assert.Equal("en", LanguageConverter.GetSystemLanguageFormatedForBack());
			Assert.Equal("Profile", LocalizedTranslate.GetLocalized("Profil"));
			// "Shop" has no French entry, so it falls back.
			Assert.Equal("Shop", LocalizedTranslate.GetLocalized("Shop", "fr"));

			// From a backend route instead, nested keys joined by "_".
			TestHost.NewLaunch();
			server.Route("/translations", r => JsonNode.Parse("{\"Hub\":{\"Menu\":{\"Login\":{\"fr\":\"Connexion\"}}}}").AsObject());
			LocalizedTranslate.Init(server.Prefix + "api/translations");
			Assert.True(TestHost.Until(() => LocalizedTranslate.GetLocalized("Hub_Menu_Login", "fr") == "Connexion"));
		}

		[Fact]
		public void CustomUserDataSetPushedClearedAndPulledBackReadsAsSet()
		{
			SignIn();
			DataSave.Set("progress", new Dictionary<string, int> { { "level", 3 } });
			DataSave.Set("nickname", "Ada");
			// Push sends every set value. Clear below only removes the local copies.
			TestHost.Wait(DataSave.Push());
			Assert.Equal(new[] { "nickname", "progress" }, StoredKeys());

			DataSave.Clear("progress");
			DataSave.Clear("nickname");
			Assert.False(DataSave.Exist("progress"));
			Assert.Equal("none", DataSave.Get("nickname", "none"));

			// Pull brings back the stored values, and they read back with their original types.
			TestHost.Wait(DataSave.Pull());
			Assert.Equal(3, DataSave.Get<Dictionary<string, int>>("progress")["level"]);
			Assert.Equal("Ada", DataSave.Get<string>("nickname"));
		}

		[Fact]
		public void CustomUserDataIsPushedAfterTheSetCountOrTheTimeSet()
		{
			SignIn();
			DataSave.DisableTimePush();
			// With time pushes off and the count at 2, the second set pushes "a" and "b".
			DataSave.SetMaxSetPush(2);
			DataSave.Set("a", 1);
			DataSave.Set("b", 2);
			DataSave.DisableSetPush();
			// From here pushes go by time only, so setting "c" alone does not push.
			DataSave.SetMaxTimePush(1);
			DataSave.Set("c", 3);
			Assert.True(TestHost.Until(() => StoredKeys().Length >= 2));
			// A push made by the third set would have reached the server before this pull.
			TestHost.Wait(DataSave.Pull());
			Assert.Equal(new[] { "a", "b" }, StoredKeys());

			// The 1.1 s sleep outlasts the time limit of 1 set above, so setting "d" pushes "c"
			// and "d", bringing the count to 4.
			Thread.Sleep(1100);
			DataSave.Set("d", 4);
			Assert.True(TestHost.Until(() => StoredKeys().Length == 4));
		}

		[Fact]
		public void BotNamesComeFromTheShippedFileThenFromTheServer()
		{
			string shipped = File.ReadAllText(Path.Combine(UnityEngine.Application.streamingAssetsPath, "LOCAL_bot_names.json"));
			// A name counts as shipped when it appears quoted in the shipped file.
			Func<string, bool> isShipped = name => shipped.Contains("\"" + name + "\"");
			RandomNames.Init();
			Assert.True(TestHost.Until(() => RandomNames.availableNames.Count > 0));
			string name = RandomNames.GetRandomName();
			Assert.True(isShipped(name));
			// A drawn name moves from availableNames to usedNames.
			Assert.Equal(new[] { name }, RandomNames.usedNames);
			Assert.DoesNotContain(name, RandomNames.availableNames);

			// The server's names replace them in the cache, where the next launch finds them at once.
			Assert.True(TestHost.Until(() => !isShipped(DataCache.GetJSONArray("BOT_NAMES")[0].AsString)));
			TestHost.NewLaunch(keepSavedData: true);
			name = RandomNames.GetRandomName();
			Assert.False(isShipped(name));
			Assert.False(name.StartsWith("Bot"));
		}

		[Fact]
		public void PatchesNewerThanTheSavedVersionRunOnceInVersionOrder()
		{
			// Applying at version 1.0 saves 1.0 as the baseline.
			UnityEngine.Application.version = "1.0";
			PatchingApplier.Apply();
			List<string> ran = new List<string>();
			// Two launches at version 1.10 with two Apply calls each. Only the first Apply runs
			// anything, because it saves 1.10 as the new version.
			for (int launch = 0; launch < 2; launch++)
			{
				TestHost.NewLaunch(keepSavedData: true);
				UnityEngine.Application.version = "1.10";
				// Registered out of order, these run only if newer than the saved 1.0 and not past
				// 1.10, giving 1.2, 1.9, 1.10. Versions compare part by part, so 1.10 comes after
				// 1.9, unlike in a string comparison.
				foreach (string version in new[] { "1.10", "0.9", "1.9", "1.0", "1.2" })
					PatchingApplier.RegisterPatch(version, () => ran.Add(version));
				PatchingApplier.Apply();
				PatchingApplier.Apply();
			}
			Assert.Equal(new[] { "1.2", "1.9", "1.10" }, ran);
		}

		[Fact]
		public void SymbolsAreAddedRemovedAndReadBackFromTheirFile()
		{
			SymbolsManager symbols = TestHost.Wait(SymbolsManager.Get());
			symbols.AddIndependentSymbols(new[] { "ADS", "IAP", "CHEATS" });
			symbols.RemoveIndependentSymbols(new[] { "CHEATS" });
			// Affecting IAP to false removes it and HAPTICS to true adds it. With CHEATS removed
			// above, ADS and HAPTICS remain.
			symbols.AffectIndependentSymbols(new Dictionary<string, bool> { { "IAP", false }, { "HAPTICS", true } });
			symbols.SetDependentSymbol("ENVIRONMENT", "MJ_LOCAL");
			symbols.SetDependentSymbol("STORE", "MJ_PLAY");
			symbols.RemoveDependentSymbol("STORE");

			TestHost.NewLaunch(keepSavedData: true);
			// Clearing PlayerPrefs makes the read below come from the symbols file alone.
			PlayerPrefs.DeleteAll();
			SymbolsManager read = TestHost.Wait(SymbolsManager.Get());
			Assert.Equal("{\"independentSymbols\":[\"ADS\",\"HAPTICS\"],\"dependentSymbols\":{\"ENVIRONMENT\":\"MJ_LOCAL\"}}", read.ToJSON().ToString());
		}

		/// <summary>
		/// Counts the times the manager initializes and draws the state.
		/// </summary>
		class CountingState : State
		{
			public int Entered, Drawn;

			public override void Initialize()
			{
				Entered++;
			}

			public override void OnDraw()
			{
				Drawn++;
			}
		}

		[Fact]
		public void EventsReachLiveListenersAndStatesGoBackThroughTheirStack()
		{
			List<string> received = new List<string>();
			// The listener is tied to a GameObject. Destroying the object ends its listening and,
			// after a step, runs OnDisposeMethod.
			ComponentListenerRef hud = new GameObject("hud").AddComponent<ComponentListenerRef>();
			hud.OnDisposeMethod = () => received.Add("hud disposed");
			// Listen returns an id that Unlisten takes later.
			int plain = EventDispatcher.Listen<int>(new ListenerRef(), "score", value => received.Add("plain " + value));
			// The filter lets only positive values through, so -1 reaches the plain listener
			// alone.
			EventDispatcher.Listen<int>(hud, "score", value => received.Add("hud " + value), value => value > 0);
			EventDispatcher.Trigger("score", 2);
			EventDispatcher.Trigger("score", -1);
			UnityEngine.Object.Destroy(hud.gameObject);
			EngineHost.Step();
			EventDispatcher.Trigger("score", 3);
			// Unlisten returns 1 here, the count removed for that id.
			Assert.Equal(1, EventDispatcher.Unlisten("score", plain));
			EventDispatcher.Trigger("score", 4);
			hud.Dispose();
			// The later Dispose call adds no second "hud disposed", and 4 reaches nobody once the
			// plain listener is gone.
			Assert.Equal(new[] { "plain 2", "hud 2", "plain -1", "hud disposed", "plain 3" }, received);

			StateManager states = new StateManager();
			CountingState menu = new CountingState(), game = new CountingState();
			states.RegisterState("menu", menu);
			states.RegisterState("game", game);
			states.RegisterState("pause", new CountingState());
			// The history grows to menu, game, pause. Going back twice lands on menu, and a third
			// back fails on an empty history.
			states.SetState("menu");
			states.SetState("game");
			states.SetState("pause");
			Assert.True(states.SetToPreviousState());
			Assert.True(states.IsState("game"));
			Assert.True(states.SetToPreviousState());
			Assert.False(states.SetToPreviousState());
			states.OnDraw();
			// Menu was initialized once on entry and again on return, and OnDraw reached only the
			// current state.
			Assert.Equal((2, 1), (menu.Entered, menu.Drawn));
			// The second argument clears the history, so nothing is left to go back to.
			states.SetState("game", true);
			Assert.False(states.CanGoBack);

			states.StoreData("level", 3);
			states.StoreData("coins", 10);
			states.RemoveData("coins");
			Assert.Equal(new[] { "level" }, states.GetDataKeys());
			Assert.Equal(3, states.GetData("level"));
		}

		[Fact]
		public void AssetBundleLoadOperationsCompleteAndHandOverTheirAssets()
		{
			// A bundle holding an entry named AssetBundleManifest serves as the manifest.
			string manifestUrl = Serve("bundles/Android/m1", Bundle("AssetBundleManifest", new byte[0]));
			string skinsUrl = Serve("bundles/skins/s1", Bundle("assets/skins/hero.png", Png(4, 2)));
			AssetBundleLoadOperation manifest = AssetBundleManager.Initialize("Android", manifestUrl);
			AssetBundleManager.LoadAssetBundle("skins", skinsUrl);
			// The asset stored as assets/skins/hero.png is asked for by its short name "hero".
			AssetBundleLoadAssetOperation hero = AssetBundleManager.LoadAssetAsync("skins", "hero", typeof(Texture2D));
			// Nothing is served at this URL, so the bundle never loads.
			AssetBundleManager.LoadAssetBundle("missing", server.Prefix + "media/bundles/missing/n1");
			AssetBundleLoadAssetOperation missing = AssetBundleManager.LoadAssetAsync("missing", "hero", typeof(Texture2D));

			bool loaded = false;
			// The coroutine waits for each operation in turn, including the failing one, before
			// setting loaded.
			IEnumerator Load()
			{
				yield return manifest;
				yield return hero;
				yield return missing;
				loaded = true;
			}
			MainThreadExecutor.ExecuteCoroutine(Load());
			Assert.True(TestHost.Until(() => loaded));
			Assert.Equal(4, hero.GetAsset<Texture2D>().width);
			Assert.NotNull(AssetBundleManager.AssetBundleManifestObject);
			// A bundle that failed to load gives a null asset instead of blocking the coroutine.
			Assert.Null(missing.GetAsset<Texture2D>());
		}

		[Fact]
		public void SceneButtonLoadsItsSceneOnClick()
		{
			SceneManager.Register("ShopScene", () => new GameObject("ShopRoot"));
			GameObject go = new GameObject("ToShop");
			go.AddComponent<GoToSceneComponent>().TargetSceneName = "ShopScene";
			// After one step the object has a Button whose click loads the target scene.
			EngineHost.Step();
			go.GetComponent<Button>().onClick.Invoke();
			Assert.Equal("ShopScene", SceneManager.GetActiveScene().name);
			Assert.NotNull(GameObject.Find("ShopRoot"));
		}

		[Fact]
		public void WebRequestGetsWithAQueryStringAndFormFilesTakeTheirMimeType()
		{
			// The first pair is joined with "?" and later ones with "&" onto a URL that already
			// has a query.
			string url = WebRequest.BuildQueryString(server.Prefix + "api/application/get", new JSONObject { { "appSlug", "ropeswing" } });
			Assert.Equal(server.Prefix + "api/application/get?appSlug=ropeswing", url);
			Assert.Equal(url + "&a=1&b=2", WebRequest.BuildQueryString(url, new JSONObject { { "a", "1" }, { "b", "2" } }));
			// Spaces, "&", "=" and "#" are escaped, so the value parses back intact.
			Assert.Equal("a b&c=d#e", System.Web.HttpUtility.ParseQueryString(new Uri(WebRequest.BuildQueryString(url, new JSONObject { { "q", "a b&c=d#e" } })).Query)["q"]);
			JSONNode answer = null;
			WebRequest.GetRequest(url).Then(json => { answer = json; });
			Assert.True(SpinWait.SpinUntil(() => answer != null, 5000));
			Assert.Equal("Rope Swing", answer["data"]["application"]["name"].AsString);

			string path = Path.Combine(UnityEngine.Application.persistentDataPath, "shot.png");
			File.WriteAllBytes(path, Png(2, 2));
			FormFile shot = new FormFile(path);
			// The name comes from the file path, and the MIME type from its extension.
			Assert.Equal(("shot.png", "image/png"), (shot.Name, shot.MimeType));
			Assert.Equal(Png(2, 2), shot.Bytes);
			// .json maps to "text/json" and .assetbundle to "text". An unmapped extension such as
			// .txt gives null.
			Assert.Equal(new[] { "text/json", "text", null },
				new[] { "save.json", "skin.assetbundle", "notes.txt" }.Select(name => new FormFile(new byte[1], name).MimeType));
		}

		[Fact]
		public void WeightedRandomizerDrawsByWeightAndShufflerNeverRepeatsADraw()
		{
			WeightedRandomizer<string> weighted = new WeightedRandomizer<string>();
			weighted.Add(3, "common");
			weighted.Add(1, "rare");
			weighted.Add(0, "never");
			// Over 4000 draws with weights 3:1:0, "rare" is expected about 1000 times, hence the
			// range 800 to 1200. A weight of 0 is never drawn.
			Dictionary<string, int> drawn = Enumerable.Range(0, 4000).Select(i => weighted.RandomElement())
				.GroupBy(item => item).ToDictionary(group => group.Key, group => group.Count());
			Assert.False(drawn.ContainsKey("never"));
			Assert.InRange(drawn["rare"], 800, 1200);

			// The fixed seed makes the sequence repeatable. The first three draws cover each item
			// once, and no draw repeats the one before it, even across rounds.
			Shuffler<int> shuffler = new Shuffler<int>(new[] { 1, 2, 3 }, new System.Random(5));
			int[] draws = Enumerable.Range(0, 12).Select(i => shuffler.GetNext()).ToArray();
			Assert.Equal(new[] { 1, 2, 3 }, draws.Take(3).OrderBy(item => item));
			for (int i = 1; i < draws.Length; i++)
				Assert.NotEqual(draws[i - 1], draws[i]);
			// Enumerating a shuffler yields each item once.
			Assert.Equal(new[] { 0, 1, 2 }, new Shuffler<int>(new[] { 0, 1, 2 }).Cast<int>().OrderBy(item => item));
		}
	}
}
