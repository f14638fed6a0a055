/*
 * Drives a button that links or unlinks the player's Facebook account with the game server and
 * shows a check mark while the account is linked. On start it waits for the Facebook SDK, then
 * checks an existing login against the server and logs out if the server reports no link. A click
 * either logs in and links, possibly offering to take over an account already linked from another
 * device, or it revokes permissions, re-authenticates and unlinks. The click flows lock the UI and
 * disable the button, and their completion and error callbacks release them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// FacebookButton.
/// </summary>
public class FacebookButton : MonoBehaviour
{
	/// <summary>
	/// チェックマークオブジェクト.
	/// </summary>
	[SerializeField]
	private GameObject facebookCheck;

	/// <summary>
	/// ボタンオブジェクト.
	/// </summary>
	[SerializeField]
	private UIButton facebookButton;

	/// <summary>
	/// 紐付け解除するかどうか.
	/// </summary>
	public bool isTop;

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		StartCoroutine(WaitFBInitialized());
	}

	/// <summary>
	/// FBが使用可能になるまで待機
	/// </summary>
	private IEnumerator WaitFBInitialized()
	{
		facebookButton.isEnabled = false;
		
		// The button stays disabled until FB.IsInitialized turns true; the loop polls once per
		// frame.
		while (!FB.IsInitialized)
			yield return null;

		facebookButton.isEnabled = true;
		
		ChageFacebookLoginButton(FB.IsLoggedIn);
		
		if (FB.IsLoggedIn) 
		{
			// The button is disabled until the server answers. A non-208 reply means not linked,
			// and that callback logs out locally so the check mark clears. A 208 reply (already
			// linked) only re-enables the button, and a conflict logs out and shows the error.
			facebookButton.isEnabled = false;
			//認証確認実施
			SocialLinkModel.Check("facebook", FB.AccessToken, 
				() => {
					facebookButton.isEnabled = true; 
					FB.Logout();
					ChageFacebookLoginButton(FB.IsLoggedIn);
				}, 
				() => { 
					facebookButton.isEnabled = true; 
				} , 
				(error) => {
					FB.Logout();
					facebookButton.isEnabled = true; 
					ChageFacebookLoginButton(false);
					ConfirmDialog.Generate(error, "OK", null, null);
				});
		}
	}

	/// <summary>
	/// SNSボタンの連携状態を表示.
	/// </summary>
	/// <param name="isConnection">連携しているかどうか..</param>
	private void ChageFacebookLoginButton(bool isConnection)
	{
		if (isConnection) {
			facebookCheck.SetActive(true);
		}
		else {
			facebookCheck.SetActive(false);
		}
	}

	/// <summary>
	/// FacebookButton.
	/// </summary>
	public void OnFacebookButtonClicked()
	{
		// Login state decides the action: a logged-in click unlinks, otherwise the click starts
		// linking.
		if (FB.IsLoggedIn)
		{
			//Facebook紐付け解除.
			FacebookDisConnectLink();
		}
		else
		{
			//紐付けFacebook紐付けを開始する前にクライアント側とサーバー側の認証情報を整合性する.
			FacebookConnectLink();
		} 
	}

	/// <summary>
	/// FB紐付けを開始する前に認証情報を整合性をとる.
	/// </summary>
	private void FacebookConnectLink()
	{
		facebookButton.isEnabled = false;

		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		FB.Login("public_profile,user_friends",
		         delegate(FBResult result)
		         {
			// Unlocks the UI and re-enables the button before throwing, so a login error does not
			// leave the UI locked.
			if (result.Error != null && result.Error.Length != 0)
			{
				ConnectionFinish();
				throw new System.Exception("facebook connection error:" + result.Error);
			}
			// Login was closed or declined, so the UI is only released.
			if (!FB.IsLoggedIn) 
			{
				ConnectionFinish();
				return;
			}
			// When isTop is set, the server is asked first. Not linked leads to GameLogin and then
			// linking, and 208 opens the takeover dialog. A conflict logs out and shows the error,
			// and a server error logs out and releases the UI. Otherwise linking starts directly.
			if(isTop) {
				//アカウント移行済みかどうか.
				SocialLinkModel.Check("facebook", FB.AccessToken, 
				                      () => {
					//未連携だった場合.
					GameLogin(
						() => {
							ConnectSocialLink();
						})
						;
				}, 
				                      ShowExchangeAccount,
				                      (error) => {
					FB.Logout();
					facebookButton.isEnabled = true;
					SingletonBehaviour<UIManager>.Instance.Unlock();
					ConfirmDialog.Generate(error, "OK", null, null);
				},
					() => {
					//サーバーエラー.
					SingletonBehaviour<UIManager>.Instance.Unlock();
					facebookButton.isEnabled = true;
					FB.Logout();
				}
			);
			}
			else
			{
				ConnectSocialLink();
			}
		}
		);
	}

	/// <summary>
	/// FBのトークン取得し、FB紐付け開始.
	/// </summary>
	private void ConnectSocialLink()
	{
		// Runs with the UI still locked. A 208 from FindOrCreate means this Facebook account is
		// already linked, which leads to the takeover dialog. Otherwise the user is fetched and,
		// outside the tutorial, the friend list is uploaded before ConnectionFinish releases the
		// UI.
		SocialLinkModel.FindOrCreate
		(
			"facebook",
			FB.AccessToken,
				() => {
				//取得成功.
				UserModel.Show(
					(user) => {
					if (user.InTutorial == true)
					{
						ConnectionFinish();
					}
					else
					{
						StartCoroutine(
							SocialLinkModel.UpdateFriends(
								"facebook", 
								() => {ConnectionFinish();}
								)
							);
					}
				}, 
					null);
			},
				//既にFBと紐付けされている場合.
			() => {
				ShowExchangeAccount();
			},
			// エラー.
			(errorMessage) => {
				// クライアントとサーバーの整合性が取れない時エラー.
				SingletonBehaviour<UIManager>.Instance.Unlock();
				FB.Logout();
				facebookButton.isEnabled = true;
				ChageFacebookLoginButton(false);
				ConfirmDialog.Generate(errorMessage, "OK", null, null);
			}
		);
	}

	/// <summary>
	/// SNS取得処理終了.
	/// </summary>
	private void ConnectionFinish()
	{
		// Shared ending: unlocks the UI, re-enables the button and sets the check mark from the
		// current Facebook login state.
		SingletonBehaviour<UIManager>.Instance.Unlock();

		facebookButton.isEnabled = true;
		ChageFacebookLoginButton(FB.IsLoggedIn);
	}

	/// <summary>
	/// FB情報削除.
	/// </summary>
	private void FacebookDisConnectLink()
	{
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		facebookButton.isEnabled = false;
		
		// Revokes the app's permissions through the Graph API. The callback logs out without
		// inspecting the result, then re-authenticates before the server unlink.
		FB.API("me/permissions", Facebook.HttpMethod.DELETE, delegate(FBResult result) {
			FB.Logout();
			//facebookの紐付けを解除するためにsession_tokenを再取得する.
			GameLogin(()=> {
				//FB紐付け解除.
				SocialLinkModel.Unlink(
					() => {
						SingletonBehaviour<UIManager>.Instance.Unlock();
						//紐付け解除完了.
						//ピンマークは外す.
						ChageFacebookLoginButton(false);
						facebookButton.isEnabled = true;
					});
			});
		});
	}

	/// <summary>
	/// FBの紐付けで他端末からの引継ぎになることを通知する
	/// </summary>
	private void ShowExchangeAccount()
	{
		// Releases the UI so the dialog can be used. OK relinks this device through Link, which
		// locks the UI again, while Cancel only logs out of Facebook.
		SingletonBehaviour<UIManager>.Instance.Unlock();
		facebookButton.isEnabled = true;

		var dialog = ColorMessageConfirmDialog.Generate(
			Localization.Get("Facebook.ExchangeAccount.Confirm.Message"), 
			Localization.Get("Facebook.ExchangeAccount.Confirm.OK"),
			Localization.Get("Facebook.ExchangeAccount.Confirm.Cancel"));

		dialog.onOK = delegate(ConfirmDialog d) {
			ChageFacebookLoginButton(FB.IsLoggedIn);
			Link();
		};
		dialog.onCancel = delegate(ConfirmDialog d) {
			FB.Logout();
		};
	}

	/// <summary>
	/// トークン発行しサーバーに方に伝える.
	/// </summary>
	private void Link()
	{
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);

		// These headers mark the authentication request as a Facebook device link and carry the
		// current token.
		System.Action<PlayNext.HTTP> onBeforeRequest = (PlayNext.HTTP http) => 
		{
			http.request.SetHeader("X-ACTION", "facebook-link-device");
			http.request.SetHeader("X-FACEBOOK-ACCESS-TOKEN", FB.AccessToken);
		};
		
		System.Action<PlayNext.HTTP> onClientError = (PlayNext.HTTP http) => 
		{
			SingletonBehaviour<GameController>.Instance.OnServerError (http);
		};
		
		// On success OnSuccessChangeAccount refreshes friends. Server errors unlock the UI, and
		// client errors go to GameController.
		Net.HTTP.Authenticate (() => { OnSuccessChangeAccount(); },
		                       (error) => { ConfirmDialog.Generate(error, "OK", null, null); },
		                       onBeforeRequest,
		                       // サーバエラー.
		                       (http) => {
			                        SingletonBehaviour<UIManager>.Instance.Unlock();
		                       },
		                       onClientError);
	}

	/// <summary>
	/// ゲームにログインしなおす.
	/// </summary>
	/// <param name="onLoginSuccess">ログイン成功.</param>
	private void GameLogin(System.Action onLoginSuccess)
	{
		System.Action<PlayNext.HTTP> onServerError = (PlayNext.HTTP http) => 
		{
			//エラーが起きた時ダイアログ.
			SingletonBehaviour<GameController>.Instance.OnServerError (http);
			SingletonBehaviour<UIManager>.Instance.Unlock();
			facebookButton.isEnabled = true;
		};
		// Every error, a conflict too, goes to onServerError: it shows the error, unlocks the UI and
		// re-enables the button.
		Net.HTTP.Authenticate(onLoginSuccess, null, null, null, onServerError);
	}

	/// <summary>
	/// 引継ぎ成功時アバターの情報を取得し直す.
	/// </summary>
	private void OnSuccessChangeAccount()
	{
		// The friends upload runs first; its completion shows the confirmation dialog, and closing
		// that dialog returns to the title scene.
		StartCoroutine(
			SocialLinkModel.UpdateFriends(
				"facebook",
				() => {
					ConfirmDialog confirmDialog = ConfirmDialog.Generate (
						Localization.Get ("ModelChangeCodeInputView.ModelChange.Complete"),
						Localization.Get ("ModelChangeCodeInputView.ModelChange.Complete.OK"),
						null,
						null
						);
					confirmDialog.OnDisappeared = () => {
						//最初から再プレイでタイトルシーンに戻る
						SceneController.Current.ReturnToTitle();
					};
				}
			)
		);
	}
}
