// Stand-in for the MoPub SDK (global MoPubBase): the SDK's shared types that src names. Not the real SDK.
public class MoPubBase
{
	public class SdkConfiguration
	{
		public string AdUnitId;
		public RewardedNetwork[] NetworksToInit;
	}

	public enum RewardedNetwork
	{
		AppLovin,
		Unity,
		Vungle,
		IronSource,
		Facebook,
		Chartboost,
		AdMob
	}

	// Inspector field types only.
	public enum BannerType
	{
	}

	public enum AdPosition
	{
	}

	public static class Consent
	{
		public enum Status
		{
			Unknown,
			Denied,
			Consented
		}
	}
}
