/*
 * Implements IAdsProvider over the MoPubAndroid API as a persistent singleton component, with
 * CS0618 obsolete-member warnings suppressed for the file. Init picks the tablet or phone
 * configuration, starts the SDK with its first interstitial id, then a coroutine loads plugins for
 * every configured ad unit; IsSDKInitialized requires both steps. Load, display and consent calls
 * return promises kept in fields, which the SDK event handlers subscribed in OnEnable settle while
 * notifying the AdsCenter keys. A banner hidden for a full-screen ad is recreated by the dismiss,
 * close or failed-to-play handler.
 */
#pragma warning disable 0618

using RSG;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Tools;
using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.ExternalServices.Analytics;
using static AlreNor.Services.ExternalServices.Analytics.GDPREvents;


namespace AlreNor.Services.ExternalServices.Ads
{


	public class MoPubProvider : MonoBehaviour, IAdsProvider
	{
		#region VARS

		/// <summary>
		/// Set by the first Awake; AdsCenter reads it in its constructor, so this component must be
		/// awake before AdsCenter.Init runs.
		/// </summary>
		internal static MoPubProvider Instance;


		[SerializeField] private MoPubPlateformIds iPhone;
		[SerializeField] private MoPubPlateformIds iPad;
		[SerializeField] private MoPubPlateformIds androidPhone;
		[SerializeField] private MoPubPlateformIds androidTablet;


		// interstitial
		private Promise<bool> _loadingInterstitialPromise;

		// rewarded
		private Promise<bool> _loadingRewardedPromise;

		/// <summary>
		/// Chosen by SelectPlateform in Init; every ad call dereferences it, so Init has to run
		/// first.
		/// </summary>
		private MoPubPlateformIds _choosenMoPubPlateform;



		/// <summary>
		/// Copied from showingBanner by each display call so the matching end-of-ad handler can
		/// recreate the banner; cleared after restoring.
		/// </summary>
		private bool wasShowingBanner;

		//Flags
		private bool adUnitsInitialized;
		#region Interstital

		bool isInterstitialReady;

		/// <summary>
		/// Replaced by each DisplayInterstitial and settled only by onInterstitialDismissedEvent,
		/// with true.
		/// </summary>
		private Promise<bool> interPromise;

		bool loadingInterstitial;
		#endregion

		#region Banner
		bool showingBanner;
		#endregion

		#region Rewarded
		/// <summary>
		/// Resolved with videoRewarded on close, or with null when the video fails to play.
		/// </summary>
		Promise<string> rewardedPromise;

		/// <summary>
		/// Fresh GUID string set by the reward event and cleared by each DisplayRewarded, so a
		/// video closed without a reward resolves null.
		/// </summary>
		string videoRewarded;

		bool loadingRewarded;
		bool rewardedReady;
		#endregion
		#endregion

		#region PROPERTIES
		public bool IsInterstitialReady { get { return isInterstitialReady; } }
		public bool IsRewardedReady { get { return rewardedReady; } }
		#endregion

		#region INIT
		/// <summary>
		/// True only after both the SDK and InitCoroutine's plugin loading have finished; AdsCenter
		/// polls this before every provider call.
		/// </summary>
		public bool IsSDKInitialized()
		{
			return MoPubAndroid.IsSdkInitialized && adUnitsInitialized;
		}

		/// <summary>
		/// The configuration has to be selected before the SDK configuration reads its first
		/// interstitial id.
		/// </summary>
		public void Init(string appleId, string androidId)
		{
			SelectPlateform();

			var sdkConfiguration = new MoPubBase.SdkConfiguration
			{
				AdUnitId = _choosenMoPubPlateform.interstitialIds[0],
				NetworksToInit = new MoPubBase.RewardedNetwork[]
				{
					MoPubBase.RewardedNetwork.AppLovin,
					MoPubBase.RewardedNetwork.Unity,
					MoPubBase.RewardedNetwork.Vungle,
					MoPubBase.RewardedNetwork.IronSource,
					MoPubBase.RewardedNetwork.Facebook,
					MoPubBase.RewardedNetwork.Chartboost,
					MoPubBase.RewardedNetwork.AdMob
				}
			};

			MoPubAndroid.InitializeSdk(sdkConfiguration);
			StartCoroutine(InitCoroutine());
		}

		/// <summary>
		/// Polls every 0.2 s of real time, unaffected by time scale, until the SDK is up, then
		/// loads plugins for all rewarded, interstitial and banner ids and sets adUnitsInitialized.
		/// </summary>
		IEnumerator InitCoroutine()
		{
			while (!MoPubAndroid.IsSdkInitialized)
			{
				yield return new WaitForSecondsRealtime(.2f);
			}

			MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(_choosenMoPubPlateform.rewardedIds);
			MoPubAndroid.LoadInterstitialPluginsForAdUnits(_choosenMoPubPlateform.interstitialIds);
			MoPubAndroid.LoadBannerPluginsForAdUnits(_choosenMoPubPlateform.bannerIds);

			adUnitsInitialized = true;
		}

		/// <summary>
		/// The first instance survives scene loads; any later copy destroys its own GameObject.
		/// </summary>
		void Awake()
		{
			if (Instance == null)
			{
				// First instanciation creation
				Instance = this;
				DontDestroyOnLoad(gameObject);
			}
			else
			{
				if (Instance != this)
				{
					// Destroying immediatly everything coming next
					Destroy(gameObject);
				}
			}
		}

		/// <summary>
		/// Uses androidTablet when DeviceDetector reports a tablet and androidPhone for any other
		/// device type.
		/// </summary>
		void SelectPlateform()
		{
			_choosenMoPubPlateform = DeviceDetector.GetDeviceType() == DeviceDetector.DEVICE_TYPE.TABLET ? androidTablet : androidPhone;
		}
		#endregion

		#region EVENT SUBSCRIPTION
		/// <summary>
		/// Each handler subscribed here is removed in OnDisable, so SDK events only reach an
		/// enabled component.
		/// </summary>
		void OnEnable()
		{
			MoPubManager.OnAdLoadedEvent += onAdLoadedEvent;
			MoPubManager.OnAdFailedEvent += onAdFailedEvent;
			MoPubManager.OnAdClickedEvent += onAdClickedEvent;
			MoPubManager.OnAdExpandedEvent += onAdExpandedEvent;
			MoPubManager.OnAdCollapsedEvent += onAdCollapsedEvent;

			MoPubManager.OnInterstitialLoadedEvent += onInterstitialLoadedEvent;
			MoPubManager.OnInterstitialFailedEvent += onInterstitialFailedEvent;
			MoPubManager.OnInterstitialShownEvent += onInterstitialShownEvent;
			MoPubManager.OnInterstitialClickedEvent += onInterstitialClickedEvent;
			MoPubManager.OnInterstitialDismissedEvent += onInterstitialDismissedEvent;
			MoPubManager.OnInterstitialExpiredEvent += onInterstitialExpiredEvent;

			MoPubManager.OnRewardedVideoLoadedEvent += onRewardedVideoLoadedEvent;
			MoPubManager.OnRewardedVideoFailedEvent += onRewardedVideoFailedEvent;
			MoPubManager.OnRewardedVideoExpiredEvent += onRewardedVideoExpiredEvent;
			MoPubManager.OnRewardedVideoShownEvent += onRewardedVideoShownEvent;
			MoPubManager.OnRewardedVideoClickedEvent += onRewardedVideoClickedEvent;
			MoPubManager.OnRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlayEvent;
			MoPubManager.OnRewardedVideoReceivedRewardEvent += onRewardedVideoReceivedRewardEvent;
			MoPubManager.OnRewardedVideoClosedEvent += onRewardedVideoClosedEvent;
			MoPubManager.OnRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplicationEvent;


			MoPubManager.OnConsentDialogFailedEvent += GDPRConstentFailed;
			MoPubManager.OnConsentDialogLoadedEvent += GDPRConstentLoaded;
			MoPubManager.OnConsentDialogShownEvent += GDPRConstentShown;
			MoPubManager.OnConsentStatusChangedEvent += GDPRConstentStatusChanged;


		}

		void OnDisable()
		{
			MoPubManager.OnAdLoadedEvent -= onAdLoadedEvent;
			MoPubManager.OnAdFailedEvent -= onAdFailedEvent;
			MoPubManager.OnAdClickedEvent -= onAdClickedEvent;
			MoPubManager.OnAdExpandedEvent -= onAdExpandedEvent;
			MoPubManager.OnAdCollapsedEvent -= onAdCollapsedEvent;

			MoPubManager.OnInterstitialLoadedEvent -= onInterstitialLoadedEvent;
			MoPubManager.OnInterstitialFailedEvent -= onInterstitialFailedEvent;
			MoPubManager.OnInterstitialShownEvent -= onInterstitialShownEvent;
			MoPubManager.OnInterstitialClickedEvent -= onInterstitialClickedEvent;
			MoPubManager.OnInterstitialDismissedEvent -= onInterstitialDismissedEvent;
			MoPubManager.OnInterstitialExpiredEvent -= onInterstitialExpiredEvent;

			MoPubManager.OnRewardedVideoLoadedEvent -= onRewardedVideoLoadedEvent;
			MoPubManager.OnRewardedVideoFailedEvent -= onRewardedVideoFailedEvent;
			MoPubManager.OnRewardedVideoExpiredEvent -= onRewardedVideoExpiredEvent;
			MoPubManager.OnRewardedVideoShownEvent -= onRewardedVideoShownEvent;
			MoPubManager.OnRewardedVideoClickedEvent -= onRewardedVideoClickedEvent;
			MoPubManager.OnRewardedVideoFailedToPlayEvent -= onRewardedVideoFailedToPlayEvent;
			MoPubManager.OnRewardedVideoReceivedRewardEvent -= onRewardedVideoReceivedRewardEvent;
			MoPubManager.OnRewardedVideoClosedEvent -= onRewardedVideoClosedEvent;
			MoPubManager.OnRewardedVideoLeavingApplicationEvent -= onRewardedVideoLeavingApplicationEvent;

			MoPubManager.OnConsentDialogFailedEvent -= GDPRConstentFailed;
			MoPubManager.OnConsentDialogLoadedEvent -= GDPRConstentLoaded;
			MoPubManager.OnConsentDialogShownEvent -= GDPRConstentShown;
			MoPubManager.OnConsentStatusChangedEvent -= GDPRConstentStatusChanged;
		}
		#endregion

		#region INTERSTITIAL
		/// <summary>
		/// Replaces interPromise on every call and hides a visible banner for the ad; the promise
		/// resolves true only when the ad is dismissed.
		/// </summary>
		public IPromise<bool> DisplayInterstitial()
		{
			interPromise = new Promise<bool>();
			wasShowingBanner = this.showingBanner;
			if (wasShowingBanner)
			{
				HideBanner();
			}

			MoPubAndroid.ShowInterstitialAd(_choosenMoPubPlateform.interstitialIds[0]);

			return interPromise;
		}

		/// <summary>
		/// Clears videoRewarded before showing so a reward from an earlier video cannot carry into
		/// this result.
		/// </summary>
		public IPromise<string> DisplayRewarded()
		{
			rewardedPromise = new Promise<string>();

			wasShowingBanner = this.showingBanner;

			videoRewarded = null;

			if (wasShowingBanner)
			{
				HideBanner();
			}

			MoPubAndroid.ShowRewardedVideo(_choosenMoPubPlateform.rewardedIds[0], null);

			return rewardedPromise;
		}

		/// <summary>
		/// Creates the banner at the configured position once; repeated calls while showing do
		/// nothing.
		/// </summary>
		public void DisplayBanner()
		{
			if (showingBanner)
			{ return; }

			MoPubAndroid.CreateBanner(_choosenMoPubPlateform.bannerIds[0], _choosenMoPubPlateform.bannerPosition);

			this.showingBanner = true;
		}

		public void RefreshAds()
		{
			HideBanner();
			DisplayBanner();
		}

		/// <summary>
		/// Hides and then destroys the banner, so DisplayBanner creates a new one rather than just
		/// showing it again.
		/// </summary>
		public void HideBanner()
		{
			if (!this.showingBanner)
				return;
			MoPubAndroid.ShowBanner(_choosenMoPubPlateform.bannerIds[0], false);

			MoPubAndroid.DestroyBanner(_choosenMoPubPlateform.bannerIds[0]);

			this.showingBanner = false;
		}

		/// <summary>
		/// Resolves the pending load with true but keeps the field set, so further LoadInterstitial
		/// calls return this resolved promise until the ad is shown, dismissed or expires.
		/// </summary>
		void onInterstitialLoadedEvent(string adUnitId)
		{
			Debug.Log("onInterstitialLoadedEvent: " + adUnitId);
			isInterstitialReady = true;
			loadingInterstitial = false;
			_loadingInterstitialPromise.Resolve(true);
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Loaded, true);
		}

		/// <summary>
		/// Clears the loading promise after resolving false so the next LoadInterstitial sends a
		/// fresh request.
		/// </summary>
		void onInterstitialFailedEvent(string adUnitId, string error)
		{
			Debug.Log("onInterstitialFailedEvent: " + adUnitId);
			isInterstitialReady = false;
			loadingInterstitial = false;
			AnalyticsCenter.InterstitialAdsRequestFailed(null, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
			_loadingInterstitialPromise.Resolve(false);
			_loadingInterstitialPromise = null;
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_LoadFailed, true);
		}

		void onInterstitialShownEvent(string adUnitId)
		{
			Debug.Log("onInterstitialShownEvent: " + adUnitId);
			isInterstitialReady = false;
			_loadingInterstitialPromise = null;
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Started, true);
		}

		void onInterstitialClickedEvent(string adUnitId)
		{
			Debug.Log("onInterstitialClickedEvent: " + adUnitId);
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Clicked, true);
		}

		/// <summary>
		/// Starts loading the next interstitial before resolving the display promise, then restores
		/// a banner hidden for the ad.
		/// </summary>
		void onInterstitialDismissedEvent(string adUnitId)
		{
			Debug.Log("onInterstitialDismissedEvent: " + adUnitId);
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Interstitial_Closed, true);
			isInterstitialReady = false;
			_loadingInterstitialPromise = null;
			LoadInterstitial();
			interPromise.Resolve(true);

			if (wasShowingBanner)
			{
				DisplayBanner();
				wasShowingBanner = false;
			}
		}

		void onInterstitialExpiredEvent(string adUnitId)
		{
			Debug.Log("onInterstitialExpiredEvent: " + adUnitId);
			isInterstitialReady = false;
			_loadingInterstitialPromise = null;
		}

		/// <summary>
		/// Rejects for an inactive configuration and otherwise returns the in-flight promise when
		/// one exists, so only one request is outstanding at a time; only a new request is reported
		/// to analytics.
		/// </summary>
		public IPromise<bool> LoadInterstitial()
		{
			if (!_choosenMoPubPlateform.isActive)
			{
				return Promise<bool>.Rejected(new InactivePlatformException());
			}

			if (_loadingInterstitialPromise != null)
			{
				return _loadingInterstitialPromise;
			}

			AnalyticsCenter.InterstitialRequestAds(null, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

			MoPubAndroid.RequestInterstitialAd(_choosenMoPubPlateform.interstitialIds[0], string.Empty, string.Empty);
			loadingInterstitial = true;
			_loadingInterstitialPromise = new Promise<bool>();
			return _loadingInterstitialPromise;
		}
		#endregion

		#region BANNER
		void onAdLoadedEvent(string adUnitId, float height)
		{
			Debug.Log($"onAdLoadedEvent. height: {height}");
		}

		void onAdFailedEvent(string adUnitId, string error)
		{
			Debug.Log("onAdFailedEvent: " + adUnitId);
		}

		void onAdClickedEvent(string adUnitId)
		{
			Debug.Log("onAdClickedEvent: " + adUnitId);
		}

		void onAdExpandedEvent(string adUnitId)
		{
			Debug.Log("onAdExpandedEvent: " + adUnitId);
		}

		void onAdCollapsedEvent(string adUnitId)
		{
			Debug.Log("onAdCollapsedEvent: " + adUnitId);
		}
		#endregion

		#region REWARDED

		/// <summary>
		/// Unlike the interstitial path the loading promise is cleared on success, so a
		/// LoadRewarded after a completed load sends a new request.
		/// </summary>
		void onRewardedVideoLoadedEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoLoadedEvent: " + adUnitId);
			_loadingRewardedPromise.Resolve(true);
			_loadingRewardedPromise = null;
			loadingRewarded = false;
			rewardedReady = true;
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Loaded, true);
		}

		void onRewardedVideoFailedEvent(string adUnitId, string error)
		{
			Debug.Log("onRewardedVideoFailedEvent: " + adUnitId);
			_loadingRewardedPromise.Resolve(false);
			_loadingRewardedPromise = null;
			loadingRewarded = false;
			rewardedReady = false;

			AnalyticsCenter.RewardedAdsRequestFailed(null, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_LoadFailed, true);
		}

		/// <summary>
		/// Expiry resolves any pending load with false and marks the video not ready.
		/// </summary>
		void onRewardedVideoExpiredEvent(string adUnitId)
		{
			rewardedReady = false;
			_loadingRewardedPromise?.Resolve(false);
			_loadingRewardedPromise = null;
			Debug.Log("onRewardedVideoExpiredEvent: " + adUnitId);
		}

		void onRewardedVideoShownEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoShownEvent: " + adUnitId);
			rewardedReady = false;
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Started, true);
		}

		void onRewardedVideoClickedEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoClickedEvent: " + adUnitId);
			rewardedReady = false;
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Clicked, true);
		}

		/// <summary>
		/// Resolves the display with null, which AdsCenter treats as no reward, and restores the
		/// banner.
		/// </summary>
		void onRewardedVideoFailedToPlayEvent(string adUnitId, string error)
		{
			Debug.Log("onRewardedVideoFailedToPlayEvent: " + adUnitId);
			rewardedReady = false;
			AnalyticsCenter.SendEvent($"fail rewarded:{adUnitId}", null, AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Error, true);
			rewardedPromise.Resolve(null);

			if (wasShowingBanner)
			{
				DisplayBanner();
				wasShowingBanner = false;
			}
		}

		/// <summary>
		/// Marks the reward with a new GUID; the display promise is not settled here but in the
		/// close handler.
		/// </summary>
		void onRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount)
		{
			Debug.Log("onRewardedVideoReceivedRewardEvent: " + adUnitId + " -> " + label + " -> " + amount);
			videoRewarded = Guid.NewGuid().ToString();
			rewardedReady = false;
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Reward, true);
		}

		/// <summary>
		/// Resolves with the GUID from the reward event or null, then preloads the next video and
		/// restores the banner.
		/// </summary>
		void onRewardedVideoClosedEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoClosedEvent: " + adUnitId);
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_Closed, true);
			rewardedPromise.Resolve(videoRewarded);
			rewardedReady = false;
			LoadRewarded();

			if (wasShowingBanner)
			{
				DisplayBanner();
				wasShowingBanner = false;
			}
		}

		void onRewardedVideoLeavingApplicationEvent(string adUnitId)
		{
			Debug.Log("onRewardedVideoLeavingApplicationEvent: " + adUnitId);
			EventListenerCenter.Default.SetValueAndForceNotify(AdsCenter.Notif_Rewarded_LeavingApp, true);
		}

		/// <summary>
		/// Same single-request rule as LoadInterstitial: an inactive configuration rejects and an
		/// in-flight promise is returned instead of a new request.
		/// </summary>
		public IPromise<bool> LoadRewarded()
		{
			if (!_choosenMoPubPlateform.isActive)
			{
				return Promise<bool>.Rejected(new InactivePlatformException());
			}

			if (_loadingRewardedPromise != null)
			{
				return _loadingRewardedPromise;
			}

			AnalyticsCenter.RewardedRequestAds(null, AnalyticsCenter.PROVIDERS.UNITY | AnalyticsCenter.PROVIDERS.FACEBOOK | AnalyticsCenter.PROVIDERS.WEB_GL | AnalyticsCenter.PROVIDERS.ANSWERS | AnalyticsCenter.PROVIDERS.GAME_ANALYTICS);

			MoPubAndroid.RequestRewardedVideo(_choosenMoPubPlateform.rewardedIds[0], null, null, null, 99999d, 99999d, null);
			loadingRewarded = true;
			_loadingRewardedPromise = new Promise<bool>();
			return _loadingRewardedPromise;
		}
		#endregion

		#region GDPR

		/// <summary>
		/// ACCEPTED grants and DENIED revokes consent; UNKNOWN and any other value fall to the
		/// default branch, which grants.
		/// </summary>
		public void SetGDPRConsent(GDPREvents.CONSENT_TYPE type)
		{
			switch (type)
			{
				case GDPREvents.CONSENT_TYPE.ACCEPTED:
					MoPubAndroid.PartnerApi.GrantConsent();
					break;
				case GDPREvents.CONSENT_TYPE.DENIED:
					MoPubAndroid.PartnerApi.RevokeConsent();
					break;
				default:
					MoPubAndroid.PartnerApi.GrantConsent();
					break;
			}
		}

		public GDPREvents.CONSENT_TYPE GetGDPRConsent()
		{
			return GetGDPRConsent(MoPubAndroid.CurrentConsentStatus);
		}

		/// <summary>
		/// Consented maps to ACCEPTED, Denied to DENIED and every other status to UNKNOWN.
		/// </summary>
		static GDPREvents.CONSENT_TYPE GetGDPRConsent(MoPubBase.Consent.Status status)
		{
			switch (status)
			{
				case MoPubBase.Consent.Status.Consented:
					return GDPREvents.CONSENT_TYPE.ACCEPTED;
				case MoPubBase.Consent.Status.Denied:
					return GDPREvents.CONSENT_TYPE.DENIED;
				default:
					return GDPREvents.CONSENT_TYPE.UNKNOWN;
			}
		}

		Promise<bool> _gdprPromise;

		/// <summary>
		/// Shares a pending promise across calls; otherwise asks the SDK to load its consent
		/// dialog, which GDPRConstentLoaded shows and the status-change or failure handler settles.
		/// </summary>
		public IPromise<bool> ShowGDPRPopUp(bool force = false)
		{
			if (_gdprPromise != null && _gdprPromise.CurState == PromiseState.Pending)
			{
				return _gdprPromise;
			}

			_gdprPromise = new Promise<bool>();

			MoPubAndroid.LoadConsentDialog();

			return _gdprPromise;
		}

		/// <summary>
		/// Rejects the consent promise and preloads both ad types anyway.
		/// </summary>
		void GDPRConstentFailed(string error)
		{
			_gdprPromise.Reject(new Exception(error));
			LoadInterstitial();
			LoadRewarded();
		}

		void GDPRConstentLoaded()
		{
			MoPubAndroid.ShowConsentDialog();
		}

		/// <summary>
		/// Status changes before SDK initialization are ignored. Otherwise a pending promise
		/// resolves true only for Consented, and the reloads go through AdsCenter so its back-offs
		/// are reset along with the new requests.
		/// </summary>
		void GDPRConstentStatusChanged(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollect)
		{
			if (!IsSDKInitialized())
			{
				return;
			}

			if (_gdprPromise != null && _gdprPromise.CurState == PromiseState.Pending)
			{
				_gdprPromise.Resolve(newStatus == MoPubBase.Consent.Status.Consented);
			}

			AdsCenter.Instance.LoadInterstitial();
			AdsCenter.Instance.LoadRewarded(false);
		}

		void GDPRConstentShown()
		{
		}

		/// <summary>
		/// A null IsGdprApplicable counts as applicable: null with ShouldShowConsentDialog true
		/// gives true, while a false value gives false whatever the dialog flag.
		/// </summary>
		public bool CanShowPopUp()
		{
			var isGdprApp = MoPubAndroid.IsGdprApplicable;
			var shouldShow = (isGdprApp == null || isGdprApp.Value) && MoPubAndroid.ShouldShowConsentDialog;
			return shouldShow;
		}
		#endregion
	}
}
