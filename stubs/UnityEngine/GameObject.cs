// Stand-in for the Unity engine (UnityEngine): GameObject (components, activation, Find, SendMessage). Not the real engine.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		// Meaningful on a root only: the scene the hierarchy belongs to.
		internal SceneData sceneData;
		bool _activeSelf = true;
		Transform _transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components)
				AddComponent(type);
		}

		internal GameObject(string name, bool withTransform)
		{
			this.name = name;
			sceneData = SceneManager.CurrentScene;
			Engine.objects.Add(this);
			if (withTransform)
				Engine.Attach(this, new Transform());
		}

		public Transform transform
		{
			get { return _transform; }
			internal set { _transform = value; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		// False for prefabs made with EngineHost.CreatePrefab: they are not in a scene.
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !_activeSelf)
					return false;
				Transform parent = _transform.parent;
				return parent is null ? sceneData != SceneManager.assets : parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value || destroyed)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			Engine.ActiveChanged(this, was);
		}

		internal void SetActiveSelfRaw(bool value)
		{
			_activeSelf = value;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
					return t;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t && !c.destroyed)
					found.Add(t);
			}
			return found.ToArray();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Adds the [RequireComponent] types first; Awake then OnEnable run at once on an active object.
		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
				return ReplaceTransform(componentType);
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (required != null && !required.IsAbstract && GetComponent(required) is null)
						AddComponent(required);
				}
			}
			Component c = (Component)Engine.NewObject(componentType);
			Engine.Attach(this, c);
			if (activeInHierarchy)
				Engine.Wake(c);
			return c;
		}

		// Adding a RectTransform replaces the Transform, as in Unity.
		Transform ReplaceTransform(Type type)
		{
			if (type.IsInstanceOfType(_transform))
				return _transform;
			Transform old = _transform;
			Transform t = (Transform)Engine.NewObject(type);
			t.TakeOver(old);
			components[components.IndexOf(old)] = t;
			t.SetGameObject(this);
			_transform = t;
			old.destroyed = true;
			return t;
		}

		// Calls the method by name on every script of the object, with the value if it takes one.
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.destroyed)
					Engine.SendWithValue(mb, methodName, value);
			}
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.objects)
			{
				if (go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}
}
