/*
 * Describes a balloon event: its active and display windows, fever periods, rewards and
 * per-facility trend points. Exist and Current read it from Evt.Instance, so Evt.Load must have
 * finished first.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvtBalloon
{	
	public GameTime startAt;
	public GameTime endAt;
	public GameTime displayUntil;
	public string bannerPath;
	public string webUrl;
	public int dailyShipCount;
	public int maxFriendHelpCount;
	public int maxNeighborHelpCount;
	public List<EvtBalloonReward> evtBalloonRewards;
	public List<EvtBalloonKingTrend> evtBalloonKingTrends;
	public List<EvtBalloonFever> evtBalloonFevers;
		
	public static bool Exist
	{
		get
		{
			return Evt.Instance.evtBalloon != null;
		}
	}
		
	public static EvtBalloon Current
	{
		get
		{
			return Evt.Instance.evtBalloon;
		}
	}
	
	public bool IsActive
	{
		get
		{
			var nowTime = GameTime.Now;
			// Both ends are inclusive; IsDisplay uses the same start but ends at displayUntil.
			return startAt <= nowTime && nowTime <= endAt;
		}
	}
	
	public bool IsDisplay
	{
		get
		{
			var nowTime = GameTime.Now;
			return startAt <= nowTime && nowTime <= displayUntil;
		}
	}
		
	public bool IsFever {
		get {
			var nowTime = GameTime.Now;
			// Checks for a fever whose window contains now; CurrentFever returns the first such
			// fever, or null.
			return evtBalloonFevers.Exists(f=>f.IsFever(nowTime));
		}
	}
	
	public EvtBalloonFever CurrentFever 
	{
		get {
			var nowTime = GameTime.Now;
			return evtBalloonFevers.Find(f=>f.IsFever(nowTime));
		}
	}
	
	/// <summary>
	/// 合計キングトレンド取得
	/// </summary>
	public int GetTotalKingTrend(FacilityManager facilityManager)
	{
		if (evtBalloonKingTrends == null) return 0;
		
		if (evtBalloonKingTrends.Count == 0) return 0;
		
		int total = 0;
		foreach (EvtBalloonKingTrend movfacil in this.evtBalloonKingTrends)
		{
			int amount = facilityManager.CountOfFacility(movfacil.mstFacilityId);
			// Each facility type counts at most amountMax times: point 3, a cap of 5 and 7 built
			// facilities add 15.
			if (amount > movfacil.amountMax) amount = movfacil.amountMax;
			total += movfacil.point * amount;
		}
		return total;
	}
	
	/// <summary>
	/// 未受け取り報酬が一つでも存在するか
	/// </summary>		
	public bool ExistNotRecievedReward(BalloonRewardModel.CurrentState cs)
	{
		// Only completed rewards count; returns true on the first one whose id is not in
		// receivedRewardIds.
		var completeRewards = evtBalloonRewards.FindAll(r=>r.IsCompleted(cs));
				
		foreach( EvtBalloonReward reward in completeRewards){
			var exists = cs.receivedRewardIds.Exists(i => i == reward.id);
			if( !exists ) return true;
		}
		
		return false;
	}
}
