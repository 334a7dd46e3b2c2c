// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent, whose Invoke calls the listeners. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	// Listeners added in code; as in Unity, Instantiate does not carry them to the copy. Persistent calls are the ones
	// saved with a scene or prefab (set in the inspector): Instantiate moves a call on a copied object to its copy.
	public class UnityEvent
	{
		[System.NonSerialized]
		List<UnityAction> _listeners;
		List<UnityAction> _persistentCalls = new List<UnityAction>();

		List<UnityAction> Listeners
		{
			get { return _listeners ?? (_listeners = new List<UnityAction>()); }
		}

		public void AddListener(UnityAction call)
		{
			Listeners.Add(call);
		}

		public void RemoveAllListeners()
		{
			Listeners.Clear();
		}

		// Host API: what the inspector saves.
		public void AddPersistentListener(UnityAction call)
		{
			_persistentCalls.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in _persistentCalls.ToArray())
				call();
			foreach (UnityAction call in Listeners.ToArray())
				call();
		}
	}
}
