using System;
using AlreNor.Services.DevTools;

namespace AlreNor.Tools.Class
{
	// Retries an action after each failure, waiting 1, 2, 4... seconds (real time, at most MaxDelay) on the main thread.
	public class ExponentialBackOff
	{
		private const float FirstDelay = 1f;
		private const float MaxDelay = 64f;

		private readonly Action _retry;
		private int _failures;
		private Sequence _pendingRetry;

		public ExponentialBackOff(Action retry)
		{
			_retry = retry;
		}

		// Starts over: no failure counted and no retry waiting.
		public void Reset()
		{
			_failures = 0;
			CancelRetry();
		}

		public void Succeded()
		{
			_failures = 0;
		}

		public void Failed()
		{
			CancelRetry();
			float delay = Math.Min(FirstDelay * (float)Math.Pow(2, _failures), MaxDelay);
			_failures++;
			_pendingRetry = Sequence.Create().AddRealTimeDelay(delay).AddAction(_retry);
			_pendingRetry.Run();
		}

		private void CancelRetry()
		{
			if (_pendingRetry != null && _pendingRetry.IsRunning)
			{
				_pendingRetry.StopNow();
			}
			_pendingRetry = null;
		}
	}
}
