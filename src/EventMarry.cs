/*
 * Event for a successful marriage into the household. It is built either from a received proposal,
 * whose reward rank points it takes, or for the tutorial with a given avatar and rank points. Flow
 * fetches the spouse avatar when it is missing, then plays the marriage sequence and grants the
 * points.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 結婚に成功した時に行うイベント
/// </summary>
public class EventMarry : EventBase
{
	AvatarModel toAvatar;
	ProposalModel receivedModel;
	int addRankPoint;
	
	public void SetParameters(AvatarModel to, ProposalModel received)
	{
		this.toAvatar = to;
		this.receivedModel = received;
		this.addRankPoint = received.toRewardRankPoint;
	}

	public void SetParametersTutorial(AvatarModel to, int rankPoint)
	{
		this.toAvatar = to;
		this.addRankPoint = rankPoint;
	}

	/// <summary>
	/// Matches proposals by id. Any null model or null id counts as no match, so tutorial events,
	/// which have no proposal, never match.
	/// </summary>
	public bool IsEqual(ProposalModel proposal)
	{
		if(this.receivedModel == null || this.receivedModel.id == null)
		{
			return false;
		}

		if(proposal == null || proposal.id == null)
		{
			return false;
		}

		return proposal.id == this.receivedModel.id;
	}
	
	protected override IEnumerator Flow()
	{
		// A missing avatar can be fetched only for a received proposal. Otherwise the event logs
		// an error and plays nothing.
		if(this.toAvatar == null)
		{
			if(this.receivedModel != null && this.receivedModel.IsReceived)
			{
				yield return this.ShowToAvatar();
			}
			else
			{
				UnityEngine.Debug.LogError("Error: invalid parameters.");
				yield break;
			}
		}
		
		yield return this.PlayMarryCutin();
	}

	/// <summary>
	/// Loads the avatar by the proposal's toAvatarId and waits for the callback that stores it.
	/// </summary>
	IEnumerator ShowToAvatar()
	{
		bool finish = false;
		AvatarModel.Show(this.receivedModel.toAvatarId, (AvatarModel model) => 
		{
			finish = true;
			this.toAvatar = model;
		});
		
		while(!finish)
		{
			yield return null;
		}
	}
	
	IEnumerator PlayMarryCutin()
	{
		bool finish = false;
		SingletonBehaviour<AvatarManager>.Instance.MarryInto(this.toAvatar, () => {
			IngameController.Instance.IncreaseRankPoint(this.addRankPoint, UnityEngine.Vector3.zero, IconLauncher.IconType.Homing);
			finish = true;
		});
		
		while(!finish)
		{
			yield return null;
		}
	}
}
