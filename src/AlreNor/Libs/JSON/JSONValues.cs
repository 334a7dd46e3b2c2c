/*
 * Leaf nodes of the tree: strings, numbers, booleans and the shared null node. Each reads itself
 * as the other scalar kinds and writes its own JSON text. Numbers keep a text form beside the
 * double, so values parsed from input print back unchanged.
 */
using System;
using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
	public class JSONString : JSONNode
	{
		private readonly string _value;

		public JSONString(string value)
		{
			// A null string is stored as empty, so _value is never null.
			_value = value ?? "";
		}

		public override string AsString { get { return _value; } }
		public override string Stringified { get { return _value; } }

		public override double AsDouble
		{
			get { return double.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0; }
		}

		public override long AsLong
		{
			// An exact integer parse comes first, so digits beyond double precision survive;
			// otherwise the double is truncated, so "2.7" gives 2.
			get { return long.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : (long)AsDouble; }
		}

		public override bool AsBool
		{
			// Accepts "true" in any case, or exactly "1"; anything else is false.
			get { return _value.Equals("true", StringComparison.OrdinalIgnoreCase) || _value == "1"; }
		}

		internal override void Write(StringBuilder sb)
		{
			WriteString(sb, _value);
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}

	public class JSONNumber : JSONNode
	{
		private readonly double _value;
		private readonly string _text;

		public JSONNumber(double value)
		{
			_value = value;
			// JSON has no literal for NaN or infinity, so the text becomes "0" while _value keeps
			// the original.
			if (double.IsNaN(value) || double.IsInfinity(value)) _text = "0";
			else if (value == Math.Floor(value) && Math.Abs(value) < 9e15) _text = ((long)value).ToString(CultureInfo.InvariantCulture);
			else _text = value.ToString("R", CultureInfo.InvariantCulture);
		}

		public JSONNumber(long value)
		{
			_value = value;
			_text = value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Going through the float's own round-trip text keeps 0.1f as 0.1, not the longer double
		/// it widens to.
		/// </summary>
		public JSONNumber(float value) : this(double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture))
		{
		}

		// Keeps the text as read, so numbers print back exactly.
		internal JSONNumber(string text, double value)
		{
			_text = text;
			_value = value;
		}

		public override string AsString { get { return _text; } }
		public override double AsDouble { get { return _value; } }
		public override bool AsBool { get { return _value != 0; } }

		public override long AsLong
		{
			// Text such as "1e3" fails the integer parse and falls back to the truncated double,
			// 1000.
			get { return long.TryParse(_text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : (long)_value; }
		}

		public override int GetHashCode()
		{
			// Hashes by value, so 1 and 1.0 hash alike, as they compare equal.
			return _value.GetHashCode();
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append(_text);
		}
	}

	public class JSONBool : JSONNode
	{
		private readonly bool _value;

		public JSONBool(bool value)
		{
			_value = value;
		}

		public override string AsString { get { return _value ? "true" : "false"; } }
		public override double AsDouble { get { return _value ? 1 : 0; } }
		public override bool AsBool { get { return _value; } }

		internal override void Write(StringBuilder sb)
		{
			sb.Append(AsString);
		}
	}

	// Stands for a missing key, an index out of range and JSON null: it equals null and reads as null, 0 or false.
	internal sealed class JSONNull : JSONNode
	{
		/// <summary>
		/// The private constructor keeps this the one instance, so reference checks against it
		/// hold.
		/// </summary>
		internal static readonly JSONNull Instance = new JSONNull();

		private JSONNull()
		{
		}

		public override string AsString { get { return null; } }

		public override int GetHashCode()
		{
			return 0;
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append("null");
		}
	}
}
