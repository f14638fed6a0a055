/*
 * Fetches the chopper records for a user by passing user_id in the form to GetAndParse, and hands
 * the array on only when a callback is given.
 */
using System;
using UnityEngine;
using ZaldeTia;

public class ChopperModel : BaseModel {
	private static readonly string ResourcePath = "/api/choppers";

	public int facilityId;
	public string chopperNickname;

	public static void Index(int userId, Action<ChopperModel[]> onSuccess) {
		WWWForm form = new WWWForm();
		form.AddField("user_id", userId);

		Net.HTTP.GetAndParse<ChopperModel[]>(ResourcePath, form,
			(ChopperModel[] models) => {
			if (onSuccess != null) {
				onSuccess(models);
			}
		});
	}
}
