/*
 * Holds a snapshot of another player's town as the neighbor API returns it, plus static calls to
 * endpoints under ApiPath. Each call builds a WWWForm, sends it through Net.HTTP and hands the
 * parsed result or a plain signal to the caller's callback. None of the calls stores the result on
 * a shared instance.
 */
using ZaldeTia;
using UnityEngine;
using System;
using System.Collections.Generic;

public class NeighborModel : BaseModel
{
	public UserModel user;
	
	public enum Permission
	{
		Visitor,
		Watcher,
		WithoutPoint,
	}

	public FacilityCollection facilities;
	
	public AvatarCollection avatars;
	
	public RemovedObstacleModel[] removedObstacles;

	public List<ProposalModel> receivedProposals;

	public List<ProposalModel> sentProposals;
	
	public TappedLandModel[] tappedLands;
	
	public NurseryFacilityStudentModel[] nurseryFacilityStudents;
	
	public bool kioskProductExist;

	public TutorModel tutor;


	public static string ApiPath
	{
		get { return "/api/neighbor"; }
	}
	
	
	public static void Visit(int user_id, Permission permission, Action<NeighborModel> onSuccess)
	{
		var form = new WWWForm();
		
		form.AddField("user_id", user_id);
		
		// A Visitor sends only user_id. A Watcher adds preview and WithoutPoint adds
		// without_point, each carrying the enum name as its value.
		if (permission == Permission.Watcher) {
			form.AddField("preview", permission.ToString());
		} else if (permission == Permission.WithoutPoint) {
			form.AddField("without_point", permission.ToString());
		}

		Net.HTTP.GetAndParse(
			ApiPath + "/visit",
			form,
			(NeighborModel model) => {
				onSuccess(model);
			}
		);
	}


	/// <summary>
	/// Only the avatar's id is sent, and success reports no data back.
	/// </summary>
	public static void Clarify(int userId, AvatarModel model, Action onSuccess, Action<string> onConflict = null)
	{
		var form = new WWWForm();
		form.AddField("user_id", userId);
		form.AddField("avatar_id", (int)model.id);

		Net.HTTP.Patch(
			ApiPath + "/clarify_avatar",
			form,
			(HTTP http) => {
				onSuccess();
			},
			(string message) => {
				// With no onConflict given, the conflict message is dropped silently.
				if (onConflict != null) {
					onConflict(message);
				}
			}
		);
	}
	
	
	public static void SearchPlayer(string userCode, Action<PlayerModel> onSuccess)
	{
		var form = new WWWForm();
		form.AddField("user_code", userCode);
		
		Net.HTTP.GetAndParse(
			ApiPath + "/search",
			form,
			(PlayerModel model) => {
				onSuccess(model);
			}
		);
	}


	public static void Recover(Action onSuccess, Action onError)
	{
		Net.HTTP.Get(
			ApiPath + "/recover",
			null,
			http => onSuccess()
		);
	}
}
