// Stand-in for the Unity UI Extensions package (UnityEngine.UI.Extensions): VRInputModule's static entry points used by VRCursor. Not the real package.
namespace UnityEngine.UI.Extensions
{
	// A submit clicks the object's Button (if interactable); enter and exit track the hovered object.
	public class VRInputModule : MonoBehaviour
	{
		public static Vector3 cursorPosition { get; set; }
		public static GameObject hovered { get; private set; }

		public static void PointerEnter(GameObject target)
		{
			hovered = target;
		}

		public static void PointerExit(GameObject target)
		{
			if (hovered == target)
				hovered = null;
		}

		public static void PointerSubmit(GameObject target)
		{
			Button button = target == null ? null : target.GetComponent<Button>();
			if (button != null && button.interactable)
				button.onClick.Invoke();
		}
	}
}
