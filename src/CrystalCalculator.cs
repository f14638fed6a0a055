/*
 * Works out crystal prices. Time-skip costs grow with the square root of the remaining minutes,
 * proposal costs come from fixed tables, and flat prices are read from the master config.
 */
using UnityEngine;

public class CrystalCalculator
{
	public static int ReduceTime(int seconds)
	{
		if (seconds < 0)
			return 0;
		
		// Partial minutes round up, so 61 s counts as 2 minutes. For 3600 s, 60 minutes gives
		// sqrt(30) ≈ 5.48, which rounds up to 6.
		float minutes = Mathf.Ceil(seconds / 60f);
		return (int)Mathf.Ceil(Mathf.Sqrt(minutes / 2));
	}

	public static int ReduceBusinessTime(int seconds)
	{
		if (seconds < 0)
			return 0;
		
		float minutes = Mathf.Ceil(seconds / 60f);
		// Same as ReduceTime but without halving: 3600 s gives sqrt(60) ≈ 7.75, which rounds up to
		// 8.
		return (int)Mathf.Ceil(Mathf.Sqrt(minutes));
	}
	
	public static int ProposalNpc(NpcAvatarModel.Relationship relationship)
	{
		switch (relationship) {
		case NpcAvatarModel.Relationship.dreamboat:  return 150;
		case NpcAvatarModel.Relationship.weirdo:     return 100;
		case NpcAvatarModel.Relationship.attractive: return 100;
		case NpcAvatarModel.Relationship.pleasing:   return 30;
		case NpcAvatarModel.Relationship.unsavory:   return 10;
		case NpcAvatarModel.Relationship.newComer:   return 100;
		}
		// Any other relationship costs nothing.
		return 0;
	}
	
	public static int BuildReduceTime(int remaining, int total, int multiplier)
	{
		// The cost is the remaining share of the total, scaled by the multiplier and rounded up:
		// 30 of 120 with multiplier 10 gives 2.5, so 3.
		return (int)Mathf.Ceil((float)remaining / (float)total * multiplier);
	}
	
	public static int ExploreReduceTime(int seconds, int memberAmount)
	{
		float minutes = ReduceTime(seconds);
		switch (memberAmount)
		{
		case 1:  return (int)Mathf.Floor(minutes * 1.0f);
		case 2:  return (int)Mathf.Floor(minutes * 1.8f);
		case 3:  return (int)Mathf.Floor(minutes * 2.5f);
		case 4:  return (int)Mathf.Floor(minutes * 3.1f);
		case 5:  return (int)Mathf.Floor(minutes * 3.6f);
		// Counts above 5, and zero or negative counts, use the five-member factor. With a base of
		// 6, three members give floor(15.0) = 15.
		default: return (int)Mathf.Floor(minutes * 3.6f);
		}
	}
	
	public static int ProposalRetry(int compatibility)
	{
		// Lower compatibility costs more: -35 falls in the second band and costs 20, while zero or
		// above is free.
		if (compatibility < -40) { return 30; }
		if (compatibility < -30) { return 20; }
		if (compatibility < -20) { return 15; }
		if (compatibility < -10) { return 10; }
		if (compatibility <   0) { return 5;  }
		                         return 0;
	}
	
	public static int AvatarClarify       { get { return Mst.Instance.mstConfig.prices.avatarClarify; } }
	public static int RecoverVisitPoint   { get { return Mst.Instance.mstConfig.prices.recoverVisitPoint; } }
	public static int KioskDestroy        { get { return Mst.Instance.mstConfig.prices.kioskDestroy; } }
	public static int ProposalCancel      { get { return Mst.Instance.mstConfig.prices.proposalCancel; } }
	public static int ManipulateTrait     { get { return Mst.Instance.mstConfig.prices.manipulateTrait; } }
}
