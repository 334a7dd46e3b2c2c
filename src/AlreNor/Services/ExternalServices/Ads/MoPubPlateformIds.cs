/*
 * Serializable per-device ad-unit configuration that MoPubProvider selects at Init, plus the
 * exceptions raised for an inactive configuration or a missing provider.
 */
using System;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Tools.Unity;
using MoPubInternal.ThirdParty.MiniJSON;
using RSG;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
    [Serializable]
    internal class MoPubPlateformIds
    {
        /// <summary>
        /// When false, the provider's LoadInterstitial and LoadRewarded reject with
        /// InactivePlatformException.
        /// </summary>
        [SerializeField] internal bool isActive;
        [SerializeField] internal MoPubBase.BannerType bannerType;
        [SerializeField] internal MoPubBase.AdPosition bannerPosition;
        /// <summary>
        /// Only element 0 of each array is requested or shown, while the whole arrays are passed to
        /// plugin loading after SDK initialization.
        /// </summary>
        [SerializeField] internal string[] rewardedIds = {"REWARDED_ID"};
        [SerializeField] internal string[] interstitialIds = {"INTER_ID"};
        [SerializeField] internal string[] bannerIds = {"BANNER_ID"};
    }
    
    public class InactivePlatformException : Exception
    {
        public InactivePlatformException()
            : base(string.Format("THE CURRENT PLATFORM IS NOT ACTIVE")) {}
    }
    
    public class ProviderNotSetupException : Exception
    {
        public ProviderNotSetupException()
            : base(string.Format("YOU DO NOT SETUP ANY PROVIDER, DON'T TRY TO USE SOMETHING THAT DOESN'T EXIST. IT'S BAD")) {}
    }
}
