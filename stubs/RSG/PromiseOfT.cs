// Stand-in for the RSG promise library (promises that carry a value), built on the non-generic one.
using System;

namespace RSG
{
	/// <summary>
	/// The library's IPromise&lt;T&gt; also has Catch, Done and value-converting Then; this stub
	/// declares only these two.
	/// </summary>
	public interface IPromise<T>
	{
		IPromise Then(Action<T> onResolved);
		IPromise Then(Func<T, IPromise> onResolved);
	}

	public class Promise<T> : IPromise<T>
	{
		readonly Promise _settled = new Promise();
		T _value;

		public void Resolve(T value)
		{
			if (_settled.CurState == PromiseState.Pending)
				_value = value;
			_settled.Resolve();
		}

		public void Reject(Exception exception) { _settled.Reject(exception); }

		internal void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
		{
			_settled.Subscribe(() => onResolved(_value), onRejected);
		}

		public IPromise Then(Action<T> onResolved)
		{
			return Then(value => { onResolved(value); return Promise.Resolved(); });
		}

		public IPromise Then(Func<T, IPromise> onResolved)
		{
			return Promise.Chain(_settled.Subscribe, () => onResolved(_value));
		}

		public static IPromise<T> Resolved(T value)
		{
			var promise = new Promise<T>();
			promise.Resolve(value);
			return promise;
		}
	}
}
