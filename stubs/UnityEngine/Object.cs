// Stand-in for the Unity engine (UnityEngine): Object (fake null, Destroy, Instantiate, Find) and the cloning behind Instantiate. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		string _name;
		internal bool destroyed;

		public Object()
		{
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		public HideFlags hideFlags { get; set; }

		internal virtual string GetName()
		{
			return _name ?? "";
		}

		internal virtual void SetName(string value)
		{
			_name = value;
		}

		// A destroyed object is "null" to Unity code, but keeps its C# reference.
		public static implicit operator bool(Object exists)
		{
			return !(exists is null) && !exists.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			if (x is null && y is null)
				return true;
			if (y is null)
				return x.destroyed;
			if (x is null)
				return y.destroyed;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			if (other is Object o)
				return this == o;
			return other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		// Takes effect at the end of the frame (after LateUpdate) once the delay has passed, in scaled time.
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj is null || obj.destroyed)
				return;
			Engine.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go is null)
				return;
			go.transform.root.gameObject.sceneData = SceneManagement.SceneManager.dontDestroy;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, true, position, rotation);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] found = FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}

		// Active objects of the loaded scenes (not prefabs), and their components.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Engine.objects)
			{
				if (!go.activeInHierarchy)
					continue;
				if (go is T g)
					found.Add(g);
				foreach (Component c in go.components)
				{
					if (c is T t && !c.destroyed)
						found.Add(t);
				}
			}
			return found.ToArray();
		}
	}

	// Instantiate: a new object of the same type for each GameObject and component, then the fields are
	// copied. Scripts get their serialized fields (public or [SerializeField]); engine types (this assembly)
	// get all their fields. References to objects inside the copied hierarchy point to the copies.
	static class Cloner
	{
		static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (!original)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				Object copy = Engine.NewObject(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneTree(source, map, pairs);
			foreach (KeyValuePair<Component, Component> pair in pairs)
				CopyFields(pair.Key, pair.Value, map);
			clone.name = source.name + "(Clone)";
			Transform t = clone.transform;
			if (!(parent is null) && !parent.destroyed)
			{
				t.SetParent(parent, false);
			}
			else if (!placed)
			{
				t.localPosition = source.transform.position;
				t.localRotation = source.transform.rotation;
			}
			if (placed)
			{
				t.position = position;
				t.rotation = rotation;
			}
			if (clone.activeInHierarchy)
				Engine.ActivateTree(clone);
			return original is GameObject ? clone : (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(source.name, false);
			go.SetActiveSelfRaw(source.activeSelf);
			map[source] = go;
			foreach (Component c in source.components)
			{
				if (c.destroyed)
					continue;
				Component copy;
				if (c is Transform tr)
					copy = tr.CopyLocal();
				else
				{
					copy = (Component)Engine.NewObject(c.GetType());
					pairs.Add(new KeyValuePair<Component, Component>(c, copy));
				}
				map[c] = copy;
				Engine.Attach(go, copy);
			}
			foreach (Transform child in source.transform.children)
			{
				if (child.destroyed)
					continue;
				GameObject childCopy = CloneTree(child.gameObject, map, pairs);
				childCopy.transform.AttachTo(go.transform);
			}
			return go;
		}

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			if (source is Behaviour enabledSource)
				((Behaviour)target)._disabled = enabledSource._disabled;
			for (Type t = source.GetType(); !IsEngineBase(t); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engineType || IsSerialized(f))
						f.SetValue(target, CopyValue(f.GetValue(source), map));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (typeof(Delegate).IsAssignableFrom(t))
				return false;
			// Every struct passes here and is copied as one value, so a list or object held in a
			// struct field stays shared with the original. Unity serializes only built-in structs
			// and custom ones marked [Serializable], and copies what they hold.
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			// Element types are checked recursively, so jagged arrays and lists of lists are
			// copied here, whereas Unity's serializer skips nested arrays and lists.
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			return t.IsClass && !t.IsAbstract && IsCopiedClass(t);
		}

		static bool IsCopiedClass(Type t)
		{
			if (t.Assembly == typeof(Object).Assembly)
				return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			// A null field stays null in the copy here, while Unity's serializer gives a null
			// array, list or [Serializable] class field of a script an empty instance.
			if (value == null)
				return null;
			if (map.TryGetValue(value, out object mapped))
				return mapped;
			Type type = value.GetType();
			if (value is Object || value is string || type.IsValueType)
				return value;
			if (value is Delegate d)
				return RemapDelegate(d, map);
			if (value is Array array)
			{
				if (array.Rank != 1)
					return value;
				Array arrayCopy = (Array)array.Clone();
				map[value] = arrayCopy;
				if (!type.GetElementType().IsValueType)
				{
					for (int i = 0; i < array.Length; i++)
						arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
				}
				return arrayCopy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList listCopy = (IList)Activator.CreateInstance(type);
				map[value] = listCopy;
				foreach (object item in (IList)value)
					listCopy.Add(CopyValue(item, map));
				return listCopy;
			}
			if (IsCopiedClass(type))
			{
				object copy = MemberwiseCloneMethod.Invoke(value, null);
				// The copy is recorded before its fields are filled, so every reference to the
				// same object, cycles included, gets this one copy. Unity copies a [Serializable]
				// class inline for each field, so shared references become separate copies.
				map[value] = copy;
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(copy, f.IsDefined(typeof(NonSerializedAttribute), false) ? null : CopyValue(f.GetValue(value), map));
				}
				return copy;
			}
			return value;
		}

		// A listener on an object of the copied hierarchy is moved to the copy, like Unity's persistent calls.
		static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
		{
			Delegate[] parts = d.GetInvocationList();
			bool changed = false;
			for (int i = 0; i < parts.Length; i++)
			{
				if (parts[i].Target is Object target && map.TryGetValue(target, out object copy))
				{
					parts[i] = Delegate.CreateDelegate(parts[i].GetType(), copy, parts[i].Method);
					changed = true;
				}
			}
			return changed ? Delegate.Combine(parts) : d;
		}
	}
}
