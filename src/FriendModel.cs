/*
 * Friend lists, bookmarks and deletion over /api/friends. Static methods send GET, POST or DELETE
 * requests and pass parsed results to callbacks that may be null. The paged lists parse a wrapper
 * holding a user array and page.total and pass both on. The rank table gives bookmark limits
 * rising by one per rank, from 5 to 12.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendModel : BaseModel
{
	private static readonly string ResourcePath = "/api/friends";
	public FriendCategory category;
	public int fromUserId;
	public int toUserId;
	public PlayerModel toUser;

// 称号別フレンドブックマーク上限数
	public static readonly Dictionary<RankCategory, int> BOOKMARK_LIMIT_BY_RANK_CATEGORY = new Dictionary<RankCategory, int> ()
	{
		{ RankCategory.Under, 5 },     // 下級の庶民
		{ RankCategory.Lower, 6  },    // 庶民
		{ RankCategory.Middle, 7 },    // 中流
		{ RankCategory.Upper, 8 },     // 上流
		{ RankCategory.Rich, 9 },      // 金持ち
		{ RankCategory.Viscount, 10 }, // 子爵
		{ RankCategory.Royal, 11 },    // 王族
		{ RankCategory.King, 12 }	   // 国王
	};

	/// <summary>
	/// Always reads the Viscount entry, 10, whatever rank the player holds.
	/// </summary>
	public static int BookmarkCountMax {
		get {
			return BOOKMARK_LIMIT_BY_RANK_CATEGORY [RankCategory.Viscount]; // 10
		}
	}
	
	/// <summary>
	/// Wrapper for relation_users responses, whose entries are players rather than friend records.
	/// </summary>
	private class PagerPlayerModel
	{
		public struct Page {
			public int total;
		}

		public Page page;
		public PlayerModel[] user;
	}

	/// <summary>
	/// Same shape as the player wrapper but with FriendModel entries; RealUsers and GameUsers parse
	/// into it.
	/// </summary>
	public class PagerFriendModel
	{
		public struct Page {
			public int total;
		}
		public Page page;
		public FriendModel[] user;
	}

	public static void Index (Action<FriendModel[]> Callback)
	{
		Action<FriendModel[]> _Callback = delegate (FriendModel[] models) {
			if(Callback != null) {
				Callback(models);
			}
		};
		Net.HTTP.GetAndParse<FriendModel[]> (ResourcePath, null, _Callback);
	}

	public static void RealUsers (int page, Action<FriendModel[], int> Callback)
	{
		Action<PagerFriendModel> _Callback = delegate (PagerFriendModel pagerModel) {
			if(Callback != null) {
				// Passes the parsed array and page.total through unchanged, without checking
				// either for null.
				Callback(pagerModel.user, pagerModel.page.total);
			}
		};

		WWWForm param = new WWWForm();
		// The page number is sent as a string form field; GameUsers and RelationUsers send it the
		// same way.
		param.AddField("page", page.ToString());
		Net.HTTP.GetAndParse<PagerFriendModel> (ResourcePath+"/real_users", param, _Callback);
	}
	
	public static void GameUsers (int page, Action<FriendModel[], int> Callback)
	{
		Action<PagerFriendModel> _Callback = delegate (PagerFriendModel pagerModel) {
			if(Callback != null) {
				Callback(pagerModel.user, pagerModel.page.total);
			}
		};

		WWWForm param = new WWWForm();
		param.AddField("page", page.ToString());
		Net.HTTP.GetAndParse<PagerFriendModel> (ResourcePath+"/game_users", param, _Callback);
	}

	public static void BookmarkUsers (Action<FriendModel[]> Callback)
	{
		Action<FriendModel[]> _Callback = delegate (FriendModel[] models) {
			if(Callback != null) {
				Callback(models);
			}
		};

		Net.HTTP.GetAndParse<FriendModel[]> (ResourcePath+"/bookmark_users", null, _Callback);
	}

	public static void RelationUsers (int page, Action<PlayerModel[], int> Callback)
	{
		Action<PagerPlayerModel> _Callback = delegate (PagerPlayerModel pagerModel) {
			if(Callback != null) {
				Callback(pagerModel.user, pagerModel.page.total);
			}
		};

		WWWForm param = new WWWForm();
		param.AddField("page", page.ToString());
		Net.HTTP.GetAndParse<PagerPlayerModel> (ResourcePath+"/relation_users", param, _Callback);
	}

	public static void CreateBookmark (int toUserId, Action<FriendModel> callback)
	{
		Action<FriendModel> _Callback = delegate (FriendModel model) {
			if(callback != null) {
				callback(model);
			}
		};
		
		WWWForm param = new WWWForm();
		param.AddField("to_user_id", toUserId.ToString());
		// Sends to_user_id as a string field and hands the FriendModel parsed from the reply to
		// the callback.
		Net.HTTP.PostAndParse<FriendModel> (ResourcePath+"/create_bookmark", param, _Callback);
	}

	public static void RemoveBookmark (int toUserId, Action callback)
	{
		Action<ZaldeTia.HTTP> _Callback = delegate (ZaldeTia.HTTP http) {
			if(callback != null) {
				callback();
			}
		};
		
		WWWForm param = new WWWForm();
		param.AddField("to_user_id", toUserId.ToString());
		Net.HTTP.Delete (ResourcePath+"/remove_bookmark", param, _Callback);
	}

	public static void Delete (int friendId, Action Callback)
	{
		Action<ZaldeTia.HTTP> _Callback = delegate (ZaldeTia.HTTP http) {
			if(Callback != null) {
				Callback();
			}
		};
		
		// The friend id goes into the path and no form is sent.
		Net.HTTP.Delete (ResourcePath+"/"+friendId, null, _Callback);
	}
}
