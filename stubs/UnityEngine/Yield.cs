// Stand-in for the Unity engine (UnityEngine): what a coroutine can yield (waits, Coroutine, AsyncOperation). Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// A yielded IEnumerator: the loop calls MoveNext each frame while keepWaiting is true.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float _until = -1f;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (_until < 0f)
					_until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < _until)
					return true;
				_until = -1f;
				return false;
			}
		}
	}

	// A running coroutine: a stack of IEnumerators and what the top one waits for.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal float resumeTime;
		internal int mark;
		internal bool done;

		internal Coroutine()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		volatile bool _isDone;
		bool _raised;
		Action<AsyncOperation> _completed;

		public bool isDone { get { return _isDone; } }
		public float progress { get; protected internal set; }
		public bool allowSceneActivation { get; set; } = true;

		// Raised on the loop's thread; a handler added after that runs at once.
		public event Action<AsyncOperation> completed
		{
			add
			{
				if (_raised)
					Engine.Safe(() => value?.Invoke(this));
				else
					_completed += value;
			}
			remove { _completed -= value; }
		}

		// May be called from any thread.
		protected internal void SetDone()
		{
			if (_isDone)
				return;
			progress = 1f;
			_isDone = true;
			Engine.OperationDone(this);
		}

		internal void RaiseCompleted()
		{
			if (_raised)
				return;
			_raised = true;
			Action<AsyncOperation> handlers = _completed;
			_completed = null;
			if (handlers != null)
				Engine.Safe(() => handlers(this));
		}
	}
}
