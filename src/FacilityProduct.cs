/*
 * Shows a tappable product icon on the field and hands taps back to whoever created it. Each
 * Initialize variant sets the icon sprite, either directly or through an asynchronous AssetManager
 * load. Each then applies the sorting order and stores the tap callback. OnTap forwards to that
 * callback only when the tap happens on the home field.
 */
using UnityEngine;

public class FacilityProduct : FieldObject
{
	System.Action<FacilityProduct> callback;

	[SerializeField]
	SpriteRenderer icon;

	[SerializeField]
	Sprite tutorReportSprite;

	/// <summary>
	/// Assigns the given sprite synchronously, so the icon is ready when the method returns.
	/// </summary>
	public void Initialize(Sprite sprite, int orderInLayer, System.Action<FacilityProduct> callback)
	{
		this.icon.sprite = sprite;
		SetOrderInLayer(orderInLayer);
		this.callback = callback;
	}

	public void Initialize(MstCostume mstCostume, MstCostumeColor mstCostumeColor, int orderInLayer, System.Action<FacilityProduct> callback)
	{
		// A missing costume or color master falls back to id 0 when the thumbnail path is built.
		int costumeId = 0;
		int colorId = 0;
		if (mstCostume != null) {
			costumeId = mstCostume.id;
		}
		if (mstCostumeColor != null) {
			colorId = mstCostumeColor.id;
		}
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(CostumeModel.ThumbnailPath(costumeId, colorId), (sprite) => {
			// The load finishes later, so the renderer may already be destroyed by then, and a
			// null sprite keeps whatever icon is showing.
			if (sprite != null && this.icon != null) {
				this.icon.sprite = sprite;
			}
		});

		SetOrderInLayer(orderInLayer);
		this.callback = callback;
	}

	public void Initialize(MstItem mstItem, int orderInLayer, System.Action<FacilityProduct> callback)
	{
		// The sprite is assigned only when the load callback runs, so until then the icon keeps
		// its previous sprite.
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(mstItem.imagePath, (sprite) => {
			this.icon.sprite = sprite;
		});
		SetOrderInLayer(orderInLayer);
		this.callback = callback;
	}

	public void InitializeTutorReport(int orderInLayer, System.Action<FacilityProduct> callback)
	{
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>("Icons/Item/item_0011", (sprite) => {
			this.icon.sprite = sprite;
		});
		SetOrderInLayer(orderInLayer);
		this.callback = callback;
	}

	/// <summary>
	/// トロフィーの設定を行います
	/// </summary>
	/// <param name="orderInLayer">Order in layer.</param>
	/// <param name="trophy">Trophy enum.</param>
	/// <param name="callback">On tap callback.</param>
	public void InitializeMvpTrophy(int orderInLayer, BusinessRequestHelperModel.Trophy trophy, System.Action<FacilityProduct> callback)
	{
		string path = null;

		switch (trophy) {
			case BusinessRequestHelperModel.Trophy.Gold:
				path = "Icons/Item/Item_0012";
			break;

			case BusinessRequestHelperModel.Trophy.Silver:
				path = "Icons/Item/Item_0013";
			break;
		}

		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(path, (sprite) => {
			this.icon.sprite = sprite;
		});
		SetOrderInLayer(orderInLayer);
		this.callback = callback;
	}

	public override void OnTap(bool isHome)
	{
		if (!isHome) {
			return;
		}
		callback.Invoke(this);
	}
}
