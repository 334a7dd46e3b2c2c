/*
 * Sends events to GameAnalytics by matching the key against CommonEventName constants. Start and
 * end keys become progression events, earned and spent resources become source or sink resource
 * events, and successful in-app transactions are dropped. Every other key becomes a design event.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class GameAnalyticsProvider : IAnalyticsProvider
    {
        #region INTERFACE IMPLEMENTATION
        public bool IsReady
        {
            get { return true; }
        }

        public void Init()
        {
            // The GameAnalytics component must be on a scene object before Initialize is called.
            GameObject gameObjectAnalytics = new GameObject("GameAnalytics");
            gameObjectAnalytics.AddComponent<GameAnalytics>();
            GameAnalytics.Initialize();
        }

        public void SendEvent(string key, Dictionary<string, object> parameters)
        {
            if (string.Equals(key, CommonEventName.StartGame))
            {
                // parameters must not be null and must contain "progression01"; "progression02" is
                // optional.
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, parameters["progression01"].ToString(), parameters.ContainsKey("progression02") ? parameters["progression02"].ToString() : null);
            }
            else if (string.Equals(key, CommonEventName.EndGame))
            {
                string status = (string)parameters["status"];
                // Only the status "fail" maps to Fail; any other status counts as Complete. A
                // missing score becomes 0.
                GameAnalytics.NewProgressionEvent(status.Equals("fail") ? GAProgressionStatus.Fail : GAProgressionStatus.Complete, parameters["progression01"].ToString(), parameters.ContainsKey("progression02") ? parameters["progression02"].ToString() : null, null, parameters.ContainsKey("score") ? System.Convert.ToInt32(parameters["score"]) : 0);
            }
            else if (string.Equals(key, CommonEventName.InAppTransactionSucceeded))
            {
                return;
            }
            else if (string.Equals(key, CommonEventName.EarnedResources) || string.Equals(key, CommonEventName.SpentResources))
            {
                GameAnalytics.NewResourceEvent(string.Equals(key, CommonEventName.EarnedResources) ? GAResourceFlowType.Source : GAResourceFlowType.Sink,
                                (string)parameters["name"], (float)parameters["amount"], (string)parameters["itemType"], (string)parameters["itemId"]);
            }
            else
            {
                // A design event without a value is sent with 1, so it acts as a simple count.
                GameAnalytics.NewDesignEvent(key, parameters.ContainsKey("value") ? (float)parameters["value"] : 1);
            }
        }
        #endregion
    }
}
