/// <summary>
/// One achievement tier: the count needed to reach it, its crystal and rank-point rewards, and the
/// number that FindByGrade and MinByGrade use.
/// </summary>
public class MstAchievementGrade
{
    public int id;
    public int requiredAmount;
    public int rewardCrystal;
    public int rewardRankPoint;
    public int number;
}
