/*
 * Holds one image either as a Unity sprite or as base64-encoded image bytes with a query suffix.
 * It converts between the two lazily, so it can be stored as JSON and rebuilt into a sprite later.
 */
using AlreNor.Libs.JSON;
using UnityEngine;

namespace AlreNor.Services.DevTools
{
	public class CachedImage : JSONBasedClass
	{
		readonly static Vector2 PIVOT = new Vector2(0.5f, 0.5f);


		string _suffix;
		string _image64;
		Sprite _sprite;


		public CachedImage() {}
		public CachedImage(JSONObject json) : this()
		{
			Init(json);
		}
		public CachedImage(string suffix, Sprite sprite) : this()
		{
			_suffix = suffix;
			_sprite = sprite;
		}

		public override void Init(JSONObject json)
		{
			_suffix = json["suffix"];
			_image64 = json["image64"];
		}

		public bool SuffixEquals(string suffix)
		{
			// A null or empty suffix on both sides counts as a match, so an image saved without a
			// query string matches a URL without one. Otherwise the suffixes must be exactly
			// equal.
			return (string.IsNullOrEmpty(_suffix) && string.IsNullOrEmpty(suffix)) ||
			       (!string.IsNullOrEmpty(_suffix) && _suffix.Equals(suffix));
		}

		public Sprite GetSprite()
		{
			if (_sprite != null) return _sprite;
			// The 1x1 size is only a starting point: LoadImage resizes the texture to the decoded
			// image, so the width and height read below are the real ones.
			var texture = new Texture2D(1, 1); //create a temp texture
			texture.LoadImage(System.Convert.FromBase64String(_image64)); // and loading it here.
			_sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), PIVOT);
			return _sprite;
		}

		private string GetBase64()
		{
			if (!string.IsNullOrEmpty(_image64)) return _image64;
			// Runs only for images built from a sprite, whose base64 form does not exist until the
			// first ToJSON call.
			byte[] textureBytes = _sprite.texture.EncodeToPNG();
			_image64 = System.Convert.ToBase64String(textureBytes);
			return _image64;
		}

		public override JSONObject ToJSON()
		{
			var json = new JSONObject();
			json.Accumulate("suffix", _suffix)
				.Accumulate("image64", GetBase64());
			return json;
		}
	}
}
