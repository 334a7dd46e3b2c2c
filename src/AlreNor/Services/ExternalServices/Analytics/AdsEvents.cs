/*
 * Builds ad lifecycle events (print, shown, request, fail, no fill) for interstitial and rewarded
 * ads, all through the AdsEvent helper. The per-type wrappers only fix the ADS_TYPE and then pass
 * to the generic method for that stage. AdsEvent builds a key of the form stage name, ad type,
 * then an optional colon and location, and always sends a non-null parameter dictionary.
 */
using System.Collections.Generic;
using AlreNor.Services.ExternalServices.Ads;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public static partial class AnalyticsCenter
    {
        #region INTERSTITIAL
        public static void SendInterstitialPrint(string location = null, Dictionary<string, object> parameters = null)
        {
            PrintAds(AdsCenter.ADS_TYPE.Interstitial, location, parameters);
        }

        public static void SendRewardedPrint(string location = null, Dictionary<string, object> parameters = null)
        {
            PrintAds(AdsCenter.ADS_TYPE.Rewarded, location, parameters);
        }

        public static void PrintAds(AdsCenter.ADS_TYPE type, string location = null, Dictionary<string, object> parameters = null)
        {
            AdsEvent("print", type, location, parameters);
        }

        public static void SendInterstitialShown(string location = null, Dictionary<string, object> parameters = null)
        {
            AdsShown(AdsCenter.ADS_TYPE.Interstitial, location, parameters);
        }

        public static void SendRewardedShown(string location = null, Dictionary<string, object> parameters = null)
        {
            AdsShown(AdsCenter.ADS_TYPE.Rewarded, location, parameters);
        }

        public static void AdsShown(AdsCenter.ADS_TYPE type, string location = null, Dictionary<string, object> parameters = null)
        {
            AdsEvent("shown", type, location, parameters);
        }
        #endregion
        #region REQUESTS
        public static void InterstitialRequestAds(Dictionary<string, object> parameters = null, PROVIDERS providers = PROVIDERS.ALL)
        {
            RequestAds(AdsCenter.ADS_TYPE.Interstitial, parameters, providers);
        }

        public static void RewardedRequestAds(Dictionary<string, object> parameters = null, PROVIDERS providers = PROVIDERS.ALL)
        {
            RequestAds(AdsCenter.ADS_TYPE.Rewarded, parameters, providers);
        }

        public static void RequestAds(AdsCenter.ADS_TYPE type, Dictionary<string, object> parameters = null, PROVIDERS providers = PROVIDERS.ALL)
        {
            // Requests carry no location, so the key is only "request Interstitial" or "request
            // Rewarded".
            AdsEvent("request", type, null, parameters, providers);
        }

        public static void InterstitialAdsRequestFailed(string errorMessage, PROVIDERS providers = PROVIDERS.ALL, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }
            // This changes the caller's dictionary. Dictionary.Add throws ArgumentException if the
            // caller already put an "Error" entry in it.
            parameters.Add("Error", errorMessage);

            AdsRequestFailed(AdsCenter.ADS_TYPE.Interstitial, parameters, providers);
        }

        public static void RewardedAdsRequestFailed(string errorMessage, PROVIDERS providers = PROVIDERS.ALL, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }
            // Same rule as the interstitial version: the caller's dictionary gains an "Error"
            // entry and must not already hold one.
            parameters.Add("Error", errorMessage);

            AdsRequestFailed(AdsCenter.ADS_TYPE.Rewarded, parameters, providers);
        }

        public static void AdsRequestFailed(AdsCenter.ADS_TYPE type, Dictionary<string, object> parameters = null, PROVIDERS providers = PROVIDERS.ALL)
        {
            AdsEvent("fail", type, null, parameters, providers);
        }
        #endregion
        #region NO FILL
        public static void NoFillInterstitialAds(Dictionary<string, object> parameters = null)
        {
            NoFillAdsRequest(AdsCenter.ADS_TYPE.Interstitial, parameters);
        }

        public static void NoFillRewardedAds(Dictionary<string, object> parameters = null)
        {
            NoFillAdsRequest(AdsCenter.ADS_TYPE.Rewarded, parameters);
        }

        public static void NoFillAdsRequest(AdsCenter.ADS_TYPE type, Dictionary<string, object> parameters = null)
        {
            AdsEvent("no fill", type, null, parameters);
        }
        #endregion
        #region HELPERS
        /// <summary>
        /// Example: baseKey "shown", ADS_TYPE.Rewarded and location "shop" give "shown
        /// Rewarded:shop"; with no location the key is "shown Rewarded".
        /// </summary>
        private static void AdsEvent(string baseKey, AdsCenter.ADS_TYPE type, string location = null, Dictionary<string, object> parameters = null, PROVIDERS providers = PROVIDERS.ALL)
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
            AnalyticsCenter.SendEvent(key, eventParameters, providers);
        }
        #endregion
    }
}
