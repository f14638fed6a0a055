/*
 * Lists friend requests and drives their lifecycle. Index, Sent and Received fetch requests,
 * Create sends a new one and branches on the status code, and Cancel, Accept and Deny act on one
 * request by id. Those three pass an error hook that handles status 400 by calling onError and
 * returning false. Any other failure returns true without calling onError.
 */
using System;
using BestHTTP;
using UnityEngine;

public class FriendRequestModel : BaseModel
{
	private static readonly string ResourcePath = "/api/friend_requests";
	public int fromUserId;
	public int toUserId;
	public FriendCategory category;
	public PlayerModel fromUser;
	public PlayerModel toUser;
	public Status status;

	/// <summary>
	/// Compares against the user's id; a user without an id is compared as 0.
	/// </summary>
	public bool IsReceived (UserModel user)
	{
		return toUserId == user.id.GetValueOrDefault ();
	}

	/// <summary>
	/// Explicit values 0, 1 and 2 fix the number each name maps to.
	/// </summary>
	public enum Status {
		sent = 0,
		received = 1,
		none = 2
	}
	
	/// <summary>
	/// Paged wrapper; the entries arrive under the field name request rather than user.
	/// </summary>
	private class PagerRequestModel
	{
		public struct Page {
			public int total;
		}

		public Page page;
		public FriendRequestModel[] request;
	}

	public static void Index (Action<FriendRequestModel[]> Callback)
	{
		Action<FriendRequestModel[]> _Callback = delegate (FriendRequestModel[] models) {
			if(Callback != null) {
				Callback(models);
			}
		};
		Net.HTTP.GetAndParse<FriendRequestModel[]> (ResourcePath, null, _Callback);
	}

	public static void Sent (int page, Action<FriendRequestModel[], int> Callback)
	{
		Action<PagerRequestModel> _Callback = delegate (PagerRequestModel model) {
			if(Callback != null) {
				Callback(model.request, model.page.total);
			}
		};
		WWWForm param = new WWWForm();
		param.AddField("page", page.ToString());
		Net.HTTP.GetAndParse<PagerRequestModel> (ResourcePath+"/sent", param, _Callback);
	}

	public static void Received (int page, Action<FriendRequestModel[], int> Callback)
	{
		Action<PagerRequestModel> _Callback = delegate (PagerRequestModel model) {
			if(Callback != null) {
				Callback(model.request, model.page.total);
			}
		};

		WWWForm param = new WWWForm();
		param.AddField("page", page.ToString());
		Net.HTTP.GetAndParse<PagerRequestModel> (ResourcePath+"/received", param, _Callback);
	}


	public static void Create (int toUserId, int category, Action<HTTPResponse> created, Action<HTTPResponse> already = null, Action<HTTPResponse> accept = null)
	{
		WWWForm param = new WWWForm();
		param.AddField("to_user_id", toUserId.ToString());
		param.AddField("category", category.ToString());
		Net.HTTP.Post (ResourcePath, param, delegate (ZaldeTia.HTTP http) {
			HTTPResponse response = http.response;
			// Branches on the status: 208 calls already, 200 calls accept and 201 calls created,
			// each with the raw response. Any other status calls nothing, and every callback is
			// optional.
			if(response.StatusCode == 208) {
				if(already != null) {
					already(response);
				}
			} else if(response.StatusCode == 200) {
				if(accept != null) {
					accept(response);
				}
			} else if(response.StatusCode == 201) {
				if(created != null) {
					created(response);
				}
			}
		});
	}
	
	public static void Cancel (int friendRequestId, Action Callback, Action onError = null)
	{
		Action<ZaldeTia.HTTP> _Callback = delegate (ZaldeTia.HTTP http) {
			if(Callback != null) {
				Callback();
			}
		};
		Net.HTTP.Delete (ResourcePath+"/"+friendRequestId+"/cancel", null, _Callback, null, delegate(ZaldeTia.HTTP http) {
			// http and its response are checked for null before reading the status code.
			if(http != null && http.response != null && http.response.StatusCode == 400) {
				if(onError != null) {
					onError();
				}
				return false;
			}
			return true;
		});
	}
	
	public static void Accept (int friendRequestId, Action<FriendModel> Callback, Action onError = null)
	{
		Action<FriendModel> _Callback = delegate (FriendModel model) {
			if(Callback != null) {
				Callback(model);
			}
		};

		// On success the reply is parsed as the FriendModel created by accepting; the error hook
		// behaves as in Cancel.
		Net.HTTP.PostAndParse<FriendModel> (ResourcePath+"/"+friendRequestId+"/accept", null, _Callback, null, delegate(ZaldeTia.HTTP http) {
			if(http != null && http.response != null && http.response.StatusCode == 400) {
				if(onError != null) {
					onError();
				}
				return false;
			}
			return true;
		});
	}

	public static void Deny (int friendRequestId, Action Callback, Action onError = null)
	{
		Action<ZaldeTia.HTTP> _Callback = delegate (ZaldeTia.HTTP http) {
			if(Callback != null) {
				Callback();
			}
		};
		Net.HTTP.Delete (ResourcePath+"/"+friendRequestId+"/deny", null, _Callback, null, delegate(ZaldeTia.HTTP http) {
			if(http != null && http.response != null && http.response.StatusCode == 400) {
				if(onError != null) {
					onError();
				}
				return false;
			}
			return true;
		});
	}
}
