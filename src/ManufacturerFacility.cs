/*
 * Runs a production facility where one linked avatar makes items in slots. A home tap first
 * collects one finished slot. Otherwise it opens the production dialog for the linked avatar, or
 * an avatar picker whose choice opens that dialog. Linking, unlinking and restoring start or stop
 * the working animation, and completed production either refreshes the open dialog or hides the
 * slot tooltips. It also reads path vertices from a PathWithDirection component and mirrors them
 * when the facility faces back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// お菓子屋、工房、牧場をひとつにまとめるパーツ
/// </summary>
public class ManufacturerFacility : UtilityFacility
{
	/// <summary>
	/// Set on every OpenProduceDialog call. While it is non-null, OpenAvatarMenu does nothing and
	/// OnProduceCompleted refreshes it instead of closing UI.
	/// </summary>
	private ProduceItemChooseDialog produceDialog = null;
	/// <summary>
	/// Created once on the first OpenAvatarMenu call that reaches the picker, and reused after
	/// that.
	/// </summary>
	private AvatarSelectWindow avatarSelectWindow;

	//================================================================================
	// 触った時のイベント
	//================================================================================
	/// <summary>タッチ時、家ならタッチ時の挙動を返します</summary>
	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);

		// Away from home, only the base tap behaviour runs.
		if(!isHome) { return; }

		//Tutorial判定
		if(CheckOnTapTutorialTarget) { return; }

		//【完成済みのスロットがあれば回収処理】
		foreach(FacilitySlot slot in facilitySlots) {

			// Only the first completed slot is collected, and the return stops the same tap from
			// also opening production UI; a second tap handles the next slot.
			if(!slot.IsCompleted) { continue; }
			var result = slot.Collect();
			// A tutorial step counts only when Collect reports success.
			if(SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
				if(result) {
					SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
				}
			}
			return;
		}

		if(BelongMainAvatar != null) {
			//【生産処理】（作ってるアイテムがある場合はそっちの管理画面を出すだけ）
			OpenProduceDialog(BelongMainAvatar.ModelData);
		} else {
			// アバター選択画面を開く
			OpenAvatarMenu();
		}
	}

	/// <summary>リストア時</summary>
	public override void Restore()
	{
		base.Restore();

		// Restored facilities resume the working animation only while some slot is still in use.
		if(Model.IsExistUtilizingSlotModel) {
			StartWorkingAnimation();
		}
	}

	/// <summary>アバターをワープで移動してセットする</summary>
	/// <param name="avatarModel"> アバターのモデル</param>
	/// <param name="restore">復元</param>
	/// <param name="delaySeconds">ディレイ</param>
	/// <returns> アバターのAvatarControl </returns>
	public override AvatarControl LinkAvatar(AvatarModel avatarModel, bool restore, float delaySeconds = 0f)
	{
		AvatarControl avatar = base.LinkAvatar(avatarModel, restore, delaySeconds);

		// The avatar's animation is replaced by the category-specific working animation from
		// GetAvatarAnimation.
		avatar.OverrideAnimation(GetAvatarAnimation());

		// On restore the animation is left to Restore, which checks whether any slot is in use.
		if(restore == false) {
			StartWorkingAnimation();
		}

		return avatar;
	}

	private AvatarAnimation GetAvatarAnimation()
	{
		string avatarAnimationName;
		switch(Category) {
			case FacilityCategory.FeedMill:   avatarAnimationName = "WorkingFeedMill"; break;
			case FacilityCategory.Blacksmith: avatarAnimationName = "WorkingSmithy"; break;
			// Bakery and any category not listed share the generic manufacturer animation.
			case FacilityCategory.Bakery:
			default:                          avatarAnimationName = "WorkingManufacturer"; break;
		}
		return AvatarManager.Instance.FindAvatarAnimation(avatarAnimationName);
	}

	/// <summary>アバターをアンリンクする</summary>
	/// <param name="avatar">アバター</param>
	/// <param name="delaySeconds">タイミングを遅らせる時間</param>
	public override void UnlinkAvatar(AvatarControl avatar, float delaySeconds = 0f)
	{
		base.UnlinkAvatar(avatar, delaySeconds);
		// Runs after the base unlink so the animation stops once the avatar has left.
		EndWorkingAnimation();
	}

	/// <summary>製造完了時の処理</summary>
	public override void OnProduceCompleted()
	{
		// While slots are still in use the open dialog is refreshed through a coroutine; otherwise
		// every slot tooltip is hidden.
		if(IsExistUtilizingSlot()) {
			// スロットが残存している場合は生産ダイアログを更新する
			if(produceDialog != null) {
				StartCoroutine(produceDialog.InitializeProduce());
			}
		} else {
			// 残存していない場合はすべてのUIを非表示にする
			CloseAllRetainUI();
		}

		base.OnProduceCompleted();
	}

	/// <summary>各スロットのツールチップUIを全て非表示にする</summary>
	public override void CloseAllRetainUI()
	{
		foreach(FacilitySlot meslot in facilitySlots) {
			meslot.HideToolTip();
		}
	}

	/// <summary>
	/// 　アバターメニューを開く
	/// </summary>
	private void OpenAvatarMenu()
	{
		// A butler already linked here only gets a message and is never replaced through the
		// picker.
		if((BelongMainAvatar != null) && BelongMainAvatar.ModelData.IsButler) {
			ShowButlerHandoffMessage();
			return;
		}

		if(produceDialog != null) { return; }

		// 使役可能なアバターの一覧を取得する
		List<AvatarModel> list = AvatarManager.Instance.Workers.FindAll(a => a.Workable && a.IsAvailable && (!a.IsWorking()));

		// The list keeps only workers that are workable, available and not working; when it is
		// empty, a notice appears at the facility centre instead of the picker.
		if(list.Count == 0) {
			// 作業可能なアバターが一人もいない場合
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Localization.Get("DoseNotHaveAnyWorkableAvatar"), GetCenterPoint());
			return;
		}
		list = AvatarCollection.SortAvatarListToWork(list, Model.Mst);

		if(avatarSelectWindow == null) {
			avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
			// The final 1 lets the picker return a single avatar, and OnAvatarSelectDialogDecide
			// reads only its first entry.
			avatarSelectWindow.ReceiveSettings(MstData.name, DisplayNumType.Vitality, list, MstData, 1);
			avatarSelectWindow.onDecide = OnAvatarSelectDialogDecide;
		}
	}

	/// <summary>生産アイテムを開く</summary>
	private void OpenProduceDialog(AvatarModel avatarModel)
	{
		// Presents a new dialog on every call and registers it as toolTipUI so tooltip handling
		// targets it.
		produceDialog = SingletonBehaviour<UIManager>.Instance.PresentUI<ProduceItemChooseDialog>("ProduceItemChooseDialog");
		// このファシリティで製造できるレシピ一覧を取得
		MstItemRecipe[] recipes = MstItemRecipe.FindAllRecipeByFacilityID(Model.mstFacilityId);
		produceDialog.Initialize(this, recipes, avatarModel, facilitySlots);

		toolTipUI = produceDialog;
	}

	//================================================================================
	// アバターセレクトダイアログ
	//================================================================================
	/// <summary>アバター選択ダイアログで決定を押下した際の処理</summary>
	private void OnAvatarSelectDialogDecide(List<AvatarModel> list)
	{
		var model = list[0];
		OpenProduceDialog(model);
	}

    //頂点座標数を取得する
    public int GetVertexPropertyCount()
    {
        PathWithDirection Vertex = GetComponent<PathWithDirection>();
        // A facility without a PathWithDirection component reports zero vertices.
        if (Vertex == null)
        {
            return 0;
        }
        return Vertex.Count;
    }

    //ファシリティのベクタリストを呼び出す
    public VertexProperty GetVertexProperty(int index)
    {
        // 裏向きの時は左右を逆
        PathWithDirection Vertex = GetComponent<PathWithDirection>();
        VertexProperty prop = Vertex.GetProperty(index);
        // Facing back mirrors the facility, so Left and Right swap; vertices with any other
        // horizon value are returned unchanged.
        if (this.Direction == FacilityModel.Direction.Back)
        {
            if (prop.horizon == VertexProperty.Horizon.Left)
            {
                prop.horizon = VertexProperty.Horizon.Right;
            }
            else if (prop.horizon == VertexProperty.Horizon.Right)
            {
                prop.horizon = VertexProperty.Horizon.Left;
            }
        }
        return prop;
    }
}
