/*
 * Forwards events to Facebook app events. The part of the key before the first colon becomes the
 * event name, and the later parts become parameters. A "value" parameter becomes the event's
 * numeric value.
 */
using Facebook.Unity;
using System.Collections.Generic;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class FacebookAnalytics : IAnalyticsProvider
    {
        #region INTERFACE IMPLEMENTATION
        public bool IsReady
        {
            get { return FB.IsInitialized; }
        }

        public void Init()
        {
            Tools.Facebook.FbWraper.Init();
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            bool shouldCast = false;
            float value = 0;

            // Example: "stage score:4" sends event "stage score" with name="4"; a third part would
            // go under "key2".
            string[] eventArgs = key.Split(':');
            string eventKey = eventArgs[0];

            // Without caller parameters there can be no value, so the event is logged without one.
            if (parameters == null)
            {
                shouldCast = true;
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
                    parameters[argKey] = eventArgs[i];
                }
            }

            if (parameters.ContainsKey("value"))
            {
                // The value must be boxed as a float; a boxed int or double makes this unboxing
                // cast throw InvalidCastException. It is removed so it is not also sent as a
                // parameter.
                value = (float)parameters["value"];
                parameters.Remove("value");
            }
            else
            {
                shouldCast = true;
            }

            if (shouldCast)
            {
                FB.LogAppEvent(eventKey, null, parameters);
            }
            else
            {
                FB.LogAppEvent(eventKey, value, parameters);
            }
        }
        #endregion
    }
}
