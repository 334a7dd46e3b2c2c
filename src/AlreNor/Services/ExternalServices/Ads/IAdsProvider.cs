using AlreNor.Services.ExternalServices.Analytics;
using RSG;

namespace AlreNor.Services.ExternalServices.Ads
{
	// An ad network as AdsCenter uses it: init, interstitial, rewarded, banner and GDPR consent.
	public interface IAdsProvider
	{
		void Init(string appleId, string androidId);
		bool IsSDKInitialized();

		bool IsInterstitialReady { get; }
		IPromise<bool> LoadInterstitial();
		IPromise<bool> DisplayInterstitial();

		bool IsRewardedReady { get; }
		IPromise<bool> LoadRewarded();
		// Resolves a reward id when the video was watched to the end, else null.
		IPromise<string> DisplayRewarded();

		void DisplayBanner();
		void HideBanner();

		bool CanShowPopUp();
		IPromise<bool> ShowGDPRPopUp(bool force);
		void SetGDPRConsent(GDPREvents.CONSENT_TYPE type);
		GDPREvents.CONSENT_TYPE GetGDPRConsent();
	}
}
