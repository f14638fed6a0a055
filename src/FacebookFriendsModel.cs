using System.Collections.Generic;

using Newtonsoft.Json;

using UnityEngine;

/// <summary>
/// Facebook 友達 情報 モデル.
/// </summary>
public class FacebookFriendsModel
{
	/// <summary>
	/// Null when the response has no data field, which ends UpdateFriends.
	/// </summary>
	public List<FacebookUserModel> data;
	public Dictionary<string, string> paging;
	public Dictionary<string, int> summary;
}
