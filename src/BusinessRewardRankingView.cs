using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ranking rewards of a business event by place, under the user's current place. They are
/// handed out by the server after the event, so the rows only inform.
/// </summary>
public class BusinessRewardRankingView : BaseUI
{
	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel rankingLabel;

	public void InitializeView(EvtBusiness evt, List<int> receivedRewardIds, BusinessRewardModel.CurrentState currentState)
	{
		int? place = CurrentPlace(currentState);
		rankingLabel.text = place.HasValue ? place.Value + "位" : "-";
		Util.DeleteAllChildren(grid.transform);
		int index = 0;
		foreach (EvtBusinessReward reward in evt.evtBusinessRewards)
		{
			if (reward.category != RewardCategory)
			{
				continue;
			}
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
			itemObject.name = string.Format("item{0:000}", index++);
			BusinessRewardSendItem item = itemObject.GetComponent<BusinessRewardSendItem>();
			item.Initialize(reward, receivedRewardIds.Contains(reward.id));
			item.CheckComplete(false);
		}
		grid.Reposition();
		scrollView.contentPivot = UIWidget.Pivot.Top;
		scrollView.ResetPosition();
	}

	/// <summary>
	/// The user's place in the ranking this view lists the rewards of.
	/// </summary>
	protected virtual int? CurrentPlace(BusinessRewardModel.CurrentState currentState)
	{
		return currentState.currentRanking;
	}

	protected virtual EvtBusinessReward.Category RewardCategory
	{
		get { return EvtBusinessReward.Category.Ranking; }
	}
}
