/*
 * Lists help requests for balloon cargo of one help type and asks the server to reshuffle that
 * list. Each entry pairs a player with the cargo to help and an optional packable count.
 */
using System;
using System.Collections.Generic;

public class BalloonHelpModel : BaseModel {
	public PlayerModel player;
	public BalloonCargoModel cargo;
	public int? packableCount;

	/// <summary>
	/// True only when the count is known and at most zero. A null count gives false.
	/// </summary>
	public bool IsPackableAll {
		get { return this.packableCount != null && this.packableCount <= 0; }
	}

	private static readonly string ApiPath = "/api/balloons/helps";

	/// <summary>
	/// Assigns references, so the cargo instance is shared with the source model rather than
	/// cloned.
	/// </summary>
	public void Copy(BalloonHelpModel model) {
		this.id             = model.id;
		this.player         = model.player;
		this.cargo          = model.cargo;
		this.packableCount  = model.packableCount;
	}

	public static void Index(BalloonCargoModel.HelpType helpType, Action<List<BalloonHelpModel>> onSuccess) {
		var form = new UnityEngine.WWWForm();
		form.AddField("help_type", (int)helpType);

		Net.HTTP.GetAndParse<List<BalloonHelpModel>>(ApiPath, form, delegate(List<BalloonHelpModel> models) {
			onSuccess(models);
		});
	}

	public static void Shuffle(BalloonCargoModel.HelpType helpType, Action<List<BalloonHelpModel>> onSuccess, Action<string> onConflict) {
		var form = new UnityEngine.WWWForm();
		form.AddField("help_type", (int)helpType);

		// POSTs to the shuffle sub-path and passes back the newly drawn list. Errors reach
		// onConflict as the raw message.
		Net.HTTP.PostAndParse<List<BalloonHelpModel>>(ApiPath + "/shuffle", form, delegate(List<BalloonHelpModel> models) {
			onSuccess(models);
		}, delegate(string message) {
			onConflict(message);
		});
	}
}
