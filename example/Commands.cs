using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	// The player's device: one command a line. Each command runs between frames and steps the frames it needs.
	public class Commands
	{
		const float FrameTime = 1f / 60f;

		readonly TextWriter output;

		public Commands(TextWriter output)
		{
			this.output = output;
		}

		// Runs one command; false once the player quits.
		public bool Execute(string line)
		{
			string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return true;
			string argument = words.Length > 1 ? words[1].Trim() : null;
			switch (words[0])
			{
				case "click":
					Click(argument);
					break;
				case "press":
				case "release":
					Input.SetMouseButton(0, words[0] == "press");
					EngineHost.Step(FrameTime);
					break;
				case "key":
					KeyCode key;
					if (!Enum.TryParse(argument, out key))
					{
						output.WriteLine("unknown key " + argument);
						break;
					}
					Input.SetKey(key, true);
					EngineHost.Step(FrameTime);
					Input.SetKey(key, false);
					EngineHost.Step(FrameTime);
					break;
				case "hit":
					Hit(argument);
					break;
				case "wait":
					float seconds;
					if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					{
						output.WriteLine("wait takes seconds");
						break;
					}
					EngineHost.RunUntil(() => false, (int)Math.Round(seconds / FrameTime), FrameTime);
					break;
				case "screen":
					Screen();
					break;
				case "type":
					Type(argument);
					break;
				case "quit":
					return false;
				default:
					output.WriteLine("commands: click <name>, press, release, key <KeyCode>, hit <name>, wait <seconds>, screen, type <name> <text>, quit");
					break;
			}
			return !UnityEngine.Application.quitRequested;
		}

		// The onClick of the active button with that name; "name n" takes the n-th of that name, in the order `screen` lists them.
		void Click(string name)
		{
			string[] parts = name.Split(' ');
			int n;
			if (parts.Length < 2 || !int.TryParse(parts[parts.Length - 1], out n))
				n = 1;
			else
				name = string.Join(" ", parts, 0, parts.Length - 1);
			Button button = UnityEngine.Object.FindObjectsOfType<Canvas>().SelectMany(c => Shown(c.transform)).OfType<Button>()
				.Where(b => b.name == name && b.enabled && b.interactable).Skip(n - 1).FirstOrDefault();
			if (button == null)
			{
				output.WriteLine("no active button " + name);
				return;
			}
			button.onClick.Invoke();
			EngineHost.Step(FrameTime);
		}

		// The player meets the object's collider: a trigger is entered; a solid one is landed on from above.
		void Hit(string name)
		{
			GameObject other = GameObject.Find(name);
			Collider2D collider = other == null ? null : other.GetComponent<Collider2D>();
			if (PlayerController.player == null || collider == null)
			{
				output.WriteLine(PlayerController.player == null ? "no player" : "nothing to hit named " + name);
				return;
			}
			GameObject player = PlayerController.player.gameObject;
			Collider2D playerCollider = player.GetComponent<Collider2D>();
			if (collider.isTrigger)
			{
				player.SendMessage("OnTriggerEnter2D", collider);
				player.SendMessage("OnTriggerStay2D", collider);
				other.SendMessage("OnTriggerEnter2D", playerCollider);
			}
			else
			{
				SpriteRenderer sprite = other.GetComponent<SpriteRenderer>();
				float top = other.transform.position.y + (sprite == null ? 0f : sprite.size.y * other.transform.localScale.y / 2f);
				player.transform.position = new Vector3(other.transform.position.x, top + 0.5f, 0f);
				Collision2D collision = new Collision2D
				{
					collider = collider,
					contacts = new[] { new ContactPoint2D { point = new Vector2(other.transform.position.x, top), normal = Vector2.up } }
				};
				player.SendMessage("OnCollisionEnter2D", collision);
				player.SendMessage("OnCollisionStay2D", collision);
				other.SendMessage("OnCollisionEnter2D", new Collision2D
				{
					collider = playerCollider,
					contacts = new[] { new ContactPoint2D { point = collision.contacts[0].point, normal = Vector2.down } }
				});
			}
			EngineHost.Step(FrameTime);
		}

		// The active canvases, their buttons and their texts.
		void Screen()
		{
			foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
			{
				output.WriteLine("[" + canvas.name + "]");
				Component[] shown = Shown(canvas.transform).ToArray();
				string[] buttons = shown.OfType<Button>().Select(b => b.name).ToArray();
				if (buttons.Length > 0)
					output.WriteLine("  buttons: " + string.Join(", ", buttons));
				foreach (Component text in shown.Where(c => c is TextMeshProUGUI || c is Text))
				{
					string value = text is Text uiText ? uiText.text : ((TextMeshProUGUI)text).text;
					if (value != "")
						output.WriteLine("  " + text.name + ": " + value);
				}
			}
		}

		// The player types into the active input field with that name: its text becomes the one given.
		void Type(string argument)
		{
			string[] parts = (argument ?? "").Split(' ', 2);
			InputField field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.name == parts[0] && f.interactable);
			if (field == null)
			{
				output.WriteLine("no active input field " + parts[0]);
				return;
			}
			field.text = parts.Length > 1 ? parts[1] : "";
			EngineHost.Step(FrameTime);
		}

		// The components of the active objects below a canvas.
		static System.Collections.Generic.IEnumerable<Component> Shown(Transform parent)
		{
			foreach (Transform child in parent)
			{
				if (!child.gameObject.activeSelf)
					continue;
				foreach (Component c in child.GetComponents<Component>())
					yield return c;
				foreach (Component c in Shown(child))
					yield return c;
			}
		}
	}
}
