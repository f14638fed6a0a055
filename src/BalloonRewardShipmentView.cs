using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shipment rewards of the balloon event under the balloons shipped so far. A reward is
/// received from its row once the shipments reach it.
/// </summary>
public class BalloonRewardShipmentView : BaseUI
{
	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel shipmentLabel;

	[SerializeField]
	private string shipmentUnit;

	public void InitializeView(EvtBalloon evt, List<int> receivedRewardIds, BalloonRewardModel.CurrentState currentState)
	{
		shipmentLabel.text = currentState.sumShippingCount.ToString() + shipmentUnit;
		Util.DeleteAllChildren(grid.transform);
		int index = 0;
		foreach (EvtBalloonReward reward in evt.evtBalloonRewards)
		{
			if (reward.category != EvtBalloonReward.Category.Shipping)
			{
				continue;
			}
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
			itemObject.name = string.Format("item{0:000}", index++);
			BalloonRewardItem item = itemObject.GetComponent<BalloonRewardItem>();
			item.Initialize(reward, receivedRewardIds.Contains(reward.id), reward.IsCompleted(currentState));
		}
		grid.Reposition();
		scrollView.contentPivot = UIWidget.Pivot.Top;
		scrollView.ResetPosition();
	}
}
