/// <summary>
/// Facebook ユーザ 情報 モデル.
/// One entry of the Graph API "me/friends?fields=id" data list; only the id is requested.
/// </summary>
public class FacebookUserModel
{
	public string id;
}
