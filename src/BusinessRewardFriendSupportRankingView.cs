/// <summary>
/// The rewards of the best-friend support ranking of a business event, by place, under the user's
/// current place in that ranking. They are handed out by the server after the event, so the rows
/// only inform.
/// </summary>
public class BusinessRewardFriendSupportRankingView : BusinessRewardRankingView
{
	protected override int? CurrentPlace(BusinessRewardModel.CurrentState currentState)
	{
		return currentState.currentFriendSupportRanking;
	}

	protected override EvtBusinessReward.Category RewardCategory
	{
		get { return EvtBusinessReward.Category.FriendSupportRanking; }
	}
}
