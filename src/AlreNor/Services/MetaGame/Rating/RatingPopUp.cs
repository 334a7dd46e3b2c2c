using System;
using RSG;

namespace AlreNor.Services.MetaGame.Rating
{
	// The device's native store-review dialog: one at a time, resolved with whether the player rated when it closes.
	public static class RatingPopUp
	{
		private static bool _initialized;
		private static Promise<bool> _showing;

		public static void Init()
		{
			if (_initialized)
				return;
			NativeReviewDialog.Closed += OnClosed;
			_initialized = true;
		}

		public static IPromise<bool> ShowRatePopUp(string title, string message)
		{
			if (!_initialized)
				return Promise<bool>.Rejected(new Exception("RatingPopUp.Init was not called."));
			if (_showing != null)
				return _showing;

			_showing = new Promise<bool>();
			IPromise<bool> result = _showing;
			NativeReviewDialog.Show(title, message);
			return result;
		}

		private static void OnClosed(bool rated)
		{
			Promise<bool> showing = _showing;
			_showing = null;
			if (showing != null)
				showing.Resolve(rated);
		}
	}
}
