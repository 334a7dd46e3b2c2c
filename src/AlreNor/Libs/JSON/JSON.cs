/*
 * Turns JSON text into a tree of JSONNode values with a single-pass recursive-descent reader.
 * JSON.Parse and JSONNode.Parse both reach JSONParser.Parse, which holds the text and a cursor,
 * reads one value, and accepts it only when nothing but whitespace follows. Each reader method
 * starts at the cursor and leaves it just past what it consumed. Malformed input throws
 * FormatException, which Parse turns into null.
 */
using System;
using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
	public static class JSON
	{
		// Returns null for empty or invalid text.
		public static JSONNode Parse(string text)
		{
			return JSONParser.Parse(text);
		}
	}

	internal class JSONParser
	{
		private readonly string _s;
		private int _i;

		private JSONParser(string s)
		{
			_s = s;
		}

		internal static JSONNode Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) return null;
			JSONParser parser = new JSONParser(text);
			try
			{
				JSONNode node = parser.ReadValue();
				parser.SkipSpace();
				// Rejects trailing text: for "1 2" the value 1 is read and spaces are skipped to
				// index 2, which differs from length 3, so the result is null.
				return parser._i == text.Length ? node : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		private FormatException Error()
		{
			return new FormatException("Invalid JSON at " + _i);
		}

		private void SkipSpace()
		{
			while (_i < _s.Length && char.IsWhiteSpace(_s[_i])) _i++;
		}

		private char Peek()
		{
			SkipSpace();
			// Running out of text mid-value lands here, so truncated input such as "[1," fails
			// through the caught FormatException.
			if (_i >= _s.Length) throw Error();
			return _s[_i];
		}

		private void Expect(char c)
		{
			if (Peek() != c) throw Error();
			_i++;
		}

		private JSONNode ReadValue()
		{
			char c = Peek();
			if (c == '{') return ReadObject();
			if (c == '[') return ReadArray();
			if (c == '"') return new JSONString(ReadString());
			if (c == '-' || char.IsDigit(c)) return ReadNumber();
			if (Word("true")) return new JSONBool(true);
			if (Word("false")) return new JSONBool(false);
			if (Word("null")) return JSONNull.Instance;
			throw Error();
		}

		private bool Word(string word)
		{
			if (string.CompareOrdinal(_s, _i, word, 0, word.Length) != 0) return false;
			_i += word.Length;
			return true;
		}

		private JSONObject ReadObject()
		{
			JSONObject obj = new JSONObject();
			Expect('{');
			if (Peek() == '}')
			{
				_i++;
				return obj;
			}
			while (true)
			{
				// Keys must be strings; Peek has already skipped whitespace, so ReadString starts
				// on the quote.
				if (Peek() != '"') throw Error();
				string key = ReadString();
				Expect(':');
				obj.Add(key, ReadValue());
				if (Peek() == '}')
				{
					_i++;
					return obj;
				}
				Expect(',');
			}
		}

		private JSONArray ReadArray()
		{
			JSONArray array = new JSONArray();
			Expect('[');
			if (Peek() == ']')
			{
				_i++;
				return array;
			}
			while (true)
			{
				array.Add(ReadValue());
				if (Peek() == ']')
				{
					_i++;
					return array;
				}
				Expect(',');
			}
		}

		private string ReadString()
		{
			// Skips the opening quote, which callers have already seen through Peek.
			_i++;
			StringBuilder sb = new StringBuilder();
			while (_i < _s.Length)
			{
				char c = _s[_i++];
				if (c == '"') return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (_i >= _s.Length) break;
				c = _s[_i++];
				switch (c)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'u':
						// Four hex digits become one UTF-16 code unit; a surrogate pair arrives as
						// two escapes and is appended as two units.
						if (_i + 4 > _s.Length || !int.TryParse(_s.Substring(_i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code)) throw Error();
						sb.Append((char)code);
						_i += 4;
						break;
					// Any other escaped character stands for itself, which covers \", \\ and \/.
					default: sb.Append(c); break;
				}
			}
			throw Error();
		}

		private JSONNumber ReadNumber()
		{
			int start = _i;
			while (_i < _s.Length && "+-0123456789.eE".IndexOf(_s[_i]) >= 0) _i++;
			string text = _s.Substring(start, _i - start);
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)) throw Error();
			return new JSONNumber(text, value);
		}
	}
}
