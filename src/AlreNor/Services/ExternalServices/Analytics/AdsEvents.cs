/*
 * Builds ad lifecycle events (print, shown, request, fail, no fill) for interstitial and rewarded
 * ads, all through the AdsEvent helper. The per-type wrappers only fix the AD_TYPE and then pass
 * to the generic method for that stage. AdsEvent builds a key of the form stage name, ad type,
 * then an optional colon and location, and always sends a non-null parameter dictionary.
 */
using System.Collections.Generic;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public static class AdsEvents
    {
        #region INTERSTITIAL
        public static void SendInterstitialPrint(string location = null, Dictionary<string, object> parameters = null)
        {
            PrintAds(AD_TYPE.Interstitial, location, parameters);
        }

        public static void SendRewardedPrint(string location = null, Dictionary<string, object> parameters = null)
        {
            PrintAds(AD_TYPE.Rewarded, location, parameters);
        }

        public static void PrintAds(AD_TYPE type, string location = null, Dictionary<string, object> parameters = null)
        {
            AdsEvent("print", type, location, parameters);
        }

        public static void SendInterstitialShown(string location = null, Dictionary<string, object> parameters = null)
        {
            AdsShown(AD_TYPE.Interstitial, location, parameters);
        }

        public static void SendRewardedShown(string location = null, Dictionary<string, object> parameters = null)
        {
            AdsShown(AD_TYPE.Rewarded, location, parameters);
        }

        public static void AdsShown(AD_TYPE type, string location = null, Dictionary<string, object> parameters = null)
        {
            AdsEvent("shown", type, location, parameters);
        }
        #endregion
        #region REQUESTS
        public static void InterstitialRequestAds(Dictionary<string, object> parameters = null)
        {
            RequestAds(AD_TYPE.Interstitial, parameters);
        }

        public static void RewardedRequestAds(Dictionary<string, object> parameters = null)
        {
            RequestAds(AD_TYPE.Rewarded, parameters);
        }

        public static void RequestAds(AD_TYPE type, Dictionary<string, object> parameters = null)
        {
            // Requests carry no location, so the key is only "request Interstitial" or "request
            // Rewarded".
            AdsEvent("request", type, null, parameters);
        }

        public static void InterstitialAdsRequestFailed(string errorMessage, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }
            // This changes the caller's dictionary. Dictionary.Add throws ArgumentException if the
            // caller already put an "Error" entry in it.
            parameters.Add("Error", errorMessage);

            AdsRequestFailed(AD_TYPE.Interstitial, parameters);
        }

        public static void RewardedAdsRequestFailed(string errorMessage, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }
            // Same rule as the interstitial version: the caller's dictionary gains an "Error"
            // entry and must not already hold one.
            parameters.Add("Error", errorMessage);

            AdsRequestFailed(AD_TYPE.Rewarded, parameters);
        }

        public static void AdsRequestFailed(AD_TYPE type, Dictionary<string, object> parameters = null)
        {
            AdsEvent("fail", type, null, parameters);
        }
        #endregion
        #region NO FILL
        public static void NoFillInterstitialAds(Dictionary<string, object> parameters = null)
        {
            NoFillAdsRequest(AD_TYPE.Interstitial, parameters);
        }

        public static void NoFillRewardedAds(Dictionary<string, object> parameters = null)
        {
            NoFillAdsRequest(AD_TYPE.Rewarded, parameters);
        }

        public static void NoFillAdsRequest(AD_TYPE type, Dictionary<string, object> parameters = null)
        {
            AdsEvent("no fill", type, null, parameters);
        }
        #endregion
        #region HELPERS
        /// <summary>
        /// Example: baseKey "shown", AD_TYPE.Rewarded and location "shop" give "shown
        /// Rewarded:shop"; with no location the key is "shown Rewarded".
        /// </summary>
        private static void AdsEvent(string baseKey, AD_TYPE type, string location = null, Dictionary<string, object> parameters = null)
        {
            string key = baseKey + " ";
            // A fresh dictionary is sent even when the caller passes none, so providers always get
            // a non-null parameter set.
            Dictionary<string, object> eventParameters = new Dictionary<string, object>();

            key += type;
            if (!string.IsNullOrEmpty(location))
            {
                // The colon matters downstream: the Facebook and Unity providers split on it and
                // send the location as the "name" parameter.
                key += ":" + location;
            }

            if (parameters != null)
            {
                eventParameters.Add(parameters);
            }
            AnalyticsCenter.SendEvent(key, eventParameters);
        }
        #endregion
    }
}
