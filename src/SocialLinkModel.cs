/*
 * Static wrappers around the server's social link endpoints under ResourcePath: find or create a
 * link, check a link, unlink, and upload friend ids. FindOrCreate and Check both treat status 208
 * as "already linked" and any other success as the normal case. UpdateFriends is a coroutine that
 * pages through the Facebook friends list 25 at a time and posts each page's ids through Friends.
 * It calls onAllComplete once a stop condition is met.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// SNS連携モデル
/// </summary>
public class SocialLinkModel : BaseModel
{
	private static readonly string ResourcePath = "/api/social_links";
	public bool link;

	/// <summary>
	/// ソーシャル連携.
	/// </summary>
	/// <param name="socialType">ソーシャルタイプ、文字列で"facebook"などを設定</param>
	/// <param name="accessToken">アクセストークン</param>
	/// <param name="onSuccess">連携成功.</param>
	/// <param name="onAlready">既に連携されている場合</param>
	/// <param name="onConflict">エラーメッセージ</param>
	public static void FindOrCreate (string socialType, string accessToken, System.Action onSuccess = null, System.Action onAlready = null, System.Action<string> onConflict = null)
	{
		WWWForm form = new WWWForm();
		// The field name is built from the type, so "facebook" gives "facebook[access_token]".
		form.AddField (string.Format("{0}[access_token]", socialType), accessToken);
		Net.HTTP.Post (ResourcePath, form, 
			(http) => {
				// 208 is read as the link already existing; any other success status counts as
				// newly linked or found.
				if(http.response.StatusCode == 208) 
				{
					if(onAlready != null) onAlready();
				}
				else
				{
					if(onSuccess != null) onSuccess();
				}
			}, 
			(errorMessage) => {
				if(onConflict != null) onConflict(errorMessage);
			},
			null,
			null,
			null,
			null);
	}

	/// <summary>
	/// ソーシャル連携されているかチェック.
	/// </summary>
	/// <param name="socialType">ソーシャルタイプ、文字列で"facebook"などを設定</param>
	/// <param name="accessToken">アクセストークン</param>
	/// <param name="onSuccess">連携されていない場合</param>
	/// <param name="onAlready">連携されている場合</param>
	/// <param name="onConfrict">SNSとの連携に問題が発生した場合</param>
	/// <param name="onError">サーバーエラー</param>
	public static void Check(string socialType, string accessToken, System.Action onSuccess = null, System.Action onAlready = null, System.Action<string> onConfrict = null, System.Action onError = null)
	{
		// Sends a GET to ResourcePath/check, with the token in a request header rather than in the
		// URL.
		Net.HTTP.Get(string.Format("{0}/{1}", ResourcePath, "check"), null, 
			(http) => {
				if(http.response.StatusCode == 208) 
				{
					if(onAlready != null) onAlready();
				}
				else
				{
					if(onSuccess != null) onSuccess();
				}
			}, 
			(error) => {
				if(onConfrict != null) onConfrict(error);
			},
			(http) => {
				if(onError != null) onError();
				return true;
			},
			(http) => {
				// For "facebook" the header name becomes "X-facebook-ACCESS-TOKEN".
				http.request.SetHeader(string.Format("X-{0}-ACCESS-TOKEN", socialType), accessToken);
				return true;
			},
			null,
			null);
	}

	/// <summary>
	/// ソーシャル紐付け解除.
	/// </summary>
	/// <param name="onSuccess">解除成功</param>
	public static void Unlink(System.Action onSuccess = null) 
	{
		// Sends no token; FacebookButton calls this after GameLogin has re-authenticated.
		Net.HTTP.Delete(string.Format("{0}/{1}", ResourcePath, "unlink"), null,
			(http) => {
				if(onSuccess != null) onSuccess();
			},
			null,
			null,
			null,
			null,
			null);
	}

	/// <summary>
	/// ソーシャル友達情報更新.
	/// </summary>
	/// <param name="socialType">ソーシャルタイプ.</param>
	/// <param name="socialIds">更新したいSNSのID.</param>
	/// <param name="onSuccess">更新成功.</param>
	/// <param name="onError">更新失敗.</param>
	public static void Friends(string socialType, List<string> socialIds, System.Action onSuccess = null, System.Action onError = null)
	{
		WWWForm form = new WWWForm();

		// Each id becomes a repeated "facebook[social_ids][]" field, and an empty list posts a
		// form with no fields.
		foreach(var id in socialIds)
		{
			form.AddField (string.Format("{0}[social_ids][]", socialType), id);
		}
		Net.HTTP.Post(string.Format("{0}/{1}", ResourcePath, "friends"), form, 
			(http) =>
			{ 
				if(onSuccess != null) onSuccess();
			}, null,
			(http) => {
				if(onError != null) onError();
				return true;
			}, null, null, null);
	}


	public static IEnumerator UpdateFriends(string socialType, System.Action onAllComplete = null)
	{
		int offsetCount = 0;
		bool sent = false;
		bool last = false;

		do
		{
			if (!sent)
			{
				// Only one page is in flight at a time; sent is cleared, and offset advanced by
				// 25, only in the Friends success callback. A failed post ends the loop.
				sent = true;
				string query = string.Format ("me/friends?fields=id&limit=25&offset={0}", offsetCount);
				FB.API (query, Facebook.HttpMethod.GET, (FBResult result) => {
					List<string> socialIds = new List<string>();
					FacebookFriendsModel friendsModel = Newtonsoft.Json.JsonConvert.DeserializeObject<FacebookFriendsModel>(result.Text);
					if (friendsModel != null && friendsModel.data != null)
					{
						//不要データを削除し、SocialIdだけのリストに変換.
						foreach (FacebookUserModel item in friendsModel.data)
						{
							socialIds.Add (item.id);
						}
						// Stops on an empty page, or when the first page holds fewer than 25.
						// Example with 30 friends: offset 0 returns 25 and goes on; offset 25
						// returns 5 and goes on, since the offset is not 0; offset 50 returns 0
						// and ends.
						if (friendsModel.data.Count <= 0 || (friendsModel.data.Count < 25 && offsetCount == 0)) {
							last = true;
						} else {
							last = false;
						}
	
						// If last was set above, the loop ends on the next frame without waiting
						// for this post to finish.
						if (friendsModel.data.Count > 0) {
							//友達リストを更新.
							SocialLinkModel.Friends ("facebook", socialIds, () => {
								sent = false;
								offsetCount += 25;
							}, () => {
								last = true;
							});
						}
					}
					else
					{
						// Null or missing data ends the loop.
						last = true;
					}
				});
			}
			// Polls once per frame until a callback sets last.
			yield return null;

		} while (!last);

		if (onAllComplete != null)onAllComplete();
	}
}
