/*
 * Base for scripted events whose Flow coroutine is stepped manually by _StartFlow. Each yielded
 * item is interpreted: a nested IEnumerator runs to completion, a float waits that many seconds,
 * the shared EventStop tag ends the flow early, and a Coroutine only logs an error. Before each
 * item the runner waits out game errors and, when allowed, runs pending interrupt events. At the
 * end it calls onEventFinish or onEventStop and then sets IsFlowEnded, which EventManager polls.
 */
using UnityEngine;
using System;
using System.Collections;

public abstract partial class EventBase : MonoBehaviour
{
    public Action onEventFinish;
    public Action onEventStop;
    protected bool stopped = false;

    protected bool flowEnded = false;
    public bool IsFlowEnded { get { return this.flowEnded; } }

    public void StartFlow(bool validInterrupt)
    {
        this.StartCoroutine(this._StartFlow(validInterrupt));
    }

    protected IEnumerator _StartFlow(bool validInterrupt)
    {
        Debug.Log("Start: " + gameObject.name);
        var flowRoutine = this.Flow();

        // Error and interrupt checks happen between yielded items, not while a nested routine is
        // running.
        while (flowRoutine.MoveNext())
        {
            // ERROR中は停止
            while (SingletonBehaviour<GameController>.Instance.IsError)
            {
                yield return null;
            }

            // 中断イベント開始チェック
            if (validInterrupt && SingletonBehaviour<EventManager>.Instance.CanStartInterrupt)
            {
                yield return this.StartCoroutine(SingletonBehaviour<EventManager>.Instance.InterruptEvent());
            }

            if (flowRoutine.Current is IEnumerator)
            {
                var routine = flowRoutine.Current as IEnumerator;
                yield return this.StartCoroutine(routine);
            }
            else if (flowRoutine.Current is float)
            {
                // The yielded value is unboxed, so yielding 2f waits two seconds, while an int
                // such as 2 matches no branch and is skipped.
                var wait = (float)flowRoutine.Current;
                yield return new WaitForSeconds(wait);
            }
            else if (flowRoutine.Current is EventStopTag)
            {
                // Breaking here leaves the rest of Flow unrun, so code after yielding EventStop
                // never executes.
                this.stopped = true;
                break;
            }
            else if (flowRoutine.Current is Coroutine)
            {
                Debug.LogError("Error: EventBase.Flow()定義ではCoroutineを返さないでください.\n" +
                    "IEnumerator、float値、EventStopのいずれかを返してください.");
                yield return null;
            }
        }

        if (!this.stopped)
        {
            Debug.Log("Finish: " + gameObject.name);

            if (this.onEventFinish != null)
            {
                this.onEventFinish();
            }
        }
        else
        {
            Debug.Log("Stop: " + gameObject.name);

            if (this.onEventStop != null)
            {
                this.onEventStop();
            }
        }

        // Set last, so that both callbacks have already run by the time a poller sees the flow as
        // ended.
        this.flowEnded = true;
    }
    
    /// <summary>
    /// A single shared instance is used; the check is by type, so any EventStopTag stops the flow.
    /// </summary>
    private static readonly EventStopTag stopTag = new EventStopTag();
    protected EventStopTag EventStop { get { return stopTag; } }
    protected abstract IEnumerator Flow();
}
