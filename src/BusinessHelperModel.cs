/*
 * Fetches one page of business helpers, either the player's own or friends', into a paged model
 * with max, current and the helper entries.
 */
using System;
using System.Collections.Generic;

public class BusinessHelperModel : BaseModel {
	public struct Helper {
		public int helperId;
		public int count;
		public PlayerModel player;
	}

	public int max;
	public int current;
	public List<Helper> helpers;

	/// <summary>
	/// The trailing slash lets the action names be appended directly, as in
	/// "/api/businesses/my_helpers".
	/// </summary>
	private static readonly string ApiPath = "/api/businesses/";

	public static void MyHelper(int page, Action<BusinessHelperModel> onSuccess) {
		var form = new UnityEngine.WWWForm();
		form.AddField("page", page);

		Net.HTTP.GetAndParse<BusinessHelperModel>(ApiPath + "my_helpers", form, delegate(BusinessHelperModel helper) {
			onSuccess(helper);
		});
	}

	public static void FriendHelper(int page, Action<BusinessHelperModel> onSuccess) {
		var form = new UnityEngine.WWWForm();
		form.AddField("page", page);

		Net.HTTP.GetAndParse<BusinessHelperModel>(ApiPath + "friend_helpers", form, delegate(BusinessHelperModel helper) {
			onSuccess(helper);
		});
	}
}
