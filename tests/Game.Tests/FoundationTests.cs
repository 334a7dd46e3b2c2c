/*
 * Checks shared building blocks one at a time: JSON parsing and writing, DataCache expiry and
 * persistence, Sequence timing on the frame loop, promise extensions that continue on the main
 * loop, event subscriptions tied to a GameObject, Encryption signatures and WorkspaceSettings. The
 * constructor gives each test a fresh launch. Frames advance only through EngineHost.Step and
 * TestHost.Until, so every asynchronous result is looked at after stepping.
 */
using System;
using System.Threading;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.GamingCloud;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class FoundationTests
	{
		public FoundationTests()
		{
			TestHost.NewLaunch();
		}

		[Fact]
		public void JsonRoundTripKeepsValuesAndMissingKeysAreNullNodes()
		{
			// The input has escaped quotes, an integer too large for int, an array of mixed types
			// and an explicit null.
			JSONNode node = JSON.Parse("{\"name\":\"a \\\"b\\\"\",\"n\":3,\"big\":1734567890123,\"ok\":true,\"list\":[1,\"x\"],\"nothing\":null}");

			// Writing, parsing and writing again gives the same text.
			Assert.Equal(node.ToString(), JSON.Parse(node.ToString()).ToString());
			Assert.True(node["name"] == "a \"b\"");
			Assert.True(node["n"] == 3);
			Assert.Equal(1734567890123L, node["big"].AsLong);
			Assert.True(node["ok"].AsBool);
			Assert.Equal("x", node["list"][1].AsString);
			// A missing key and a JSON null both compare equal to null. Reading through a missing
			// node gives a null object and 0, not an exception.
			Assert.True(node["missing"] == null);
			Assert.True(node["nothing"] == null);
			Assert.Null(node["missing"].AsObject);
			Assert.Equal(0, node["missing"]["deeper"].AsInt);
			// Stringified writes a number as "3" and a string without its quotes.
			Assert.Equal("3", node["n"].Stringified);
			Assert.Equal("a \"b\"", node["name"].Stringified);
			// Keys are written in the order they were added.
			Assert.Equal("{\"k\":1,\"j\":\"v\"}", new JSONObject().Add("k", 1).Add("j", "v").ToString());
		}

		[Fact]
		public void DataCacheStoresExpiresSurvivesAReloadAndLogoutKeepsMarkedKeys()
		{
			// Arguments are key, value, duration, unit and a keep flag. This -1 entry with the
			// flag set outlives the relaunch and RemoveAll below.
			DataCache.CacheValue("kept", "session", -1, TIME_UNIT.Milliseconds, true);
			DataCache.CacheValue("dropped", 42, 1, TIME_UNIT.Hours);
			// A 1 ms entry is gone after one step and a 5 ms sleep, while the one-hour entry
			// remains.
			DataCache.CacheValue("short", 1, 1, TIME_UNIT.Milliseconds);
			EngineHost.Step();
			Thread.Sleep(5);

			Assert.Equal(42, DataCache.GetValue("dropped").AsInt);
			Assert.True(DataCache.GetValue("short") == null);

			TestHost.NewLaunch(keepSavedData: true);
			Assert.Equal("session", DataCache.GetValue("kept").AsString);
			Assert.Equal(42, DataCache.GetValue("dropped").AsInt);

			DataCache.RemoveAll();
			// After RemoveAll and one step, only the entry written with the keep flag is left.
			EngineHost.Step();
			Assert.True(DataCache.GetValue("dropped") == null);
			Assert.Equal("session", DataCache.GetValue("kept").AsString);
		}

		[Fact]
		public void SequenceRunsItsStepsWithDelaysAndRepeatsOnTheFrameLoop()
		{
			int ticks = 0;
			Sequence.Create().AddDelay(0.5f).AddAction(() => ticks++).RunRepeat(3, 0f, 1f);

			// A 0.25 second step stays short of the 0.5 second delay, so nothing has run yet.
			EngineHost.Step(0.25f);
			Assert.Equal(0, ticks);
			Assert.True(TestHost.Until(() => ticks == 1, 30));
			// A 0.5 second step right after the first run adds no tick, so the next run is not due
			// yet.
			EngineHost.Step(0.5f);
			Assert.Equal(1, ticks);
			Assert.True(TestHost.Until(() => ticks == 3, 400));
			// 200 more steps add no tick, so the sequence stops after its third run.
			for (int i = 0; i < 200; i++) EngineHost.Step();
			Assert.Equal(3, ticks);
		}

		[Fact]
		public void PromiseExtensionsRunOnTheMainLoopAndPassRejectionsOn()
		{
			int frameSeen = -1;
			var source = new Promise<int>();
			var chained = source.ThenInMainThread(value => Promise<string>.Resolved("v" + value));
			chained.ThenInMainThread(value => { frameSeen = Time.frameCount; });
			var worker = new Thread(() => source.Resolve(1));
			worker.Start();
			// The worker resolves the promise, but the callback has not run when Join returns; it
			// runs only once the loop is stepped.
			worker.Join();
			Assert.Equal(-1, frameSeen);
			Assert.True(TestHost.Until(() => frameSeen >= 0));

			Exception caught = null;
			var failing = new Promise<int>();
			// The rejection skips the Then callback and reaches CatchInMainThread with the same
			// exception.
			failing.ThenInMainThread(value => Promise<string>.Resolved("never"))
				.CatchInMainThread(error => caught = error);
			failing.Reject(new InvalidOperationException("refused"));
			Assert.True(TestHost.Until(() => caught != null));
			Assert.Equal("refused", caught.Message);

			// A callback that throws rejects the promise returned.
			string thrown = "";
			// One throwing callback for each overload; "123" also shows that they run in the order
			// they were registered.
			Promise<int>.Resolved(1).ThenInMainThread(value => throw new InvalidOperationException("1")).Catch(e => { thrown += e.Message; });
			Promise<int>.Resolved(1).ThenInMainThread<int, string>(value => throw new InvalidOperationException("2")).Catch(e => { thrown += e.Message; });
			Promise.Resolved().ThenInMainThread<string>(() => throw new InvalidOperationException("3")).Catch(e => { thrown += e.Message; });
			Assert.True(TestHost.Until(() => thrown == "123"));
		}

		[Fact]
		public void EventListenerSubscriptionsEndWithTheirGameObject()
		{
			var listener = new GameObject("listener");
			int received = 0;
			EventListenerCenter.Subscribe<int>("score", listener, value => received += value);

			EventListenerCenter.TriggerEvent("score", 2);
			UnityEngine.Object.Destroy(listener);
			// The step lets Destroy finish before the second trigger, which is then not received.
			EngineHost.Step();
			EventListenerCenter.TriggerEvent("score", 5);

			Assert.Equal(2, received);
		}

		[Fact]
		public void EncryptionIsCheckedAgainstTheSameTimestampOnly()
		{
			double timestamp = 1734567890123;
			// The signature covers both the text and the timestamp, so changing the timestamp by 1
			// or the text fails the check.
			string signature = Encryption.Encrypt("1734567890123user", timestamp);

			Assert.True(Encryption.CheckEncryption("1734567890123user", signature, timestamp));
			Assert.False(Encryption.CheckEncryption("1734567890123user", signature, timestamp + 1));
			Assert.False(Encryption.CheckEncryption("other", signature, timestamp));
		}

		[Fact]
		public void WorkspaceSettingsComeFromStreamingAssetsAndPointAtThisMachine()
		{
			WorkspaceSettings settings = null;
			WorkspaceSettings.Get().Then(s => { settings = s; });
			Assert.True(TestHost.Until(() => settings != null));

			Assert.Equal(WorkspaceSettings.ENVIRONMENT.LOCAL, settings.Environment);
			// The local environment's address comes from the settings in streaming assets.
			Assert.Equal("http://127.0.0.1:3000", settings.GetUrl());
			Assert.Equal(WorkspaceSettings.ENVIRONMENT.LOCAL, WorkspaceSettings.GetEnvironment());
			// The admin tools run in the macOS editor: stage and production are reached over https there too.
			UnityEngine.Application.platform = RuntimePlatform.OSXEditor;
			string stage = settings.GetUrl(WorkspaceSettings.ENVIRONMENT.STAGE);
			UnityEngine.Application.platform = RuntimePlatform.Android;
			Assert.Equal("https://stage.api.gamebackend.example", stage);
		}
	}
}
