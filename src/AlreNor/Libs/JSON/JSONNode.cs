/*
 * The SDK's own JSON library. JSONNode is the root of every node: objects, arrays, values, a null node that
 * stands for missing keys and JSON null, and JSONBasedClass models that serialise through ToJSON().
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace AlreNor.Libs.JSON
{
	public abstract class JSONNode
	{
		public virtual JSONNode this[string key]
		{
			// Nodes without keys read the null node and ignore writes; JSONObject, JSONArray and
			// JSONBasedClass override these.
			get { return JSONNull.Instance; }
			set { }
		}

		public virtual JSONNode this[int index]
		{
			get { return JSONNull.Instance; }
			set { }
		}

		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<string> Keys { get { return new string[0]; } }
		public virtual IEnumerable<JSONNode> Children { get { return new JSONNode[0]; } }

		/// <summary>
		/// Containers and models yield their JSON text here; JSONNull returns null instead.
		/// </summary>
		public virtual string AsString { get { return ToString(); } }
		public virtual double AsDouble { get { return 0; } }
		/// <summary>
		/// Truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
		/// </summary>
		public virtual long AsLong { get { return (long)AsDouble; } }
		public virtual int AsInt { get { return (int)AsLong; } }
		public virtual float AsFloat { get { return (float)AsDouble; } }
		public virtual bool AsBool { get { return false; } }
		public virtual JSONObject AsObject { get { return null; } }
		public virtual JSONArray AsArray { get { return null; } }
		public bool IsObject { get { return AsObject != null; } }
		public bool IsArray { get { return AsArray != null; } }

		// The text a form field carries: a string's own characters, JSON text for anything else.
		public virtual string Stringified { get { return JSONText(); } }

		internal abstract void Write(StringBuilder sb);

		internal string JSONText()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		public override string ToString()
		{
			return JSONText();
		}

		public static JSONNode Parse(string text)
		{
			return JSONParser.Parse(text);
		}

		internal static JSONNode OrNull(JSONNode node)
		{
			// The cast compares the bare reference, which skips the overloaded == below.
			return (object)node == null ? JSONNull.Instance : node;
		}

		internal static bool IsNull(object o)
		{
			// A C# null and the null node are treated alike throughout equality and the
			// conversions.
			return o == null || o is JSONNull;
		}

		#region Equality
		public static bool operator ==(JSONNode a, object b)
		{
			return Same(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !Same(a, b);
		}

		public override bool Equals(object obj)
		{
			return Same(this, obj);
		}

		public override int GetHashCode()
		{
			// Equal texts give equal hashes; JSONNumber overrides this to hash its value, in line
			// with the numeric comparison.
			return JSONText().GetHashCode();
		}

		static bool Same(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b)) return true;
			// A null on either side matches only another null, counting the null node as one.
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			// Models match nothing but themselves, already caught by the reference check.
			if (a is JSONBasedClass || b is JSONBasedClass) return false;
			if (b is JSONNode node)
			{
				// Numbers compare by value, so a parsed "1.0" equals 1; other node pairs compare
				// serialised text, so the string "1" differs from the number 1.
				if (a is JSONNumber && node is JSONNumber) return a.AsDouble == node.AsDouble;
				return a.JSONText() == node.JSONText();
			}
			// Against plain .NET values, only strings, numbers and booleans can match.
			if (!(a is JSONString || a is JSONNumber || a is JSONBool)) return false;
			if (b is string s) return a.AsString == s;
			if (b is bool flag) return a is JSONBool && a.AsBool == flag;
			// TypeCode SByte to Decimal covers the integer and floating types and decimal, but not
			// char. The string "5" equals 5 after an invariant parse.
			if (b is IConvertible number && number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.Decimal)
			{
				return double.TryParse(a.AsString, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
					&& value == number.ToDouble(CultureInfo.InvariantCulture);
			}
			return false;
		}
		#endregion

		#region Conversions
		public static implicit operator JSONNode(string value)
		{
			// A null string becomes the null node, not an empty string.
			return value == null ? (JSONNode)JSONNull.Instance : new JSONString(value);
		}

		public static implicit operator JSONNode(int value)
		{
			return new JSONNumber(value);
		}

		public static implicit operator JSONNode(long value)
		{
			return new JSONNumber(value);
		}

		public static implicit operator JSONNode(float value)
		{
			return new JSONNumber(value);
		}

		public static implicit operator JSONNode(double value)
		{
			return new JSONNumber(value);
		}

		public static implicit operator JSONNode(bool value)
		{
			return new JSONBool(value);
		}

		public static implicit operator string(JSONNode node)
		{
			// A missing key reads as null here, and as 0 or false in the conversions below.
			return IsNull(node) ? null : node.AsString;
		}

		public static implicit operator int(JSONNode node)
		{
			return IsNull(node) ? 0 : node.AsInt;
		}

		public static implicit operator long(JSONNode node)
		{
			return IsNull(node) ? 0 : node.AsLong;
		}

		public static implicit operator float(JSONNode node)
		{
			return IsNull(node) ? 0 : node.AsFloat;
		}

		public static implicit operator double(JSONNode node)
		{
			return IsNull(node) ? 0 : node.AsDouble;
		}

		public static implicit operator bool(JSONNode node)
		{
			return !IsNull(node) && node.AsBool;
		}
		#endregion
	}
}
