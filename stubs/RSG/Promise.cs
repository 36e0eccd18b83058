// Stand-in for the RSG promise library (non-generic promises): settles, chains, joins and reports
// unhandled rejections as the library does. Callbacks run synchronously when the promise settles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
	public enum PromiseState { Pending, Rejected, Resolved }

	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(Exception exception) { Exception = exception; }

		public Exception Exception { get; private set; }
	}

	/// <summary>
	/// The library's IPromise declares further members, such as Then overloads that take a
	/// rejection handler and ThenRace; this stub declares only these.
	/// </summary>
	public interface IPromise
	{
		IPromise Then(Action onResolved);
		IPromise Then(Func<IPromise> onResolved);
		IPromise<T> Then<T>(Func<IPromise<T>> onResolved);
		IPromise ThenAll(Func<IEnumerable<IPromise>> chain);
		IPromise Catch(Action<Exception> onRejected);
		void Done();
		void Done(Action onResolved);
	}

	public class Promise : IPromise
	{
		/// Raised when a rejection reaches a Done.
		public static event EventHandler<ExceptionEventArgs> UnhandledException;

		Exception _error;
		List<Action> _waiting = new List<Action>();

		public PromiseState CurState { get; private set; }

		public void Resolve() { Settle(PromiseState.Resolved, null); }

		public void Reject(Exception exception) { Settle(PromiseState.Rejected, exception); }

		void Settle(PromiseState state, Exception error)
		{
			if (CurState != PromiseState.Pending)
				throw new InvalidOperationException("Promise is already " + CurState);
			CurState = state;
			_error = error;
			var waiting = _waiting;
			_waiting = null;
			foreach (var run in waiting)
				run();
		}

		// Runs one of the two callbacks once this promise settles (at once if it already has).
		internal void Subscribe(Action onResolved, Action<Exception> onRejected)
		{
			Action run = () => { if (CurState == PromiseState.Resolved) onResolved(); else onRejected(_error); };
			if (CurState == PromiseState.Pending) _waiting.Add(run); else run();
		}

		// Settles result like the promise that next() returns; a throw from next() rejects it.
		static void Adopt(Promise result, Func<IPromise> next)
		{
			// The returned IPromise is cast to Promise, so one of another class throws
			// InvalidCastException here, unlike the library, which chains any IPromise through its
			// interface.
			IPromise promise;
			try { promise = next(); }
			catch (Exception e) { result.Reject(e); return; }
			((Promise)promise).Subscribe(result.Resolve, result.Reject);
		}

		internal static IPromise Chain(Action<Action, Action<Exception>> subscribe, Func<IPromise> onResolved)
		{
			var result = new Promise();
			subscribe(() => Adopt(result, onResolved), result.Reject);
			return result;
		}

		public IPromise Then(Action onResolved)
		{
			return Then(() => { onResolved(); return Resolved(); });
		}

		public IPromise Then(Func<IPromise> onResolved)
		{
			return Chain(Subscribe, onResolved);
		}

		public IPromise<T> Then<T>(Func<IPromise<T>> onResolved)
		{
			var result = new Promise<T>();
			Subscribe(() =>
			{
				IPromise<T> next;
				try { next = onResolved(); }
				catch (Exception e) { result.Reject(e); return; }
				((Promise<T>)next).Subscribe(result.Resolve, result.Reject);
			}, result.Reject);
			return result;
		}

		public IPromise ThenAll(Func<IEnumerable<IPromise>> chain)
		{
			return Then(() => All(chain().ToArray()));
		}

		public IPromise Catch(Action<Exception> onRejected)
		{
			var result = new Promise();
			Subscribe(result.Resolve, e => Adopt(result, () => { onRejected(e); return Resolved(); }));
			return result;
		}

		public void Done()
		{
			Catch(e => UnhandledException?.Invoke(this, new ExceptionEventArgs(e)));
		}

		public void Done(Action onResolved)
		{
			Then(onResolved).Done();
		}

		public static IPromise Resolved()
		{
			var promise = new Promise();
			promise.Resolve();
			return promise;
		}

		public static IPromise Rejected(Exception exception)
		{
			var promise = new Promise();
			promise.Reject(exception);
			return promise;
		}

		/// Resolves when every promise has resolved; rejects with the first rejection.
		public static IPromise All(params IPromise[] promises)
		{
			var result = new Promise();
			int left = promises.Length;
			if (left == 0)
				result.Resolve();
			// Each entry is cast to Promise, so All throws InvalidCastException for an IPromise of
			// another class, which the library accepts.
			foreach (Promise promise in promises)
				promise.Subscribe(
					() => { if (--left == 0 && result.CurState == PromiseState.Pending) result.Resolve(); },
					e => { if (result.CurState == PromiseState.Pending) result.Reject(e); });
			return result;
		}

		/// Starts each step after the previous one has resolved.
		public static IPromise Sequence(IEnumerable<Func<IPromise>> steps)
		{
			IPromise promise = Resolved();
			foreach (var step in steps)
				promise = promise.Then(step);
			return promise;
		}

		public static IPromise Sequence(params Func<IPromise>[] steps)
		{
			return Sequence((IEnumerable<Func<IPromise>>)steps);
		}
	}
}
