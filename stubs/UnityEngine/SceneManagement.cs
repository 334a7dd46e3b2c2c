// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes registered in code by the host (name -> build action). Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal SceneData data;

		internal Scene(SceneData data)
		{
			this.data = data;
		}

		public string name { get { return data?.name; } }
		public int buildIndex { get { return data == null ? -1 : data.buildIndex; } }
		public bool isLoaded { get { return data != null && data.loaded; } }

		public bool IsValid()
		{
			return data != null;
		}

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in Engine.objects)
			{
				if (data != null && go.transform.parent is null && go.sceneData == data && !go.destroyed)
					roots.Add(go);
			}
			return roots.ToArray();
		}
	}

	sealed class SceneData
	{
		internal readonly string name;
		internal readonly int buildIndex;
		internal bool loaded;

		internal SceneData(string name, int buildIndex)
		{
			this.name = name;
			this.buildIndex = buildIndex;
		}
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
		static readonly List<string> Order = new List<string>();
		static readonly List<SceneData> Loaded = new List<SceneData>();
		static readonly List<(AsyncOperation op, string name, LoadSceneMode mode)> AsyncLoads = new List<(AsyncOperation, string, LoadSceneMode)>();
		static string _pendingLoad;
		static SceneData _active;
		static SceneData _building;
		internal static readonly SceneData dontDestroy = new SceneData("DontDestroyOnLoad", -1);
		internal static readonly SceneData assets = new SceneData("(prefabs)", -1);

		// Where new objects go: the scene being built, else the active scene.
		internal static SceneData CurrentScene
		{
			get
			{
				if (_building != null)
					return _building;
				if (_active == null)
				{
					_active = new SceneData("Untitled", -1);
					_active.loaded = true;
					Loaded.Add(_active);
				}
				return _active;
			}
		}

		// Host API: the build action makes the scene's objects. The build index is the registration order.
		public static void Register(string name, Action build)
		{
			if (!Order.Contains(name))
				Order.Add(name);
			Builders[name] = build;
		}

		// Outside a frame the scene loads at once; inside one, at the end of that frame.
		public static void LoadScene(string sceneName)
		{
			if (!CheckRegistered(sceneName))
				return;
			if (Engine.inStep)
				_pendingLoad = sceneName;
			else
				Load(sceneName, LoadSceneMode.Single);
		}

		// Loads at the start of the next frame (while allowSceneActivation is true), then completes.
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			if (!CheckRegistered(sceneName))
				return null;
			AsyncOperation op = new AsyncOperation();
			// Progress is 0.9 from the start, the value at which Unity holds a load that waits for
			// activation, rather than rising from 0 as loading goes on; nothing is loaded until
			// RunAsyncLoads.
			op.progress = 0.9f;
			AsyncLoads.Add((op, sceneName, mode));
			return op;
		}

		public static Scene GetActiveScene()
		{
			return new Scene(CurrentScene);
		}

		public static int sceneCount
		{
			get { return Loaded.Count; }
		}

		// In load order.
		public static Scene GetSceneAt(int index)
		{
			return new Scene(Loaded[index]);
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneData s in Loaded)
			{
				if (s.name == name)
					return new Scene(s);
			}
			return new Scene(null);
		}

		static bool CheckRegistered(string sceneName)
		{
			if (Builders.ContainsKey(sceneName))
				return true;
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered (SceneManager.Register).");
			return false;
		}

		// Single: every root object of the loaded scenes goes (DontDestroyOnLoad ones and prefabs stay).
		static void Load(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in Engine.objects.ToArray())
				{
					if (go.transform.parent is null && go.sceneData != dontDestroy && go.sceneData != assets)
						Engine.DestroyNow(go);
				}
				foreach (SceneData s in Loaded)
					s.loaded = false;
				Loaded.Clear();
			}
			SceneData scene = new SceneData(sceneName, Order.IndexOf(sceneName));
			scene.loaded = true;
			Loaded.Add(scene);
			if (mode == LoadSceneMode.Single || _active == null)
				_active = scene;
			SceneData previous = _building;
			_building = scene;
			try
			{
				Builders[sceneName]();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				_building = previous;
			}
		}

		internal static void RunAsyncLoads()
		{
			foreach (var load in AsyncLoads.ToArray())
			{
				if (!load.op.allowSceneActivation)
					continue;
				AsyncLoads.Remove(load);
				Load(load.name, load.mode);
				load.op.SetDone();
			}
		}

		internal static void RunPendingLoad()
		{
			string name = _pendingLoad;
			_pendingLoad = null;
			if (name != null)
				Load(name, LoadSceneMode.Single);
		}

		internal static void ResetState()
		{
			Loaded.Clear();
			AsyncLoads.Clear();
			_pendingLoad = null;
			_active = null;
			_building = null;
		}
	}
}
