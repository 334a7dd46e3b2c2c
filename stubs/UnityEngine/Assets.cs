// Stand-in for the Unity engine (UnityEngine): assets as plain holders (Texture2D, Sprite, ScriptableObject, AssetBundle, Caching). Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	// Keeps the encoded image it was given; no pixels are decoded.
	public class Texture2D : Texture
	{
		byte[] _encoded;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// PNG or JPEG data: keeps the bytes and takes the size from the header. Anything else is refused.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
				return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = BigEndian(data, 16, 4);
				height = BigEndian(data, 20, 4);
			}
			else if (data[0] == 0xFF && data[1] == 0xD8)
			{
				if (!ReadJpegSize(data))
					return false;
			}
			else
			{
				return false;
			}
			_encoded = data;
			return true;
		}

		// The PNG it was loaded from, else a blank (transparent) PNG of its size.
		public byte[] EncodeToPNG()
		{
			if (_encoded != null && _encoded[0] == 0x89)
				return (byte[])_encoded.Clone();
			return BlankPng(Math.Max(1, width), Math.Max(1, height));
		}

		public void Apply()
		{
		}

		static int BigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
				value = (value << 8) | data[offset + i];
			return value;
		}

		bool ReadJpegSize(byte[] data)
		{
			int i = 2;
			while (i + 9 < data.Length)
			{
				if (data[i] != 0xFF)
					return false;
				int marker = data[i + 1];
				int length = BigEndian(data, i + 2, 2);
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					height = BigEndian(data, i + 5, 2);
					width = BigEndian(data, i + 7, 2);
					return true;
				}
				i += 2 + length;
			}
			return false;
		}

		static byte[] BlankPng(int w, int h)
		{
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)w);
			WriteBigEndian(header, 4, (uint)h);
			header[8] = 8;
			header[9] = 6;
			byte[] rows = new byte[h * (1 + 4 * w)];
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
				z.Write(rows, 0, rows.Length);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(MemoryStream png, string type, byte[] data)
		{
			byte[] chunk = new byte[12 + data.Length];
			WriteBigEndian(chunk, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
				chunk[4 + i] = (byte)type[i];
			Array.Copy(data, 0, chunk, 8, data.Length);
			WriteBigEndian(chunk, 8 + data.Length, Crc32(chunk, 4, 4 + data.Length));
			png.Write(chunk, 0, chunk.Length);
		}

		static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static uint Crc32(byte[] data, int offset, int count)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				crc ^= data[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			return ~crc;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = pivot;
			sprite.pixelsPerUnit = pixelsPerUnit;
			return sprite;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			return (ScriptableObject)Engine.NewObject(type);
		}
	}

	// A bundle file here is a zip archive: each entry is an asset, found by its path or its bare name; PNG and JPEG
	// entries load as Texture2D, an entry named AssetBundleManifest as the manifest, a .controller entry as an animator
	// controller, and a .asset entry (JSON: "type", then field values) as that ScriptableObject, whose fields that hold
	// assets name other entries (a Sprite field takes the texture of that name). The host may also fill one with AddAsset.
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		// Null when the bytes are no zip archive.
		internal static AssetBundle FromArchive(byte[] data)
		{
			AssetBundle bundle = new AssetBundle();
			List<KeyValuePair<ScriptableObject, JsonObject>> scriptables = new List<KeyValuePair<ScriptableObject, JsonObject>>();
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						MemoryStream content = new MemoryStream();
						using (Stream stream = entry.Open())
							stream.CopyTo(content);
						Texture2D texture = new Texture2D(1, 1);
						Object asset = entry.Name == "AssetBundleManifest" ? new AssetBundleManifest()
							: entry.Name.EndsWith(".controller") ? new RuntimeAnimatorController()
							: entry.Name.EndsWith(".asset") ? ScriptableFromJson(Encoding.UTF8.GetString(content.ToArray()), scriptables)
							: texture.LoadImage(content.ToArray()) ? texture : null;
						if (asset == null)
							continue;
						asset.name = Path.GetFileNameWithoutExtension(entry.Name);
						bundle.AddAsset(entry.FullName, asset);
						bundle.AddAsset(asset.name, asset);
					}
				}
			}
			catch (InvalidDataException)
			{
				return null;
			}
			foreach (KeyValuePair<ScriptableObject, JsonObject> scriptable in scriptables)
				bundle.SetFields(scriptable.Key, scriptable.Value);
			return bundle;
		}

		static ScriptableObject ScriptableFromJson(string text, List<KeyValuePair<ScriptableObject, JsonObject>> scriptables)
		{
			JsonObject json = JsonNode.Parse(text).AsObject();
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)json["type"])).FirstOrDefault(t => t != null);
			ScriptableObject scriptable = ScriptableObject.CreateInstance(type);
			scriptables.Add(new KeyValuePair<ScriptableObject, JsonObject>(scriptable, json));
			return scriptable;
		}

		// Once every entry is loaded: text fields take their text, asset fields the entry of that name.
		void SetFields(ScriptableObject scriptable, JsonObject json)
		{
			foreach (KeyValuePair<string, JsonNode> field in json)
			{
				FieldInfo info = scriptable.GetType().GetField(field.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (info == null)
					continue;
				string value = (string)field.Value;
				Object asset = LoadAsset(value);
				if (info.FieldType == typeof(Sprite) && asset is Texture2D texture)
					info.SetValue(scriptable, Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
				else
					info.SetValue(scriptable, info.FieldType == typeof(string) ? value : asset);
			}
		}

		public void AddAsset(string name, Object asset)
		{
			_assets[name] = asset;
		}

		public Object LoadAsset(string name)
		{
			return _assets.TryGetValue(name, out Object asset) ? asset : null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name) as T;
		}

		// Done at once; the asset is null when the bundle has none of that name and type.
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			Object asset = LoadAsset(name);
			AssetBundleRequest request = new AssetBundleRequest { asset = type.IsInstanceOfType(asset) ? asset : null };
			request.SetDone();
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			_assets.Clear();
			destroyed = true;
		}
	}

	public class AssetBundleManifest : Object
	{
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }

		public static bool ClearAllCachedVersions(string assetBundleName)
		{
			return true;
		}
	}
}
