/*
 * Builds an ordered list of coroutine steps (plain actions, enumerators, time or frame delays, or
 * another sequence's steps) and plays them as one coroutine. A run can start after an initial
 * delay and repeat a fixed or unlimited number of times. Instance runs go through
 * MainThreadExecutor.StartSequence or RunOn, and both end in GlobalCoroutine, which walks the step
 * list, honours the Stop and StopNow flags, and maintains IsRunning. The static Run and RunRepeat
 * helpers build a one-off sequence that starts in its constructor and is not returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlreNor.Tools.Unity;

namespace AlreNor.Services.DevTools {
	public class Sequence {
		private const string IS_NOT_RUNNING = "Sequence is not Running";
        private const string IS_RUNNING = "Sequence is already Running";

		/// <summary>
		/// Each entry is a factory invoked when its step is reached. GlobalCoroutine yields the
		/// IEnumerator it returns, so Unity waits for it, and a null return waits one frame.
		/// </summary>
		private readonly  List<Func<System.Collections.IEnumerator>> _registeredCoroutines;

        /// <summary>
        /// Checked before each step. The step in progress finishes, and the rest of the pass is
        /// skipped.
        /// </summary>
        private bool _stopNow;
        /// <summary>
        /// Checked only after a full pass, so the current pass completes.
        /// </summary>
        private bool _stop;

        /// <summary>
        /// Starts only when func is given. Create passes nothing, so steps are added first and Run
        /// is called explicitly. A repeateRate of -1 means no wait between passes, since only
        /// positive rates wait.
        /// </summary>
        private Sequence(Func<System.Collections.IEnumerator> func = null, float initialDelay = 0f, float repeateRate = -1f, int numberOfRepeat = 1) {
			_registeredCoroutines = new List<Func<System.Collections.IEnumerator>>();
            _stop = false;
            _stopNow = false;
            if (func != null) {
                _registeredCoroutines.Add(func);
                MainThreadExecutor.StartSequence(this, numberOfRepeat, initialDelay, repeateRate);
            }
        }

        public bool IsRunning { get; private set; }

        public static Sequence Create()
        {
            return new Sequence();
        }

        #region Public Func

        public Sequence AddAction(Action function)
        {
            // The action runs when its step is reached and returns null, so each action step also
            // costs one frame.
            _registeredCoroutines.Add(() =>
            {
                function();
                return null;
            });
            return this;
        }

        public Sequence AddAction(System.Collections.IEnumerator enumerator)
        {
            _registeredCoroutines.Add(() => enumerator);
            return this;
        }

        public Sequence AddSequence(Sequence seq)
        {
            // Copies the other sequence's steps as they are now; steps added to seq later are not
            // picked up.
            _registeredCoroutines.AddRange(seq._registeredCoroutines);
            return this;
        }

		public Sequence AddDelay(float time)
        {
            // WaitForSeconds uses scaled time, so Time.timeScale affects this delay;
            // AddRealTimeDelay does not.
            _registeredCoroutines.Add(() => CoroutineDelay(time));
            return this;
		}

		private System.Collections.IEnumerator CoroutineDelay(float time)
		{
			yield return new WaitForSeconds(time);
		}

		public Sequence AddRealTimeDelay(float time)
        {
            _registeredCoroutines.Add(() => CouroutineRealTimeDelay(time));
            return this;
		} 
		 
		private System.Collections.IEnumerator CouroutineRealTimeDelay(float time)
		{
			// Not an iterator, so the WaitForSecondsRealtime is created when the step is reached
			// and its countdown starts then.
			return new WaitForSecondsRealtime(time);
		}

		public Sequence AddFrameDelay(int frameCount)
        {
            _registeredCoroutines.Add(() => CoroutineFrameDelay(frameCount));
            return this;
		} 
		
		private System.Collections.IEnumerator CoroutineFrameDelay(int frameCount)
		{
			// Yields null frameCount times, so 3 waits three frames. Zero or a negative count adds
			// no wait.
			for (var i = 0; i < frameCount; i++) 
			{
				yield return null;
			}
		}

        public void Clear()
        {
            // Call only while not running: a List change during the running foreach makes it throw
            // InvalidOperationException at its next step.
            _registeredCoroutines.Clear();
        }

		public void Stop()
		{
            if(!IsRunning)
                Debug.LogWarning(IS_NOT_RUNNING);
            // The flag is set even when not running. RunRepeat clears it before the next start;
            // RunOn does not.
            _stop = true;
		}

        public void StopNow()
        {
            if(!IsRunning)
                Debug.LogWarning(IS_NOT_RUNNING);
            _stopNow = true;
        }

        //Run On MainThread
        public void Run(float delay = 0)
        {
            // One pass after the given delay, with no wait between repeats.
            RunRepeat(1, delay);
        }

        public static void Run(System.Collections.IEnumerator enumerator, float delay = 0f)
        {
            RunRepeat(enumerator, 1, delay);
        }

        public static void Run(Action function, float delay = 0f)
        {
            RunRepeat(function, 1, delay);
        }

        public void RunRepeat(int numberOfRepeat, float initialDelay = 0f, float repeateRate = 0f)
        {
            // IsRunning becomes true only once GlobalCoroutine starts executing.
            if (IsRunning)
            {
                Debug.LogWarning(IS_RUNNING);
                return;
            }
            
            // Clearing both flags lets a sequence that was stopped earlier run again.
            _stop = false;
            _stopNow = false;
            MainThreadExecutor.StartSequence(this, numberOfRepeat, initialDelay, repeateRate);
        }

        private static void RunRepeat(System.Collections.IEnumerator enumerator, int numberOfRepeat, float initialDelay = 0f, float repeateRate = 0f)
        {
            Func<System.Collections.IEnumerator> func = () => enumerator;
            new Sequence(func, initialDelay, repeateRate, numberOfRepeat);
        }

        public static void RunRepeat(Func<System.Collections.IEnumerator> enumerator, int numberOfRepeat, float initialDelay = 0f, float repeateRate = 0f)
        {
            new Sequence(enumerator, initialDelay, repeateRate, numberOfRepeat);
        }

        public static void RunRepeat(Action function, int numberOfRepeat, float initialDelay = 0f, float repeateRate = 0f)
        {
            Func<System.Collections.IEnumerator> func = () =>
            {
                function();
                return null;
            };
            new Sequence(func, initialDelay, repeateRate, numberOfRepeat);
        }

        //Run On a specific MonoBehaviour
        public void RunOn(MainThreadExecutor thread, float initialDelay = 0f, float repeateRate = -1f, int numberOfRepeat = 1) {
			// Starts the coroutine on the given executor directly, without the IsRunning check and
			// without resetting the stop flags.
			thread.StartCoroutine(GlobalCoroutine (initialDelay, repeateRate, numberOfRepeat));
		}

		private System.Collections.IEnumerator GlobalCoroutine(float initialDelay, float repeateRate, int numberOfRepeat) {

			// A numberOfRepeat of -1 means repeat until stopped; any other value counts down.
			int numberOfRepeatIndex = numberOfRepeat;
            IsRunning = true;

			if (initialDelay > 0f) {
				yield return new WaitForSeconds(initialDelay);
			}

			// The do-while always runs at least one pass, so numberOfRepeat 0, or any negative
			// value other than -1, still runs once.
			do 
			{
                foreach (Func<System.Collections.IEnumerator> function in _registeredCoroutines)
                {
                    if (_stopNow)
                        break;

                    yield return function();
				}

                // A StopNow break leaves the foreach early, and this check then ends the outer
                // loop too.
                if (_stop || _stopNow)
                    break;

                if (numberOfRepeat != -1)
					numberOfRepeatIndex--;
				
                // The repeat wait happens only between passes. With numberOfRepeat 3 the counter
                // goes 3 to 2 (wait), 2 to 1 (wait), then 1 to 0 (no wait, exit).
                if (numberOfRepeat == -1 || numberOfRepeatIndex > 0) {
					if (repeateRate > 0f) {
						yield return new WaitForSeconds(repeateRate);
					}
				}
            } while (numberOfRepeatIndex > 0 || numberOfRepeat == -1);

            // Reached after the last pass or after a stop, so the sequence can be started again.
            IsRunning = false;
        }
        #endregion
    }
}
