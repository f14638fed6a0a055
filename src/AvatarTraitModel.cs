/*
 * Fetches the avatar's trait ids and trait color ids from the unique traits endpoint and passes
 * the parsed model to onSuccess. On any error it calls onError only when one was supplied.
 */
using System;

public class AvatarTraitModel : BaseModel {
	public int[] mstAvatarTraitIds;
	public int[] mstAvatarTraitColorIds;

	private static readonly string ResourcePath = "/api/avatars/unique_traits";

	public static void Index(Action<AvatarTraitModel> onSuccess, Action onError = null) {
		Action<AvatarTraitModel> success = (AvatarTraitModel model) => {
			onSuccess(model);
		};

		Net.HTTP.GetAndParse<AvatarTraitModel>(ResourcePath, null, success, null, (http) => {
			if (onError != null) onError();
			return true;
		}, null, null);
	}
}
