// Stand-in for the MoPub SDK (global MoPubAndroid): init succeeds, every request fills, every show plays to the end, each answer on a later frame. Not the real SDK.
using System.Collections.Generic;
using UnityEngine;

public static class MoPubAndroid
{
	private const float BannerHeight = 50f;

	// Ad units holding a filled ad, until it is shown.
	private static readonly HashSet<string> FilledAdUnits = new HashSet<string>();

	public static bool IsSdkInitialized { get; private set; }

	public static void InitializeSdk(MoPubBase.SdkConfiguration sdkConfiguration)
	{
		MoPubManager.Later(() => IsSdkInitialized = true);
	}

	public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds)
	{
	}

	public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds)
	{
	}

	public static void LoadBannerPluginsForAdUnits(string[] adUnitIds)
	{
	}

	public static void RequestInterstitialAd(string adUnitId, string keywords = "", string userDataKeywords = "")
	{
		MoPubManager.Later(() =>
		{
			FilledAdUnits.Add(adUnitId);
			MoPubManager.InterstitialLoaded(adUnitId);
		});
	}

	// Shown, then dismissed on the frame after.
	public static void ShowInterstitialAd(string adUnitId)
	{
		if (!FilledAdUnits.Remove(adUnitId))
		{
			Debug.Log("MoPub stand-in: no interstitial loaded for " + adUnitId);
			return;
		}
		MoPubManager.Later(() => MoPubManager.InterstitialShown(adUnitId), () => MoPubManager.InterstitialDismissed(adUnitId));
	}

	public static void RequestRewardedVideo(string adUnitId, List<object> mediationSettings = null, string keywords = null, string userDataKeywords = null,
		double latitude = 99999d, double longitude = 99999d, string customerId = null)
	{
		MoPubManager.Later(() =>
		{
			FilledAdUnits.Add(adUnitId);
			MoPubManager.RewardedVideoLoaded(adUnitId);
		});
	}

	// Shown, watched to the end (the reward), then closed, one frame each.
	public static void ShowRewardedVideo(string adUnitId, string customData = null)
	{
		if (!FilledAdUnits.Remove(adUnitId))
		{
			Debug.Log("MoPub stand-in: no rewarded video loaded for " + adUnitId);
			return;
		}
		MoPubManager.Later(() => MoPubManager.RewardedVideoShown(adUnitId), () => MoPubManager.RewardedVideoReceivedReward(adUnitId, "", 1f),
			() => MoPubManager.RewardedVideoClosed(adUnitId));
	}

	public static void CreateBanner(string adUnitId, MoPubBase.AdPosition position)
	{
		MoPubManager.Later(() => MoPubManager.BannerLoaded(adUnitId, BannerHeight));
	}

	public static void ShowBanner(string adUnitId, bool shouldShow)
	{
	}

	public static void DestroyBanner(string adUnitId)
	{
	}

	// The stand-in device is outside the GDPR zone; this is known once the SDK is initialised.
	public static bool? IsGdprApplicable
	{
		get { return IsSdkInitialized ? false : (bool?)null; }
	}

	public static MoPubBase.Consent.Status CurrentConsentStatus { get; private set; }

	public static bool ShouldShowConsentDialog
	{
		get { return IsGdprApplicable == true && CurrentConsentStatus == MoPubBase.Consent.Status.Unknown; }
	}

	public static void LoadConsentDialog()
	{
		MoPubManager.Later(MoPubManager.ConsentDialogLoaded);
	}

	// Shown, then the player accepts on the frame after.
	public static void ShowConsentDialog()
	{
		MoPubManager.Later(MoPubManager.ConsentDialogShown, () => SetConsent(MoPubBase.Consent.Status.Consented));
	}

	public static class PartnerApi
	{
		public static void GrantConsent()
		{
			MoPubManager.Later(() => SetConsent(MoPubBase.Consent.Status.Consented));
		}

		public static void RevokeConsent()
		{
			MoPubManager.Later(() => SetConsent(MoPubBase.Consent.Status.Denied));
		}
	}

	// The change event is raised only when the status changes.
	private static void SetConsent(MoPubBase.Consent.Status status)
	{
		MoPubBase.Consent.Status oldStatus = CurrentConsentStatus;
		if (oldStatus == status)
		{
			return;
		}
		CurrentConsentStatus = status;
		MoPubManager.ConsentStatusChanged(oldStatus, status, status == MoPubBase.Consent.Status.Consented);
	}
}
