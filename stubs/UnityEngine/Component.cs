// Stand-in for the Unity engine (UnityEngine): Component, Behaviour, MonoBehaviour, Transform, RectTransform. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject _gameObject;

		public Component()
		{
		}

		public GameObject gameObject
		{
			get { return _gameObject; }
		}

		public Transform transform
		{
			get { return _gameObject?.transform; }
		}

		internal void SetGameObject(GameObject go)
		{
			_gameObject = go;
		}

		internal override string GetName()
		{
			return _gameObject is null ? base.GetName() : _gameObject.name;
		}

		internal override void SetName(string value)
		{
			if (_gameObject is null)
				base.SetName(value);
			else
				_gameObject.name = value;
		}

		public T GetComponent<T>()
		{
			return _gameObject is null ? default(T) : _gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return _gameObject?.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return _gameObject is null ? new T[0] : _gameObject.GetComponents<T>();
		}
	}

	public class Behaviour : Component
	{
		internal bool _disabled;
		// OnEnable was sent and OnDisable not yet.
		internal bool live;

		public bool enabled
		{
			get { return !_disabled; }
			set
			{
				if (_disabled == !value)
					return;
				_disabled = !value;
				GameObject go = gameObject;
				if (go is null || !go.activeInHierarchy || (this is MonoBehaviour mb && !mb.awoken))
					return;
				Engine.SetLive(this, value);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public MonoBehaviour()
		{
		}

		// Runs the routine at once up to its first yield; stops when the object is deactivated or destroyed.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.StopCoroutine(routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in Engine.coroutines.ToArray())
			{
				if (c.owner == this && c.routine == routine)
					Engine.StopCoroutine(c);
			}
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}
	}

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		List<Transform> _children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		protected internal Transform()
		{
		}

		internal List<Transform> children
		{
			get { return _children; }
		}

		internal Transform root
		{
			get { return _parent is null ? this : _parent.root; }
		}

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public int childCount
		{
			get { return _children.Count; }
		}

		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		// World = parent's world position + parent's rotation * (parent's scale * local), up the chain.
		public Vector3 position
		{
			get { return _parent is null ? _localPosition : _parent.LocalToWorld(_localPosition); }
			set { _localPosition = _parent is null ? value : _parent.WorldToLocal(value); }
		}

		public Quaternion rotation
		{
			get { return _parent is null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		Vector3 LossyScale()
		{
			return _parent is null ? _localScale : Vector3.Scale(_parent.LossyScale(), _localScale);
		}

		Vector3 LocalToWorld(Vector3 point)
		{
			Vector3 p = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
			return _parent is null ? p : _parent.LocalToWorld(p);
		}

		Vector3 WorldToLocal(Vector3 point)
		{
			if (!(_parent is null))
				point = _parent.WorldToLocal(point);
			Vector3 p = Quaternion.Inverse(_localRotation) * (point - _localPosition);
			return new Vector3(Divide(p.x, _localScale.x), Divide(p.y, _localScale.y), Divide(p.z, _localScale.z));
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (!(parent is null) && parent.destroyed)
				parent = null;
			if (ReferenceEquals(parent, _parent))
				return;
			for (Transform a = parent; !(a is null); a = a._parent)
			{
				if (ReferenceEquals(a, this))
					return;
			}
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = LossyScale();
			SceneManagement.SceneData scene = root.gameObject.sceneData;
			if (!(_parent is null))
				_parent._children.Remove(this);
			_parent = parent;
			if (parent is null)
				go.sceneData = scene;
			else
				parent._children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 parentScale = parent is null ? Vector3.one : parent.LossyScale();
				_localScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
			}
			Engine.ActiveChanged(go, wasActive);
		}

		// Direct children by name; "a/b" walks down.
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t._children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next is null)
					return null;
				t = next;
			}
			return t;
		}

		public Transform GetChild(int index)
		{
			return _children[index];
		}

		public int GetSiblingIndex()
		{
			// Every root reports index 0 here, unlike Unity, where root objects have their own
			// order in the scene.
			return _parent is null ? 0 : _parent._children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// On a root this does nothing, unlike Unity, which reorders the root among the other
			// roots of its scene.
			if (_parent is null)
				return;
			List<Transform> list = _parent._children;
			list.Remove(this);
			list.Insert(Math.Clamp(index, 0, list.Count), this);
		}

		public IEnumerator GetEnumerator()
		{
			return _children.ToArray().GetEnumerator();
		}

		// For Instantiate: the same local values, no parent, no children.
		internal Transform CopyLocal()
		{
			Transform copy = (Transform)MemberwiseClone();
			copy._parent = null;
			copy._children = new List<Transform>();
			copy.SetGameObject(null);
			copy.destroyed = false;
			return copy;
		}

		internal void AttachTo(Transform parent)
		{
			_parent = parent;
			parent._children.Add(this);
		}

		// For AddComponent<RectTransform>: take the place of the old transform.
		internal void TakeOver(Transform old)
		{
			_localPosition = old._localPosition;
			_localRotation = old._localRotation;
			_localScale = old._localScale;
			_parent = old._parent;
			_children = old._children;
			foreach (Transform child in _children)
				child._parent = this;
			if (!(_parent is null))
				_parent._children[_parent._children.IndexOf(old)] = this;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector2 offsetMin
		{
			get { return anchoredPosition - sizeDelta * pivot; }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += offset * (Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + sizeDelta * (Vector2.one - pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += offset * pivot;
			}
		}
	}
}
