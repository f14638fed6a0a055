using System.Collections.Generic;

public class ConstructionCounter : RemainingCounter
{
	/// <summary>
	/// The list is kept, not copied, so changes to it show up in the next price.
	/// </summary>
	List<FacilityModel.Builder> builderList;
	MstFacilityConstruction mstConstruction;

	public ConstructionCounter(List<FacilityModel.Builder> builderList, MstFacilityConstruction mstConstruction)
	{
		this.builderList = builderList;
		this.mstConstruction = mstConstruction;
	}

	// 消化量
	private double WorkLoad
	{
		get
		{
			var workLoad = 0d;
			foreach (var builder in builderList)
			{
				var now = GameTime.Now;
				// A builder works for at most four game years; past that its share is capped at
				// velocity times that span.
				var endAt = builder.startAt.AddSeconds(4 * BaseModel.GameYear);
				
				// 既に完了(4年以上経過)
				if (now > endAt)
				{
					var allWorkLoad = 4 * BaseModel.GameYear * builder.velocity;
					workLoad += allWorkLoad;
					continue;
				}
				
				// 経過時間
				var elapsedTime = (now - builder.startAt).TotalSeconds;
				// Example: velocity 2 for 100 seconds adds 200.
				workLoad += builder.velocity * elapsedTime;
			}

			return workLoad;
		}
	}

	public override int CalculateAmountOfCrystal()
	{
		// 分母
		var denominator = mstConstruction.workLoad - (int)WorkLoad;
		var amount = CrystalCalculator.BuildReduceTime(denominator, mstConstruction.workLoad, mstConstruction.crystalMultiplier);
		// Work done beyond the required amount can make the price negative; it is clamped to zero.
		if (amount < 0)
			amount = 0;
		return amount;
	}
}
