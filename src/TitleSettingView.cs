/*
 * Title-screen settings view with buttons for the official site, contact page, device change and
 * cache clearing. On appearing it starts the server configuration and keeps the device change
 * button disabled until the GameController reports that it is configured. URL buttons open their
 * page after a short delay and ignore taps during that delay. The cache clear asks for
 * confirmation, locks input, clears several caches in order and then shows a completion dialog.
 */
using UnityEngine;
using System.Collections;

public class TitleSettingView : BaseUI
{
	protected override void OnAppear()
	{
		base.OnAppear();
		SingletonBehaviour<GameController>.Instance.SetServerConfiguration(null, false);
		// Polls each frame, so the device change button is enabled on the first frame after
		// IsServerConfigured becomes true.
		base.StartCoroutine(WaitConfigurationInitialized());
	}

	/// <summary>
	/// Waits the configuration initialized.
	/// </summary>
	/// <returns>The configuration initialized.</returns>
	private IEnumerator WaitConfigurationInitialized()
	{
		this.modelChangeButton.isEnabled = false;
		
		while (!SingletonBehaviour<GameController>.Instance.IsServerConfigured)
		{
			yield return null;
		}
		this.modelChangeButton.isEnabled = true;
	}

	/// <summary>
	/// 公式サイトボタン
	/// </summary>
	public void OnOfficialSiteButton()
	{
		// The button's collider has to be a BoxCollider, or the cast throws.
		base.StartCoroutine(this.OpenURLRoutine(OfficialSite.WhatsNewURL,(BoxCollider)this.webSiteButton.collider));
	}

	/// <summary>
	/// お問い合わせボタン
	/// </summary>
	public void OnContactButton()
	{
		base.StartCoroutine(this.OpenURLRoutine(OfficialSite.ContactURL, (BoxCollider)this.contactButton.collider));
	}

	/// <summary>
	/// 機種変更ボタン
	/// </summary>
	public void OnModelChangeButton()
	{
		//codeinput viewが表示されていないなら
		if (codeInputView == null)
		{
			//input view 生成
			codeInputView = SingletonBehaviour<UIManager>.Instance.GenerateUI<ModelChangeCodeInputView>("TitleCodeInputView");

			// The input view is created only while the field is null, so further taps do nothing
			// while a view is held.
			this.navigation.BaseUI.AddChild(codeInputView);
			this.navigation.PushUI(codeInputView, true);
		}		
	}

	/// <summary>
	/// キャッシュ削除ボタン
	/// </summary>
	public void OnCacheClearButton()
	{
		string message = Localization.Get("TitleSettingView.CacheClear.AttentionMessage");
		AttentionConfirmDialog confirm = AttentionConfirmDialog.AttentionGenerate(Localization.Get("TitleSettingView.CacheClear.Message"), message, Localization.Get("TitleSettingView.CacheClear.OK"), Localization.Get("TitleSettingView.CacheClear.Cancel"), null);
		confirm.onOK = c =>
		{
			SceneController.Current.LockInput();			
			// Started by method name, so renaming CacheClear makes this start fail.
			this.StartCoroutine("CacheClear");
		};
	}

	/// <summary>
	/// WebサイトURLを順次開く
	/// </summary>
	/// <returns>The UR.</returns>
	/// <param name="url">URL.</param>
	private IEnumerator OpenURLRoutine(string url, BoxCollider buttonCol)
	{
		// ボタン連打防止する為にコライダーのサイズを一時的に0にする
		Vector3 colliderSize = buttonCol.size;
		// A zero-size collider takes no taps, which stops repeated taps from opening the page more
		// than once; the page opens only after the 0.6 second wait, once the size is restored.
		buttonCol.size = Vector3.zero;
		yield return new WaitForSeconds(0.6f);
		buttonCol.size = colliderSize;
		Application.OpenURL(url);
	}
	
	[SerializeField]
	[ReadOnlyField]
	private const float clearWaitTime = 3.0f;
    [SerializeField]
	private GameObject webSiteButton; /// WebサイトURL
	[SerializeField]
	private GameObject contactButton; //WebサイトURL（お問い合わせ）
	[SerializeField]
	private UIButton modelChangeButton; //機種変更button
	[SerializeField]
	private GameObject loadIconPos; //ロードアイコン位置

	private ModelChangeCodeInputView codeInputView; //CodeInputView


#region キャッシュクリア
	/// <summary>
	/// キャッシュクリア
	/// </summary>
	/// <returns>The clear.</returns>
	private IEnumerator CacheClear()
	{
		// Places a loading icon under loadIconPos, which is removed again once the clears finish.
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(this.loadIconPos, 100);
		
		// The three cache clears run one after another, each finishing before the next starts.
		yield return SingletonBehaviour<AssetBundleLoader>.Instance.CacheAllClear();
		yield return SingletonBehaviour<AvatarIconManager>.Instance.CacheAllClear();
		yield return SingletonBehaviour<AvatarManager>.Instance.AtlasLocalCacheClear();

		// This clear is only started and not waited on, so the fixed clearWaitTime delay follows
		// before input is unlocked.
		BestHTTP.Caching.HTTPCacheService.BeginClear();
		yield return new WaitForSeconds(TitleSettingView.clearWaitTime);

		Util.DeleteAllChildren(this.loadIconPos.transform);
	
		SceneController.Current.UnlockInput();
		
		// Completion dialog shown after input is unlocked.
		ConfirmDialog.Generate(Localization.Get("TitleSettingView.Confirm.Message"), Localization.Get("TitleSettingView.Confirm.OK"), null, null, false);
	}
#endregion
}
