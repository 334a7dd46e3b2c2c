/*
 * Maps rewarded-ad notifications onto two Unity events: a loaded notice fires RewardedReady and a
 * started notice fires RewardedNotReady. Awake also fires one of them at once.
 */
using AlreNor.Services.DevTools.EventListener;
using UnityEngine;
using UnityEngine.Events;

namespace AlreNor.Services.ExternalServices.Ads
{
	public class RewardedLoaderBehaviour : MonoBehaviour
	{
		public UnityEvent RewardedReady;
		public UnityEvent RewardedNotReady;

		void Awake()
		{
			EventListenerCenter.Default.SubscribeUntilDestroy<bool>(AdsCenter.Notif_Rewarded_Loaded, gameObject, (result) =>
			{
				RewardedReady.Invoke();
			}, null);

			EventListenerCenter.Default.SubscribeUntilDestroy<bool>(AdsCenter.Notif_Rewarded_Started, gameObject, (result) =>
			{
				RewardedNotReady.Invoke();
			}, null);

			// Reports the present state so listeners are set even when no notice arrives after
			// Awake.
			if (AdsCenter.Instance.IsRewardedReady)
			{
				RewardedReady.Invoke();
			}
			else
			{
				RewardedNotReady.Invoke();
			}
		}
	}

}
