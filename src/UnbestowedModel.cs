/*
 * Avatars not yet bestowed, with their costumes. Index lists them from /api/avatars/unbestoweds,
 * and Delete sends the chosen costume ids back for this entry's id.
 */
using System;
using UnityEngine;

public class UnbestowedModel : BaseModel
{
	public int avatarId;
	public AvatarModel.Gender gender;
	public string name;
	public AvatarModel thumbnail;
	
	private static readonly string ResourcePath = "/api/avatars/unbestoweds";
	
	/// <summary>
	/// 未譲渡のアバター一覧(コスチュームも含む)
	/// </summary>
	public static void Index(Action<UnbestowedModel[]> onSuccess, Action onError = null)
	{
		Action<UnbestowedModel[]> _onSuccess = (UnbestowedModel[] models) => {
			onSuccess(models);
		};
		Net.HTTP.GetAndParse<UnbestowedModel[]>(ResourcePath, null, _onSuccess, null, (http) => {
			// Runs onError when one is given and returns true to Net.HTTP.
			if (onError != null) onError();
			return true;
		});
	}
	
	/// <summary>
	/// 送り返す
	/// </summary>
	public void Delete(int[] costumeIds, Action callback)
	{
		WWWForm form = new WWWForm();
		foreach(int costumeId in costumeIds) {
			// Every costume id is appended under the same array key, so the body carries all of
			// them; an empty array sends none.
			form.AddField("costume_ids[]", costumeId.ToString());
		}
		// For example, id 42 gives the path /api/avatars/unbestoweds/42.
		Net.HTTP.Delete(ResourcePath + string.Format("/{0}", id), form, (ZaldeTia.HTTP http) => {
			if(callback!=null) callback();
		});
	}
}
