/*
 * Sends events to Unity Analytics as custom events. Keys are split on colons the same way as for
 * Facebook, but the "value" parameter stays in the parameter set.
 */
using System.Collections.Generic;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class UnityAnalytics : IAnalyticsProvider
    {
        #region INTERFACE IMPLEMENTATION
        public bool IsReady
        {
            get { return UnityEngine.Analytics.Analytics.enabled; }
        }

        public void Init()
        {
            // Already managed by UnityAnalytics
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            string[] eventArgs = key.Split(':');
            string eventKey = eventArgs[0];

            if (parameters == null)
            {
                // A fresh dictionary lets the colon-split parts be added even when the caller gave
                // no parameters.
                parameters = new Dictionary<string, object>();
            }
            if (eventArgs.Length > 1)
            {
                for (int i = 1; i < eventArgs.Length; i++)
                {
                    string argKey = "key" + i;
                    if (i == 1)
                    {
                        argKey = "name";
                    }
                    // Example: "menu open:shop" becomes event "menu open" with name="shop"; this
                    // changes the caller's dictionary when one was given.
                    parameters[argKey] = eventArgs[i];
                }
            }

            UnityEngine.Analytics.Analytics.CustomEvent(eventKey, parameters);
        }
        #endregion
    }
}
