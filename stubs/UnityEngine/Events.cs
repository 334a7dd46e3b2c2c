// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent, whose Invoke calls the listeners. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	// Listeners added in code; Instantiate carries them to the copy like the inspector's persistent calls.
	public class UnityEvent
	{
		List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			_listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			_listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction call in _listeners.ToArray())
				call();
		}
	}
}
