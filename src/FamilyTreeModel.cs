/*
 * Fetches one user's family tree with a GET carrying user_id and passes the parsed model, whose
 * children hold CoupleData entries, to an optional callback.
 */
using System;
using UnityEngine;
using UniRx;

public class FamilyTreeModel : BaseModel
{
	public CoupleData[] children;
	public override string EntryPoint ()
	{
		return ResourcePath;
	}
	private static readonly string ResourcePath = "/api/avatars/family_tree";

	public static void Index (int userId, Action<FamilyTreeModel> onSuccess = null)
	{
		WWWForm param = new WWWForm ();
		param.AddField ("user_id", userId);

		Net.HTTP.GetAndParse<FamilyTreeModel> (ResourcePath, param, delegate (FamilyTreeModel models) {
			if (onSuccess != null) {
				onSuccess (models);
			}
		});
	}
}
