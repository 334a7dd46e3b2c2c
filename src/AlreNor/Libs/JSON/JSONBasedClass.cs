/*
 * Bridges model objects into the node tree: reads and serialisation go through ToJSON(), indexer
 * writes are ignored, and Equals is by reference, so IsSame is the way to compare two models by
 * content.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace AlreNor.Libs.JSON
{
	// A model read from and written to JSON. As a node it reads and serialises through ToJSON(),
	// and it equals only itself.
	public abstract class JSONBasedClass : JSONNode
	{
		public abstract void Init(JSONObject json);

		public virtual void Init(JSONObject json, string id)
		{
			Init(json);
		}

		public abstract JSONObject ToJSON();

		public virtual string GetPageIndex(string pageIndexKey = "")
		{
			// A missing key or a null ToJSON() gives the null node, which converts to a null
			// string; the default key "" looks up the empty key.
			return OrNull(ToJSON())[pageIndexKey];
		}

		public virtual bool IsSame(JSONBasedClass other)
		{
			// Equal only when both have the same runtime type and serialise to identical text.
			return other != null && other.GetType() == GetType() && other.JSONText() == JSONText();
		}

		public virtual void Update(JSONBasedClass other)
		{
			if (other != null) Init(other.ToJSON());
		}

		public override JSONNode this[string key]
		{
			get { return OrNull(AsObject)[key]; }
			set { }
		}

		public override JSONNode this[int index]
		{
			get { return OrNull(AsObject)[index]; }
			set { }
		}

		public override int Count { get { return OrNull(AsObject).Count; } }
		public override IEnumerable<string> Keys { get { return OrNull(AsObject).Keys; } }
		public override IEnumerable<JSONNode> Children { get { return OrNull(AsObject).Children; } }
		/// <summary>
		/// Each read through the indexers, Count, Keys or Children calls ToJSON() again.
		/// </summary>
		public override JSONObject AsObject { get { return ToJSON(); } }

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		internal override void Write(StringBuilder sb)
		{
			OrNull(ToJSON()).Write(sb);
		}
	}
}
