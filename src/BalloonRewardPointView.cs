using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The point rewards of the balloon event under the points gathered so far. A reward is received
/// from its row once the points reach it.
/// </summary>
public class BalloonRewardPointView : BaseUI
{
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

	public void InitializeView(EvtBalloon evt, List<int> receivedRewardIds, BalloonRewardModel.CurrentState currentState)
	{
		pointLabel.text = Reached(currentState).ToString() + pointUnit;
		Util.DeleteAllChildren(grid.transform);
		int index = 0;
		foreach (EvtBalloonReward reward in evt.evtBalloonRewards)
		{
			if (reward.category != RewardCategory)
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

	/// <summary>
	/// What the rewards this view lists are reached by, gathered so far.
	/// </summary>
	protected virtual int Reached(BalloonRewardModel.CurrentState currentState)
	{
		return currentState.balloonPoint;
	}

	protected virtual EvtBalloonReward.Category RewardCategory
	{
		get { return EvtBalloonReward.Category.Point; }
	}
}
