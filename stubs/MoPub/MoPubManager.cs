// Stand-in for the MoPub SDK (global MoPubManager): the events through which the SDK answers, raised on later frames. Not the real SDK.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Answers are queued through Later, which creates a hidden host component once and starts one
/// coroutine per step; AfterFrames delays each step, and then the internal raisers below fire the
/// matching static events.
/// </summary>
public class MoPubManager : MonoBehaviour
{
	public static event Action<string, float> OnAdLoadedEvent;
	public static event Action<string, string> OnAdFailedEvent;
	public static event Action<string> OnAdClickedEvent;
	public static event Action<string> OnAdExpandedEvent;
	public static event Action<string> OnAdCollapsedEvent;

	public static event Action<string> OnInterstitialLoadedEvent;
	public static event Action<string, string> OnInterstitialFailedEvent;
	public static event Action<string> OnInterstitialShownEvent;
	public static event Action<string> OnInterstitialClickedEvent;
	public static event Action<string> OnInterstitialDismissedEvent;
	public static event Action<string> OnInterstitialExpiredEvent;

	public static event Action<string> OnRewardedVideoLoadedEvent;
	public static event Action<string, string> OnRewardedVideoFailedEvent;
	public static event Action<string> OnRewardedVideoExpiredEvent;
	public static event Action<string> OnRewardedVideoShownEvent;
	public static event Action<string> OnRewardedVideoClickedEvent;
	public static event Action<string, string> OnRewardedVideoFailedToPlayEvent;
	public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
	public static event Action<string> OnRewardedVideoClosedEvent;
	public static event Action<string> OnRewardedVideoLeavingApplicationEvent;

	public static event Action<string> OnConsentDialogFailedEvent;
	public static event Action OnConsentDialogLoadedEvent;
	public static event Action OnConsentDialogShownEvent;
	public static event Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;

	private static MoPubManager instance;

	// Runs the steps one per frame, from the next frame on, on a hidden object that outlives scene loads.
	internal static void Later(params Action[] steps)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("MoPubManager");
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(go);
			instance = go.AddComponent<MoPubManager>();
		}
		for (int i = 0; i < steps.Length; i++)
		{
			// Step i waits i+1 frames, so three steps fire one, two and three frames from now, in
			// the order given.
			instance.StartCoroutine(AfterFrames(i + 1, steps[i]));
		}
	}

	private static IEnumerator AfterFrames(int frames, Action step)
	{
		for (int i = 0; i < frames; i++)
		{
			yield return null;
		}
		step();
	}

	internal static void BannerLoaded(string adUnitId, float height) { OnAdLoadedEvent?.Invoke(adUnitId, height); }
	internal static void InterstitialLoaded(string adUnitId) { OnInterstitialLoadedEvent?.Invoke(adUnitId); }
	internal static void InterstitialShown(string adUnitId) { OnInterstitialShownEvent?.Invoke(adUnitId); }
	internal static void InterstitialDismissed(string adUnitId) { OnInterstitialDismissedEvent?.Invoke(adUnitId); }
	internal static void RewardedVideoLoaded(string adUnitId) { OnRewardedVideoLoadedEvent?.Invoke(adUnitId); }
	internal static void RewardedVideoShown(string adUnitId) { OnRewardedVideoShownEvent?.Invoke(adUnitId); }
	internal static void RewardedVideoReceivedReward(string adUnitId, string label, float amount) { OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, label, amount); }
	internal static void RewardedVideoClosed(string adUnitId) { OnRewardedVideoClosedEvent?.Invoke(adUnitId); }
	internal static void ConsentDialogLoaded() { OnConsentDialogLoadedEvent?.Invoke(); }
	internal static void ConsentDialogShown() { OnConsentDialogShownEvent?.Invoke(); }
	internal static void ConsentStatusChanged(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollect) { OnConsentStatusChangedEvent?.Invoke(oldStatus, newStatus, canCollect); }
}
