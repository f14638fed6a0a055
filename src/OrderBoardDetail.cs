/*
 * Fills the detail panel for the selected order. ActiveDetail picks a layout by order kind
 * (princess, king or regular) and sets the title and reward labels. It then fills the requirement
 * row from consumptionItemList. The reward labels use markup colour codes, [s]...[/s]
 * strike-through and [-] to show a base value next to an adjusted one. Start sets the money
 * campaign banner once, and DeactiveDetail only swaps to the inactive graphic.
 */
using UnityEngine;
using System.Collections.Generic;

public class OrderBoardDetail : MonoBehaviour {

	OrderModel orderModel;

	[SerializeField]
	private GameObject activeGraphic;
	[SerializeField]
	private GameObject deactiveGraphic;

	[SerializeField]
	private UILabel rewardMoney;
	[SerializeField]
	private UILabel rewardExp;
	[SerializeField]
	private UILabel rewardRank;
	[SerializeField]
	private UILabel rewardPrincessRankBase;
	[SerializeField]
	private UILabel rewardPrincessRankMulti;
	[SerializeField]
	private UILabel orderTitle;
	[SerializeField]
	private UILabel moneyCampaignMultiplierLabel;
	[SerializeField]
	private UILabel moneyCampaignTimeLabel;
	[SerializeField]
	private GameObject moneyIconObj;
	[SerializeField]
	private GameObject expIconObj;
	[SerializeField]
	private GameObject rankIconObj;
	[SerializeField]
	private GameObject moneyCampaignObj;

	/// <summary>
	/// Fixed slots. The Check methods fill the first N slots and hide the rest, so requirements
	/// beyond the slot count are not shown.
	/// </summary>
	public List<OrderBoardConsumptionItem> consumptionItemList = new List<OrderBoardConsumptionItem>();

	void Start()
	{
		//所持金キャンペーンの文言制御
		if(Evt.Instance.IsOrderFever)
		{
			moneyCampaignObj.SetActive(true);
			moneyCampaignMultiplierLabel.gameObject.SetActive(true);
			moneyCampaignMultiplierLabel.text = Localization.Format("OrderBoardDetail.MoneyCampaign.Multiplier", new object[]{ Evt.Instance.evtOrderFever.multiplier});
			//DateTimeを変換
			string startAt = Evt.Instance.evtOrderFever.startAt.ToString("M/d HH:mm");
			string endAt = Evt.Instance.evtOrderFever.endAt.ToString("M/d HH:mm");
			moneyCampaignTimeLabel.text = startAt+" ～ "+endAt;
		}
		else
		{
		 	moneyCampaignObj.SetActive(false);
			moneyCampaignMultiplierLabel.gameObject.SetActive(false);
		}
	}

	public void ActiveDetail(OrderModel model)
	{
		orderModel = model;

		activeGraphic.SetActive(true);
		deactiveGraphic.SetActive(false);

		if(orderModel.IsPrincessOrder)
		{
			moneyIconObj.SetActive(false);
			expIconObj.SetActive(false);
			rankIconObj.SetActive(true);

			// Relies on IsPrincessOrder meaning the model is a PrincessOrderModel; with "as", any
			// other type gives null.
			PrincessOrderModel princessOrderModel = orderModel as PrincessOrderModel;
			orderTitle.text = princessOrderModel.title;

			SetPrincessOrderRankPointLabel();
			CheckCostume();	//必要衣装
		}
		else if(orderModel.IsKingOrder)
		{
			moneyIconObj.SetActive(false);
			expIconObj.SetActive(false);
			rankIconObj.SetActive(true);
			orderTitle.text = orderModel.mstOrder.title;

			SetKingOrderRankPointLabel();
			CheckItem();
		}
		else
		{
			moneyIconObj.SetActive(true);
			expIconObj.SetActive(true);
			rankIconObj.SetActive(false);
			orderTitle.text = orderModel.mstOrder.title;
			rewardExp.text = orderModel.mstOrder.expPoint.ToString();


			SetMoneyLabel();


			CheckItem();	//必要アイテム
		}
	}

	public void DeactiveDetail()
	{
		activeGraphic.SetActive(false);
		deactiveGraphic.SetActive(true);
	}

	//Check part //////////////////////////////////////////////////////
	// 必要アイテム
	void CheckItem()
	{
		// Example: with 4 slots and 2 required items, slots 0 and 1 are filled and slots 2 and 3
		// are hidden.
		for(int i = 0; i < consumptionItemList.Count; ++i)
		{
			if(i < orderModel.mstOrder.requiredItems.Length)
			{
				consumptionItemList[i].gameObject.SetActive(true);
				ItemModel model = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(orderModel.mstOrder.requiredItems[i].mstItemId);
				// Example: owning 3 of 5 gives "[ff0000]3[-]/5", with the owned count in red and
				// the check hidden. Owning 5 or more gives "5/5" with the check shown.
				if(model.amount < orderModel.mstOrder.requiredItems[i].amount)
				{
					consumptionItemList[i].CheckIcon.SetActive(false);
					consumptionItemList[i].NumLabel.text = "[ff0000]" + model.amount + "[-]" + "/" + orderModel.mstOrder.requiredItems[i].amount;
				}
				else
				{
					consumptionItemList[i].CheckIcon.SetActive(true);
					consumptionItemList[i].NumLabel.text = model.amount + "/" + orderModel.mstOrder.requiredItems[i].amount;
				}

				consumptionItemList[i].SetIcon (model.MstItem);
			}
			else
			{
				consumptionItemList[i].gameObject.SetActive(false);
			}
		}
	}

	// 必須衣装
	void CheckCostume()
	{
		var princessOrderModel = orderModel as PrincessOrderModel;
		CostumeCollection costumeInventory = SingletonBehaviour<GameController>.Instance.CostumeInventory;
		for(int i = 0; i < consumptionItemList.Count; ++i)
		{
			//NOTE:UI の作り的に衣装の数だけあれば今の所はよいのでアイテムの個数チェックはしない
			if(i < princessOrderModel.products.Count)
			{
				consumptionItemList[i].gameObject.SetActive(true);
				var mstCostume = princessOrderModel.products[i].mstCostume;
				// Counted per costume and colour id, so the same costume in another colour does
				// not count toward this requirement.
				var currentAmount = costumeInventory.Amount(mstCostume.id, princessOrderModel.products[i].mstCostumeColorId);
				var needAmount = princessOrderModel.products[i].amount;
				if(currentAmount < needAmount)
				{
					consumptionItemList[i].CheckIcon.SetActive(false);
					consumptionItemList[i].NumLabel.text = "[ff0000]" + currentAmount + "[-]" + "/" + needAmount;
				}
				else
				{
					consumptionItemList[i].CheckIcon.SetActive(true);
					consumptionItemList[i].NumLabel.text = currentAmount + "/" + needAmount;
				}

				// The colour id is passed so the thumbnail matches the required colour.
				consumptionItemList[i].SetIcon(mstCostume.id, princessOrderModel.products[i].mstCostumeColorId);
			}
			else
			{
				consumptionItemList[i].gameObject.SetActive(false);
			}
		}
	}

	void SetKingOrderRankPointLabel()
	{
		// Without the campaign the label is just this value in black.
		int baseRankPoint = orderModel.mstOrder.rankPoint;

		// NOTE: 実装的には Evt.instance.campaignType を見て、処理を変えたほうがよいが
		// 仕様的に値が合致していれば他の処理も流用できるので、安全重視でこうした
		// （例えば RankPoint に適用され、Princess に適用されないといったような
		// ロジック分岐してほしくないとか条件が変わったときに変更する箇所が多くなるとかそういおうもの）
		if(Evt.Instance.IsKingOrderFever)
		{
			int gainedRankPoint = Evt.Instance.GetCampaignRankPoint(baseRankPoint);
			// Example: if the campaign turns a base of 10 into 15, the label shows 10 struck
			// through, an arrow, then 15 in red.
			rewardRank.text = "[000000][s]" + baseRankPoint + "[/s] →[cc0000] " + gainedRankPoint  + "[-] [-]";
		}
		else
		{
			rewardRank.text = "[000000]" + baseRankPoint.ToString();
		}
	}
	
	void SetPrincessOrderRankPointLabel()
	{
		var pOrder = orderModel as PrincessOrderModel;
		var currentUser = SingletonBehaviour<GameController>.Instance.User;

		// Both values are computed for the user's current rank level. If the gained value is
		// higher, the base is struck through and the gained value follows in red. If it is lower,
		// the gained value follows in blue. If they are equal, only the base is shown.
		if(pOrder.RewardRankPointBase(currentUser.RankLevel) < pOrder.GainedRankPoint(currentUser.RankLevel))
		{
			//ランクが低くて満足達成度が足りない状態なので赤字に
			rewardRank.text =
				"[000000][s]" + 
				pOrder.RewardRankPointBase(currentUser.RankLevel) + 
				"[/s] →[cc0000] " + 
				pOrder.GainedRankPoint(currentUser.RankLevel)  + 
				"[-] [-]";
		}
		else if(pOrder.RewardRankPointBase(currentUser.RankLevel) > pOrder.GainedRankPoint(currentUser.RankLevel))
		{
			//必要より多く身に付けていれば青字で通知
			rewardRank.text =
				"[000000][s]" + 
				pOrder.RewardRankPointBase(currentUser.RankLevel) + 
				"[/s] →[0000cc] " + 
				pOrder.GainedRankPoint(currentUser.RankLevel)  + 
				"[-] [-]";
		}
		else
		{
			//ランクが適正で丁度の状態はする計算のみ
			rewardRank.text =
				"[000000]"+pOrder.RewardRankPointBase(currentUser.RankLevel)+"[-]";
		}
	}

	// お金キャンペーン加算対応
	private void SetMoneyLabel()
	{
		int mstOrderMoney = orderModel.mstOrder.money;
		
		if (Evt.Instance.IsOrderFever)
		{
			int campaignMoney = Evt.Instance.GetCampaignMoney(mstOrderMoney);
			// The newline puts the campaign amount on a second line under the struck-through base.
			rewardMoney.text = "[000000][s]" + mstOrderMoney + "[/s]\n" +  "→[cc0000]" + campaignMoney;
		}
		else
		{
			rewardMoney.text = "[000000]" + mstOrderMoney;
		}
	}
}
