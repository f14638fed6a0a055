/*
 * Production stock view for the apparel workshop. It treats its slot as an ApparelWorkshopSlot,
 * draws the producing costume's icon while the slot is utilizing, and always shows the slot's
 * progress tooltip.
 */
using UnityEngine;

public class CostumeStock : ProduceStock {

	public ApparelWorkshopSlot Slot
	{
		get {
			// This is an explicit cast, so a slot of another type throws here.
			return (ApparelWorkshopSlot)slot;
		}
	}

	/// <summary>
	/// 服を製作するサプライの天井になってるアイコン貼る
	/// </summary>
	public override void UpdateDropItemView ()
	{
		if(Slot == null) return;

		MstCostume mst = null;
		MstCostumeColor color = null;

		//稼働していたら製作中の服と色をセットする。
		if(Slot.IsUtilizing){
			mst = Slot.ProducingCostume;
			color = Slot.ProducingCostumeColor;
		}

		//服のアイコン書く
		if(mst != null && color != null){
			//シーン移動などで存在破棄されたらエラーが発生するので、ログに出力して制御を続けるようにする
			SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(CostumeModel.ThumbnailPath(mst.id,color.id),
				(sprite) =>{
				try {
					// this != null uses Unity's destroyed-object check, because the sprite can
					// arrive after the stock is gone.
					if(sprite != null && this != null) itemIcon.sprite2D = sprite;
				}catch{
					Debug.Log ("object has been destroyed");
				}
			});
		}


		//スロット状態で進捗ツールチップの出力が異なる
		Slot.ShowToolTipToApparel(remainingTimeRoot);
	}
}
