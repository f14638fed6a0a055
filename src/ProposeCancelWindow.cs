/*
 * Confirmation dialog for withdrawing a proposal. It offers a free cancel or a paid option costing
 * the crystal count given to Initialize, and its title warns that the avatar's charm drops. The
 * free path calls onCancel and then closes with no sound; the paid path locks the buttons while
 * crystals are consumed.
 */
using UnityEngine;

/// <summary>
/// プロポーズの破棄
/// </summary>
public class ProposeCancelWindow : WindowUI
{
	#region SerializeFields

	[SerializeField]
	UILabel titleLabel;

	[SerializeField]
	UILabel diamonLabel;

	#endregion

	#region Public Methods

	public System.Action<AvatarModel, ProposalModel> onCancel;
	public System.Action<AvatarModel, ProposalModel, System.Action<int,Vector3>> onPay;

	AvatarModel avatarModel;
	ProposalModel proposalModel;
	int needCrystal;

	public void Initialize (AvatarModel avatar, ProposalModel proposal, int crystal)
	{
		avatarModel = avatar;
		proposalModel = proposal;
		needCrystal = crystal;
		titleLabel.text = proposalModel.approachString + "を取り消すと\n" + avatar.name + "の魅力が下がります";
		diamonLabel.text = needCrystal.ToString ();
	}

	public void OnCancelButton ()
	{
		if (onCancel != null) {
			onCancel (avatarModel, proposalModel);
		}
		closeSe = string.Empty; // proposeが成功しているため、SEはならさない
		Close ();
	}

	public void OnPayButton ()
	{
		LockButtons ();
		SingletonBehaviour<GameController>.Instance.TryConsumeCrystal (needCrystal, applyMethod => {
			if (onPay != null) {
				// apply時のダイヤモンド減少Animationのために座標も内包して返す
				System.Action<int, Vector3> t = (amount, pos) => { applyMethod (amount, pos); UnlockButtons(); Close (); };
				onPay (avatarModel, proposalModel, t);
			}
		},
		() => UnlockButtons());
	}

	#endregion

}
