/*
 * Shows one required ingredient slot on the order board, either an item or a costume, with its
 * icon and count. The SetIcon overload that was last called fixes the mode, and OnPress reads that
 * mode to decide which detail popup to build. The popup is added under the nearest parent BaseUI
 * while the slot is held down. It is closed again on release or when the component is disabled.
 */
using UnityEngine;

public class OrderBoardConsumptionItem : MonoBehaviour {
	public GameObject CheckIcon;//クリアフラグ。
	public UI2DSprite ItemIcon;
	public UILabel NumLabel;

	//衣装用
	bool isCostume;
	/// <summary>
	/// Only meaningful while isCostume is true.
	/// </summary>
	int mstCostumeId;
	//必要アイテム用
	MstItem mstItem;
	/// <summary>
	/// Found lazily on the first press; popups are added under it and take their depth from it.
	/// </summary>
	BaseUI detailViewRootUI;
	CostumeDetailView costumeDetailView;
	InventoryItemDetailUI inventoryItemDetail;

	public void SetIcon(MstItem mstItem)
	{
		isCostume = false;
		this.mstItem = mstItem;
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(mstItem.imagePath, s =>
		{
			ItemIcon.sprite2D = s;
		});
	}

	public void SetIcon(int mstCostumeId, int mstCostumeColorId = 0)
	{
		isCostume = true;
		this.mstCostumeId = mstCostumeId;
		// The icon is cleared first so the previous sprite is not shown while the thumbnail loads.
		// The callback re-checks isCostume because the load can finish after SetIcon(MstItem) has
		// switched the slot to item mode.
		ItemIcon.sprite2D = null;
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(CostumeModel.ThumbnailPath(mstCostumeId, mstCostumeColorId), s =>
		{
			if(isCostume && ItemIcon != null)
				ItemIcon.sprite2D = s;
		});
	}

	public void OnPress(bool isDown)
	{
		if(isDown)
		{
			//detailViewRootUI の取得。
			if(detailViewRootUI == null)
				detailViewRootUI = GetComponentInParent<BaseUI>();

			//長押し開始で詳細表示。
			if(isCostume) OpenCostumeDetailView();
			else OpenInventoryItemDetail();
		}
		else
		{	//指を話したら消す。
			if(costumeDetailView != null)
				costumeDetailView.Close();
			if(inventoryItemDetail != null)
				inventoryItemDetail.Close();
		}
	}

	//油断して残しておくと変な問題がでるので念のため。
	void OnDisable()
	{
		if(costumeDetailView != null)
			costumeDetailView.Close();
		if(inventoryItemDetail != null)
			inventoryItemDetail.Close();
	}

	// 衣装詳細Viewを開く
	void OpenCostumeDetailView()
	{
		// A popup is generated only while the field is null, so repeated presses do not stack
		// extra views.
		if(costumeDetailView == null)
		{
			MstCostume mstCostume = MstCostume.FindByID(mstCostumeId);
			costumeDetailView = SingletonBehaviour<UIManager>.Instance.GenerateUI<CostumeDetailView>("CostumeDetailView");
			detailViewRootUI.AddChild(costumeDetailView);
			costumeDetailView.Initialize(mstCostume, transform, CostumeDetailView.ShowType.Ingredient);
			costumeDetailView.ChangePivot(CostumeDetailView.Pivot.Left);
			// Two above the root UI's depth, so the popup draws over the board.
			costumeDetailView.BaseDepth = detailViewRootUI.BaseDepth + 2;
			costumeDetailView.offset.x = -40;
			costumeDetailView.Open();
		}
	}

	//アイテム詳細Viewを開く。
	void OpenInventoryItemDetail()
	{
		if(inventoryItemDetail == null)
		{
			inventoryItemDetail = SingletonBehaviour<UIManager>.Instance.GenerateUI<InventoryItemDetailUI>("InventoryItemDetailUI");
			detailViewRootUI.AddChild(inventoryItemDetail);
			inventoryItemDetail.Initialize(mstItem, transform, new Vector3(-200, 0, 0));
			inventoryItemDetail.BaseDepth = detailViewRootUI.BaseDepth + 2;
			inventoryItemDetail.Open();
		}
	}
}
