// Stand-in for Unity IAP's JSON reader (UnityEngine.Purchasing.MiniJson): text to Dictionary<string, object>, List<object>,
// string, long, double, bool or null; null for null or invalid text. Not the real library.
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
	public static class MiniJson
	{
		public static object JsonDecode(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return Convert(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Convert(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object: return element.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
				case JsonValueKind.Array: return element.EnumerateArray().Select(Convert).ToList();
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.Number: return element.TryGetInt64(out long number) ? number : (object)element.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
