/*
 * Reads the player's business event reward progress and claims rewards. Index fetches started
 * count, points, optional rankings and already-received reward ids from the rewards endpoint;
 * Receive posts one reward id to the receive subpath and hands back the parsed reward model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZaldeTia;

public class BusinessRewardModel : BaseModel {
	private static readonly string ApiPath = "/api/businesses/rewards";

	public int evtBusinessRewardId;
	public List<FacilityModel> decorationFacilities;

	public struct CurrentState {
		public int sumStartedCount;
		public int businessPoint;
		public int friendSupportPoint;
		/// <summary>
		/// Both rankings are nullable, so an absent ranking arrives as null.
		/// </summary>
		public int? currentFriendSupportRanking;
		public int? currentRanking;
		public List<int> receivedRewardIds;
	}

	public static void Index(Action<CurrentState> onSuccess) {
		Action<CurrentState> handler = (CurrentState currentState) => {
			onSuccess(currentState);
		};
		Net.HTTP.GetAndParse<CurrentState>(ApiPath, null, handler);
	}

	public static void Receive(int evtBusinessRewardId, Action<BusinessRewardModel> onSuccess) {
		WWWForm form = new WWWForm();

		form.AddField("evt_business_reward_id", evtBusinessRewardId);
		Action<BusinessRewardModel> handler = (BusinessRewardModel model) => {
			onSuccess(model);
		};
		Net.HTTP.PostAndParse(ApiPath + "/receive", form, handler);
	}

}
