using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ranking rewards of the balloon event by place, under the user's current place. They are
/// handed out by the server after the event, so the rows only inform.
/// </summary>
public class BalloonRewardRankingView : BaseUI
{
	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel rankingLabel;

	public void InitializeView(EvtBalloon evt, List<int> receivedRewardIds, BalloonRewardModel.CurrentState currentState)
	{
		rankingLabel.text = currentState.currentRanking.HasValue ? currentState.currentRanking.Value + "位" : "-";
		Util.DeleteAllChildren(grid.transform);
		int index = 0;
		foreach (EvtBalloonReward reward in evt.evtBalloonRewards)
		{
			if (reward.category != EvtBalloonReward.Category.Ranking)
			{
				continue;
			}
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
			itemObject.name = string.Format("item{0:000}", index++);
			BalloonRewardItem item = itemObject.GetComponent<BalloonRewardItem>();
			item.Initialize(reward, receivedRewardIds.Contains(reward.id), false);
		}
		grid.Reposition();
		scrollView.contentPivot = UIWidget.Pivot.Top;
		scrollView.ResetPosition();
	}
}
