/*
 * Shows an avatar's four ability descriptions and, once the avatar is clarified, their numeric
 * values, with buttons to clarify it for crystals or to use a power-up item. One of three public
 * ReceiveSettings overloads picks the context (own home, a neighbor's avatar, or the outskirts),
 * decides whether only the single clarify button or the grouped buttons show, and fills the
 * labels. Clarify goes through the neighbor API when a neighbor user id is stored and through the
 * model otherwise. Success charges the crystals and reveals the numbers; failure shows a dialog
 * that closes the crystal window.
 */
using UnityEngine;

public class UIAvatarAbilities : MonoBehaviour
{
	/// <summary>
	/// Minus one means the avatar is not a neighbor's; any value of zero or more routes
	/// clarification through NeighborModel.Clarify.
	/// </summary>
	private int neighborUserId;
	private AvatarModel avatarModel;
	/// <summary>
	/// Set only by the outskirts overload; it is the avatar shown in the refusal message when an
	/// NPC without an id is clarified.
	/// </summary>
	private AvatarModel myAvatarModel;

	#region エディタ設定項目
	[SerializeField]
	private UILabel[] descriptionLabel;	//0:知力 1:体力 2:魅力 3:性格で略

	[SerializeField]
	private UILabel[] paramLabel;	//0:知力 1:体力 2:魅力 3:性格で略

	[SerializeField]
	private GameObject singleClarifyButton;	//単体の見極めるボタン

	[SerializeField]
	private GameObject buttonContents;	//見極めると、道具を使うのボタンをまとめた親

	[SerializeField]
	private GameObject clarifyButton;	//見極めるボタン

	[SerializeField]
	private GameObject usePowerUpButton;	//道具を使うボタン
	#endregion
	#region メンバー変数・プロパティ
	private UsePowerUpItemWindow powerUpWindow;
	private AvatarDetailPanel selectAvatarDetail;

	public AvatarDetailPanel SelectAvatarDetail {
		set{ selectAvatarDetail = value; }
		get{ return selectAvatarDetail; }
	}
	#endregion
	#region 決定ハンドル
	private bool hasClarify = false;
	#endregion
	#region Event
	/// <summary>
	/// アバターのステータスが更新された場合のイベント。<br />
	/// AvatarModelを引数に取る
	/// </summary>
	public System.Action<AvatarModel> onUpdateStatus;
	/// <summary>
	/// UsePowerUpItemWindow(道具を使う)が閉じられたイベント。<br />
	/// 現状、更新後の能力値を見たいがために、このイベントを取っている。<br />
	/// MyCustomAvatarButtonController.cs から参照
	/// </summary>
	public System.Action onPowerUpWindowClose;
	#endregion
	#region 設定可能項目
	/// <summary>
	/// 自分の家のアバターのステータス設定
	/// </summary>
	public void ReceiveSettings(AvatarModel avatar, bool hasClarify)
	{
		this.avatarModel = avatar;
		this.hasClarify = hasClarify;

		neighborUserId = -1;
		// The grouped buttons show only at home, for a non-dummy avatar that is not an id-less
		// NPC, with a detail panel set and outside the tutorial; if any of these fails, only the
		// single clarify button shows.
		bool isSingleButton = !IngameController.IsHome || avatar.dummy || (avatar.origin == AvatarModel.Origin.Npc && avatar.id == null) || selectAvatarDetail == null || SingletonBehaviour<TutorialManager>.Instance.InTutorial;
		ReceiveSettings(isSingleButton);

		AbilityStartSet(hasClarify);
	}

	/// <summary>
	/// 近所の人のアバターのステータス設定
	/// </summary>
	public void ReceiveSettings(int userId, AvatarModel avatar, bool hasClarify)
	{
		this.avatarModel = avatar;
		this.hasClarify = hasClarify;

		this.neighborUserId = userId;

		bool isSingleButton = true;	// 必ず見極めるのみ表示
		ReceiveSettings(isSingleButton);
	}

	/// <summary>
	/// 郊外のアバターのステータス設定
	/// </summary>
	public void ReceiveSettings(AvatarModel avatar, bool hasClarify, AvatarModel myAvatar)
	{
		this.avatarModel = avatar;

		this.hasClarify = hasClarify;

		this.neighborUserId = -1;

		this.myAvatarModel = myAvatar;

		bool isSingleButton = true;	// 必ず見極めるのみ表示
		ReceiveSettings(isSingleButton);
	}

	/// <summary>
	/// Sets button visibility before AbilityStartSet, because ClarifyButtonTapCheck checks whether
	/// buttonContents is active to choose which clarify button to toggle.
	/// </summary>
	private void ReceiveSettings(bool isSingleButton)
	{
		singleClarifyButton.SetActive(isSingleButton);
		if (this.buttonContents != null)
		{
			this.buttonContents.SetActive(!isSingleButton);
		}

		AbilityStartSet(hasClarify);
	}

	private void AbilityStartSet(bool hasClarify)
	{
		this.descriptionLabel[0].text = this.avatarModel.IntelligenceText;
		this.descriptionLabel[1].text = this.avatarModel.VitalityText;
		this.descriptionLabel[2].text = this.avatarModel.CharmText;
		this.descriptionLabel[3].text = this.avatarModel.PersonalityText;

		//見極められるかの判定
		ClarifyButtonTapCheck(hasClarify);
		//ジュエル能力改善ボタンを押せるかの判定
		if (this.usePowerUpButton != null)
		{
			UsePowerUpButtonTapCheck();
		}
	}
	#endregion

	#region アバター見極め
	private void PopupCannotClarify() {
		AvatarCommentWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
		window.Initialize(this.avatarModel, this.avatarModel.CannotClarifyMessage, Localization.Get("AvatarCommentWindow.CannotClarify.Text"), AnimationStatus.Idle);
	}

	/// <summary>
	/// 道具を使うボタンが押された
	/// </summary>
	public void OnUsePowerUpButtonTap()
	{
		// Only one power-up window is opened while the stored reference is non-null; Unity's null
		// comparison also treats a destroyed window as null.
		if(this.powerUpWindow != null) 
			return;
		
		this.powerUpWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<UsePowerUpItemWindow>("UsePowerUpItemWindow");
		this.powerUpWindow.Initialize(UsePowerUpItemWindow.ItemType.Skill, this.avatarModel);
		this.powerUpWindow.onPowerUp = (AvatarModel avatar, MstItem mstItem, AvatarModel.PowerupResult result) => {
			this.avatarModel = avatar;
			// The effect value is the result's upper value for ability items, the item's power for
			// skill items, and 0 otherwise; showing it needs selectAvatarDetail to be set.
			int value = 0;
			if(mstItem.IsAbilityItem) {
				value = result.upperValue;
			} else if(mstItem.IsSkillItem) {
				value = mstItem.power;
			}
			this.selectAvatarDetail.ShowPowerUpEffect(ItemHelper.PowerUpLabel(mstItem), value);
			ClarifyButtonTapCheck(this.hasClarify);
			this.descriptionLabel[0].text = this.avatarModel.IntelligenceText;
			this.descriptionLabel[1].text = this.avatarModel.VitalityText;
			this.descriptionLabel[2].text = this.avatarModel.CharmText;
			this.descriptionLabel[3].text = this.avatarModel.PersonalityText;

			// Invoked without a null check, so a listener must be assigned before a power-up
			// completes.
			this.onUpdateStatus(avatarModel);
		};
		this.powerUpWindow.onConflictDialogClose = () => {
			if (this.onPowerUpWindowClose != null) {
				this.onPowerUpWindowClose();
			}
		};
	}

	/// <summary>
	/// 見極めるボタンが押された
	/// </summary>
	public void OnClarifyButtonTap()
	{
		// Only avatars whose npc flag is MstAvatar.Npc.YES go on; any other value shows the
		// cannot-clarify popup.
		if (this.avatarModel.npc != MstAvatar.Npc.YES) {
			PopupCannotClarify ();
			return;
		}
		// An NPC avatar model without an id is refused with a fixed comment shown from
		// myAvatarModel, and no crystals are charged.
		if (this.avatarModel is NpcAvatarModel && this.avatarModel.id == null)
		{
			AvatarCommentWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow>("AvatarCommentWindow");
			window.Initialize(this.myAvatarModel, "友達は\n数値で\n測れないよ", "見極めを拒否られました", AnimationStatus.Idle);
			return;
		}
		int needCrystal = CrystalCalculator.AvatarClarify;
		UseDiamondWindow window2 = UseDiamondWindow.Generate(Localization.Get("AvatarClarify.UseDiamondWindow.Message"), needCrystal, Localization.Get("AvatarClarify.UseDiamondWindow.OK"), Localization.Get("AvatarClarify.UseDiamondWindow.Cancel"), string.Empty);
		window2.onUseCrystal = (applyMethod) =>
		{
			// The callback can arrive after this component is destroyed; Unity's overloaded null
			// comparison detects that and skips the work.
			if (this == null)
			{
				return;
			}
			if (this.neighborUserId >= 0)
			{
				NeighborModel.Clarify(this.neighborUserId, this.avatarModel, () =>
				{
					if (this == null)
					{
						return;
					}
					ClarifySuccess(needCrystal, applyMethod);
				}, delegate(string error)
				{
					// On failure the error key is localized into a dialog whose OK closes the
					// crystal window.
					ClarifyConflict(error, delegate
					{
						window2.Close();
					});
				});
			}
			else
			{
				this.avatarModel.Clarify( delegate
				{
					if (this == null)
					{
						return;
					}
					ClarifySuccess(needCrystal, applyMethod);
				}, delegate(string error)
				{
					ClarifyConflict(error, delegate
					{
						window2.Close();
					});
				});
			}
		};
	}

	private void ClarifySuccess(int needCrystal, System.Action<int, Vector3> applyMethod)
	{
		if (applyMethod != null)
		{
			// Passes the spent amount and a zero position to the crystal window's apply callback
			// before marking the model clarified.
			applyMethod(needCrystal, Vector3.zero);
		}
		this.avatarModel.clarified = true;
		ShowParameter();
	}

	private void ClarifyConflict(string error, System.Action onOK)
	{
		ConfirmDialog confirmDialog = ConfirmDialog.Generate(Localization.Get(error), Localization.Get("UIAvatarAbilities.Clarify.OK"), null, null, false);
		confirmDialog.onOK = delegate(ConfirmDialog dialog)
		{
			onOK();
		};
	}

	/// <summary>
	/// 見極める系のボタンを押せるかの判定
	/// </summary>
	private void ClarifyButtonTapCheck(bool hasClarify)
	{
		// Numbers show only when clarifying is allowed and the avatar is already clarified or
		// retired. Example: clarified true with hasClarify false falls to the else branch, which
		// hides the clarify buttons and blanks every parameter label.
		if ((this.avatarModel.clarified || this.avatarModel.retired) && hasClarify)
		{
			ShowParameter();
		}
		else
		{
			// When the grouped buttons are visible, the grouped clarify button is used and the
			// single one is hidden.
			if (this.buttonContents != null && this.buttonContents.activeSelf)
			{
				this.singleClarifyButton.SetActive(false);
				this.clarifyButton.SetActive(hasClarify);
			}
			else
			{
				this.singleClarifyButton.SetActive(hasClarify);
			}
			foreach (var p in this.paramLabel)
			{
				p.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// 使うボタンを押せるかの判定
	/// </summary>
	private void UsePowerUpButtonTapCheck()
	{
		// Retired avatars get no power-up button; all others get it when it is assigned.
		if(this.avatarModel.retired){
			HideUsePowerUpBotton();
		}
		else{
			ShowUsePowerUpBotton();
		}
	}

	private void ShowParameter()
	{
		//数値見えたんじゃ、もういらんじゃろ
		singleClarifyButton.SetActive(false);
		if(this.clarifyButton != null) {
			this.clarifyButton.SetActive(false);
		}
		// Writes the raw ability values in the same 0 to 3 order as the description labels.
		paramLabel[0].text = avatarModel.ability.intelligence.ToString();
		paramLabel[1].text = avatarModel.ability.vitality.ToString();
		paramLabel[2].text = avatarModel.ability.charm.ToString();
		paramLabel[3].text = avatarModel.ability.personality.ToString();
	}

	public void HideClarifyButton()
	{
		this.singleClarifyButton.SetActive(false);
		this.clarifyButton.SetActive(false);
	}

	public void ShowUsePowerUpBotton()
	{
		if(this.usePowerUpButton != null)
		{
			usePowerUpButton.SetActive(true);
		}
	}

	public void HideUsePowerUpBotton()
	{
		if(this.usePowerUpButton != null)
		{
			usePowerUpButton.SetActive(false);
		}
	}
	#endregion
}
