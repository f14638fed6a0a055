// Stands in for the Promises library: Promises.Promise<T>, a value that arrives later. Done runs its
// callback when the value is resolved (at once if it already is); a rejected promise never runs it.
using System;
using System.Collections.Generic;

namespace Promises
{
	public class Promise<T>
	{
		protected enum State { Pending, Resolved, Rejected }

		protected State state = State.Pending;
		protected T value;
		readonly List<Action<T>> doneCallbacks = new List<Action<T>>();

		public Promise<T> Done(Action<T> callback)
		{
			if (state == State.Resolved) {
				callback(value);
			} else if (state == State.Pending) {
				doneCallbacks.Add(callback);
			}
			return this;
		}

		protected void Settle(State newState, T newValue)
		{
			if (state != State.Pending) {
				return;
			}
			state = newState;
			value = newValue;
			var callbacks = doneCallbacks.ToArray();
			doneCallbacks.Clear();
			if (state == State.Resolved) {
				foreach (var callback in callbacks) {
					callback(value);
				}
			}
		}
	}
}
