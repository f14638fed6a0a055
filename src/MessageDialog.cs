/*
 * Shows a letter's body and, the first time an unread letter is opened, claims its attachments.
 * Initialize stores the model; if the letter is unread, it marks it read, lowers the unread
 * counter and calls Receive. The Receive callback grants decorations, items or costume patterns,
 * money and crystal, launching a homing icon with a follow effect for each. Start draws the body
 * from the stored model. OK navigates back. Delete asks for confirmation, then destroys the
 * letter, calls the delete listener and navigates back.
 */
using UnityEngine;
using System;

public class MessageDialog : WindowUI {
	private LetterModel mailboxModel;

	private const string TypeCostumePattern = "CostumePattern";

	private const int facilityReapUIPanelDepth = 100;

	[SerializeField]
	private UILabel bodyLabel;

	private Action onDeleteListener;

	[SerializeField]
	private GameObject effectPos;
	
	/// <summary>
	/// 削除時のリスナー
	/// </summary>
	public Action OnDeleteListener {
		set {
			this.onDeleteListener = value;
		}
	}

	void Start () {
		this.UpdateView ();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="model">タイトル、本文、アイテム等</param>
	public void Initialize (LetterModel model) {
		this.mailboxModel = model;
		if (!this.mailboxModel.read) {
			this.PresentRecieve ();
		}
	}	

	/// <summary>
	/// 受取処理
	/// </summary>
	private void PresentRecieve() {
		HomingIcon homingIcon = null;
		// Every reward icon starts from this same origin. homingIcon is reused for each reward in
		// turn.
		Vector3 originPos = Vector3.zero;
		
		// Marked read and counted down before Receive, whatever its callback later does. Opening
		// the same model again therefore does not claim a second time.
		this.mailboxModel.read = true;
		IngameController.Instance.User.popularity.unreadLetterCount--;

		this.mailboxModel.Receive (delegate (LetterModel receivedModel) {
			// All grants sit inside this check, including the money and crystal additions, so none
			// happen when AlreadyDestroyed returns true.
			if (!this.AlreadyDestroyed ()) {
				//報酬系

				if(receivedModel.decorationFacilities != null) {
					foreach (FacilityModel model in receivedModel.decorationFacilities) {
					SingletonBehaviour<FacilityManager>.Instance.AddPresentDecoration(model);
				}
					// The shop entry is looked up by facility id, falling back to 0 when the id is
					// null. The icon amount likewise falls back to 0.
					MstShop decoration = MstShop.FindByFacilityID (receivedModel.mstDecorationFacilityId ?? 0);
				homingIcon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingDecorationIcon (originPos, decoration.imagePath, receivedModel.mstDecorationFacilityAmount ?? 0);
					this.HomingEffectSet(homingIcon);
					ShopStorage.Record (decoration);
					IngameController.Instance.IngameUIRoot.Shop.UpdateMenuItem();
				}

				if (receivedModel.mstItemId != null) {
					// itemId holds mstItemAmount, or 0 when that is null, and is passed as the
					// second argument below.
					int itemId = receivedModel.mstItemAmount ?? 0;
					MstItem item = MstItem.FindByID ((int) receivedModel.mstItemId);
					// Any item type containing "CostumePattern" anywhere in its string goes
					// through the costume pattern path.
					bool isCostumePattern = item.type.IndexOf (TypeCostumePattern) > -1;
					if (isCostumePattern) {
						homingIcon = IngameController.Instance.ObtainCostumePatternWithHomingIcon (item, itemId, originPos);
					} else {
						homingIcon = IngameController.Instance.ObtainItemWithHomingIcon (item, itemId, originPos);
					}
					this.HomingEffectSet(homingIcon);
				}

				if (receivedModel.money != null) {
					// The null check above means the ?? 0 fallback never applies here; the same is
					// true for crystal.
					int moneyAmount = receivedModel.money ?? 0;
					SingletonBehaviour<GameController>.Instance.User.Money += moneyAmount;
					homingIcon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon (originPos, moneyAmount);
					this.HomingEffectSet(homingIcon);
				}

				if (receivedModel.crystal != null) {
					int crystalAmount = receivedModel.crystal ?? 0;
					SingletonBehaviour<GameController>.Instance.User.Crystal += crystalAmount;
					homingIcon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIcon (originPos, crystalAmount);
					this.HomingEffectSet(homingIcon);
				}
			}
		});
	}

	/// <summary>
	/// OKボタンを押下した時の処理
	/// </summary>
	public void OnOKButton ()
	{
		this.navigation.Back (true);
	}

	/// <summary>
	/// 削除ボタンを押下した時の処理
	/// </summary>
	public void OnDeleteButton ()
	{
		ConfirmDialog dialog = ConfirmDialog.Generate (Localization.Get ("MessageDialog.Message"), Localization.Get ("MessageDialog.Message.Ok"), Localization.Get ("MessageDialog.Message.Cancel"));
		// Only confirming does anything; cancelling leaves the letter in place.
		dialog.onOK = delegate(ConfirmDialog d) {
			this.mailboxModel.Destroy(null);
			if (this.onDeleteListener != null) {
				this.onDeleteListener.Invoke();
			}
			// The delete listener runs before navigating back. MailboxWindow therefore rebuilds
			// its list while this dialog still exists.
			this.navigation.Back (true);
		};
	}

	/// <summary>
	/// 画面の表示を更新
	/// </summary>
	private void UpdateView ()
	{
		// NGUI color tags: [000000] makes the body black and [-] restores the previous color.
		this.bodyLabel.text = "[000000]" + this.mailboxModel.message + "[-]";
	}
	
	//演出呼び出し
	//コンポーネントの追加
	private void HomingEffectSet(HomingIcon icon)
	{
		// Gives every reward icon's panel the same depth, 100.
		icon.FacilityPanel.depth = facilityReapUIPanelDepth;
		GameObject prefab = SingletonBehaviour<SharedPrefab>.Instance.Find ("UIEffFollow");
		// The UIEffFollow prefab is instantiated under the icon's GameObject.
		Util.InstantiateTo(icon.gameObject, prefab);
	}
}
