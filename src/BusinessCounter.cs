/// <summary>
/// Business timer priced by ReduceBusinessTime from the seconds left.
/// </summary>
public class BusinessCounter : RemainingCounter
{
	public override int CalculateAmountOfCrystal()
	{
		return CrystalCalculator.ReduceBusinessTime(RemainSeconds);
	}
}
