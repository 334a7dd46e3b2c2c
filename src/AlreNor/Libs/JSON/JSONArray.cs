/*
 * An ordered list node whose out-of-range reads yield the shared null node instead of throwing.
 * Stored items pass through OrNull, so none is a C# null and Write needs no check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace AlreNor.Libs.JSON
{
	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		private readonly List<JSONNode> _items = new List<JSONNode>();

		// Setting past the end appends.
		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < _items.Count ? _items[index] : JSONNull.Instance; }
			set
			{
				// A negative index or one past the end appends: setting [5] on a two-item array
				// puts the value at index 2.
				if (index >= 0 && index < _items.Count) _items[index] = OrNull(value);
				else Add(value);
			}
		}

		public override int Count { get { return _items.Count; } }
		/// <summary>
		/// A copy, so changing the returned list leaves the array untouched.
		/// </summary>
		public override IEnumerable<JSONNode> Children { get { return new List<JSONNode>(_items); } }
		public override JSONArray AsArray { get { return this; } }

		public JSONArray Add(JSONNode value)
		{
			_items.Add(OrNull(value));
			return this;
		}

		public JSONNode Remove(int index)
		{
			if (index < 0 || index >= _items.Count) return JSONNull.Instance;
			JSONNode node = _items[index];
			_items.RemoveAt(index);
			return node;
		}

		// Compares by value: a string "a" is found in ["a"].
		public bool Contains(JSONNode value)
		{
			foreach (JSONNode item in _items)
			{
				// Uses JSONNode ==, so 1 matches an item read as 1.0, and a C# null matches a JSON
				// null item.
				if (item == value) return true;
			}
			return false;
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < _items.Count; i++)
			{
				if (i > 0) sb.Append(',');
				_items[i].Write(sb);
			}
			sb.Append(']');
		}
	}
}
