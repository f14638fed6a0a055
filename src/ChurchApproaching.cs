/*
 * Shows one church list row for an avatar that already has a proposal under way. It reuses the
 * shared row setup in the base class, then sets a label and icons from the proposal: the label
 * shows only for the arranged approach, and a heart and right arrow or an agony icon and left
 * arrow show depending on whether the partner is hesitating. It also fills a pair of icons with
 * the own and partner avatars. Its button hands the row back to whatever callback the owner
 * assigned.
 */
using UnityEngine;


public class ChurchApproaching : ChurchContentBase
{
	[SerializeField]
	private GameObject arrangedMarriageLabel;		// 結婚相手を頼んでいる場合のみ表示する

	[SerializeField]
	private GameObject heart;

	[SerializeField]
	private GameObject agonyIcon;

	[SerializeField]
	private GameObject	arrowRight;

	[SerializeField]
	private GameObject	arrowLeft;


	// アプローチ相手のアバター
	[SerializeField]
	private GameObject		thumbnailObj;

	// 自分のアバターアイコン
	[SerializeField]
	private NGUIAvatarIcon	ownAvatarIcon;
	
	[SerializeField]
	private NGUIAvatarIcon	partnerAvatarIcon;

	// アプローチ相手先のAvatar情報
	protected NGUIAvatarControl partnerControl;


	/// <summary>
	/// 先方に結婚するための指輪を持って向かっている
	/// </summary>
	/// <param name="n">表示する何番目か.</param>
	/// <param name="avatar">Avatar.</param>
	public void Initialize(int n, AvatarModel avatar, ProposalModel proposal)
	{
		base.Initialize (n, avatar);

		// Only the Arranged approach shows the arranged-marriage label; other approach kinds hide
		// it.
		bool isArrangedType = proposal.approach == ProposalModel.Approach.Arranged;

		this.arrangedMarriageLabel.SetActive (isArrangedType);

		// The two icon pairs are driven by the same flag, so exactly one of each pair is visible
		// at a time.
		this.heart.SetActive (proposal.Hesitant == false);
		this.agonyIcon.SetActive (proposal.Hesitant == true);

		this.arrowRight.SetActive (proposal.Hesitant == false);
		this.arrowLeft.SetActive (proposal.Hesitant == true);

		// The partner avatar is acquired only when the proposal names a target with an id;
		// otherwise partnerControl keeps whatever value it already had, and that value is still
		// passed to the partner icon below.
		if(proposal.toAvatar != null && proposal.toAvatar.id != null)
		{
			this.partnerControl = AvatarManager.Instance.AcquireNGUIAvatar(proposal.toAvatar, thumbnailObj, 0, false, false);
		}

		// ownControl was filled by the base Initialize above, so the base call must come first.
		this.ownAvatarIcon.SetNGUIAvatar(ownControl);
		this.partnerAvatarIcon.SetNGUIAvatar(partnerControl);
	}


	// 先方への挨拶ボタン
	public void OnApproachingButton()
	{
		// The callback is optional; with none assigned the press does nothing.
		if (this.onApproachingButton != null)
		{
			this.onApproachingButton (this, this.avatarModel);
		}
	}
}
