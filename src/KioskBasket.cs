/*
 * Drives one stall cart slot: Initialize stores the product model and whether this is the player's
 * own home, and LoadProduct chooses among the add-cart, on-display and sold panels from the
 * model's flags. OnTap routes by that home flag. At home a tap raises onExtension for an empty
 * slot, collects sale money, opens a crystal-paid window to withdraw the product, or opens the
 * stock selection dialog. At a neighbour's home a tap checks money and inventory space before
 * buying. Delete and Purchase report through success and failure callbacks, and each failure path
 * shown raises OnConflict once its dialog appears.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// 屋台の台車のコントローラスクリプト
/// </summary>
public class KioskBasket : MonoBehaviour
{
	#region Editor
	/// <summary>
	/// 在庫一覧 ダイアログ
	/// </summary>
	[SerializeField]
	private GameObject KioskItemSelectDialogs;

	/// <summary>
	/// タイプ０ 購入できます
	/// </summary>
	[SerializeField]
	private GameObject type01Buy;

	/// <summary>
	/// タイプ２ 商品を展示中
	/// </summary>
	[SerializeField]
	private GameObject type02Item;

	/// <summary>
	/// タイプ３ 台車追加
	/// </summary>
	[SerializeField]
	private GameObject type03add;

	/// <summary>
	/// インベントリ
	/// </summary>
	[SerializeField]
	private InventoryItem inventoryItem;

	/// <summary>
	/// コスチューム インベントリ 
	/// </summary>
	[SerializeField]
	private InventoryCostume inventoryCostume;

	/// <summary>
	/// 展示中アイテム値段ラベル
	/// </summary>
	[SerializeField]
	private UILabel selectItemMoney;

	/// <summary>
	/// 売り切れた商品の値段ラベル
	/// </summary>
	[SerializeField]
	private UILabel sellPrice;

	/// <summary>
	/// 売り切れた後の購入者 ユーザー名ラベル
	/// </summary>
	[SerializeField]
	private UILabel sellUser;

	/// <summary>
	/// 台車タップ用コライダ
	/// </summary>
	[SerializeField]
	private BoxCollider col;

	/// <summary>
	/// 男性性アイテムアイコン
	/// </summary>
	[SerializeField]
	private GameObject maleIcon;

	/// <summary>
	/// 女性性アイテムアイコン
	/// </summary>
	[SerializeField]
	private GameObject femaleIcon;
#endregion

	/// <summary>
	/// 屋台モデル
	/// </summary>
	KioskProductModel kioskModel;

	/// <summary>
	/// 自宅なのか
	/// </summary>
	bool isHome;

	/// <summary>
	/// その他作業中に台車削除 
	/// </summary>
	public Action OnConflict;

	/// <summary>
	/// 在庫一覧請求ダイアログ
	/// </summary>
	KioskItemSelectWindow dialog;

	/// <summary>
	/// ダイアログ
	/// </summary>
	UseDiamondWindow diamondWindow;

	/// <summary>
	/// 台車拡張
	/// </summary>
	public Action onExtension;

	/// <summary>
	/// Sound effect names handed to SoundManager.PlaySound for the withdraw window, the stock
	/// dialog and money collection.
	/// </summary>
	[SerializeField]
	string cancelSe = "se_common_open";
	[SerializeField]
	string selectSe = "se_common_decide";
	[SerializeField]
	string collectionSe = "se_common_decide";

	#region Property
	/// <summary>
	/// Null means the slot holds no cart yet, the state InitializeExpansion sets up; every tap and
	/// load path tests for this first.
	/// </summary>
	public KioskProductModel Kiosk {
		get {
			return this.kioskModel;
		}
	}
	#endregion

	/// <summary>
	/// 初期設定
	/// </summary>
	/// <param name="kiosk">屋台モデル</param>
	/// <param name="isHome">自宅なのか</param>
	public void Initialize(KioskProductModel kiosk, bool isHome)
	{
		// Both fields must be set before LoadProduct runs, because it reads Kiosk and later taps
		// read isHome.
		this.kioskModel = kiosk;
		this.isHome = isHome;
		this.LoadProduct(isHome);
	}

	public void OnTap ()
	{
		// isHome is fixed by Initialize; Exhibition redraws with home behaviour but does not
		// change this flag.
		if (this.isHome) {
			this.TapedInHome ();
		} else {
			this.TapedInNeighborHome ();
		}
	}

	/// <summary>
	/// modelに代入されている商品情報を読み出し
	/// </summary>
	/// <param name="isHome">自宅なのかどうか</param>
	void LoadProduct(bool isHome){
		// An empty slot only switches the add panel on and returns before any flag is read; the
		// other panels are left as they are.
		if (Kiosk == null) {
			this.type03add.gameObject.SetActive (true);
			return;
		}
		// The order of checks matters: a sale by a user or an NPC wins over the on-display flag. A
		// model with none of these flags is an empty shelf, which at home stays tappable for
		// stocking and at a neighbour's home has its collider shrunk.
		if (Kiosk.IsSold) {
			SoldOutByUser ();
		} else if (Kiosk.IsNpcSold) {
			SoldOutByNPC ();
		} else if (Kiosk.IsExhibit) {
			this.type02Item.gameObject.SetActive (true);
			this.type01Buy.gameObject.SetActive (false);
			LoadProductImageIcons (isHome);
		} else if (isHome == false){
			SetColliderOff();
		}
	}


	/// <summary>
	/// 商品アイコンを読み込み直す
	/// </summary>
	void LoadProductImageIcons(bool isHome){
		// Item and costume products fill different icon widgets; the price label below is set for
		// both.
		if (Kiosk.IsItemType) {
			this.inventoryItem.gameObject.SetActive (true);
			this.inventoryCostume.gameObject.SetActive (false);

			var user = GameController.Instance.User;
			var items = GameController.Instance.Items;
			ItemModel recipeItem = items.FindByMstID (Kiosk.mstItemId);
			MstItemRecipe mstRecipe = MstItemRecipe.FindByMstItemID (Kiosk.mstItemId);

			this.inventoryItem.Initialize (recipeItem);
			this.inventoryItem.SetAmountLabelText (Kiosk.amount.ToString());

			// At a neighbour's home, an item the player has not gained whose recipe needs a higher
			// level is greyed and made untappable; e.g. requiredLevel 10 with user level 8 blocks
			// it, level 10 does not.
			if (isHome == false && recipeItem.IsUngained) {
				if (mstRecipe.requiredLevel > user.Level) {
					inventoryItem.SetColor (Color.gray);
					this.SetColliderOff ();
				}
			}
		} else if (Kiosk.IsCostumeType) {
			this.inventoryItem.gameObject.SetActive (false);
			this.inventoryCostume.gameObject.SetActive (true);
			this.inventoryCostume.SetAmountLabelText (Kiosk.amount.ToString());

			string costumePath = CostumeModel.ThumbnailPath(Kiosk.mstCostumeId, Kiosk.mstCostumeColorId);
			this.inventoryCostume.LoadIcon (costumePath);
			// The gender is read from the thumbnail path: Male shows the male icon, any other
			// non-null gender shows the female icon, and null hides both.
			AvatarModel.Gender? gender = CostumeModel.GenderExtractionJudgment(costumePath);
			if (gender != null) {
				bool gendarFlag = gender == AvatarModel.Gender.Male && gender != null;
				this.maleIcon.SetActive (gendarFlag);
				this.femaleIcon.SetActive (!gendarFlag);
			} else {
				this.maleIcon.SetActive (false);
				this.femaleIcon.SetActive (false);
			}
		}
		this.selectItemMoney.text = Kiosk.SellPrice.ToString ();
	}

	/// <summary>
	/// NPCに購入された
	/// </summary>
	void SoldOutByNPC(){
		SoldOut();
	}

	/// <summary>
	/// ユーザーに購入された
	/// </summary>
	void SoldOutByUser(){
		SoldOut();
	}

	/// <summary>
	/// 商品が売り切れた状態にするメソッド
	/// </summary>
	void SoldOut(){
		// Shared by user and NPC sales; shows the sold panel with the final price and the buyer
		// name taken from the model.
		this.type02Item.gameObject.SetActive (false);
		this.type01Buy.gameObject.SetActive (true);
		this.sellPrice.text = Kiosk.SellPrice.ToString ();
		this.sellUser.text = Kiosk.purchasedUserName;
	}

	/// <summary>
	/// イベント呼び出し時の拡張 (台車追加)
	/// </summary>
	public void InitializeExpansion() {
		// A null model with the home flag makes LoadProduct show the add-cart panel, and taps then
		// go to onExtension.
		this.Initialize (null, true);
	}

	/// <summary>
	/// 展示
	/// </summary>
	/// <param name="kiosk">屋台モデル</param>
	public void Exhibition(KioskProductModel kiosk){
		// The listed amount is taken out of the local inventory before redrawing; items are
		// matched by master id, costumes by id plus colour id.
		this.kioskModel = kiosk;
		if (kiosk.IsItemType) {
			ItemModel itemModel = GameController.Instance.Items.Items ().Find (i => i.MstItem.id == kiosk.mstItemId);
			itemModel.DecreaseAmount (kiosk.amount);
		} else if (kiosk.IsCostumeType) {
			GameController.Instance.CostumeInventory.Remove(kiosk.mstCostumeId, kiosk.mstCostumeColorId, kiosk.amount);
		}
		this.LoadProduct (true);
	}

	/// <summary>
	/// 売上金発生時のエフェクト
	/// </summary>
	public void increaseEffect () {
		// Expects an Effect component on this same GameObject.
		var e = GetComponent<Effect> ();
		e.Show ();
	}

	/// <summary>
	/// 売上金を入手
	/// </summary>
	void GainMoney () {
		Vector3 position = transform.position;
		position = gameObject.transform.position;
		// The money icon starts from the cart's world position and the credit equals the model's
		// SellPrice.
		IconLauncher.Instance.CreateHomingMoneyIcon (position, Kiosk.SellPrice);
		GameController.Instance.User.Money += Kiosk.SellPrice;
	}

	/// <summary>
	/// 自宅でタップしたら
	/// </summary>
	void TapedInHome(){
		if (Kiosk == null) {
			// 台車追加
			if (this.onExtension != null) {
				this.onExtension ();
			}
			return;
		}
		if (Kiosk.IsSold) {
			CollectMoney ();
		} else if (Kiosk.IsNpcSold) {
			CollectMoney ();
		} else if (Kiosk.IsExhibit) {
			OpenCancelWindow ();
		} else {
			// The dialog field keeps a second selection window from opening while one is held;
			// this basket is passed to the window.
			if (this.dialog == null) {
				SingletonBehaviour<SoundManager>.Instance.PlaySound (this.selectSe, 0);
				this.dialog = SingletonBehaviour<UIManager>.Instance.PresentUI ("KioskItemSelectWindow") as KioskItemSelectWindow;
				this.dialog.Initialize (this);
			}
		}
	}

	/// <summary>
	/// 売上金を回収
	/// </summary>
	void CollectMoney(){
		//実績処理 - 売上金を回収
		IngameController.Instance.Achieve (MstAchievement.Category.KioskRevenue, Kiosk.SellPrice);

		// Order matters: GainMoney reads Kiosk.SellPrice before Collect and KioskClear replace the
		// model, so moving it later would credit the fresh model's price instead.
		SingletonBehaviour<SoundManager>.Instance.PlaySound (this.collectionSe, 0);
		GainMoney();
		Kiosk.Collect();
		this.KioskClear ();
		this.type01Buy.SetActive (false);
    }

	/// <summary>
	/// 回収ウィンドウを開く
	/// </summary>
	void OpenCancelWindow(){
		// Only one withdraw window at a time; the field keeps the window that was generated.
		if (diamondWindow != null) {
			return;
		}
		SingletonBehaviour<SoundManager>.Instance.PlaySound (this.cancelSe, 0);
		// The cost is read once and captured, so the same value is shown in the window and passed
		// to UseDiamondBasket.
		var needCrystal = CrystalCalculator.KioskDestroy;
		this.diamondWindow = UseDiamondWindow.Generate (Localization.Get("Kiosk.Basket.Cancel.Description"),
		                                                needCrystal,
		                                                Localization.Get("Kiosk.Basket.Cancel.OK"),
		                                                Localization.Get("Kiosk.Basket.Cancel.NG"));
		// Items show their item icon; costumes show their costume icon plus a gender icon when one
		// can be derived from the thumbnail path.
		if (Kiosk.IsItemType) {
			this.diamondWindow.SetItemIcon(Kiosk.mstItemId);
		} else {
			this.diamondWindow.SetCostumeIcon(Kiosk.mstCostumeId, Kiosk.mstCostumeColorId);

			string costumePath = CostumeModel.ThumbnailPath(Kiosk.mstCostumeId, Kiosk.mstCostumeColorId);
			AvatarModel.Gender? gender = CostumeModel.GenderExtractionJudgment(costumePath);
			if (gender != null) {
				this.diamondWindow.SetGenderIcon(gender.Value);
			}
		}
		// The window supplies applyMethod when crystals are used; it is forwarded so the icon
		// animation can run after deletion succeeds.
		this.diamondWindow.onUseCrystal = (applyMethod) => {
			this.UseDiamondBasket (needCrystal, applyMethod);
		};
	}
    
    /// <summary>
    /// ダイアログではい を選択
    /// </summary>
    /// <param name="needCrystal">使用ダイアモンド</param>
    /// <param name="applyMethod">台車に向かっていくアイコン用</param>
	void UseDiamondBasket(int needCrystal, Action<int, Vector3> applyMethod){

		// The success callback checks this against null with Unity's overloaded equality, so
		// nothing is touched if the cart was destroyed while the request was pending. On failure
		// the player is told the product was already bought, OnConflict fires once the dialog
		// appears, and OK closes the withdraw window.
		Kiosk.Delete(() => {
			if (this != null) {
				if (applyMethod != null) {
					applyMethod(needCrystal, Vector3.zero);
				}
				this.type02Item.gameObject.SetActive (false);
				this.KioskClear ();
			}
		}, (s) => {
			ConfirmDialog confirm = ConfirmDialog.Generate(
				Localization.Get("Kiosk.Basket.BuyAlready.Message"),
				Localization.Get("Kiosk.Basket.BuyAlready.OK"));
			confirm.OnAppeared = () => {
				if (OnConflict != null) {
					OnConflict();
				}
			};
			confirm.onOK = (d) => {
				if (diamondWindow != null) {
					diamondWindow.Close();
				}
			};
		});
	}

	/// <summary>
	/// 展示した商品を下げ台車をリセットする
	/// </summary>
	void KioskClear(){
		// Only basketNumber is carried over, so the slot keeps its number while every product
		// field starts fresh, and Kiosk is no longer null, so taps no longer reach onExtension.
		KioskProductModel k = new KioskProductModel ();
		k.basketNumber = Kiosk.basketNumber;
		this.kioskModel = k;
	}

	#region 隣人の家の動作
	/// <summary>
	/// 隣人の家でタップしたら
	/// </summary>
	void TapedInNeighborHome(){
		// Sold products cannot be bought again; the same already-bought message used for conflicts
		// is shown.
		if (Kiosk.IsNpcSold || Kiosk.IsSold) {
			ConfirmDialog.Generate(
				Localization.Get("Kiosk.Basket.BuyAlready.Message"),
				Localization.Get("Kiosk.Basket.BuyAlready.OK"));
			return;
		} else if (Kiosk.IsExhibit) {
			var user = GameController.Instance.User;
			var price = Kiosk.SellPrice;
			// Money is checked before inventory space; each failed check shows its own dialog and
			// returns before any purchase request.
			if (!user.IsEnoughMoney (price)) {
				// 所持金不足
				ConfirmDialog.Generate(
					Localization.Get("Kiosk.Basket.MoneyShortage.Message"),
					Localization.Get("Kiosk.Basket.MoneyShortage.OK"));
				return;
			} 

			// インベントリが空いているか確認
			if (Kiosk.IsItemType) {
				var items = GameController.Instance.Items;
				// The message depends on where the item is stored: barn items get the barn-full
				// text, anything else the silo-full text.
				var enableInventory = items.CanObtain (Kiosk.mstItemId, Kiosk.amount);
				if(!enableInventory) {
					var mstItem = MstItem.FindByID (Kiosk.mstItemId);
					string message;
					if (mstItem.stored == ItemStoreType.InBarn) { // 納屋
						message = Localization.Get ("Kiosk.Basket.BarnInventoryMax.Message");
					} else {
						message = Localization.Get ("Kiosk.Basket.SiloInventoryMax.Message");
					}

					ConfirmDialog.Generate(message, Localization.Get("Kiosk.Basket.InventoryMax.OK"));
					return;
				}
			} else {
				var collection = GameController.Instance.CostumeInventory;
				// Costume space is checked against the amount only, not a specific costume.
				var enableInventory = collection.CanObtain (Kiosk.amount);
				if(!enableInventory) {
					ConfirmDialog.Generate(Localization.Get("Kiosk.Basket.CostumeInventoryMax.Message"),
						Localization.Get("Kiosk.Basket.InventoryMax.OK"));
					return;
				}
			}
			this.Purchase (user, price);
		}
	}

	/// <summary>
	/// 商品を購入する
	/// </summary>
	/// <param name="user">ユーザー.</param>
	/// <param name="price">値段.</param>
	void Purchase(UserModel user, int price){
		// The UI stays locked until either callback runs; both callbacks unlock it first.
		UIManager.Instance.Lock (UIManager.LockType.Normal);

		// 購入
		Kiosk.Purchase (user.nickname, () => {
			UIManager.Instance.Unlock ();
			if (this != null) {
				// 購入成功
				// アイテムを受け取る
				if(Kiosk.IsItemType) {
					// Goods and the money deduction are applied locally only after the purchase
					// callback reports success, using the price captured at tap time.
					GameController.Instance.Items.ObtainItem(Kiosk.mstItemId, Kiosk.amount);
				} else {
					GameController.Instance.CostumeInventory.Add(Kiosk.mstCostumeId, Kiosk.mstCostumeColorId, Kiosk.amount);
				}

				// お金を消費する
				user.Money -= price;
				// LoadProduct(false) redraws from Kiosk's current flags once the falling money
				// animation finishes, again checking that this cart still exists.
				IconLauncher.Instance.CreateFallMoneyIcon (Vector3.zero, price, () => {
					if (this != null) {
						LoadProduct(false);
					}
				});
			}
		}, (s) => {
			//エラー時 状態を元の状態に戻す
			UIManager.Instance.Unlock ();
			// 購入失敗
			ConfirmDialog con = ConfirmDialog.Generate(
				Localization.Get("Kiosk.Basket.BuyAlready.Message"),
				Localization.Get("Kiosk.Basket.BuyAlready.OK"));
			// As with a failed withdrawal, OnConflict is raised once the failure dialog appears.
			con.OnAppeared = () => {
				if (OnConflict != null) {
					OnConflict();
				}
			};

		});
	}

	/// <summary>
	/// 台車のコリジョンをなくす
	/// </summary>
	void SetColliderOff(){
		// A zero-size collider receives no taps; nothing here restores its size.
		col.size = new Vector3(0, 0, 0);
	}
	#endregion
}
