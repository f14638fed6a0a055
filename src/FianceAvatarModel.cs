/*
 * Wraps the fiance endpoints. Index and Candidates return UniRx observables that send their
 * request when subscribed. They give a new Skill to any model whose skill is null, then emit the
 * array once and complete. Propose and FriendPass use plain callbacks, and ToDictionary groups an
 * array by forAvatarId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class FianceAvatarModel : NpcAvatarModel
{
	private static readonly string ResourcePath = "/api/fiance";

	public static UniRx.IObservable<FianceAvatarModel[]> Index ()
	{
		// Observable.Create runs this body for each subscription, so every subscriber triggers its
		// own request; Disposable.Empty means unsubscribing does not cancel a request already
		// sent.
		return Observable.Create<FianceAvatarModel[]>((observer) => {
			Net.HTTP.GetAndParse<FianceAvatarModel[]> (ResourcePath, null, delegate (FianceAvatarModel[] models) {
				foreach (var model in models) {
					if(model.skill == null) {
						model.skill = new Skill();
					}
				}
				observer.OnNext (models);
				observer.OnCompleted ();
			});

			return Disposable.Empty;
		});
	}

	public static UniRx.IObservable<FianceAvatarModel[]> Candidates (int avatarId, Action<string> onConflict = null)
	{
		WWWForm param = new WWWForm ();
		param.AddField ("avatar_id", avatarId);

		return Observable.Create<FianceAvatarModel[]> ((observer) => {
		Net.HTTP.PatchAndParse<FianceAvatarModel[]> (ResourcePath + "/candidates", param, delegate (FianceAvatarModel[] models) {
					foreach (var model in models) {
						if(model.skill == null) {
							model.skill = new Skill();
						}
					}
					observer.OnNext (models);
					observer.OnCompleted ();
				}, delegate (string message) {
					if (onConflict != null) {
						onConflict (message);
					}

					// The conflict message reaches only onConflict; subscribers get an Exception
					// with no message.
					observer.OnError (new Exception ());
				});

			return Disposable.Empty;
		});
	}

	public void Propose (Action<FianceAvatarModel> onSuccess, Action<string> onConflict)
	{
		WWWForm param = new WWWForm ();
		param.AddField ("avatar_id", forAvatarId);
		// Uses this instance's forAvatarId and hashCode. onSuccess and onConflict are called
		// without null checks, so both must be given.
		param.AddField ("hash_code", hashCode);

		Net.HTTP.PostAndParse<FianceAvatarModel> (ResourcePath + "/propose", param, delegate (FianceAvatarModel model) {
				onSuccess (model);
			}, delegate (string message) {
				onConflict (message);
		});
	}

	public static void FriendPass (int forAvatarId, Action onSuccess, Action onError = null)
	{
		WWWForm param = new WWWForm ();
		param.AddField ("avatar_id", forAvatarId);

		Net.HTTP.Delete (ResourcePath + "/pass", param, delegate (ZaldeTia.HTTP http) {
			if (onSuccess != null) {
				onSuccess ();
			}
		}, null, delegate (ZaldeTia.HTTP http) {
			if (onError != null) {
				onError ();
			}
			return true;
		});
	}

	/// <summary>
	/// Groups while keeping input order in each list: forAvatarId values 3, 5, 3 give {3: [first,
	/// third], 5: [second]}; an empty array gives an empty dictionary.
	/// </summary>
	public static Dictionary<int, List<FianceAvatarModel>> ToDictionary (FianceAvatarModel[] avatars)
	{
		var dictionary = new Dictionary<int, List<FianceAvatarModel>> ();
		foreach (var avatar in avatars) {
			List<FianceAvatarModel> list = null;
			if (dictionary.ContainsKey (avatar.forAvatarId)) {
				list = dictionary [avatar.forAvatarId];
			} else {
				list = new List<FianceAvatarModel> ();
				dictionary.Add (avatar.forAvatarId, list);
			}
			list.Add (avatar);
		}
		return dictionary;
	}
}
