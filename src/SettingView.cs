/*
 * Settings screen: Start fills the name field, the user code and the sound toggles from the
 * current user and audio managers, and hides some buttons based on server config. Buttons push
 * sub-views onto the navigation stack, open external pages, or send name changes and fetch codes
 * through async callbacks that show dialogs or open URLs. Each sub-view field blocks a second
 * instance while it is set.
 */
using System;
using System.Text;
using UnityEngine;

public class SettingView : BaseUI
{
	[SerializeField]
	UIInput nameInput;

	[SerializeField]
	UILabel userCode;

	[SerializeField]
	UIToggle bgmToggle;

	[SerializeField]
	UIToggle seToggle;

	[SerializeField]
	UIGrid buttonGrid;

	[SerializeField]
	GameObject[] hideForReview;

    [SerializeField]
	GameObject SNSConfig;

	[SerializeField]
	private InviteEventBadgeController inviteEventBadge;

	PushNoticeView pushNoticeView;
	AnnouncementView announcementView;
	PurchaseHistoryView purchaseHistoryView;
	LoginBonusLoadingObject loadingObj;



	void Start () {
        // SNS設定をオフ
        if ( !SingletonBehaviour<GameController>.Instance.Environment.enableSNS ) {
            SNSConfig.SetActive(false);
        }

        // ユーザー名
        nameInput.value = SingletonBehaviour<GameController>.Instance.User.nickname;

		// マイ通行証
		userCode.text = SingletonBehaviour<GameController>.Instance.User.userCode;

		// BGM設定
		bgmToggle.value = !SingletonBehaviour<BgmManager>.Instance.isMute;

		// SE設定
		seToggle.value = !SingletonBehaviour<SoundManager>.Instance.isMute;

		// Each listed object is deactivated while the server config mode flag read here is true,
		// and is active otherwise.
		foreach ( var item in hideForReview )
		{
			item.SetActive(!ServerConfig.ReviewMode);
		}

		// Laid out after the visibility changes so the grid positions only the current set of
		// buttons.
		buttonGrid.Reposition();
		buttonGrid.repositionNow = true;

		inviteEventBadge.UpdateView();
	}

	public void OnNameChangeButtonClicked()
	{
		// A name made only of whitespace is rejected the same way as an empty one.
		if (nameInput.value.Length > 0 && nameInput.value.Trim().Length > 0)
		{
			SingletonBehaviour<GameController>.Instance.User.Update( nameInput.value, OnNameChangeSuccess, OnNameChangeFailed );
			return;
		}

		// ここまできたら確認ダイヤログを出して、終了.

		var confirmationDialog = ConfirmDialog.Generate(
			Localization.Get("Setting.UserName.NoChange"),
			Localization.Get("Setting.UserName.Confirm.Close"),
			null,
			null,
			false
		);

		// OK puts the stored nickname back into the field, discarding the rejected input.
		confirmationDialog.onOK = c => {
			// 名前を戻す 
			nameInput.value = SingletonBehaviour<GameController>.Instance.User.nickname;
		};
	}

	void OnNameChangeSuccess()
	{
		// The UI stays locked until the dialog's OK, which also refreshes the field from the
		// user's nickname.
		LockUI();

		var confirmationDialog = ConfirmDialog.Generate(
			Localization.Get("Setting.UserName.Confirm.Success"),
			Localization.Get("Setting.UserName.Confirm.Close"),
			null,
			null,
			false
		);

		confirmationDialog.onOK = c => {

			// 名前を戻す
			nameInput.value   = SingletonBehaviour<GameController>.Instance.User.nickname;

			UnlockUI();
		};
	}

	void OnNameChangeFailed( string message )
	{
		LockUI();


		var confirmationDialog = ConfirmDialog.Generate(
			message,
			Localization.Get("Setting.UserName.Confirm.Close"),
			null,
			null,
			false
		);

		confirmationDialog.onOK = c => {
			// 名前を戻す
			nameInput.value   = SingletonBehaviour<GameController>.Instance.User.nickname;

			UnlockUI();
		};
	}

	public void OnCopyUserCodeButtonClicked()
	{
		UniPasteBoard.SetClipBoardString( SingletonBehaviour<GameController>.Instance.User.userCode );

		ConfirmDialog.Generate(
			Localization.Get("Setting.MyID.Copy"),
			Localization.Get("Setting.Common.OK"),
			null,
			null,
			false
		);
	}

	public void OnBgmToggleChange()
	{
		// Toggle on means unmuted, so equal values mean the two disagree, and only then is the
		// mute flag changed and saved. Example: toggle true while isMute is true sets isMute to
		// false and saves.
		if ( bgmToggle.value == SingletonBehaviour<BgmManager>.Instance.isMute )
		{
			SingletonBehaviour<BgmManager>.Instance.isMute = !bgmToggle.value;
			SingletonBehaviour<BgmManager>.Instance.SaveVolume();
		}
	}

	public void OnSeToggleChange()
	{
		if ( seToggle.value == SingletonBehaviour<SoundManager>.Instance.isMute )
		{
			SingletonBehaviour<SoundManager>.Instance.isMute = !seToggle.value;
			SingletonBehaviour<SoundManager>.Instance.SaveVolume();
		}
	}

	public void OnPushNoticeButtonClicked()
	{
		// A set field means the view already exists, so the click does nothing.
		if (pushNoticeView != null)
		{
			return;
		}

		pushNoticeView = SingletonBehaviour<UIManager>.Instance.GenerateUI<PushNoticeView>("PushNoticeView");
		this.navigation.BaseUI.AddChild(pushNoticeView);
		this.navigation.PushUI(pushNoticeView, true);
	}

	public void OnAnnouncementButtonClicked()
	{
		if (this.announcementView != null)
		{
			return;
		}

		this.announcementView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AnnouncementView>("AnnouncementView");
		this.announcementView.Initialize(AnnouncementView.DisplayFilter.None,true);
		this.navigation.BaseUI.AddChild(this.announcementView);
		this.navigation.PushUI(this.announcementView, true);
	}

	public void OnDnaButtonClicked()
	{
		IngameController.Instance.MoveDNAReference();
	}

	public void OnHomePageButtonClicked()
	{
		Application.OpenURL(OfficialSite.WhatsNewURL);
	}

	public void OnHelpButtonClicked()
	{
		Application.OpenURL(OfficialSite.HelpURL);
	}

	public void OnQuestionButtonClicked()
	{
		// お問い合わせコードを取得してから表示する。
		ContactModel.Get(model => {
			// The callback can arrive after this view is destroyed; Unity's overloaded null check
			// then skips opening the page.
			if (this != null)
			{
				//==========================================================
				//URLを生成する.

				var builder = new StringBuilder();
				//ユーザーコードを付加する
				builder.Append( string.Format( "?user_code={0}", WWW.EscapeURL( SingletonBehaviour<GameController>.Instance.User.userCode ) ) );

				//ユーザー名を付加する
				builder.Append( string.Format( "&user_name={0}", WWW.EscapeURL( SingletonBehaviour<GameController>.Instance.User.nickname ) ) );

				//問い合わせIDを付加する
				if( model != null )
				{
					// The query always carries user_code and user_name, each URL-escaped, and adds
					// contact_id only when a contact model came back, giving
					// ?user_code=...&user_name=...&contact_id=....
					builder.Append( string.Format( "&contact_id={0}", WWW.EscapeURL( model.code ) ) );
				}

				Application.OpenURL(OfficialSite.ContactURL + builder.ToString() );
			}
		});
	}

	public void OnPurchaseHistoryButtonClicked()
	{
		if( this.purchaseHistoryView != null )
		{
			return;
		}

		this.purchaseHistoryView = SingletonBehaviour<UIManager>.Instance.GenerateUI<PurchaseHistoryView>("PurchaseHistoryView");
		// Initialize runs before the view is pushed, so its crystal reload starts right away.
		this.purchaseHistoryView.Initialize();

		this.navigation.BaseUI.AddChild(this.purchaseHistoryView);
		this.navigation.PushUI(this.purchaseHistoryView, true);
	}

	public void OnModelChangeButtonClicked()
	{
		var modelChangeWindow =  SingletonBehaviour<UIManager>.Instance.PresentUI<ModelChangeWindow>("ModelChangeWindow");
		// Reading View creates the menu view on first access, so Initialize lays out a freshly
		// built grid.
		modelChangeWindow.View.Initialize();

	}

	// 招待メール画面を開く.
	public void OnInvitationButtonClicked()
	{
		Application.OpenURL( OfficialSite.InvitationURL + SettingView.URLParamsUserCode() );
	}

	// OnSerialButtonClicked シリアルＩＤ入力画面を開く.
	public void OnSerialButtonClicked()
	{
		Application.OpenURL( OfficialSite.SerialCodeURL + SettingView.URLParamsUserCode() );
	}

	public void OnStaffRollButtonClicked()
	{
		ConfirmDialog.Generate("未実装：スタッフロール.", "閉じる", null, null, false);
	}

	public void OnFamilyTreeButtonClicked()
	{
		SceneController.Current.MoveScene("FamilyTree");
	}

	public void OnPrivacyPolicyButton()
	{
		Application.OpenURL( OfficialSite.PrivacyPolicyURL );
	}

	public void OnAcceptableUsePolicy()
	{
		Application.OpenURL( OfficialSite.AcceptableUsePolicyURL );
	}

	public void OnInviteInLine()
	{
		// The UI stays locked until the invitation code arrives; the code goes into the localized
		// message, which is URL-escaped into the share template's slot.
		SingletonBehaviour<UIManager>.Instance.Lock( UIManager.LockType.Transparent );
		SettingModel.InvitationCode( (code) => {
			SingletonBehaviour<UIManager>.Instance.Unlock();
			//get share url link.
			string url = "http://line.me/R/msg/text/?{0}";
			string message = Localization.Format("SettingView.Line.Invitation.Message", code);
			var openurl = string.Format( url, WWW.EscapeURL( message ) );
			Application.OpenURL( openurl );
		} );
	}

	public void OnLoginBonusButtonClicked()
	{
		// The guard holds only while that component exists; a new GameObject hosts it, and
		// InitializeHistory starts the load.
		if (loadingObj != null)
		{
			return;
		}

		var go = new GameObject();
		loadingObj = go.AddComponent<LoginBonusLoadingObject>();

		loadingObj.InitializeHistory();
	}

	// URLに、ユーザーコード付加.
	public static string URLParamsUserCode()
	{
		// Returns only the ?user_code= query part with the code URL-escaped; callers append it to
		// a base page URL.
		StringBuilder builder = new StringBuilder();
		//ユーザーコードを付加する
		builder.Append( string.Format( "?user_code={0}", WWW.EscapeURL( SingletonBehaviour<GameController>.Instance.User.userCode ) ) );

		return builder.ToString();
	}
}
