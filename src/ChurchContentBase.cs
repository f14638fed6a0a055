/*
 * Common base for every row in the church avatar list. Initialize is protected, so each derived
 * row calls it first with the row index and the avatar. It fills the name, age, gender,
 * family-head and marriage-activity displays, and it caches the avatar view's control in
 * ownControl for the derived rows' icons. The four public callbacks are filled in by the owning
 * list. Each derived row fires one of them from its button, passing itself and its avatar.
 */
using UnityEngine;
using System;

///<summary>
///教会のアバター一覧の項目(Control含む）
///</summary>
public class ChurchContentBase : MonoBehaviour
{
	[SerializeField]
	protected UIAvatarView	avatarView;

	[SerializeField]
	protected UILabel		nameLabel;

	[SerializeField]
	protected UILabel 		ageLabel;

	// 性別（男）
	[SerializeField]
	private GameObject	maleIcon;

	// 性別（女）
	[SerializeField]
	private GameObject	femaleIcon;

	[SerializeField]
	protected GameObject	familyHeadIcon;

	// 今結婚活動中かどうか（活動中じゃないならアイコンは表示しない）
	[SerializeField]
	private GameObject	konkatuIcon;

	// 何番目か
	public int num;

	// 項目に対応したAvatar
	public AvatarModel	avatarModel;

	/// <summary>
	/// Taken from avatarView during Initialize; derived rows pass it to their own-avatar icons, so
	/// it is only set after the base Initialize has run.
	/// </summary>
	protected NGUIAvatarControl ownControl;


	public Action<ChurchContentBase, AvatarModel> onApproachingButton;		// 「先方への挨拶」ボタン
	public Action<ChurchContentBase, AvatarModel> onArrangedMarriageButton;	// 「結婚相手の選択」を頼むボタン
	public Action<ChurchContentBase, AvatarModel> onExtendInventoryButton;	// 「もっと見合い席を作る」ボタン
	public Action<ChurchContentBase, AvatarModel> onHeartBrokenButton;		// 「あきらめていない」ボタン

	/// <summary>
	/// Avatars the infomation.
	/// </summary>
	/// <param name="n">表示する何番目か.</param>
	/// <param name="avatar">Avatar情報.</param>
	protected void Initialize(int n, AvatarModel avatar)
    {
		this.num = n;
		this.avatarModel = avatar;

		// The view is built first because its Control is read on the next line.
		this.avatarView.Initialize(this.avatarModel, true, AnimationStatus.Idle, false);
		this.ownControl = avatarView.Control;

		// 名前、年齢
		this.nameLabel.text = avatarModel.name;
		// Appends the years suffix to the text from AgeToString.
		this.ageLabel.text = avatarModel.AgeToString() + "歳";

		// 性別
		if (avatar.gender == AvatarModel.Gender.Male)
		{
			this.maleIcon.SetActive(true);
			this.femaleIcon.SetActive(false);
		}
		else
		{
			this.maleIcon.SetActive(false);
			this.femaleIcon.SetActive (true);
		}

		// 家族の長アイコン
		this.familyHeadIcon.SetActive(avatarModel.IsHead);

		// 結婚したがっているアイコン
		this.konkatuIcon.SetActive(avatarModel.MarriageActivity);
    }
}
