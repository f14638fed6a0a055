/*
 * Serializable trend rule: points per facility of one type, with a capped count.
 */
using System;

[Serializable]
public class EvtBalloonKingTrend
{
	public int id;
	public int mstFacilityId;
	public int point;
	public int amountMax;
}
