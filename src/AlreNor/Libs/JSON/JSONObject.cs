using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace AlreNor.Libs.JSON
{
	// Keys keep the order they were added in.
	public class JSONObject : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		private readonly List<string> _keys = new List<string>();
		private readonly Dictionary<string, JSONNode> _values = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get { return key != null && _values.TryGetValue(key, out JSONNode node) ? node : JSONNull.Instance; }
			set { Add(key, value); }
		}

		// The value at that position (the first value for [0]).
		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < _keys.Count ? _values[_keys[index]] : JSONNull.Instance; }
			set
			{
				if (index >= 0 && index < _keys.Count) _values[_keys[index]] = OrNull(value);
			}
		}

		public override int Count { get { return _keys.Count; } }
		public override IEnumerable<string> Keys { get { return new List<string>(_keys); } }

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				List<JSONNode> children = new List<JSONNode>();
				foreach (string key in _keys) children.Add(_values[key]);
				return children;
			}
		}

		public override JSONObject AsObject { get { return this; } }

		public bool Has(string key)
		{
			return key != null && _values.ContainsKey(key);
		}

		// Adds the value, or replaces it when the key exists. Returns this object so calls chain.
		public JSONObject Add(string key, JSONNode value)
		{
			if (key == null) return this;
			if (!_values.ContainsKey(key)) _keys.Add(key);
			_values[key] = OrNull(value);
			return this;
		}

		// Adds the value, or when the key exists turns its value into an array and appends to it.
		public JSONObject Accumulate(string key, JSONNode value)
		{
			if (!Has(key)) return Add(key, value);
			JSONArray array = _values[key] as JSONArray;
			if ((object)array == null)
			{
				array = new JSONArray { _values[key] };
				_values[key] = array;
			}
			array.Add(value);
			return this;
		}

		public JSONNode Remove(string key)
		{
			if (!Has(key)) return JSONNull.Instance;
			JSONNode node = _values[key];
			_values.Remove(key);
			_keys.Remove(key);
			return node;
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			foreach (string key in _keys) yield return new KeyValuePair<string, JSONNode>(key, _values[key]);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < _keys.Count; i++)
			{
				if (i > 0) sb.Append(',');
				JSONString.WriteString(sb, _keys[i]);
				sb.Append(':');
				_values[_keys[i]].Write(sb);
			}
			sb.Append('}');
		}
	}
}
