/*
 * Event for an accepted proposal: it plays the success cutin, then the marriage sequence, and
 * grants rank points. One of three initializers must run first: from a sent proposal, for an NPC,
 * or for an NPC during the tutorial. They differ only in how the rank points and the partner are
 * obtained.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 求婚に成功した時に行うイベント
/// </summary>
public class EventProposeSuccess : EventBase
{
	AvatarModel fromAvatar;
	AvatarModel toAvatar;
	int addRankPoint;
	ProposalModel sentModel;
	int selectAvatarIndexInTutolial;

	public ProposalModel SentModel { get { return sentModel; } }

	public bool IsEqual(ProposalModel proposal)
	{
		if(this.sentModel == null || this.sentModel.id == null)
		{
			return false;
		}

		if(proposal == null || proposal.id == null)
		{
			return false;
		}

		return proposal.id == this.sentModel.id;
	}

	/// <summary>
	/// Two success events are equal only when both have sent proposals with non-null, equal ids.
	/// </summary>
	public bool IsEqual(EventProposeSuccess proposeSuccess)
	{
		if(this.sentModel == null || this.sentModel.id == null)
		{
			return false;
		}

		if(proposeSuccess == null || proposeSuccess.SentModel == null || proposeSuccess.SentModel.id == null)
		{
			return false;
		}

		return proposeSuccess.SentModel.id == this.sentModel.id;
	}

	/// <summary>
	/// The rank points are the proposal's fromRewardRankPoint. Only this initializer stores the
	/// proposal, so only these events can match in IsEqual.
	/// </summary>
	public void Initialize(AvatarModel from, ProposalModel proposal)
	{
		AvatarModel to = proposal.toAvatar;
		int addRP = proposal.fromRewardRankPoint;
		this.SetParameters(from, to, addRP);
		this.sentModel = proposal;
	}

	/// <summary>
	/// The rank points come from the NPC, given the user's rank modifier and the modifier of the
	/// NPC's rank level.
	/// </summary>
	public void InitializeNpc(AvatarModel from, NpcAvatarModel to)
	{
		int marriageModifier = SingletonBehaviour<GameController>.Instance.User.MstRank.avatarModifier;
		int rankModifier = MstRank.FindByID(to.rankLevel).avatarModifier;
		int addRP = to.GetRankPointCaseMarriage(marriageModifier, rankModifier);

		this.SetParameters(from, to, addRP);
	}

	/// <summary>
	/// Uses the fixed tutorial marriage rank points and remembers which tutorial avatar was picked.
	/// </summary>
	public void InitializeNpcInTutorial(AvatarModel from, NpcAvatarModel to, int tutorialAvatarIndex)
	{
		int addRP = TutorialModel.marriageNpcRankPoint;
		this.SetParameters(from, to, addRP);
		this.selectAvatarIndexInTutolial = tutorialAvatarIndex;
	}

	void SetParameters(AvatarModel from, AvatarModel to, int addRankPoint)
	{
		this.fromAvatar = from;
		this.toAvatar = to;
		this.addRankPoint = addRankPoint;
	}

	protected override IEnumerator Flow()
	{
		yield return this.PlaySuccessCutin();

		// The tutorial path replaces toAvatar with a newly created spouse before marrying.
		if(SingletonBehaviour<TutorialManager>.Instance.InTutorial)
		{
			yield return this.PlayTutorialMarriageCutin();
		}
		else
		{
			yield return this.PlayMarriageCutin();
		}
	}
	
	IEnumerator PlaySuccessCutin()
	{
		bool finish = false;
		CutinAvatarWindow cutin = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinAvatarWindow>("CutinProposeSuccess");
		cutin.Initialize(CutinType.ProposeSuccess, this.fromAvatar, this.toAvatar);
		cutin.onWindowClose = () => 
		{
			finish = true;
		};
		
		while(!finish)
		{
			yield return null;
		}
	}
	
	IEnumerator PlayMarriageCutin()
	{
		bool finish = false;
		SingletonBehaviour<AvatarManager>.Instance.Marriage(this.fromAvatar, this.toAvatar, () => {
			IngameController.Instance.IncreaseRankPoint(addRankPoint, UnityEngine.Vector3.zero, IconLauncher.IconType.Homing);
			finish = true;
		});
		
		while(!finish)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Creates the spouse for the stored tutorial index, marries, grants points and advances the
	/// tutorial one step. The step still runs inside the same callback, because the flag is only
	/// checked on the next frame.
	/// </summary>
	IEnumerator PlayTutorialMarriageCutin()
	{
		bool finish = false;
		TutorialModel.CreateSpouseAvatars(this.selectAvatarIndexInTutolial
			, (AvatarModel to) => {
				this.toAvatar = to;
				SingletonBehaviour<AvatarManager>.Instance.Marriage(this.fromAvatar, this.toAvatar, () => {
					IngameController.Instance.IncreaseRankPoint(addRankPoint, UnityEngine.Vector3.zero, IconLauncher.IconType.Homing);
					finish = true;
					SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
				});
		});

		while(!finish)
		{
			yield return null;
		}
	}
}
