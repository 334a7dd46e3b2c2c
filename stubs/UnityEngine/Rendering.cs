// Stand-in for the Unity engine (UnityEngine): rendering as plain data holders (Camera with orthographic maths, renderers, materials); nothing is drawn. Not the real engine.
namespace UnityEngine
{
	// An orthographic camera looking down +z from its transform position (rotation is ignored),
	// filling the screen (Screen.width x Screen.height pixels).
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

		public float aspect
		{
			get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
		}

		// No tags here: the first enabled camera of an active object.
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.enabled)
						return c;
				}
				return null;
			}
		}

		// Pixels from the bottom-left corner; z is the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			float halfHeight = orthographicSize;
			float halfWidth = orthographicSize * aspect;
			return new Vector3(
				(position.x - cam.x + halfWidth) / (2f * halfWidth) * Screen.width,
				(position.y - cam.y + halfHeight) / (2f * halfHeight) * Screen.height,
				position.z - cam.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			float halfHeight = orthographicSize;
			float halfWidth = orthographicSize * aspect;
			return new Vector3(
				cam.x + (position.x / Screen.width * 2f - 1f) * halfWidth,
				cam.y + (position.y / Screen.height * 2f - 1f) * halfHeight,
				cam.z + position.z);
		}

		// Whether the rectangle (center, half size) overlaps what the camera shows.
		internal bool Sees(Vector3 center, Vector2 halfSize)
		{
			Vector3 cam = transform.position;
			float halfHeight = orthographicSize;
			float halfWidth = orthographicSize * aspect;
			return Mathf.Abs(center.x - cam.x) <= halfWidth + halfSize.x && Mathf.Abs(center.y - cam.y) <= halfHeight + halfSize.y;
		}
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; } = "Default";

		// Seen by an enabled camera of an active object: the renderer's extent (see HalfSize) around its
		// position overlaps the camera's view. Nothing is drawn; this is only that geometry.
		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy)
					return false;
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
				{
					if (c.enabled && c.Sees(transform.position, HalfSize()))
						return true;
				}
				return false;
			}
		}

		internal virtual Vector2 HalfSize()
		{
			return Vector2.zero;
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Vector2 size { get; set; } = Vector2.one;
		public bool flipX { get; set; }
		public Color color { get; set; } = Color.white;

		// size scaled by the object's own scale (not its parents').
		internal override Vector2 HalfSize()
		{
			Vector3 scale = transform.localScale;
			return new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y)) / 2f;
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] _positions = new Vector3[0];

		public void SetPositions(Vector3[] positions)
		{
			_positions = (Vector3[])positions.Clone();
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	public class ParticleSystem : Component
	{
		// The main module: the length of one cycle in seconds (5 by default); nothing plays.
		public MainModule main => new MainModule(this);
		float _duration = 5f;

		public struct MainModule
		{
			readonly ParticleSystem _system;

			internal MainModule(ParticleSystem system) { _system = system; }

			public float duration { get => _system._duration; set => _system._duration = value; }
		}
	}

	public class Shader : Object
	{
	}

	// Property values are kept by name.
	public class Material : Object
	{
		NamedValues _properties = new NamedValues();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;

		public void SetFloat(string name, float value) { _properties.Set(name, value); }
		public void SetVector(string name, Vector4 value) { _properties.Set(name, value); }
		public void SetTexture(string name, Texture value) { _properties.Set(name, value); }

		public float GetFloat(string name) { return _properties.Get(name) is float f ? f : 0f; }
	}

	public class RenderTexture : Texture
	{
	}

	public static class Graphics
	{
		// Nothing is drawn.
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}

	public class Canvas : Behaviour
	{
		// Layout is not computed here.
		public static void ForceUpdateCanvases()
		{
		}
	}
}

namespace UnityEngine.Rendering
{
	// src imports this namespace but uses nothing from it; a namespace exists in C# only if a type is declared in it.
	internal static class NamespaceMarker
	{
	}
}
