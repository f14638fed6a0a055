/*
 * Holds a user's balloon with its cargos and works out how many shipments are left today. Index
 * and Create unwrap the Balloon envelope the server sends. Shipping returns the reward Point, and
 * Refresh deletes the balloon on the server. Remaining-ship figures combine shippingCount and the
 * shipping flag with the daily limit of EvtBalloon.Current.
 */
using System;
using System.Collections.Generic;
using ZaldeTia;

public class BalloonModel : BaseModel {
	/// <summary>
	/// Response envelope in which the model arrives under a balloon field. Index and Create unwrap
	/// it.
	/// </summary>
	public struct Balloon {
		public BalloonModel balloon;
	}

	public struct Point {
		public int money;
		public int rankPoint;
		public int expPoint;
		public int balloonPoint;
	}

	public int userId;
	public int evtBalloonId;
	public int shippingCount;
	public List<BalloonCargoModel> cargos = new List<BalloonCargoModel>();
	public Point reward;
	public bool shipping;
	public GameTime createdAt;

	private static readonly string ApiPath = "/api/balloons";

	public List<BalloonCargoModel> Cargos {
		get { return this.cargos; }
		set { this.cargos = value; }
	}

	public bool IsOld { get { return this.shipping && GetRemainShipCount(true) > 0; } }

	public bool IsShippingEnd { get { return this.shipping && this.GetRemainShipCount(false) == 0; } }

	public bool IsResetedShipRemainCount { get { return this.createdAt < GameTimeHelper.BeginningOfDay(0); } }

	/// <summary>
	/// With isReset set and a balloon created before today's start, the full daily count is
	/// returned. Otherwise the used count is subtracted, plus one more while shipping:
	/// dailyShipCount 5, shippingCount 2 and shipping true give 2.
	/// </summary>
	public int GetRemainShipCount(bool isReset) {
		var eb = EvtBalloon.Current;

		int remainCount = 0;
		if (isReset && this.IsResetedShipRemainCount) {
			remainCount = eb.dailyShipCount;
		} else {
			remainCount = eb.dailyShipCount - this.shippingCount;
			if (this.shipping) {
				remainCount -= 1;
			}
		}
		return remainCount;
	}

	public static void Index(int userId, Action<BalloonModel> onSuccess, Action<string> onConflict) {
		var form = new UnityEngine.WWWForm();
		form.AddField("user_id", userId);

		Net.HTTP.GetAndParse<Balloon>(ApiPath, form,
			delegate(Balloon b) { onSuccess(b.balloon); },
			delegate(string str) { onConflict(str); });
	}

	public static void Create(Action<BalloonModel> onSuccess, Action<string> onConflict) {
		Action<Balloon> success = delegate(Balloon b) { onSuccess(b.balloon); };

		Net.HTTP.PostAndParse<Balloon>(ApiPath, null, success, delegate(string str) {
			onConflict(str);
		});
	}

	public void Shipping(Action<Point> onSuccess, Action<string> onConflict) {
		// The flag is set before the request and is not reset on conflict, so IsOld and
		// IsShippingEnd see it at once.
		this.shipping = true;

		Action<Point> success = delegate(Point p) { onSuccess(p); };

		Net.HTTP.PatchAndParse<Point>(
			string.Format("{0}/{1}/shipping", ApiPath, this.id.Value),
			null,
			success,
			delegate(string str) {
				onConflict(str);
			}
		);
	}

	public void Refresh(Action onSuccess, Action<string> onConflict) {
		Action<HTTP> success = delegate(HTTP http) { onSuccess(); };

		// Sends a DELETE for this balloon and reports only success or the conflict message.
		Net.HTTP.Delete(
			string.Format("{0}/{1}", ApiPath, this.id.Value),
			null,
			success,
			delegate(string str) { onConflict(str); }
		);
	}
}
