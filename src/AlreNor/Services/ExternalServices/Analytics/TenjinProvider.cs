/*
 * Connects to Tenjin when Unity calls Start and reconnects each time the app resumes. It forwards
 * each event by name, with the "value" parameter as a string when there is one. The interface Init
 * does nothing, so SendEvent depends on the component's Start having run; it is not ready before.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class TenjinProvider : MonoBehaviour, IAnalyticsProvider
    {
        private static readonly string API_KEY = "TENJIN_API_KEY";

        public BaseTenjin TenjinInstance;


        #region INTERFACE IMPLEMENTATION
        public bool IsReady
        {
            get { return TenjinInstance != null; }
        }

        private void Start()
        {
            //Tenjin
            TenjinInstance = Tenjin.getInstance(API_KEY);
            // These are the device and ad-tracking fields this app allows Tenjin to collect.
            List<String> optInParams = new List<String> {
                "ip_address",
                "advertising_id",
                "developer_device_id",
                "limit_ad_tracking",
                "referrer",
                "iad",
                "os_version",
                "build_id",
                "device",
                "platform",
                "os_version_release",
                "connection_type",
                "timezone",
            };
            TenjinInstance.OptInParams(optInParams);

            TenjinInstance.Connect();
        }

        void IAnalyticsProvider.Init()
        {
        }

        /// <summary>
        /// Only the key and "value" are sent; all other parameters are ignored.
        /// </summary>
        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            if (parameters != null && parameters.ContainsKey("value"))
            {
                // The value goes out as its ToString text, so a float such as 2.5 is sent as
                // "2.5".
                TenjinInstance.SendEvent(key, parameters["value"].ToString());
            }
            else
            {
                TenjinInstance.SendEvent(key);
            }

        }
        #endregion

        private void OnApplicationPause(bool pause)
        {
            // Only resuming (pause false) reconnects; going to the background does nothing here.
            if (!pause)
            {
                TenjinInstance = Tenjin.getInstance(API_KEY);
                TenjinInstance.Connect();
            }
        }
    }
}
