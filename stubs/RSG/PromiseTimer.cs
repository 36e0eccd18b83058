// Stand-in for the RSG promise library's PromiseTimer: promises that resolve once a condition holds,
// checked on each Update the owner calls.
using System;
using System.Collections.Generic;

namespace RSG
{
	public struct TimeData
	{
		/// Seconds of Update time since the wait began.
		public float elapsedTime;
	}

	public class PromiseTimer
	{
		class Wait
		{
			public Func<TimeData, bool> predicate;
			public float startTime;
			public Promise promise = new Promise();
		}

		readonly List<Wait> _waits = new List<Wait>();
		float _time;

		public IPromise WaitFor(float seconds)
		{
			return WaitUntil(t => t.elapsedTime >= seconds);
		}

		public IPromise WaitWhile(Func<TimeData, bool> predicate)
		{
			return WaitUntil(t => !predicate(t));
		}

		public IPromise WaitUntil(Func<TimeData, bool> predicate)
		{
			var wait = new Wait { predicate = predicate, startTime = _time };
			_waits.Add(wait);
			return wait.promise;
		}

		/// Advances the clock and settles each wait whose condition now holds (or whose condition threw).
		public void Update(float deltaTime)
		{
			_time += deltaTime;
			foreach (var wait in _waits.ToArray())
			{
				bool done;
				try { done = wait.predicate(new TimeData { elapsedTime = _time - wait.startTime }); }
				catch (Exception e) { _waits.Remove(wait); wait.promise.Reject(e); continue; }
				if (done)
				{
					_waits.Remove(wait);
					wait.promise.Resolve();
				}
			}
		}
	}
}
