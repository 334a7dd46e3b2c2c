// Stand-in for the Unity engine (UnityEngine): the player loop (messages, coroutines, destroys) and EngineHost, the host's stepping call. Not the real engine.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// What the host drives: one call is one frame.
	public static class EngineHost
	{
		// One frame: time advances, Start for new scripts, Update, coroutines, LateUpdate, rendering (image effects),
		// WaitForEndOfFrame coroutines, due destroys, a scene load asked for in the frame, frameCount + 1.
		public static void Step(float deltaTime = 1f / 60f)
		{
			if (Engine.inStep)
				throw new InvalidOperationException("EngineHost.Step is already running.");
			Engine.inStep = true;
			Engine.loopThread = Thread.CurrentThread;
			try
			{
				Time.Advance(deltaTime);
				Engine.RunInitializeOnLoadMethods();
				Engine.stepCounter++;
				SceneManager.RunAsyncLoads();
				Engine.RaiseFinishedOperations();
				Engine.RunStarts();
				Engine.RunMessage("Update");
				Engine.RunCoroutines(false);
				Engine.RunMessage("LateUpdate");
				Engine.RenderCameras();
				Engine.eofCounter++;
				Engine.RunCoroutines(true);
				Engine.RunDestroys();
				SceneManager.RunPendingLoad();
				Input.EndFrame();
				Time.frameCount++;
			}
			finally
			{
				Engine.inStep = false;
			}
		}

		// Steps until the condition holds (checked before each frame too). While a web request is in flight,
		// each frame also waits up to deltaTime of real time for it, so maxFrames bounds the real wait.
		public static bool RunUntil(Func<bool> condition, int maxFrames = 600, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				if (Volatile.Read(ref Engine.requestsInFlight) > 0)
					Engine.operationSignal.WaitOne(TimeSpan.FromSeconds(deltaTime));
				Step(deltaTime);
			}
			return condition();
		}

		// Destroys every object (DontDestroyOnLoad and prefabs too), forgets loaded scenes (registrations stay),
		// resets Time and Input. PlayerPrefs are kept.
		public static void Reset()
		{
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.transform.parent is null)
					Engine.DestroyNow(go);
			}
			// Objects made by OnDestroy handlers meanwhile are gone too.
			foreach (GameObject go in Engine.objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			Engine.objects.Clear();
			Engine.behaviours.Clear();
			Engine.coroutines.Clear();
			Engine.pendingDestroys.Clear();
			while (Engine.finishedOperations.TryDequeue(out AsyncOperation _))
			{
			}
			SceneManager.ResetState();
			Time.Reset();
			Input.Reset();
			Application.quitRequested = false;
			Engine.launched = false;
		}

		public static void ApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
			{
				if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy)
					Engine.SendWithValue(mb, "OnApplicationPause", paused);
			}
		}

		// A prefab: a root object kept out of the scenes (no messages, not found, activeInHierarchy false)
		// that Instantiate copies into the active scene. Parent children to it before adding components.
		public static GameObject CreatePrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.sceneData = SceneManager.assets;
			return go;
		}
	}

	static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		internal static readonly ConcurrentQueue<AsyncOperation> finishedOperations = new ConcurrentQueue<AsyncOperation>();
		internal static readonly AutoResetEvent operationSignal = new AutoResetEvent(false);
		internal static int requestsInFlight;
		internal static bool inStep;
		internal static Thread loopThread;
		internal static int stepCounter;
		internal static int eofCounter;
		internal static bool launched;

		// The [RuntimeInitializeOnLoadMethod] methods of the game's assemblies, once per start.
		internal static void RunInitializeOnLoadMethods()
		{
			if (launched)
				return;
			launched = true;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (!Array.Exists(assembly.GetReferencedAssemblies(), name => name.Name == "Stubs"))
					continue;
				foreach (Type type in assembly.GetTypes())
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
							method.Invoke(null, null);
			}
		}

		static readonly Dictionary<(Type, string, int), MethodInfo> MethodCache = new Dictionary<(Type, string, int), MethodInfo>();

		// ---- objects and components

		// The type's parameterless constructor, or none (some scripts only declare constructors with arguments).
		internal static Object NewObject(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return (Object)(ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type));
		}

		internal static void Attach(GameObject go, Component c)
		{
			c.SetGameObject(go);
			go.components.Add(c);
			if (c is Transform t && go.transform is null)
				go.transform = t;
			if (c is MonoBehaviour mb)
				behaviours.Add(mb);
		}

		// Awake the first time its object is active, then OnEnable if enabled.
		internal static void Wake(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.destroyed)
				return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && !mb.live && !mb.destroyed && mb.gameObject.activeInHierarchy)
				SetLive(mb, true);
		}

		internal static void SetLive(Behaviour b, bool live)
		{
			if (b.live == live)
				return;
			b.live = live;
			if (b is MonoBehaviour mb)
				Send(mb, live ? "OnEnable" : "OnDisable");
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now && !wasActive)
				ActivateTree(go);
			else if (wasActive && !now)
				DeactivateTree(go);
		}

		internal static void ActivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (go.activeInHierarchy && ReferenceEquals(c.gameObject, go))
					Wake(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeInHierarchy)
					ActivateTree(child.gameObject);
			}
		}

		// OnDisable for live scripts; their coroutines stop, as when Unity deactivates an object.
		internal static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is Behaviour b && b.live)
					SetLive(b, false);
				if (c is MonoBehaviour mb)
					StopCoroutines(mb);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
					DeactivateTree(child.gameObject);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed)
				return;
			if (o is GameObject go)
			{
				if (go.activeInHierarchy)
					DeactivateTree(go);
				Transform parent = go.transform.parent;
				if (!(parent is null))
					parent.children.Remove(go.transform);
				DestroyTree(go);
			}
			else if (o is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (o is Component c)
			{
				if (c is Behaviour b && b.live)
					SetLive(b, false);
				if (c is MonoBehaviour mb && mb.awoken)
					Send(mb, "OnDestroy");
				c.gameObject?.components.Remove(c);
				Forget(c);
			}
			else
			{
				o.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
					Send(mb, "OnDestroy");
			}
			foreach (Transform child in go.transform.children.ToArray())
				DestroyTree(child.gameObject);
			foreach (Component c in go.components)
				Forget(c);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void Forget(Component c)
		{
			c.destroyed = true;
			if (c is MonoBehaviour mb)
			{
				behaviours.Remove(mb);
				StopCoroutines(mb);
			}
		}

		// ---- messages (found by name like Unity: any visibility, declared on the script or a base script)

		static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (MethodCache.TryGetValue(key, out MethodInfo found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == argCount && !m.ContainsGenericParameters)
					{
						found = m;
						break;
					}
				}
				if (found != null)
					break;
			}
			MethodCache[key] = found;
			return found;
		}

		internal static object Send(MonoBehaviour target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 0);
			return m == null ? null : Call(target, m, null);
		}

		internal static void SendWithValue(MonoBehaviour target, string name, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 1);
			if (m != null)
			{
				Type p = m.GetParameters()[0].ParameterType;
				if (value == null ? !p.IsValueType : p.IsInstanceOfType(value))
				{
					Call(target, m, new[] { value });
					return;
				}
			}
			m = FindMethod(target.GetType(), name, 0);
			if (m != null)
				Call(target, m, null);
		}

		// An exception in a script is logged and the loop goes on, as in Unity.
		static object Call(MonoBehaviour target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static void Safe(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// ---- the frame

		internal static void RunStarts()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.live && !mb.started && !mb.destroyed)
				{
					mb.started = true;
					if (Send(mb, "Start") is IEnumerator routine)
						StartCoroutine(mb, routine);
				}
			}
		}

		internal static void RunMessage(string name)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.live && mb.started && !mb.destroyed)
					Send(mb, name);
			}
		}

		// Nothing is drawn, but the scripts on an enabled camera get OnRenderImage(source, destination) as image effects.
		internal static void RenderCameras()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.live || !mb.started || mb.destroyed)
					continue;
				Camera camera = mb.GetComponent<Camera>();
				MethodInfo m = FindMethod(mb.GetType(), "OnRenderImage", 2);
				if (camera != null && camera.enabled && m != null)
					Call(mb, m, new object[] { new RenderTexture(), new RenderTexture() });
			}
		}

		internal static void RunDestroys()
		{
			while (true)
			{
				int index = pendingDestroys.FindIndex(p => p.Value <= Time.time);
				if (index < 0)
					return;
				Object o = pendingDestroys[index].Key;
				pendingDestroys.RemoveAt(index);
				DestroyNow(o);
			}
		}

		internal static void OperationDone(AsyncOperation op)
		{
			if (inStep && Thread.CurrentThread == loopThread)
			{
				op.RaiseCompleted();
				return;
			}
			finishedOperations.Enqueue(op);
			operationSignal.Set();
		}

		internal static void RaiseFinishedOperations()
		{
			while (finishedOperations.TryDequeue(out AsyncOperation op))
				op.RaiseCompleted();
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started: the routine is null.");
				return null;
			}
			if (owner.gameObject is null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.routine = routine;
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutine(Coroutine c)
		{
			if (c == null)
				return;
			c.done = true;
			coroutines.Remove(c);
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.owner == owner)
					StopCoroutine(c);
			}
		}

		// Runs the coroutine until it waits. A yielded IEnumerator (CustomYieldInstruction too) runs nested.
		static void Advance(Coroutine c)
		{
			c.waitFor = null;
			while (!c.done)
			{
				if (c.stack.Count == 0)
				{
					StopCoroutine(c);
					return;
				}
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					StopCoroutine(c);
					return;
				}
				if (c.done)
					return;
				if (!more)
				{
					c.stack.Pop();
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator nested)
				{
					c.stack.Push(nested);
					continue;
				}
				c.waitFor = yielded;
				c.mark = yielded is WaitForEndOfFrame ? eofCounter : stepCounter;
				if (yielded is WaitForSeconds w)
					c.resumeTime = Time.time + w.seconds;
				return;
			}
		}

		// Each wait resumes in a later frame than the one it was yielded in.
		internal static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || (c.waitFor is WaitForEndOfFrame) != endOfFrame)
					continue;
				if ((endOfFrame ? eofCounter : stepCounter) <= c.mark)
					continue;
				bool ready;
				if (c.waitFor is WaitForSeconds)
					ready = Time.time >= c.resumeTime;
				else if (c.waitFor is Coroutine other)
					ready = other.done;
				else if (c.waitFor is AsyncOperation op)
					ready = op.isDone;
				else
					ready = true;
				if (ready)
					Advance(c);
			}
		}
	}
}
