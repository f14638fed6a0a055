/*
 * Displays one avatar with its status icons. ReceiveSetting stores the model, the proposals and
 * the display options, then clears the previous avatar and every icon. When a model is given, it
 * acquires a new NGUI avatar under nguiAvatarPos and turns on the icons that match the avatar's
 * marriage, proposal, family-head and marriage-activity state. UpdateKonkatuIcon can later replay
 * the marriage-activity icon's animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIAvatar : MonoBehaviour {
	private AvatarModel avatar;
	private List<ProposalModel> proposals;
	private NGUIAvatarControl control;

	#region プロパティ

	public NGUIAvatarControl Control {
		get {
			return control;
		}
	}

	public GameObject NguiAvatarPos {
		get {
			return nguiAvatarPos;
		}
	}

	#endregion

	#region エディタで設定する

	[SerializeField]
	private GameObject nguiAvatarPos;

	[SerializeField]
	private GameObject iconOfferOfMarrige;	//結婚の申し込み？

	[SerializeField]
	private GameObject iconAgony;	//返事を延長する？

	[SerializeField]
	private GameObject iconFamilyHead;	//家長の釜

	[SerializeField]
	private GameObject iconMarried;	//結婚の指輪

	[SerializeField]
	private GameObject iconPropose;	//結婚を申し込み中の？

	[SerializeField]
	private GameObject iconKonkatu;	//婚活だよアイコン

	[SerializeField]
	private NGUIAvatarIcon avatarIcon;

	[SerializeField]
	private int depth = 250;

	[SerializeField]
	private Animator animatorKonkatu;

	#endregion
	#region 設定

	private bool flipAvatar;
	private bool forceAdultFlg;
	private AnimationStatus? animStatus;

	public void ReceiveSetting(AvatarModel avatarModel, List<ProposalModel> proposalModels = null, bool flip = false, AnimationStatus? anim = null, bool forceAdultFlg= false) {
		this.avatar = avatarModel;
		this.proposals = proposalModels;
		this.flipAvatar = flip;
		this.forceAdultFlg = forceAdultFlg;
		this.animStatus = anim;
		// Clearing first means a null model leaves the view empty instead of still showing the
		// previous avatar.
		AvatarHide();
		IconHide();
		if(avatar != null){
			InitialSetting();
		}
	}

	private void InitialSetting() {
		AvatarShow();
		IconShow();
	}

	#region Avatar表示関連

	private void AvatarShow() {
		var avatarManager = SingletonBehaviour<AvatarManager>.Instance;
		control = avatarManager.AcquireNGUIAvatar(avatar, this.nguiAvatarPos,depth, flipAvatar, forceAdultFlg);

		// An explicit animation state wins; without one, the control syncs its animation to the
		// model.
		if (animStatus != null)
			control.AnimationChange(animStatus.Value);
		else
			control.AnimationSync(avatar);
	}

	private void AvatarHide() {
		Util.DeleteAllChildren(nguiAvatarPos.transform);
	}
	#endregion
	#region アイコン表示関連

	private void IconShow() {
		// Being married suppresses all proposal icons. Otherwise, each sent proposal from this
		// avatar shows the propose icon, and each received proposal addressed to it shows the
		// agony icon when hesitant or the offer icon when pending.
		if(avatar.IsMarried){
			if (iconMarried != null){
				iconMarried.SetActive(true);
			}
		}
		else if (proposals != null) {
			foreach (var p in proposals) {
				if (p.IsSent) {
					if (p.fromAvatarId != avatar.id) continue;

					TryActive(iconPropose, true);
				} else if (p.IsReceived) {
					if (p.toAvatarId != avatar.id) continue;

					if (p.Hesitant) {
						TryActive(iconAgony, true);
					} else if (p.Pending) {
						TryActive(iconOfferOfMarrige, true);
					}
				}
			}
		}
		TryActive(iconFamilyHead, avatar.IsHead);
		TryActive(iconKonkatu, avatar.MarriageActivity);

		//アバターアイコンがある場合セットする
		if(avatarIcon != null){
			avatarIcon.SetNGUIAvatar(control);
		}
	}

	private void IconHide(){
		TryActive(iconOfferOfMarrige, false);
		TryActive(iconAgony, false);
		TryActive(iconFamilyHead, false);
		TryActive(iconMarried, false);
		TryActive(iconPropose, false);
		TryActive(iconKonkatu, false);
	}

	private void TryActive(GameObject obj, bool flag) {
		if (obj != null) {
			obj.SetActive(flag);
		}
	}
	#endregion

	#endregion

	#region Update
	/// <summary>
	/// Reads control without a check, so it is only valid after a non-null model has been shown.
	/// </summary>
	public bool IsReady {
		get {
			return control.IsReady;
		}
	}
	#region iconKonkatu のアニメ面倒なので決め打ちで。
	public void UpdateKonkatuIcon()
	{
		if (iconKonkatu == null || animatorKonkatu == null)
		{
			return;
		}

		// Clears the icon's children and forces it active, then plays the On or Off state by the
		// model's marriage activity; because it reads the avatar, ReceiveSetting must have been
		// given a model first.
		Util.DeleteAllChildren(iconKonkatu.transform);
		if (!iconKonkatu.activeSelf)
		{
			iconKonkatu.SetActive(true);
		}
		if (avatar.MarriageActivity)
		{
			animatorKonkatu.Play("On");
		}
		else
		{
			animatorKonkatu.Play("Off");
		}
	}
	#endregion
	#endregion
}
