using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 残り時間プロセス処理
/// </summary>
public class RemainingTimeExecuter : SingletonBehaviour<RemainingTimeExecuter>
{
	/// <summary>
	/// Counters are checked once per second, so completion can show up to a second late.
	/// </summary>
	const float interval = 1.0f;
	List<RemainingCounter> counters = new List<RemainingCounter>();

    public static void StartTimer(RemainingCounter counter)
    {
		// Ignored when no instance exists, so a counter started then is never checked.
		if (SingletonBehaviour<RemainingTimeExecuter>.Exist)
			SingletonBehaviour<RemainingTimeExecuter>.Instance.Add(counter);
	}

    public static void StopTimer(RemainingCounter counter)
    {
        if (SingletonBehaviour<RemainingTimeExecuter>.Exist)
			SingletonBehaviour<RemainingTimeExecuter>.Instance.Remove(counter);
	}

    public static void StartExecuter()
    {
		if (SingletonBehaviour<RemainingTimeExecuter>.Exist)
		{
			// Stopping first keeps a second call from running two loops at once.
			SingletonBehaviour<RemainingTimeExecuter>.Instance.StopAllCoroutines();
			// Must be set before Run starts, because its loop exits as soon as enabled is false.
			SingletonBehaviour<RemainingTimeExecuter>.Instance.enabled = true;
			SingletonBehaviour<RemainingTimeExecuter>.Instance.StartCoroutine(SingletonBehaviour<RemainingTimeExecuter>.Instance.Run());
		}
	}

    public static void StopExecuter()
    {
        if (SingletonBehaviour<RemainingTimeExecuter>.Exist)
		{
			SingletonBehaviour<RemainingTimeExecuter>.Instance.enabled = false;
			SingletonBehaviour<RemainingTimeExecuter>.Instance.StopAllCoroutines();
		}
	}

    public static bool IsRunning
	{
		get
		{
			return SingletonBehaviour<RemainingTimeExecuter>.Exist && SingletonBehaviour<RemainingTimeExecuter>.Instance.enabled;
		}
	}

    void Start()
    {
        // Starts disabled; nothing is checked until StartExecuter runs.
        SingletonBehaviour<RemainingTimeExecuter>.Instance.enabled = false;
    }

    void Add(RemainingCounter counter)
    {
        // Duplicates are ignored so that each counter is checked once per tick.
        if (counters.Contains(counter))
            return;

        counters.Add(counter);
    }

    void Remove(RemainingCounter counter)
    {
        if (!counters.Contains(counter))
            return;

        counters.Remove(counter);
    }

    void CheckCompleteAll()
    {
        if (!enabled)
            return;

        // Loops over a copy because completed counters are removed inside the loop and callbacks
        // may start or stop timers.
        var icounters = counters.ToArray();
        foreach (var c in icounters)
        {
            c.CheckComplete();
            // A counter that has completed drops out; to reuse it, call Initialize and StartTimer
            // again.
            if (c.IsCompleted())
                counters.Remove(c);
        }
    }

    IEnumerator Run()
    {
        while (enabled)
        {			
			yield return new WaitForSeconds(interval);
            CheckCompleteAll();
        }
    }
}
