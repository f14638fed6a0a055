/// <summary>
/// 探索/健康診断用カウンター
/// </summary>
public class ExplorationCounter : RemainingCounter
{
	/// 冒険に行った/健康診断に行ったメンバーの総人数
	private int member = 0;

	public ExplorationCounter(int member)
	{
		this.member = member;
	}

	public override int CalculateAmountOfCrystal()
	{
		// The price depends on the seconds left and the number of members sent.
		return CrystalCalculator.ExploreReduceTime(RemainSeconds, member);
	}
}
