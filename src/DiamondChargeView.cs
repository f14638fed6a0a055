/*
 * Lists purchasable in-app products for the diamond charge screen and starts a purchase when one
 * is tapped. Initialize stores the age bracket and this month's spending. A coroutine then waits
 * for the store product list and for discount data before building up to MAX_ITEM entries into a
 * grid sorted by price. Products whose price would push this month's total past the age limit are
 * shown disabled. After a successful purchase it plays a crystal animation, calls OnPaid, closes
 * the navigation's base UI and counts any discount receipt used.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiamondChargeView : BaseUI
{
	[SerializeField]
	Prefab contentPrefab;

	[SerializeField]
	UIGrid grid;

	[SerializeField]
	GameObject loadingIcon;

	[SerializeField]
	GameObject noItemLabel;

	AgeVerificationView.Age  age;
	int monthTotalPrice;

	/// <summary>
	/// Upper bound on loop indices, not on built entries. The break check runs for every index, so
	/// products skipped for lacking master data still count toward it.
	/// </summary>
	static int MAX_ITEM = 6;

	/// <summary>課金が正常に終了した時に呼ばれる</summary>
	public Action OnPaid;

	/// <summary>アプリ内課金リストを取得する</summary>
	/// <param name="age">年齢認証の結果</param>
	/// <param name="monthTotalPrice">今月の課金合計額</param>
	public void Initialize(AgeVerificationView.Age age, int monthTotalPrice)
	{
		this.age              = age;
		this.monthTotalPrice  = monthTotalPrice;

		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(this.loadingIcon, 100);
		noItemLabel.SetActive(false);
		StartCoroutine(_Initialize());
	}

	IEnumerator _Initialize()
	{
		List<InAppProduct> products = null;
		InAppPurchase.ProductList(
			(list) => { if(!AlreadyDestroyed()) products = list; return; }, // レスポンス2回目以降破棄されたクラスに触らない様に
			null
		);
		// Polls once per frame until the success callback sets the list.
		while(products == null) { yield return null; }

		// アイテムが無くなった場合
		if(products.Count <= 0)
		{
			Util.DeleteAllChildren(loadingIcon.transform);
			noItemLabel.SetActive(true);
			yield break;
		}

		bool loaded = false;
		// Entries are built only after the discount fetch completes and the scene has been told
		// that operation data changed.
		Opr.Discounts((opr) => { SceneController.Current.OnUpdatedOperationData(); loaded = true; });
		while(!loaded) yield return null;

		Util.DeleteAllChildren(loadingIcon.transform);

		for(int i=0; i<products.Count; i++)
		{
			MstInAppProduct mst = MstInAppProduct.FindByProductID(products[i].productId);
			if(mst == null)
			{
				Debug.LogWarning("not found MstInAppProduct");
			}
			else
			{
				GameObject go = Util.InstantiateTo(grid.gameObject, contentPrefab);
				DiamondChargeContent content = go.GetComponent<DiamondChargeContent>();
				content.Initialize(products[i], OnClickContent);

				// GridはNameでソーティングされるので、Nameを金額にする。
				int price = mst.price;
				// The price is zero-padded to eight digits so that string order matches numeric
				// order. For example, 120 becomes "00000120" and sorts before "00001000".
				content.name = string.Format("{0:00000000}", price);

				// 年齢制限に引っ掛かるものは無効にする
				if(age != AgeVerificationView.Age.Over20 && AgeVerificationView.PurchaseLimit(age) < monthTotalPrice + price)
				{
					// Over20 has no limit. For other brackets, an entry is disabled when this
					// month's total plus its price exceeds the bracket's limit. For example, a
					// limit of 5000, 4500 spent and a price of 600 gives 5100, which disables the
					// entry.
					content.SetEnable(false);
				}
			}

			if(i + 1 == MAX_ITEM) break;
		}

		grid.Reposition();
	}

	public void OnClickContent(DiamondChargeContent content)
	{
		StartPurchaseFlow(content.Product, content.DiscountReceipt);
	}

	void StartPurchaseFlow(InAppProduct product, OprDiscountReceipt receipt)
	{
		GameController.Instance.BeginPurchase(product,
			// 課金が成功した場合
			(purchase, amount) => {
				if(SingletonBehaviour<IconLauncher>.Exist)
					LaunchIcon(amount);

				if(this.OnPaid != null)
					this.OnPaid();

				if(navigation != null)
					navigation.BaseUI.Close(); // チャージ画面を閉じる

				// 割引引き換え券を使った場合、引き換え内容を反映させる
				if(receipt != null)
				{
					// Counts the use on the receipt held by the tapped entry, then tells the scene
					// that operation data changed.
					receipt.purchasedCount++;
					SceneController.Current.OnUpdatedOperationData();
				}
			},
			// 課金がキャンセルされた
			() => { },
			// 課金が失敗した
			() => { }
			);
	}

	/// <summary>水晶獲得演出</summary>
	void LaunchIcon(int amount)
	{
		// Splits the amount into chunks of up to 1000, 100 or 10, depending on what remains, and
		// launches one homing icon per chunk, each 0.1 s after the last. For example, 1250 gives
		// 1000, 100, 100 and then five chunks of 10, for eight icons.
		int printNum = 0;
		int num      = amount;
		while(num > 0)
		{
			int digit = 1;
			if(num <= 100)
				digit = 10;
			else if(num <= 1000)
				digit = 100;
			else
				digit = 1000;
			
			// The last chunk may be smaller than the step; for example, 7 remaining gives one
			// chunk of 7.
			int devied = num > digit ? digit : num;
			num -= devied ;
			
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIconDelay(transform.position, devied, printNum * 0.1f);
			
			printNum++;
		}
	}


	public void ShowActOnSettlementPolicy()
	{
		Application.OpenURL(OfficialSite.ActOnSettlementPolicyURL);
	}

	public void ShowSpecifiedCommercialTransactionActPolicy()
	{
		Application.OpenURL(OfficialSite.SpecifiedCommercialTransactionActPolicyURL);
	}

}
