/// <summary>
/// Shows one event business reward using the first field that is set, in the order decoration,
/// item, money, crystal; only decoration and item pass an amount.
/// </summary>
public class BusinessRewardItemBase : EvtRewardItemBase
{
	public virtual void Initialize(EvtBusinessReward ebr)
	{
		if (ebr.mstDecorationFacilityId.HasValue)
		{
			SetDecorationIcon(ebr.mstDecorationFacilityId.Value, ebr.amount.Value);
		}
		else if (ebr.mstItemId.HasValue)
		{
			SetItemIcon(ebr.mstItemId.Value, ebr.amount.Value);
		}
		else if (ebr.money.HasValue)
		{
			SetMoneyIcon(ebr.money.Value);
		}
		else if (ebr.crystal.HasValue)
		{
			SetCrystalIcon(ebr.crystal.Value);
		}
	}
}
