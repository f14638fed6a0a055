/*
 * Asks the neighbor matching endpoint for a matched neighbor, sending the current user's id as
 * previous_user_id. It passes the parsed model, with its visit point values, to onSuccess.
 */
using UnityEngine;

public class NeighborMatchingModel : BaseModel
{
	public int neighborId;
	
	public int maxVisitPoint;

	public int currentVisitPoint;
	
	public int recoverSecond;


	public static void Matching(UserModel currentUser, System.Action<NeighborMatchingModel> onSuccess)
	{
		var form = new WWWForm();
		form.AddField("previous_user_id", (int)currentUser.id);

		Net.HTTP.GetAndParse(
			NeighborModel.ApiPath + "/matching",
			form,
			(NeighborMatchingModel model) => {
				onSuccess(model);
			}
		);
	}
}
