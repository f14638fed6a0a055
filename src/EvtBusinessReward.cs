/// <summary>
/// Holds one business-event reward and, through IsCompleted, tests a player's current state against
/// the threshold for its category.
/// </summary>
public class EvtBusinessReward
{
    public int id;
    public int evtBusinessId;
    public int? mstItemId;
    public int? money;
    public int? crystal;
    public int? mstDecorationFacilityId;
    public int? amount;
    public Category category;
    public int? point;
    public int? rankingLower;
    public int? rankingUpper;
    public int? startCount;
    public int? mvpCount;

    public bool IsCompleted(BusinessRewardModel.CurrentState cs)
    {
        switch (category)
        {
            case Category.Point:
                // Requires point to be set; 300 business points against a point of 250 returns
                // true.
                return cs.businessPoint >= point.Value;

            case Category.Ranking:
                return false;

            case Category.Starting:
                // Requires startCount to be set; 5 summed starts meet a startCount of 5.
                return cs.sumStartedCount >= startCount.Value;

            case Category.FriendSupportRanking:
                return false;

            default:
                return false;
        }
    }

    public enum Category
    {
        Point = 0,
        Ranking = 1,
        Starting = 2,
        FriendSupportRanking = 3,
    }
}
