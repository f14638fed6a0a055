/*
 * Shows the product selected for listing and holds the quantity and unit price the player adjusts.
 * UpdateView loads limits and defaults from the product master; the plus and minus handlers change
 * values in steps that grow with press time, clamped to their bounds. SellPrice gives unit price
 * times quantity, and ResetView zeroes everything.
 */
using UnityEngine;

/// <summary>
/// 倉庫アイテムの詳細を表示
/// </summary>
public class KioskItemSelectDetails : MonoBehaviour
{
	#region Edito
	[SerializeField]
	UI2DSprite detailIcon;       				// アイテム詳細画像

	[SerializeField]
	UILabel numLabel;        					// 商品の数(表示用)

	[SerializeField]
	UILabel moneyLabel;       					// 販売金額(表示用)

	[SerializeField]
	UILabel moneyNoticeLabel;					// 販売金額の可変不可アナウンスの表示

	[SerializeField]
	UIButton moneyMinusButton;					// ボタン無効処理用

	[SerializeField]
	UIButton moneyPlusButton;					// ボタン無効処理用
	#endregion

	/// アイテム画像ファイル名
	string detailIconName;

	/// 倉庫のアイテムの数
	int itemCount;

	/// 販売商品の最低金額
	int minMoney;
	/// 販売商品の最高金額
	int maxMoney;

	/// 数値
	int numCount;
	/// 金額
	int price;

	#region Property
	/// <summary>
	/// 商品の数
	/// </summary>
	public int NumCount {
		get {
			return this.numCount;
		}
	}

	/// <summary>
	/// 商品の販売金額(売値 * 数)
	/// </summary>
	public int SellPrice {
		get {
			return this.price * this.numCount;
		}
	}
	#endregion

	/// <summary>
	/// viewの明示
	/// </summary>
	/// <param name="itemCount">倉庫のアイテムの数</param>
	/// <param name="product">製品情報</param>
	/// <param name="iconName">アイコン名</param>
	public void UpdateView (int itemCount, MstProduct product, string iconName)
	{
		this.itemCount = itemCount;
		// 倉庫アイテム数の半分を出品数の初期値とし、出品数の範囲に収める
		this.numCount = Mathf.Clamp (itemCount / 2, KioskProductModel.ExhibitionItemAmountMin, KioskProductModel.ExhibitionItemAmountMax);

		this.minMoney = product.kioskMinMoney;
		this.maxMoney = product.kioskMaxMoney;
		this.detailIconName = iconName;

		// The price starts at the product default and is not clamped to the minimum or maximum
		// here.
		this.price = product.kioskDefaultMoney;
		if (product.IsCostume) {
			this.CostumeIconLoad();
		} else {
			this.iconLoad ();
		}

        // The price buttons work only for the Sellable style; otherwise they are disabled and the
        // fixed-price notice is shown.
        SetMoneyEnable(product.kioskSellStyle == KioskSellStyle.Sellable);

        this.UpdateTextView ();
	}

    private void SetMoneyEnable(bool active)
    {
        this.moneyNoticeLabel.gameObject.SetActive(!active);
        this.moneyMinusButton.isEnabled = active;
        this.moneyPlusButton.isEnabled = active;
    }

	void iconLoad () {
        detailIcon.gameObject.SetActive(true);
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(detailIconName, (s) =>
            {
                this.detailIcon.sprite2D = s;
            });
	}

	// 詳細表示用
	void CostumeIconLoad(){
        detailIcon.gameObject.SetActive(true);
		// The sprite is applied only if it loaded and an icon name is still set when the load
		// completes.
		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(detailIconName, (sprite) => {
            if (sprite != null && detailIconName != null)
            {
                this.detailIcon.sprite2D = sprite;
            }
		});
	}

	/// <summary>
	/// UIラベル更新
	/// </summary>
	void UpdateTextView () {
		// The bracket tags are NGUI colour markup that render the numbers in black.
		this.numLabel.text = "[000000]" + this.numCount + "[-]";
		this.moneyLabel.text = "[000000]" + (this.price * this.numCount) + "[-]";
	}

	/// <summary>
	/// 選択中のアイテム詳細を消す
	/// </summary>
	public void ResetView () {
		this.numCount = 0;
		this.minMoney = 0;
		this.maxMoney = 0;
		this.detailIconName = string.Empty;
		this.itemCount = 0;
		this.price = 0;
		this.UpdateTextView ();
        detailIcon.gameObject.SetActive(false);
	}

	#region event


	/// <summary>
	/// 数を押下時間に応じて増やす
	/// </summary>
	public void OnTapPlusAmountButton (float pressedTime) {
		// The cap is the lower of stock and the listing maximum; e.g. 5 of 8 in stock held over 2
		// seconds adds 10, giving 15, clamped to 8.
		if (this.numCount < this.itemCount && this.numCount < KioskProductModel.ExhibitionItemAmountMax) {
			this.numCount += this.TimeToAmount(pressedTime);
			var maxCount = Mathf.Min (this.itemCount, KioskProductModel.ExhibitionItemAmountMax);
			if (this.numCount > maxCount) {
				this.numCount = maxCount;
			}
			this.UpdateTextView ();
		}
	}

	/// <summary>
	/// 数を押下時間に応じて減らす
	/// </summary>
	public void OnTapMinusAmountButton (float pressedTime) {
		// The quantity never drops below 1 through this button.
		if (this.numCount > 1) {
			this.numCount -= this.TimeToAmount(pressedTime);
			if (this.numCount < 1) {
				this.numCount = 1;
			}
			this.UpdateTextView ();
		}
	}

	/// <summary>
	/// 販売金額を増やす
	/// </summary>
	public void OnTapPlusMoneyButton (float pressedTime) {
		// The price moves within minMoney and maxMoney, and the overshoot of a large step is
		// clamped to the bound.
		if (this.price < this.maxMoney) {
			this.price += this.TimeToAmount(pressedTime);
			if(this.price > this.maxMoney) {
				this.price = this.maxMoney;
			}
			this.UpdateTextView ();
		}
	}

	/// <summary>
	/// 販売金額を減らす
	/// </summary>
	public void OnTapMinusMoneyButton (float pressedTime) {
		if (this.price > this.minMoney) {
			this.price -= this.TimeToAmount(pressedTime);
			if(this.price < this.minMoney) {
				this.price = this.minMoney;
			}
			this.UpdateTextView ();
		}
	}

	/// <summary>
	/// Press time to step size: over 7 seconds gives 100, over 2 gives 10, otherwise 1; e.g. 5
	/// seconds gives 10.
	/// </summary>
	int TimeToAmount(float time){
		if (time > 7) {
			return 100;
		} else if (time > 2) {
			return 10;
		}
		return 1;
	}

	#endregion
}
