// Stand-in for the RSG promise library (RSG): Promise and Promise<T>. Not the real library.
using System;
using System.Collections.Generic;
using System.Threading;

namespace RSG
{
	// The outcome of one promise and the callbacks waiting for it. A lock keeps a callback added on
	// one thread from being lost while another thread settles the promise.
	internal sealed class Outcome<T>
	{
		private readonly object sync = new object();
		private List<Action> waiting = new List<Action>();
		private T value;
		private Exception error;
		private volatile PromiseState state = PromiseState.Pending;

		public PromiseState State
		{
			get { return state; }
		}

		public void Settle(PromiseState newState, T result, Exception ex)
		{
			if (!TrySettle(newState, result, ex))
			{
				// RSG throws PromiseStateException here, not InvalidOperationException, so code
				// catching that type sees a different exception.
				throw new InvalidOperationException("The promise is already " + state.ToString().ToLower() + ".");
			}
		}

		public bool TrySettle(PromiseState newState, T result, Exception ex)
		{
			List<Action> toRun;
			lock (sync)
			{
				if (state != PromiseState.Pending) return false;
				value = result;
				error = ex;
				state = newState;
				toRun = waiting;
				waiting = null;
			}
			foreach (Action callback in toRun)
			{
				callback();
			}
			return true;
		}

		// Calls one of the two once the promise settles, at once if it already has.
		public void Await(Action<T> onResolved, Action<Exception> onRejected)
		{
			lock (sync)
			{
				if (state == PromiseState.Pending)
				{
					waiting.Add(() => Run(onResolved, onRejected));
					return;
				}
			}
			Run(onResolved, onRejected);
		}

		private void Run(Action<T> onResolved, Action<Exception> onRejected)
		{
			if (state == PromiseState.Resolved) onResolved(value);
			else onRejected(error);
		}
	}

	/// <summary>
	/// RSG's Promise&lt;T&gt; also has a constructor taking a resolver callback, plus Race, ThenAll
	/// and Progress; none are here.
	/// </summary>
	public class Promise<T> : IPromise<T>
	{
		private readonly Outcome<T> outcome = new Outcome<T>();

		public PromiseState CurState
		{
			get { return outcome.State; }
		}

		public void Resolve(T value)
		{
			outcome.Settle(PromiseState.Resolved, value, null);
		}

		public void Reject(Exception ex)
		{
			outcome.Settle(PromiseState.Rejected, default(T), ex);
		}

		internal bool TryReject(Exception ex)
		{
			return outcome.TrySettle(PromiseState.Rejected, default(T), ex);
		}

		public static IPromise<T> Resolved(T value)
		{
			Promise<T> promise = new Promise<T>();
			promise.Resolve(value);
			return promise;
		}

		public static IPromise<T> Rejected(Exception ex)
		{
			Promise<T> promise = new Promise<T>();
			promise.Reject(ex);
			return promise;
		}

		// Resolves with the values in the order of the given promises, or rejects with the first error.
		public static IPromise<IEnumerable<T>> All(IEnumerable<IPromise<T>> promises)
		{
			List<IPromise<T>> list = new List<IPromise<T>>(promises);
			T[] values = new T[list.Count];
			Promise<IEnumerable<T>> result = new Promise<IEnumerable<T>>();
			int remaining = list.Count;
			if (remaining == 0)
			{
				result.Resolve(values);
				return result;
			}
			for (int i = 0; i < list.Count; i++)
			{
				int index = i;
				list[i].Then(v =>
				{
					values[index] = v;
					if (Interlocked.Decrement(ref remaining) == 0) result.Resolve(values);
				})
				.Catch(e => { result.TryReject(e); });
			}
			return result;
		}

		// Runs the handler that matches the outcome; a handler that throws rejects the chained promise.
		private void Chain(Action<Exception> rejectNext, Action<T> onResolved, Action<Exception> onRejected)
		{
			outcome.Await(
				v => Promise.Guard(rejectNext, () => onResolved(v)),
				e => Promise.Guard(rejectNext, () => onRejected(e)));
		}

		internal static void Forward(IPromise<T> source, Promise<T> target)
		{
			source.Then(target.Resolve).Catch(target.Reject);
		}

		public IPromise Then(Action<T> onResolved)
		{
			Promise next = new Promise();
			Chain(next.Reject, v => { onResolved(v); next.Resolve(); }, next.Reject);
			return next;
		}

		public IPromise<C> Then<C>(Func<T, C> transform)
		{
			Promise<C> next = new Promise<C>();
			Chain(next.Reject, v => next.Resolve(transform(v)), next.Reject);
			return next;
		}

		public IPromise<C> Then<C>(Func<T, IPromise<C>> onResolved)
		{
			Promise<C> next = new Promise<C>();
			Chain(next.Reject, v => Promise<C>.Forward(onResolved(v), next), next.Reject);
			return next;
		}

		public IPromise Then(Func<T, IPromise> onResolved)
		{
			Promise next = new Promise();
			Chain(next.Reject, v => Promise.Forward(onResolved(v), next), next.Reject);
			return next;
		}

		// The error is handled here, so the returned promise resolves after the handler ran.
		public IPromise Catch(Action<Exception> onRejected)
		{
			Promise next = new Promise();
			Chain(next.Reject, v => next.Resolve(), e => { onRejected(e); next.Resolve(); });
			return next;
		}

		public IPromise<T> Catch(Func<Exception, T> onRejected)
		{
			Promise<T> next = new Promise<T>();
			Chain(next.Reject, next.Resolve, e => next.Resolve(onRejected(e)));
			return next;
		}

		public IPromise<T> Catch(Func<Exception, IPromise<T>> onRejected)
		{
			Promise<T> next = new Promise<T>();
			Chain(next.Reject, next.Resolve, e => Forward(onRejected(e), next));
			return next;
		}

		// Runs onComplete either way, then passes the outcome on.
		public IPromise<T> Finally(Action onComplete)
		{
			Promise<T> next = new Promise<T>();
			Chain(next.Reject, v => { onComplete(); next.Resolve(v); }, e => { onComplete(); next.Reject(e); });
			return next;
		}

		public void Done()
		{
			outcome.Await(v => { }, Promise.ReportUnhandled);
		}
	}

	/// <summary>
	/// RSG's non-generic Promise also takes a resolver in its constructor and has Sequence, Race
	/// and Progress.
	/// </summary>
	public class Promise : IPromise
	{
		// Receives the rejections that reach Done; without a handler they are written to standard error.
		public static event Action<Exception> UnhandledException;

		private readonly Outcome<bool> outcome = new Outcome<bool>();

		public PromiseState CurState
		{
			get { return outcome.State; }
		}

		public void Resolve()
		{
			outcome.Settle(PromiseState.Resolved, true, null);
		}

		public void Reject(Exception ex)
		{
			outcome.Settle(PromiseState.Rejected, false, ex);
		}

		internal bool TryReject(Exception ex)
		{
			return outcome.TrySettle(PromiseState.Rejected, false, ex);
		}

		public static IPromise Resolved()
		{
			Promise promise = new Promise();
			promise.Resolve();
			return promise;
		}

		public static IPromise Rejected(Exception ex)
		{
			Promise promise = new Promise();
			promise.Reject(ex);
			return promise;
		}

		// Resolves once every promise has resolved, or rejects with the first error.
		public static IPromise All(IEnumerable<IPromise> promises)
		{
			List<IPromise> list = new List<IPromise>(promises);
			Promise result = new Promise();
			int remaining = list.Count;
			if (remaining == 0)
			{
				result.Resolve();
				return result;
			}
			foreach (IPromise promise in list)
			{
				promise.Then(() =>
				{
					if (Interlocked.Decrement(ref remaining) == 0) result.Resolve();
				})
				.Catch(e => { result.TryReject(e); });
			}
			return result;
		}

		internal static void Guard(Action<Exception> reject, Action body)
		{
			try
			{
				body();
			}
			catch (Exception ex)
			{
				reject(ex);
			}
		}

		internal static void Forward(IPromise source, Promise target)
		{
			source.Then(target.Resolve).Catch(target.Reject);
		}

		internal static void ReportUnhandled(Exception ex)
		{
			Action<Exception> handler = UnhandledException;
			// RSG's UnhandledException is an EventHandler<ExceptionEventArgs> and drops the
			// rejection when nothing is attached.
			if (handler != null) handler(ex);
			else Console.Error.WriteLine("Unhandled promise rejection: " + ex);
		}

		private void Chain(Action<Exception> rejectNext, Action onResolved, Action<Exception> onRejected)
		{
			outcome.Await(
				v => Guard(rejectNext, onResolved),
				e => Guard(rejectNext, () => onRejected(e)));
		}

		public IPromise Then(Action onResolved)
		{
			Promise next = new Promise();
			Chain(next.Reject, () => { onResolved(); next.Resolve(); }, next.Reject);
			return next;
		}

		public IPromise Then(Func<IPromise> onResolved)
		{
			Promise next = new Promise();
			Chain(next.Reject, () => Forward(onResolved(), next), next.Reject);
			return next;
		}

		public IPromise<C> Then<C>(Func<IPromise<C>> onResolved)
		{
			Promise<C> next = new Promise<C>();
			Chain(next.Reject, () => Promise<C>.Forward(onResolved(), next), next.Reject);
			return next;
		}

		public IPromise Catch(Action<Exception> onRejected)
		{
			Promise next = new Promise();
			Chain(next.Reject, next.Resolve, e => { onRejected(e); next.Resolve(); });
			return next;
		}

		public IPromise Catch(Func<Exception, IPromise> onRejected)
		{
			Promise next = new Promise();
			Chain(next.Reject, next.Resolve, e => Forward(onRejected(e), next));
			return next;
		}

		public IPromise Finally(Action onComplete)
		{
			Promise next = new Promise();
			Chain(next.Reject, () => { onComplete(); next.Resolve(); }, e => { onComplete(); next.Reject(e); });
			return next;
		}

		public void Done()
		{
			outcome.Await(v => { }, ReportUnhandled);
		}
	}
}
