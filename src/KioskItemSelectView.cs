/*
 * Fills the stock grid for listing, either from a list of items or from the costume collection,
 * and sets the title, count text and fill slider. Each created cell's tap is forwarded to
 * onSelectItem; only costume cells forward long presses, to onLongPressItem.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// 倉庫から屋台へ商品をを出品する際の、インベントリー選択画面
/// </summary>
public class KioskItemSelectView : MonoBehaviour
{
	[SerializeField]
	Prefab inventoryItemPrefab;		// 出品時のインベントリ
	[SerializeField]
	UILabel titleLabel;       		// 一覧のタイトル（衣服 or 家具 or 雑貨）
	[SerializeField]
	UILabel numLabel;        		// アイテムの数（○/○）
	[SerializeField]
	UISlider itemBar;         		// アイテムの数スライダー
	[SerializeField]
	UIGrid grid;		       		// 倉庫のグリッド

    public Action<KioskInventoryItem> onSelectItem;
    public Action<KioskInventoryItem, bool> onLongPressItem;

	#region Public method
	/// <summary>
	/// リスト初期化
	/// </summary>
	/// <param name="title">タイトル.</param>
	/// <param name="inventoryText">在庫数テキスト</param>
	/// <param name="sliderValue">スライダー値.</param>
	/// <param name="inventoryItems">インベントリアイテム.</param>
	public void Initialize(string title, string inventoryText, float sliderValue, List<ItemModel> inventoryItems) {
		// item inventory bar
		this.UpdateTitleView(title, inventoryText, sliderValue);
		// initialize inventory grid
		foreach(var it in inventoryItems) {
			// Items with no stock are skipped, and only products with a non-zero kioskMaxMoney get
			// a cell.
			if (it.amount == 0) {
				continue;
			} else if (it.MstProduct.kioskMaxMoney != 0) {
                GameObject gridItem = Util.InstantiateTo (this.grid.gameObject, this.inventoryItemPrefab);
                KioskInventoryItem controller = gridItem.GetComponent<KioskInventoryItem> ();
				// The cell is named by its id padded to four digits, e.g. 12 becomes "0012".
				controller.name = string.Format ("{0:0000}", it.mstItemId);
				controller.Initialize (it);
				// Item cells get no long-press handler, unlike costume cells.
				controller.OnTap = this.OnSelectItem;
			}
		}
		// Lays out the cells after all of them have been added.
		this.grid.Reposition ();
	}
	#endregion

	#region Inventory Initialize Public method
	/// <summary>
	/// インベントリ初期化
	/// </summary>
	/// <param name="title">タイトル.</param>
	/// <param name="inventoryText">在庫数テキスト</param>
	/// <param name="sliderValue">スライダー値.</param>
	/// <param name="inventoryCostumes">インベントリコスチューム.</param>
	public void Initialize(string title, string inventoryText, float sliderValue, CostumeItemCollection inventoryCostumes) {
		this.UpdateTitleView (title, inventoryText, sliderValue);
		this.InitializeCostumeGrid (inventoryCostumes);
	}
	#endregion
		
	#region Initialize Private method
	/// <summary>
	/// コスチュームグリッド初期化
	/// </summary>
	/// <param name="costumes">コスチュームリスト</param>
	void InitializeCostumeGrid(CostumeItemCollection costumes) {
		// No amount filter here: every costume in the collection gets a cell.
		foreach (var costume in costumes) {
            GameObject gridItem = Util.InstantiateTo (this.grid.gameObject, this.inventoryItemPrefab);
            KioskInventoryItem controller = gridItem.GetComponent<KioskInventoryItem> ();
			controller.Initialize (costume);
			controller.OnTap = this.OnSelectItem;
            controller.OnLongPress = this.OnLongPressItem;
			controller.name = string.Format ("{0:0000}", costume.MstCostumeId);
		}
		this.grid.Reposition ();
	}
	#endregion

	#region private method
	/// <summary>
	/// UIラベル更新
	/// </summary>
	/// <param name="title">タイトル.</param>
	/// <param name="inventoryText">在庫数テキスト</param>
	/// <param name="sliderValue">スライダー値.</param>
	void UpdateTitleView (string title, string inventoryText, float sliderValue) {
		this.titleLabel.text = title;
		this.numLabel.text = inventoryText;
		this.itemBar.value = sliderValue;
	}

	/// <summary>
	/// Forwards only when a listener is set, so cells created before one is assigned still forward
	/// to it later.
	/// </summary>
	void OnSelectItem(KioskInventoryItem item) {
		if (this.onSelectItem != null) {
			this.onSelectItem (item);
		}
	}

	void OnLongPressItem(KioskInventoryItem item, bool isDown) {
		if (this.onLongPressItem != null) {
			this.onLongPressItem (item, isDown);
		}
	}
	#endregion
}
