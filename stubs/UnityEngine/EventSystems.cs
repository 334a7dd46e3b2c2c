// Stand-in for the Unity engine (UnityEngine.EventSystems): EventSystem.current and a raycast that finds nothing, since nothing is drawn. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	// Put one in a scene as in Unity: the first enabled one is current.
	public class EventSystem : MonoBehaviour
	{
		static readonly List<EventSystem> Enabled = new List<EventSystem>();

		public static EventSystem current
		{
			get { return Enabled.Find(e => e); }
		}

		void OnEnable()
		{
			Enabled.Add(this);
		}

		void OnDisable()
		{
			Enabled.Remove(this);
		}

		// No UI is laid out or drawn, so no pointer is ever over an element.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem)
		{
		}

		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}
}
