using UnityEngine;

/// <summary>
/// プッシュ通知のバインディングインターフェース
/// </summary>
public abstract class PushNotificationBinding
{
	protected string token;

	/// 登録済みか
	public bool IsRegistered
	{
		get
		{
			// A null token means not registered; an empty string still counts as registered.
			return token != null;
		}
	}
	
	/// プッシュトークン
	public string Token
	{
		get
		{
			// Never returns null, so callers can pass it straight into a form field.
			return IsRegistered ? token : string.Empty;
		}
	}

	/// <summary>
	/// プッシュ通知の全てをクリアにする
	/// </summary>
    public abstract void ClearNotification();
	
	/// <summary>
	/// プッシュトークンを登録する
	/// </summary>
	public abstract void RegisterPushToken();

	/// <summary>
	/// プッシュトークン登録完了時の処理
	/// </summary>
	/// <param name="token"></param>
	protected void OnRegistered(string token)
	{
		// プッシュトークンセット
		this.token = token;
		// サーバに送信
		SendToken();
	}

	/// <summary>
	/// サーバに登録申請
	/// </summary>
	protected void SendToken()
	{
		// Sends nothing until a non-empty token has arrived.
		if (!string.IsNullOrEmpty(Token))
		{
			// リクエストオブジェクト生成
			WWWForm requestForm = new WWWForm();
			// プッシュトークンセット
			requestForm.AddField("token", Token);
			// 通信
			Net.HTTP.Post("/api/user/register_push_token", requestForm);
		}
	}
	
	/// <summary>
	/// Subclasses attach native callbacks here and detach them in OnDisable; calls should come in
	/// pairs.
	/// </summary>
	public abstract void OnEnable();
	public abstract void OnDisable();
}
