/*
 * Reads the player's balloon event progress and claims event rewards. Index returns the shipping
 * total, the points, an optional ranking and the reward ids already received. Receive posts one
 * reward id and returns the granted model with its decoration facilities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BalloonRewardModel : BaseModel {
	public struct CurrentState {
		public int sumShippingCount;
		public int balloonPoint;
		public int? currentRanking;
		public List<int> receivedRewardIds;
	}

	public int evtBalloonRewardId;
	public List<FacilityModel> decorationFacilities;

	private static readonly string ApiPath = "/api/balloons/rewards";

	public static void Index(Action<CurrentState> onSuccess) {
		Action<CurrentState> success = delegate(CurrentState currentState) {
			onSuccess(currentState);
		};

		Net.HTTP.GetAndParse<CurrentState>(ApiPath,null, success);
	}

	public static void Receive(int evtBalloonRewardId,  Action<BalloonRewardModel> onSuccess) {
		var form = new UnityEngine.WWWForm();
		form.AddField("evt_balloon_reward_id", evtBalloonRewardId);
		Action<BalloonRewardModel> success = delegate(BalloonRewardModel model) {
			onSuccess(model);
		};
		Net.HTTP.PostAndParse<BalloonRewardModel>(ApiPath + "/receive", form, success);
	}
}
