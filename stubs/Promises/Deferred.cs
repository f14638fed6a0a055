// Stands in for the Promises library: Promises.Deferred<T>, the promise its owner settles with
// Resolve or Reject. Only the first settlement counts.
namespace Promises
{
	public class Deferred<T> : Promise<T>
	{
		public void Resolve(T result)
		{
			Settle(State.Resolved, result);
		}

		public void Reject()
		{
			Settle(State.Rejected, default(T));
		}
	}
}
