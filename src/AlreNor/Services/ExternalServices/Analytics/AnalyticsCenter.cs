/*
 * Sends each event to the analytics services chosen by a PROVIDERS mask. The four providers are
 * created and started on first use; a provider that is not ready yet is skipped. Each provider
 * gets its own copy of the parameters, never null, because providers change the dictionary they
 * receive. The ad lifecycle events are in AdsEvents.cs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public static partial class AnalyticsCenter
    {
        [Flags]
        public enum PROVIDERS
        {
            UNITY = 1,
            FACEBOOK = 2,
            WEB_GL = 4,
            ANSWERS = 8,
            GAME_ANALYTICS = 16,
            TENJIN = 32,
            ALL = UNITY | FACEBOOK | WEB_GL | ANSWERS | GAME_ANALYTICS | TENJIN
        }

        private static Dictionary<PROVIDERS, IAnalyticsProvider> registry;
        private static TenjinProvider tenjin;

        private static Dictionary<PROVIDERS, IAnalyticsProvider> Registry
        {
            get
            {
                if (registry == null)
                {
                    registry = new Dictionary<PROVIDERS, IAnalyticsProvider>
                    {
                        { PROVIDERS.UNITY, new UnityAnalytics() },
                        { PROVIDERS.FACEBOOK, new FacebookAnalytics() },
                        { PROVIDERS.GAME_ANALYTICS, new GameAnalyticsProvider() }
                    };
                    foreach (IAnalyticsProvider provider in registry.Values)
                    {
                        provider.Init();
                    }
                }
                // Tenjin is a component: it connects in its Start, so it is ready from the next frame.
                // A destroyed one is replaced.
                if (tenjin == null)
                {
                    GameObject tenjinObject = new GameObject("TenjinProvider");
                    UnityEngine.Object.DontDestroyOnLoad(tenjinObject);
                    tenjin = tenjinObject.AddComponent<TenjinProvider>();
                    ((IAnalyticsProvider)tenjin).Init();
                    registry[PROVIDERS.TENJIN] = tenjin;
                }
                return registry;
            }
        }

        public static void SendEvent(string key, Dictionary<string, object> parameters = null, PROVIDERS providers = PROVIDERS.ALL)
        {
            foreach (KeyValuePair<PROVIDERS, IAnalyticsProvider> entry in Registry)
            {
                if ((providers & entry.Key) != 0 && entry.Value.IsReady)
                {
                    entry.Value.SendEvent(key, parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters));
                }
            }
        }

        public static void SendEvent(string key, float value, PROVIDERS providers = PROVIDERS.ALL)
        {
            // Boxed as a float: the Facebook and GameAnalytics providers unbox "value" as one.
            SendEvent(key, new Dictionary<string, object> { { "value", value } }, providers);
        }

        public static void SendTransaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature, PROVIDERS providers = PROVIDERS.ALL)
        {
            SendEvent(CommonEventName.InAppTransactionSucceeded, new Dictionary<string, object>
            {
                { "productId", productId },
                { "currencyCode", currencyCode },
                { "quantity", quantity },
                { "unitPrice", unitPrice },
                { "transactionId", transactionId },
                { "receipt", receipt },
                { "signature", signature }
            }, providers);
        }
    }
}
