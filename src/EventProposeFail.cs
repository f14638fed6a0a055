/*
 * Event for a rejected proposal: it plays the fail cutin for the two avatars and waits until the
 * window closes. The overload taking avatars leaves the reject message id null; the proposal
 * overload copies it from the proposal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 求婚に失敗した時に行うイベント
/// </summary>
public class EventProposeFail : EventBase
{
	AvatarModel fromAvatar;
	AvatarModel toAvatar;
	int? mstRejectMessageId;
	
	public void SetParameters(AvatarModel from, AvatarModel to)
	{
		this.fromAvatar = from;
		this.toAvatar = to;
	}

	public void SetParameters(ProposalModel proposal)
	{
		this.fromAvatar = proposal.fromAvatar;
		this.toAvatar = proposal.toAvatar;
		this.mstRejectMessageId = proposal.mstProposalRejectMessageId;
	}

	protected override IEnumerator Flow()
	{
		yield return this.PlayFailCutin();
	}
	
	/// <summary>
	/// Presents CutinProposeFail with the reject message id and waits for onWindowClose.
	/// </summary>
	IEnumerator PlayFailCutin()
	{
		bool finish = false;
		CutinAvatarWindow cutin = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinAvatarWindow>("CutinProposeFail");
		cutin.InitializeProposalReject(this.fromAvatar, this.toAvatar, this.mstRejectMessageId);
		cutin.onWindowClose = () => 
		{
			finish = true;
		};
		
		while(!finish)
		{
			yield return null;
		}
	}
}
