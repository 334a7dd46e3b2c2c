using System.Collections.Generic;

namespace AlreNor.Tools.Extensions
{
	public static class DictionaryExtension
	{
		// Copy every entry of source into target
		public static void Add(this Dictionary<string, object> target, Dictionary<string, object> source) {
			foreach (var pair in source) target[pair.Key] = pair.Value;
		}
	}
}
