// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): the GameAnalytics component and its events, recorded and printed. Not the real SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Start,
		Complete,
		Fail
	}

	public enum GAResourceFlowType
	{
		Source,
		Sink
	}

	public class GameAnalytics : MonoBehaviour
	{
		// Every call received, as the line printed for it.
		public static readonly List<string> Events = new List<string>();

		public static void Initialize()
		{
			Record("Initialize");
		}

		public static void SetFacebookId(string facebookId)
		{
			Record("SetFacebookId " + facebookId);
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
		{
			Record("Progression " + Progression(progressionStatus, progression01, progression02, null));
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
		{
			Record("Progression " + Progression(progressionStatus, progression01, progression02, progression03) + " score " + score);
		}

		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			Record(FormattableString.Invariant($"Resource {flowType}:{currency}:{itemType}:{itemId} {amount}"));
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Record(FormattableString.Invariant($"Design {eventName} {eventValue}"));
		}

		// GameAnalytics joins the status and the progression levels given with ':'.
		private static string Progression(GAProgressionStatus status, params string[] levels)
		{
			return status + string.Concat(levels.Where(l => !string.IsNullOrEmpty(l)).Select(l => ":" + l));
		}

		private static void Record(string line)
		{
			Events.Add(line);
			Debug.Log("[GameAnalytics] " + line);
		}
	}
}
