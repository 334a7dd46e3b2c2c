// Stand-in for Unity Analytics (UnityEngine.Analytics): Analytics.enabled and CustomEvent, recorded and printed. Not the real service.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		AnalyticsDisabled
	}

	public static class Analytics
	{
		public static bool enabled { get; set; } = true;

		// Every custom event received while enabled, with a copy of its data.
		public static readonly List<(string name, Dictionary<string, object> data)> Events = new List<(string, Dictionary<string, object>)>();

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			if (!enabled)
			{
				return AnalyticsResult.AnalyticsDisabled;
			}
			Dictionary<string, object> data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
			Events.Add((customEventName, data));
			Debug.Log("[Unity Analytics] " + customEventName + " {" + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)) + "}");
			return AnalyticsResult.Ok;
		}
	}
}
