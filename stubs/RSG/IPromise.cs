// Stand-in for the RSG promise library (RSG): the promise interfaces and states. Not the real library.
using System;

namespace RSG
{
	public enum PromiseState
	{
		Pending,
		Rejected,
		Resolved
	}

	/// <summary>
	/// Part of RSG's interface only: ThenAll, ThenRace, Progress and others are absent.
	/// </summary>
	public interface IPromise<T>
	{
		IPromise Then(Action<T> onResolved);
		IPromise<C> Then<C>(Func<T, C> transform);
		IPromise<C> Then<C>(Func<T, IPromise<C>> onResolved);
		IPromise Then(Func<T, IPromise> onResolved);

		IPromise Catch(Action<Exception> onRejected);
		IPromise<T> Catch(Func<Exception, T> onRejected);
		IPromise<T> Catch(Func<Exception, IPromise<T>> onRejected);

		IPromise<T> Finally(Action onComplete);
		void Done();
	}

	public interface IPromise
	{
		IPromise Then(Action onResolved);
		IPromise Then(Func<IPromise> onResolved);
		IPromise<C> Then<C>(Func<IPromise<C>> onResolved);

		IPromise Catch(Action<Exception> onRejected);
		IPromise Catch(Func<Exception, IPromise> onRejected);

		IPromise Finally(Action onComplete);
		void Done();
	}
}
