// Stands in for UniRx: UniRx.Disposable. Empty is a subscription whose Dispose does nothing.
using System;

namespace UniRx
{
	public static class Disposable
	{
		public static readonly IDisposable Empty = new EmptyDisposable();

		sealed class EmptyDisposable : IDisposable
		{
			public void Dispose() { }
		}
	}
}
