/// <summary>
/// Holds one balloon-event reward and, through IsCompleted, checks a player's current state against
/// the threshold that matches its category.
/// </summary>
public class EvtBalloonReward
{
    public int id;
    public int evtBalloonId;
    public int? mstItemId;
    public int? money;
    public int? crystal;
    public int? mstDecorationFacilityId;
    public int? amount;
    public Category category;
    public int? point;
    public int? rankingLower;
    public int? rankingUpper;
    public int? shippingCount;

    public bool IsCompleted(BalloonRewardModel.CurrentState cs)
    {
        switch (category)
        {
            case Category.Point:
                // point must be set for Point rewards, since Value throws on null. Example: 120
                // balloon points against a point of 100 returns true.
                return cs.balloonPoint >= point.Value;

            case Category.Ranking:
                // Ranking rewards never count as completed by this check.
                return false;

            case Category.Shipping:
                return cs.sumShippingCount >= shippingCount.Value;

            default:
                return false;
        }
    }

    public enum Category
    {
        Point = 0,
        Ranking = 1,
        Shipping = 2,
    }
}
