// Stands in for UniRx: UniRx.IObservable<T> and UniRx.IObserver<T>, UniRx's own push-based sequence
// interfaces (it defines them itself rather than taking System's).
using System;

namespace UniRx
{
	public interface IObservable<T>
	{
		IDisposable Subscribe(IObserver<T> observer);
	}

	public interface IObserver<T>
	{
		void OnNext(T value);
		void OnError(Exception error);
		void OnCompleted();
	}
}
