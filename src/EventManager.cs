/*
 * Queues and runs events in two lists, normal and interrupt, each event being a component on its
 * own child GameObject. StartEvent runs the normal queue when it has entries and nothing is
 * current, otherwise the interrupt queue; when both are empty it just calls the callback. The
 * normal queue is first sorted by type priority, then each event runs in turn, with pending
 * interrupts run before each one and after the last. Events can also run interrupts between their
 * own steps. Finished events are removed and their GameObjects destroyed, while currentEvent and
 * currentInterruptEvent mark what is running.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EventManager : SingletonBehaviour<EventManager>
{
    [SerializeField][ReadOnlyField]
    private List<EventBase> eventList = new List<EventBase>();
    [SerializeField][ReadOnlyField]
    private EventBase currentEvent;

    [SerializeField][ReadOnlyField]
    private List<EventBase> interruptList = new List<EventBase>();
    [SerializeField][ReadOnlyField]
    private EventBase currentInterruptEvent;
    
    public bool Exists<T>() where T : EventBase
    {
        return this.eventList.Exists((e) => e is T);
    }

    public bool ExistsInterrupt()
    {
        return this.interruptList.Count > 0;
    }

    public bool ExistsEventMarry(ProposalModel proposal)
    {
        var search = this.eventList.FindAll((e) => e is EventMarry);
        // Filtering to EventMarry first means the cast never yields null, and the match is then
        // made against the proposal.
        return search.Exists((e) => (e as EventMarry).IsEqual(proposal));
    }

    public bool ExistsEventProposeSuccess(ProposalModel proposal)
    {
        var search = this.eventList.FindAll((e) => e is EventProposeSuccess);
        return search.Exists((e) => (e as EventProposeSuccess).IsEqual(proposal));
    }

    public EventProposeSuccess FindEventProposeSuccess(ProposalModel proposal, bool isRemove = false)
    {
        var search = this.eventList.FindAll((e) => e is EventProposeSuccess);
        // Takes the first match; with isRemove it is also taken off the queue, but its GameObject
        // is not destroyed here.
        var eve = search.Find((e) => (e as EventProposeSuccess).IsEqual(proposal));
        if (eve != null)
        {
            if (isRemove)
            {
                this.eventList.Remove(eve);
            }
        }

        return eve as EventProposeSuccess;
    }

    public bool Empty { get { return this.eventList.Count <= 0 && !this.ExistsInterrupt(); } }
    /// <summary>
    /// Interrupts may start only when some are queued and none is already running, which keeps
    /// interrupt runs from nesting.
    /// </summary>
    public bool CanStartInterrupt { get { return this.ExistsInterrupt() && this.currentInterruptEvent == null; } }

    public T Generate<T>(bool isSetTop = false, bool isUpdateCurrent = false)
        where T : EventBase
    {
        var obj = new GameObject();
        obj.name = "Event";
        obj.transform.parent = this.transform;

        var componenet = obj.AddComponent<T>();
        // Unity's ToString gives the object name plus the type, for example "Event (EventRetire)",
        // so the hierarchy shows what each child holds.
        obj.name = componenet.ToString();

        if (!isSetTop)
        {
            this.eventList.Add(componenet);
        }
        else
        {
            // isSetTop places the event at the head; isUpdateCurrent also marks it as current,
            // which makes StartEvent skip starting the queue while it is set.
            this.eventList.Insert(0, componenet);

            if (isUpdateCurrent)
            {
                this.currentEvent = this.eventList[0];
            }
        }

        return componenet;
    }

    public T Interrupt<T>()
        where T : EventBase
    {
        var obj = new GameObject();
        obj.name = "InterruptEvent";
        obj.transform.parent = this.transform;

        var componenet = obj.AddComponent<T>();
        obj.name = componenet.ToString();

        this.interruptList.Add(componenet);
        return componenet;
    }

    public void StartEvent(Action onFinish = null)
    {
        // Normal events come first, and interrupts alone are run directly only when the normal
        // queue is empty. If the chosen queue is already running, nothing happens and onFinish is
        // not called.
        if (this.eventList.Count > 0)
        {
            if (this.currentEvent == null)
            {
                this.StartCoroutine(this._StartEvent(onFinish));
            }
        }
        else if (this.ExistsInterrupt())
        {
            if (this.currentInterruptEvent == null)
            {
                this.StartCoroutine(this.InterruptEvent(onFinish));
            }
        }
        else
        {
            if (onFinish != null)
            {
                onFinish();
            }
        }
    }

    private IEnumerator _StartEvent(Action onFinish)
    {
        // 201805週間隠居イベント ランキングアクセス負荷対策
        // 評判ポイント増加イベントを守るため、優先順位を調整する
        Adjust();

        // The sort runs once per pass, so events generated during the pass are appended and run in
        // the order they were added.
        while (this.eventList.Count > 0)
        {
            this.currentEvent = this.eventList[0];

            // Null entries are dropped without running.
            if (this.currentEvent == null)
            {
                this.eventList.RemoveAt(0);
                continue;
            }

            // すでにイベント開始チェックが走っていた場合に備え、除外
            if (this.CanStartInterrupt)
            {
                // Interrupts queued before this event starts run first.
                yield return this.StartCoroutine(this.InterruptEvent());
            }

            // Passing true lets the event run interrupts between its steps, while interrupt events
            // themselves get false.
            this.currentEvent.StartFlow(true);

            // Polls IsFlowEnded every frame, which covers both finished and stopped flows.
            while (!this.currentEvent.IsFlowEnded)
            {
                yield return null;
            }

            // Removed by reference rather than by index, because the event may have inserted
            // others at the head while it ran.
            this.eventList.Remove(this.currentEvent);
            Destroy(this.currentEvent.gameObject);
            this.currentEvent = null;
        }
        
        if (this.CanStartInterrupt)
        {
            // Handles interrupts queued by the last event before onFinish runs.
            yield return this.StartCoroutine(this.InterruptEvent());
        }

        if (onFinish != null)
        {
            onFinish();
        }
    }

    public IEnumerator InterruptEvent(Action onFinish = null)
    {
        // Loops until the list is empty, so interrupts queued while one runs are handled in the
        // same pass.
        while (this.interruptList.Count > 0)
        {
            this.currentInterruptEvent = this.interruptList[0];
            this.currentInterruptEvent.StartFlow(false);

            while (!this.currentInterruptEvent.IsFlowEnded)
            {
                yield return null;
            }

            this.interruptList.Remove(this.currentInterruptEvent);
            Destroy(this.currentInterruptEvent.gameObject);
            this.currentInterruptEvent = null;
        }

        if (onFinish != null)
        {
            onFinish();
        }
    }


    // 201805週間隠居イベント ランキングアクセス負荷対策
    // イベントの優先順位を、ここで調整する
    private void Adjust()
    {
        // Sorts ascending: marriage 1, proposal success 2, retire 3, head retire 4, rank up 5,
        // level up 6, all others 100. For example, [EventLevelUp, EventMarry] becomes [EventMarry,
        // EventLevelUp]. List.Sort is not stable, so events of equal priority may change order.
        this.eventList.Sort(
            (l, r) => {
                // The subtraction cannot overflow, since every priority is between 1 and 100.
                return GetPriority(l) - GetPriority(r);
            }
        );
    }

    int GetPriority(EventBase eve)
    {
        if (eve is EventMarry)
        {
            return 1;
        }
        if (eve is EventProposeSuccess)
        {
            return 2;
        }
        if (eve is EventRetire)
        {
            return 3;
        }
        if (eve is EventForceRetire)
        {
            return 3;
        }
        if (eve is EventRetireHead)
        {
            return 4;
        }
        if (eve is EventForceRetireHead)
        {
            return 4;
        }
        if (eve is EventRankUp)
        {
            return 5;
        }
        if (eve is EventLevelUp)
        {
            return 6;
        }

        return 100;
    }

}
