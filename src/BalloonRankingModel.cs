/*
 * Fetches one page of the balloon point ranking, optionally for a given page number or user. The
 * Page with its max, current and rankings goes to onSuccess.
 */
using System;
using System.Collections.Generic;

public class BalloonRankingModel : BaseModel {
	public struct Page {
		public int max;
		public int current;
		public List<BalloonRankingModel> rankings;
	}

	public int point;
	public int rankNum;
	public PlayerModel player;

	private static readonly string ApiPath = "/api/balloons/ranking";

	public static void Index(int? page, int? userId, Action<Page> onSuccess, Action<string> onConflict) {
		var form = new UnityEngine.WWWForm();
		// When an argument is null, the form carries no page or user_id field.
		if (page != null) {
			form.AddField("page", (int)page);
		}
		if (userId != null) {
			form.AddField("user_id", (int)userId);
		}

		Net.HTTP.GetAndParse<Page>(ApiPath, form,
			delegate(Page pg) { onSuccess(pg); },
			delegate(string message) { onConflict(message); });
	}
}
