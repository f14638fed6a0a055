/*
 * Models NPC avatars offered as spouse candidates for the player's avatars, with calls to
 * endpoints under ResourcePath. Candidates fetches the candidate list as an observable. Propose
 * and ProposeWithItem post to a path built from this candidate's hashCode, and FriendPass sends a
 * delete keyed by the player avatar's id. ToDictionary groups a fetched list by forAvatarId.
 */
using ZaldeTia;
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class NpcAvatarModel : AvatarModel
{
	public enum Relationship
	{
		dreamboat = 1,
		weirdo    = 0,
		attractive = 2,
		pleasing = 3,
		unsavory = 4,
		
		newComer = 5,
	}
	

	public string hashCode;

	public int forAvatarId;

	public Relationship relationship;

	public int rankLevel;

	public GameTime? expiresAt;
	
	private static readonly string ResourcePath = "/api/avatars/npc_spouse";


	public bool IsNewComer {
		get {
			return relationship == Relationship.newComer;
		}
	}


	public static UniRx.IObservable<NpcAvatarModel[]> Candidates()
	{
		return Observable.Create<NpcAvatarModel[]>(
			observer => {
				// Replaces a missing skill with an empty Skill before emitting, so subscribers can
				// read model.skill without a null check.
				Action<NpcAvatarModel[]> OnNext = (NpcAvatarModel[] models) => {
					foreach (var model in models) {
						if (model.skill == null) {
							model.skill = new Skill();
						}
					}
					observer.OnNext(models);
					observer.OnCompleted();
				};

				Net.HTTP.GetAndParse<NpcAvatarModel[]>(
					ResourcePath + "/candidates",
					null,
					OnNext
				);
				return Disposable.Empty;
			}
		);
	}


	public static void FriendPass(int forAvatarId, Action onSuccess, Action onError = null)
	{
		var form = new WWWForm();
		form.AddField("avatar_id", forAvatarId);
		
		Net.HTTP.Delete(
			ResourcePath + "/pass",
			form,
			http => {
				if (onSuccess != null) {
					onSuccess();
				}
			},
			null,
			http => {
				if (onError != null) {
					onError();
				}
				return true;
			}
		);
	}


	public void Propose(bool useCrystal, Action<NpcAvatarModel> onSuccess, Action<string> onConflict)
	{
		var form = new WWWForm();
		// Sends the literal strings "true" or "false".
		form.AddField("use_crystal", ( useCrystal ) ? "true" : "false");
		
		Net.HTTP.PostAndParse<NpcAvatarModel>(
			string.Format("{0}/{1}/{2}", ResourcePath, hashCode, "propose"),
			form,
			(NpcAvatarModel model) => {
				onSuccess(model);
			},
			(string message) => {
				onConflict(message);
			}
		);
	}


	public void ProposeWithItem(Action<NpcAvatarModel> onSuccess, Action<string> onConflict)
	{
		Net.HTTP.PostAndParse<NpcAvatarModel>(
			string.Format("{0}/{1}/{2}", ResourcePath, hashCode, "propose_with_item"),
			null,
			(NpcAvatarModel model) => {
				onSuccess(model);
			},
			(string message) => {
				onConflict(message);
			}
		);
	}


	/// <summary>
	/// Groups the avatars by forAvatarId and keeps input order within each list. For example,
	/// forAvatarId values 7, 7, 9 give {7: [first, second], 9: [third]}. An empty input gives an
	/// empty dictionary.
	/// </summary>
	public static Dictionary<int, List<NpcAvatarModel>> ToDictionary(NpcAvatarModel[] avatars)
	{
		var hashByAvatarId = new Dictionary<int, List<NpcAvatarModel>>();
		foreach (var avatar in avatars) {
			List<NpcAvatarModel> npcAvatars = null;
			
			if (hashByAvatarId.ContainsKey(avatar.forAvatarId)) {
				npcAvatars = hashByAvatarId[avatar.forAvatarId];
			} else {
				npcAvatars = new List<NpcAvatarModel>();
				hashByAvatarId.Add(avatar.forAvatarId, npcAvatars);
			}
			
			npcAvatars.Add(avatar);
		}
		return hashByAvatarId;
	}
}
