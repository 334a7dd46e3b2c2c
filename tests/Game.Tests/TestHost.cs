using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Backend;
using RSG;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// The engine stand-in is one global state, like Unity: every test runs in this one collection.
	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<ServerFixture>
	{
	}

	// The server stand-in on the address the LOCAL workspace settings point at, for the whole run.
	public class ServerFixture : IDisposable
	{
		public BackendServer Server { get; } = new BackendServer("http://127.0.0.1:3000/");

		public ServerFixture()
		{
			Server.Start();
		}

		public void Dispose()
		{
			Server.Stop();
		}
	}

	public class RejectedException : Exception
	{
		public RejectedException(Exception error) : base("rejected: " + error.Message, error)
		{
		}
	}

	public static class TestHost
	{
		[ModuleInitializer]
		internal static void UseTemporaryDataFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
			Directory.CreateDirectory(folder);
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
			UnityEngine.Application.streamingAssetsPath = Path.Combine(folder, "StreamingAssets");
		}

		// The game writes into StreamingAssets (settings, catalogues): each launch gets a fresh copy of the shipped files.
		static void CopyStreamingAssets()
		{
			string target = UnityEngine.Application.streamingAssetsPath;
			if (Directory.Exists(target)) Directory.Delete(target, true);
			string source = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(target, Path.GetRelativePath(source, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
		}

		// The statics of the game's code as they are at launch (collections by their content).
		static readonly List<(FieldInfo Field, object Value, List<object> Content)> Launch = Snapshot();

		static List<(FieldInfo, object, List<object>)> Snapshot()
		{
			var fields = new List<(FieldInfo, object, List<object>)>();
			// The cache first: other initializers (ABTesting's) read it, and at launch it has read nothing yet.
			Type cache = typeof(AlreNor.Services.DevTools.Cache.DataCache);
			foreach (Type type in cache.Assembly.GetTypes().OrderBy(t => t == cache ? 0 : 1))
			{
				if (type.IsGenericTypeDefinition || type.Namespace == null || !type.Namespace.StartsWith("AlreNor")) continue;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsLiteral) continue;
					object value = field.GetValue(null);
					var content = value is IEnumerable items && (value is IDictionary || value is IList || value.GetType().Name.StartsWith("Queue"))
						? items.Cast<object>().ToList() : null;
					fields.Add((field, value, content));
				}
			}
			return fields;
		}

		// A fresh start of the app: no objects, the statics as at launch, and (unless kept) no saved data.
		// A kept start first runs one frame, so that the writes queued for the main thread are saved.
		public static void NewLaunch(bool keepSavedData = false)
		{
			if (keepSavedData) EngineHost.Step();
			EngineHost.Reset();
			if (!keepSavedData)
			{
				PlayerPrefs.DeleteAll();
				CopyStreamingAssets();
			}
			foreach (var (field, value, content) in Launch)
			{
				if (content != null) Refill(value, content);
				if (!field.IsInitOnly) field.SetValue(null, value);
			}
			// The ad network's SDK starts over too: uninitialised, nothing filled, consent unknown.
			typeof(MoPubAndroid).GetProperty("IsSdkInitialized").SetValue(null, false);
			typeof(MoPubAndroid).GetProperty("CurrentConsentStatus").SetValue(null, MoPubBase.Consent.Status.Unknown);
			((HashSet<string>)typeof(MoPubAndroid).GetField("FilledAdUnits", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			// Singletons (a class's static instance of itself) are made anew.
			foreach (var (field, value, content) in Launch)
			{
				if (field.IsInitOnly || value == null || value.GetType() != field.DeclaringType) continue;
				ConstructorInfo constructor = value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (constructor != null) field.SetValue(null, constructor.Invoke(null));
			}
		}

		static void Refill(object collection, List<object> content)
		{
			collection.GetType().GetMethod("Clear").Invoke(collection, null);
			foreach (object item in content)
			{
				if (collection is IDictionary dictionary)
				{
					Type pair = item.GetType();
					dictionary.Add(pair.GetProperty("Key").GetValue(item), pair.GetProperty("Value").GetValue(item));
				}
				else if (collection is IList list) list.Add(item);
				else collection.GetType().GetMethod("Enqueue").Invoke(collection, new[] { item });
			}
		}

		// Steps frames until the promise settles; its value, or its rejection thrown.
		public static T Wait<T>(IPromise<T> promise)
		{
			T result = default(T);
			Exception error = null;
			bool settled = false;
			promise.Then(value => { result = value; settled = true; })
				.Catch(e => { error = e; settled = true; });
			Assert.True(Until(() => settled), "the promise never settled");
			if (error != null) throw new RejectedException(error);
			return result;
		}

		public static void Wait(IPromise promise)
		{
			Wait(promise.Then(() => Promise<bool>.Resolved(true)));
		}

		// The rejection a promise settled with.
		public static Exception Rejection<T>(IPromise<T> promise)
		{
			return Assert.Throws<RejectedException>(() => Wait(promise)).InnerException;
		}

		public static bool Until(Func<bool> condition, int maxFrames = 3000)
		{
			return EngineHost.RunUntil(condition, maxFrames);
		}
	}
}
