/*
 * One selectable cell in the stock list used to put products on a stall. It drives either an item
 * controller found on the same GameObject or a costume controller created once under
 * costumeIconPos. Each Initialize overload clears the other controller, so only the property
 * matching the overload used may be read. Taps and long presses are forwarded through OnTap and
 * OnLongPress.
 */
using UnityEngine;

using System;

/// <summary>
/// 屋台商品を出品する際の倉庫アイテム
/// </summary>
public class KioskInventoryItem : MonoBehaviour
{
	[SerializeField]
	Prefab costumePrefab;								// コスチュームアイコンのprefab
	[SerializeField]
	GameObject costumeIconPos;                          // コスチュームアイコンの座標
	[SerializeField]
	GameObject selectItem;								// 商品のカーソル
	[SerializeField]
	UILongPress	longPress;								//ロングプレス

	/// アイテムインベントリコントローラ
	InventoryItem inventoryItem;
	InventoryCostumeItem inventoryCostumeItem;		// コスチューム用のコントローラ

	/// タップされたイベント
	public Action<KioskInventoryItem> OnTap;
	/// <summary>
	/// The bool is true when a long press starts and false when it ends by release or drag.
	/// </summary>
	public Action<KioskInventoryItem, bool> OnLongPress;

	bool longPressing;									//ロングプレス中か？

	/// <summary>
	/// アイテムモデル取得
	/// </summary>
	/// <value>アイテム情報</value>
	public ItemModel ItemModel {
		get {
			return this.inventoryItem.Item;
		}
	}

	/// <summary>
	/// コスチュームモデル取得
	/// </summary>
	/// <value>コスチューム情報</value>
	public CostumeItemModel CostumeItemModel {
		get {
			return this.inventoryCostumeItem.CostumeItem;
		}
	}

	#region Public Method
	/// <summary>
	/// アイテムコントローラ初期化
	/// </summary>
	/// <param name="item">アイテム情報</param>
	public void Initialize(ItemModel item) {
		// The item controller must be a component on this same GameObject.
		this.inventoryItem = GetComponent<InventoryItem> ();
		this.inventoryItem.Initialize (item);

		// コスチューム
		this.inventoryCostumeItem = null;
	}

	/// <summary>
	/// コスチュームコントローラ初期化
	/// </summary>
	/// <param name="costume">コスチューム情報</param>
	public void Initialize(CostumeItemModel costume) {
		InstantiateCostumeItem (costume);
		this.inventoryCostumeItem.Initialize (costume);

		this.inventoryItem = null;
	}

	/// <summary>
	/// The costume icon is instantiated only on first use; later initializations reuse the same
	/// instance.
	/// </summary>
	void InstantiateCostumeItem(CostumeItemModel costume){
		if (this.inventoryCostumeItem == null) {
			GameObject tempCostumeIcon = Util.InstantiateTo (this.costumeIconPos, this.costumePrefab);
			this.inventoryCostumeItem = tempCostumeIcon.GetComponent<InventoryCostumeItem> ();
		}
	}

	/// <summary>
	/// 屋台アイテムをタップしたら
	/// </summary>
	public void KioskSelectItem(){
		this.SetActiveSelectCursor (true);
		if (this.OnTap != null) {
			this.OnTap (this);
		}
	}

	/// <summary>
	/// 選択カーソルのアクティブを切り替える
	/// </summary>
	/// <param name="isActive">選択カーソル適応</param>
	public void SetActiveSelectCursor(bool isActive) {
		this.selectItem.SetActive (isActive);
	}

	/// <summary>
	/// 長押しイベント
	/// </summary>
	/// <param name="pressedTime">押している時間</param>
	public void LongPressEvent(float pressedTime){
		// The flag lets release or drag report the end of the long press exactly once.
		this.longPressing = true;
		if (this.OnLongPress != null) {
			this.OnLongPress (this, true);
		}
	}

	/// <summary>
	/// Releasing ends any active long press and re-enables long-press detection that a drag may
	/// have switched off; nothing happens without a longPress component.
	/// </summary>
	void OnPress(bool isDown){
		if (this.longPress == null) {
			return;
		}

		if (!isDown) {
			if (this.longPressing) {
				this.longPressing = false;
				if (this.OnLongPress != null) {
					this.OnLongPress (this, false);
				}
			}
			this.longPress.enabled = true;
		}
	}
	
	void OnDrag(){
		if (this.longPress == null) {
			return;
		}

		if (this.longPressing) {
			this.longPressing = false;
			if (this.OnLongPress != null) {
				this.OnLongPress (this, false);
			}
		}
		// Dragging cancels the long press and disables detection until the next release, so
		// scrolling the grid does not start one.
		this.longPress.enabled = false;
	}
	#endregion
}
