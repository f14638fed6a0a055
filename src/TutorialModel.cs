/*
 * Wraps the tutorial endpoints under /api/tutorials as static calls. They advance the tutorial
 * state, fetch and create head and spouse avatar candidates, perform an aunt marriage step, check
 * a nickname and finish the tutorial. Each call builds a form where the endpoint takes fields and
 * sends it through Net.HTTP. It then hands the parsed models, or a plain success, to the caller's
 * callback.
 */
using System;
using UnityEngine;

public class TutorialModel : AvatarModel
{
	public string hashCode;
	
	private static readonly string ResourcePath = "/api/tutorials";
	public static readonly int marryRankPoint = 20;
	public static readonly int marriageNpcRankPoint = 11;
	
	public static void NextState(Action onSuccess)
	{
		Net.HTTP.Post(ResourcePath + "/next_state", null, (http)=>{
			onSuccess();
		});
	}
	
	/// <summary>
	/// キャラクタ選択画面用の主人公候補を作成
	/// </summary>
	public static void HeadAvatarCandidates(Gender gender, Action<AvatarModel[]> onSuccess, Action onError = null)
	{
		WWWForm form = new WWWForm();
		// Any gender other than Male is sent as "female".
		string genderString = gender == Gender.Male ? "male" : "female";
		form.AddField("gender", genderString);
		Net.HTTP.PostAndParse<AvatarModel[]>(ResourcePath + "/head_avatar_candidates", form, (AvatarModel[] models)=>{
			onSuccess(models);
		});
	}
	
	public static void CreateAvatars(int index, string userName, Action<AvatarModel[]> onSuccess, Action onError = null)
	{
		WWWForm form = new WWWForm();
		// The chosen candidate index goes out as head_avatar_num, together with the user name; the
		// created avatars come back as an array.
		form.AddField("head_avatar_num", index);
		form.AddField("user_name", userName);
		Net.HTTP.PostAndParse<AvatarModel[]>(ResourcePath + "/create_avatars", form, (AvatarModel[] models)=>{
			onSuccess(models);
		});
	}
	
	public static void SpouseAvatarCandidates(Action<NpcAvatarModel[]> onSuccess, Action onError = null)
	{
        Action<NpcAvatarModel[]> _onSuccess = (NpcAvatarModel[] models) => {
            foreach (var model in models)
            {
                // Every returned candidate gets rankLevel 8 locally before the caller sees it,
                // replacing the value parsed from the server.
                model.rankLevel = 8;
            }
            onSuccess(models);
        };
        Net.HTTP.PostAndParse<NpcAvatarModel[]>(ResourcePath + "/spouse_avatar_candidates", null, _onSuccess);
	}
	
	public static void CreateSpouseAvatars(int num, Action<AvatarModel> onSuccess)
	{
		WWWForm form = new WWWForm();
		form.AddField("spouse_avatar_num", num);
		Net.HTTP.PostAndParse<AvatarModel>(ResourcePath + "/create_spouse_avatars", form, (AvatarModel model)=>{
			if(onSuccess!=null) onSuccess(model);
		});
	}

	public static void AuntMarriage(int avatar_id, Action onSuccess = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("avatar_id", avatar_id);
		Net.HTTP.Post(ResourcePath + "/aunt_marriage", form, (http)=>{
			if(onSuccess!=null) onSuccess();
		});
	}
	
	public static void CheckNickname(string nickname, Action onSuccess, Action<string> onFailed)
	{
		WWWForm form = new WWWForm();
		form.AddField("nickname", nickname);
		// The parsed body is ignored: reaching this callback is the success signal. The failure
		// message is passed on to onFailed.
		Net.HTTP.GetAndParse<ZaldeTia.HTTP>(ResourcePath + "/check_nickname", form, (http)=>{
			onSuccess();
		}, (msg)=>{
			onFailed(msg);
		});
	}
	
	public static void Done(Action onSuccess = null)
	{
		Net.HTTP.Post(ResourcePath + "/done", null, (http)=>{
			if(onSuccess != null) onSuccess();
		});
	}
}
