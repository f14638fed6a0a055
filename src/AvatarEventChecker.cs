using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// アバターイベントの監視
/// Ingame scene object. Looks at the family and the loaded proposals and queues the events they
/// call for in EventManager: an avatar at the age limit leaves (EventForceRetire, or
/// EventForceRetireHead for the head), an accepted proposal sent by a family member brings the
/// partner in (EventProposeSuccess), a rejected one is told once (EventProposeFail), and an
/// accepted proposal received by a family member sends that member away (EventMarry). It also
/// keeps the field notices up to date: marriage offers and agony on My House, retry and reject on
/// the church. While the field is idle, the interval runs the checks and starts the events.
/// </summary>
public class AvatarEventChecker : SingletonBehaviour<AvatarEventChecker>
{
	//======================================================================
	// Field
	//======================================================================
	/// <summary>
	/// Seconds between the checks of the interval.
	/// </summary>
	[SerializeField]
	private float interval = 10f;

	public Action<bool> noticeMarriageOffer;
	public Action<bool> noticeAgony;
	public Action<bool> noticeRetry;
	public Action<bool> noticeReject;

	private IEnumerator intervalRoutine = null;

	// Avatars whose age-limit event is queued, so a later check does not queue it again.
	private HashSet<int> retiringAvatarIds = new HashSet<int>();

	public bool IsActive
	{
		get { return intervalRoutine != null; }
	}

	//======================================================================
	// Interval
	//======================================================================
	public void StartInterval()
	{
		if (intervalRoutine != null)
		{
			return;
		}
		intervalRoutine = IntervalRoutine();
		StartCoroutine(intervalRoutine);
	}

	public void StopInterval()
	{
		if (intervalRoutine == null)
		{
			return;
		}
		StopCoroutine(intervalRoutine);
		intervalRoutine = null;
	}

	private IEnumerator IntervalRoutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(interval);
			CheckAllEvent(true, true);
		}
	}

	//======================================================================
	// Check
	//======================================================================
	/// <summary>
	/// Queues the family's events, with the proposal events when checkProposal is set. With
	/// startEvent the queue is started and onFinish runs once it has played; otherwise the events
	/// wait for the caller or the interval, and onFinish runs at once.
	/// </summary>
	public void CheckAllEvent(bool checkProposal = true, bool startEvent = false, Action onFinish = null)
	{
		CheckForceRetire();
		if (checkProposal)
		{
			CheckProposalEvent(false);
		}
		UpdateNotice();

		if (startEvent)
		{
			SingletonBehaviour<EventManager>.Instance.StartEvent(onFinish);
		}
		else if (onFinish != null)
		{
			onFinish();
		}
	}

	/// <summary>
	/// Queues the events of the loaded proposals, and starts them unless startEvent is false.
	/// </summary>
	public void CheckProposalEvent(bool startEvent = true)
	{
		EventManager eventManager = SingletonBehaviour<EventManager>.Instance;
		AvatarManager avatarManager = SingletonBehaviour<AvatarManager>.Instance;
		ProposalCollection proposals = SingletonBehaviour<GameController>.Instance.Proposals;

		foreach (ProposalModel proposal in proposals.Sent)
		{
			AvatarModel fromAvatar = avatarManager.Workers.Find(m => m.id == proposal.fromAvatarId);
			if (fromAvatar == null)
			{
				continue;
			}

			if (proposal.state == ProposalModel.State.Accepted)
			{
				// Once married the member is no longer waiting for this answer.
				if (fromAvatar.IsMarried || eventManager.ExistsEventProposeSuccess(proposal))
				{
					continue;
				}
				EventProposeSuccess e = eventManager.Generate<EventProposeSuccess>();
				e.Initialize(fromAvatar, proposal);
			}
			else if (proposal.state == ProposalModel.State.Rejected)
			{
				if (proposal.ShowedRejected)
				{
					continue;
				}
				proposal.ShowedRejected = true;
				EventProposeFail e = eventManager.Generate<EventProposeFail>();
				e.SetParameters(fromAvatar, proposal.toAvatar);
			}
		}

		foreach (ProposalModel proposal in proposals.Received)
		{
			if (proposal.state != ProposalModel.State.Accepted)
			{
				continue;
			}
			// The member who accepted leaves the family with the event.
			AvatarModel toAvatar = avatarManager.Workers.Find(m => m.id == proposal.toAvatarId);
			if (toAvatar == null || eventManager.ExistsEventMarry(proposal))
			{
				continue;
			}
			EventMarry e = eventManager.Generate<EventMarry>();
			e.SetParameters(toAvatar, proposal);
		}

		if (startEvent)
		{
			eventManager.StartEvent();
		}
	}

	/// <summary>
	/// Avatars at the age limit leave the family; the head's leaving also chooses the next head.
	/// </summary>
	private void CheckForceRetire()
	{
		EventManager eventManager = SingletonBehaviour<EventManager>.Instance;
		foreach (AvatarModel avatar in SingletonBehaviour<AvatarManager>.Instance.Workers)
		{
			if (!avatar.CanForceRetire || retiringAvatarIds.Contains(avatar.id.Value))
			{
				continue;
			}

			int avatarId = avatar.id.Value;
			retiringAvatarIds.Add(avatarId);
			EventBase e;
			if (avatar.IsHead)
			{
				EventForceRetireHead head = eventManager.Generate<EventForceRetireHead>();
				head.SetParameters(avatar);
				e = head;
			}
			else
			{
				EventForceRetire retire = eventManager.Generate<EventForceRetire>();
				retire.SetParameters(avatar);
				e = retire;
			}
			e.onEventFinish = () => retiringAvatarIds.Remove(avatarId);
			e.onEventStop = () => retiringAvatarIds.Remove(avatarId);
		}
	}

	//======================================================================
	// Proposal
	//======================================================================
	/// <summary>
	/// Reloads the proposals into GameController.Proposals and refreshes the notices.
	/// </summary>
	public void ReloadProposal(Action<ProposalCollection> onSuccess)
	{
		SingletonBehaviour<GameController>.Instance.Proposals.Reload(collection => {
			ProposalStorage.Update(collection);
			UpdateNotice();
			if (onSuccess != null)
			{
				onSuccess(collection);
			}
		});
	}

	private void UpdateNotice()
	{
		ProposalCollection proposals = SingletonBehaviour<GameController>.Instance.Proposals;
		if (noticeMarriageOffer != null)
		{
			noticeMarriageOffer(proposals.Received.Exists(p => p.Pending));
		}
		if (noticeAgony != null)
		{
			noticeAgony(proposals.IsMyAvatarHesitant());
		}
		if (noticeRetry != null)
		{
			noticeRetry(proposals.Sent.Exists(p => p.Hesitant));
		}
		if (noticeReject != null)
		{
			noticeReject(proposals.Sent.Exists(p => p.Rejected));
		}
	}
}
