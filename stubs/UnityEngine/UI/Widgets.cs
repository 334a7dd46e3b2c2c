// Stand-in for Unity's UI widgets (UnityEngine.UI): plain data holders with the members the scripts use; nothing is drawn. Not the real engine.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public Material material;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
		public bool preserveAspect;
	}

	public class RawImage : Graphic
	{
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		// The host calls onClick.Invoke() for a click.
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	// Setting text shows it in textComponent and, when it changes, raises onValueChanged (the player typing, or code).
	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent
		{
		}

		string _text = "";
		public Text textComponent;
		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public string text
		{
			get { return _text; }
			set
			{
				string old = _text;
				_text = value ?? "";
				if (textComponent != null)
					textComponent.text = _text;
				if (old != _text)
					onValueChanged.Invoke();
			}
		}
	}

	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;
	}

	// Nothing is laid out: the settings are only kept.
	public class LayoutGroup : MonoBehaviour
	{
		public RectOffset padding = new RectOffset();
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}
}
