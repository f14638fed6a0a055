/*
 * Builds one BusinessRewardSendItem per point-category reward and wires each row's onReceive to
 * OnReceive. OnReceive sends the request and, in the reply, grants the reward the server names,
 * then marks the row received. The points label and each row's completion come from the
 * CurrentState passed in. InitializeView clears the grid first, so calling it again rebuilds the
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The point rewards of a business event under the points gathered so far. A reward is received
/// once the points reach it, and is applied locally when the server's reply arrives.
/// </summary>
public class BusinessRewardPointView : BaseUI
{
	/// <summary>
	/// Matched as a substring of the item's type to choose the costume pattern path.
	/// </summary>
	private const string TypeCostumePattern = "CostumePattern";
	private const int FacilityReapUIPanelDepth = 580;

	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel pointLabel;

	[SerializeField]
	private string pointUnit;

	public void InitializeView(EvtBusiness evt, List<int> receivedRewardIds, BusinessRewardModel.CurrentState currentState)
	{
		pointLabel.text = currentState.businessPoint.ToString() + pointUnit;
		Util.DeleteAllChildren(grid.transform);
		int index = 0;
		// Only point rewards get a row. Skipped rewards do not advance index, so names run
		// item000, item001 and so on without gaps.
		foreach (EvtBusinessReward reward in evt.evtBusinessRewards)
		{
			if (reward.category != EvtBusinessReward.Category.Point)
			{
				continue;
			}
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
			itemObject.name = string.Format("item{0:000}", index++);
			BusinessRewardSendItem item = itemObject.GetComponent<BusinessRewardSendItem>();
			// Received comes from the id list and completion from the current state; both are set
			// before the handler is attached.
			item.Initialize(reward, receivedRewardIds.Contains(reward.id));
			item.CheckComplete(reward.IsCompleted(currentState));
			item.onReceive = OnReceive;
		}
		// The grid is laid out before the scroll view resets, so the reset measures the new rows
		// and aligns them to the top.
		grid.Reposition();
		scrollView.contentPivot = UIWidget.Pivot.Top;
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Only the first reward field set is granted, in the order decoration, item, money, crystal.
	/// </summary>
	private void OnReceive(BusinessRewardSendItem listItem)
	{
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		// The request carries the row's EvtId, but the reward applied is the one the reply names.
		BusinessRewardModel.Receive(listItem.EvtId, (BusinessRewardModel model) =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			EvtBusinessReward get = Evt.Instance.evtBusiness.evtBusinessRewards.Find(r => r.id == model.evtBusinessRewardId);
			// A reward missing from the loaded event ends the callback early, so unlike the
			// balloon row this row is not marked received.
			if (get == null)
			{
				return;
			}
			Vector3 pos = Vector3.zero;
			HomingIcon icon = null;
			if (get.mstDecorationFacilityId.HasValue)
			{
				// Decorations added come from the reply's list; the master shop row supplies the
				// icon image and is recorded in ShopStorage.
				foreach (FacilityModel decoration in model.decorationFacilities)
				{
					SingletonBehaviour<FacilityManager>.Instance.AddPresentDecoration(decoration);
				}
				MstShop mstShop = MstShop.FindByFacilityID(get.mstDecorationFacilityId.Value);
				icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingDecorationIcon(pos, mstShop.imagePath, get.amount.GetValueOrDefault());
				ShopStorage.Record(mstShop);
				IngameController.Instance.IngameUIRoot.Shop.UpdateMenuItem();
			}
			else if (get.mstItemId.HasValue)
			{
				MstItem mstItem = MstItem.FindByID(get.mstItemId.Value);
				if (mstItem.type.IndexOf(TypeCostumePattern) > -1)
				{
					icon = IngameController.Instance.ObtainCostumePatternWithHomingIcon(mstItem, get.amount.GetValueOrDefault(), pos);
				}
				else
				{
					icon = IngameController.Instance.ObtainItemWithHomingIcon(mstItem, get.amount.GetValueOrDefault(), pos);
				}
			}
			else if (get.money.HasValue)
			{
				SingletonBehaviour<GameController>.Instance.User.Money += get.money.Value;
				icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(pos, get.money.Value);
			}
			else if (get.crystal.HasValue)
			{
				SingletonBehaviour<GameController>.Instance.User.Crystal += get.crystal.Value;
				icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIcon(pos, get.crystal.Value);
			}
			if (icon != null)
			{
				icon.FacilityPanel.depth = FacilityReapUIPanelDepth;
				Util.InstantiateTo(icon.gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("UIEffFollow"));
			}
			// The row may have been destroyed while the request was pending. CheckComplete runs
			// after IsReceive is set, so the row redraws as received.
			if (listItem != null)
			{
				listItem.IsReceive = true;
				listItem.CheckComplete();
			}
		});
	}
}
