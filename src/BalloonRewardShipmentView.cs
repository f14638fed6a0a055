/// <summary>
/// The shipment rewards of the balloon event under the balloons shipped so far. A reward is
/// received from its row once the shipments reach it.
/// </summary>
public class BalloonRewardShipmentView : BalloonRewardPointView
{
	protected override int Reached(BalloonRewardModel.CurrentState currentState)
	{
		return currentState.sumShippingCount;
	}

	protected override EvtBalloonReward.Category RewardCategory
	{
		get { return EvtBalloonReward.Category.Shipping; }
	}
}
