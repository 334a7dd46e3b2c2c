// Stand-in for the Unity engine (UnityEngine): platform services (Application, PlayerPrefs, SystemInfo, Debug, Input, Screen). Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		// Settable by the host.
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "DefaultCompany";
		public static string identifier { get; set; } = "com.DefaultCompany.Game";
		public static string version { get; set; } = "1.0";
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool quitRequested { get; internal set; }

		// The output's StreamingAssets folder; the host may point it elsewhere.
		public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		// GAME_DATA_PATH, else a folder named after the product under the user's local data folder.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
					path = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, productName);
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void OpenURL(string url)
		{
			// Only prints the address, where Unity opens it with the system's default handler.
			Console.WriteLine("OpenURL: " + url);
		}

		public static void Quit()
		{
			// Only prints and sets quitRequested for the host to read, where Unity closes the
			// player.
			Console.WriteLine("Application.Quit");
			quitRequested = true;
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			LogCallback handlers = logMessageReceived;
			if (handlers == null)
				return;
			try
			{
				handlers(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("logMessageReceived handler failed: " + e);
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(LogType.Log, string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("Exception: " + exception);
			Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			if (type == LogType.Error)
				Console.Error.WriteLine("Error: " + text);
			else if (type == LogType.Warning)
				Console.WriteLine("Warning: " + text);
			else
				Console.WriteLine(text);
			// Handlers get an empty stack trace here, while Unity passes the trace of the logging
			// call.
			Application.Log(text, "", type);
		}
	}

	// Kept as a JSON object in PlayerPrefs.json under persistentDataPath; loaded on first use (again if
	// that folder changes), written on every Set, Delete and Save.
	public static class PlayerPrefs
	{
		static readonly object Gate = new object();
		static Dictionary<string, object> _values;
		static string _loadedFrom;

		static Dictionary<string, object> Values()
		{
			string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
			if (_values != null && _loadedFrom == file)
				return _values;
			_values = new Dictionary<string, object>();
			_loadedFrom = file;
			if (File.Exists(file))
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
				{
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					{
						if (p.Value.ValueKind == JsonValueKind.String)
							_values[p.Name] = p.Value.GetString();
						else if (p.Value.ValueKind == JsonValueKind.Number)
						{
							string raw = p.Value.GetRawText();
							bool whole = raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && p.Value.TryGetInt32(out int _);
							_values[p.Name] = whole ? p.Value.GetInt32() : (object)p.Value.GetSingle();
						}
					}
				}
			}
			return _values;
		}

		static void Write()
		{
			Dictionary<string, object> values = Values();
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
				{
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> pair in values)
					{
						if (pair.Value is string s)
							w.WriteString(pair.Key, s);
						else if (pair.Value is int i)
							w.WriteNumber(pair.Key, i);
						else
							w.WriteNumber(pair.Key, (float)pair.Value);
					}
					w.WriteEndObject();
				}
				File.WriteAllBytes(_loadedFrom, stream.ToArray());
			}
		}

		static void Set(string key, object value)
		{
			lock (Gate)
			{
				Values()[key] = value;
				Write();
			}
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			lock (Gate)
				return Values().TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			lock (Gate)
				return Values().TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			lock (Gate)
			{
				if (!Values().TryGetValue(key, out object v))
					return defaultValue;
				return v is float f ? f : v is int i ? i : defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (Gate)
				return Values().ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (Gate)
			{
				if (Values().Remove(key))
					Write();
			}
		}

		public static void DeleteAll()
		{
			lock (Gate)
			{
				Values().Clear();
				Write();
			}
		}

		public static void Save()
		{
			lock (Gate)
				Write();
		}
	}

	public static class SystemInfo
	{
		static readonly object Gate = new object();

		// A GUID kept in a file of the data folder: the same for every run on that folder.
		public static string deviceUniqueIdentifier
		{
			get
			{
				lock (Gate)
				{
					string file = Path.Combine(Application.persistentDataPath, "device_id");
					if (File.Exists(file))
					{
						string id = File.ReadAllText(file).Trim();
						if (id.Length > 0)
							return id;
					}
					string created = Guid.NewGuid().ToString("N");
					File.WriteAllText(file, created);
					return created;
				}
			}
		}
	}

	public static class Handheld
	{
		// No device to vibrate here: it prints that it would.
		public static void Vibrate()
		{
			Console.WriteLine("Handheld: vibrate");
		}
	}

	public static class Screen
	{
		// Settable by the host.
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		// 0 when unknown, as in Unity.
		public static float dpi { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	// State set by the host. Down and Up hold for the next frame after the change (EngineHost.Step clears them).
	public static class Input
	{
		static readonly HashSet<int> Buttons = new HashSet<int>();
		static readonly HashSet<int> ButtonsDown = new HashSet<int>();
		static readonly HashSet<int> ButtonsUp = new HashSet<int>();
		static readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }

		public static bool GetMouseButton(int button) { return Buttons.Contains(button); }
		public static bool GetMouseButtonDown(int button) { return ButtonsDown.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return ButtonsUp.Contains(button); }
		public static bool GetKey(KeyCode key) { return Keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return KeysUp.Contains(key); }

		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed ? Buttons.Add(button) : Buttons.Remove(button))
				(pressed ? ButtonsDown : ButtonsUp).Add(button);
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed ? Keys.Add(key) : Keys.Remove(key))
				(pressed ? KeysDown : KeysUp).Add(key);
		}

		internal static void EndFrame()
		{
			ButtonsDown.Clear();
			ButtonsUp.Clear();
			KeysDown.Clear();
			KeysUp.Clear();
		}

		internal static void Reset()
		{
			EndFrame();
			Buttons.Clear();
			Keys.Clear();
			mousePosition = Vector3.zero;
		}
	}
}
