// Stands in for UniRx: UniRx.Scheduler. MainThread runs scheduled actions on the frame loop's main
// thread (through EngineLoop.Post); disposing what Schedule returns before then cancels the action.
using System;
using UnityEngine;

namespace UniRx
{
	public interface IScheduler
	{
		IDisposable Schedule(Action action);
	}

	public static class Scheduler
	{
		public static readonly IScheduler MainThread = new MainThreadScheduler();

		sealed class MainThreadScheduler : IScheduler
		{
			public IDisposable Schedule(Action action)
			{
				var scheduled = new ScheduledAction();
				EngineLoop.Post(() => {
					if (!scheduled.IsCancelled) action();
				});
				return scheduled;
			}
		}

		sealed class ScheduledAction : IDisposable
		{
			public bool IsCancelled;
			public void Dispose() { IsCancelled = true; }
		}
	}
}
