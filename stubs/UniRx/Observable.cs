// Stands in for UniRx: UniRx.Observable, the factories (Create, WhenAll) and operators (Do, Select,
// Subscribe) that src/ uses. A sequence ends with its first OnCompleted or OnError; nothing passes
// after that. Subscribe with only onNext rethrows an error, as UniRx does.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public static class Observable
	{
		//==== Factories

		/// <summary>Each subscription runs subscribe with the new observer.</summary>
		public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
		{
			return new AnonymousObservable<T>(observer => subscribe(observer));
		}

		/// <summary>
		/// Subscribes to every source and sends one Unit, then completes, once all of them have
		/// completed; the first error of any source is passed on instead.
		/// </summary>
		public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources)
		{
			return new AnonymousObservable<Unit>(observer => {
				if (sources.Length == 0) {
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
					return Disposable.Empty;
				}
				int remaining = sources.Length;
				var subscriptions = new List<IDisposable>();
				foreach (var source in sources) {
					subscriptions.Add(source.Subscribe(new AnonymousObserver<Unit>(
						_ => { },
						observer.OnError,
						() => {
							remaining--;
							if (remaining == 0) {
								observer.OnNext(Unit.Default);
								observer.OnCompleted();
							}
						})));
				}
				return new CompositeDisposable(subscriptions);
			});
		}

		//==== Operators

		/// <summary>Runs onNext on each value, then passes the value on.</summary>
		public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
		{
			return new AnonymousObservable<T>(observer => source.Subscribe(new AnonymousObserver<T>(
				value => {
					onNext(value);
					observer.OnNext(value);
				},
				observer.OnError,
				observer.OnCompleted)));
		}

		public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector)
		{
			return new AnonymousObservable<TResult>(observer => source.Subscribe(new AnonymousObserver<T>(
				value => observer.OnNext(selector(value)),
				observer.OnError,
				observer.OnCompleted)));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, error => { throw error; }, () => { }));
		}

		//==== Helpers

		sealed class AnonymousObservable<T> : IObservable<T>
		{
			readonly Func<IObserver<T>, IDisposable> subscribe;

			public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
			{
				this.subscribe = subscribe;
			}

			public IDisposable Subscribe(IObserver<T> observer)
			{
				var stopped = new AnonymousObserver<T>(observer.OnNext, observer.OnError, observer.OnCompleted);
				return subscribe(stopped) ?? Disposable.Empty;
			}
		}

		/// <summary>Calls its actions until the first OnError or OnCompleted, and nothing after.</summary>
		sealed class AnonymousObserver<T> : IObserver<T>
		{
			readonly Action<T> onNext;
			readonly Action<Exception> onError;
			readonly Action onCompleted;
			bool isStopped;

			public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
			{
				this.onNext = onNext;
				this.onError = onError;
				this.onCompleted = onCompleted;
			}

			public void OnNext(T value)
			{
				if (!isStopped) onNext(value);
			}

			public void OnError(Exception error)
			{
				if (isStopped) return;
				isStopped = true;
				onError(error);
			}

			public void OnCompleted()
			{
				if (isStopped) return;
				isStopped = true;
				onCompleted();
			}
		}

		sealed class CompositeDisposable : IDisposable
		{
			readonly List<IDisposable> disposables;

			public CompositeDisposable(List<IDisposable> disposables)
			{
				this.disposables = disposables;
			}

			public void Dispose()
			{
				foreach (var disposable in disposables) disposable.Dispose();
			}
		}
	}
}
