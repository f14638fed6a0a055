/*
 * Sets up the butler menu screen. It picks the avatar and speech text for the running
 * collaboration, or the default butler when none is running. It creates ButlerMenuView once as the
 * root view and hands it the speech label. Finally it chooses whether the desk or the event panel
 * is shown.
 */
using UnityEngine;

public class ButlerMenuWindow : WindowUI
{
	[SerializeField]
	private UILabel butlerSpeechLebel; //『執事』吹き出しラベル
	[SerializeField]
	private GameObject butlerDeskObj;
	private ButlerMenuView butlerMenuView; // 執事の操作用ビュー
	[SerializeField]
	private ButlerEventView butlerEventView; // イベント情報表示
	[SerializeField]
	private GameObject NGUIAvatar;
	[SerializeField]
	private GameObject NGUICollaboAvatar;

	/// <summary>
	/// 開始処理
	/// </summary>
	private void Start()
	{
		// 執事のモデルを生成
		// 執事のセリフ画像表示
        bool IsCollabo = Evt.Instance.IsCollaboration;
        bool IsItemCollabo = false;
		if(IsCollabo)
		{
			// Unknown categories log a message and fall back to the default butler avatar.
			switch (Evt.Instance.evtCollaboration.category)
			{
				case EvtCollaboration.Category.Butler:
					SingletonBehaviour <AvatarManager>.Instance.AcquireNGUIAvatar(AvatarModel.Dummy.Butler, NGUIAvatar, 0, true, false);
					break;
				case EvtCollaboration.Category.Hituji:
					SingletonBehaviour <NPCAvatarManager>.Instance.AcquireNGUIHitujiAvatar(NGUICollaboAvatar, 0, true);
					break;
				default:
					Debug.Log("Target category avatar is notfound.");
					SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(AvatarModel.Dummy.Butler, NGUIAvatar, 0, true, false);
					break;
			}
			butlerSpeechLebel.text = Evt.Instance.evtCollaboration.menuMessage;
            // The ribbon flag decides whether the event panel appears.
            IsItemCollabo = Evt.Instance.evtCollaboration.IsUseRibbon;
		}
		else
		{
		    SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(AvatarModel.Dummy.Butler, NGUIAvatar, 0, true, false);
		    butlerSpeechLebel.text = Localization.Get("ButlerMenu.TopButler.Message");
		}

		// 執事のメニュー画面（View）の作成
		if (butlerMenuView == null)
		{
			butlerMenuView = SingletonBehaviour<UIManager>.Instance.GenerateUI<ButlerMenuView>("ButlerMenuView");
			SetRootUI(butlerMenuView);
			butlerMenuView.Initialize(butlerSpeechLebel);
		}
        // No collaboration shows the desk only. A collaboration with a ribbon shows the event
        // panel only. A collaboration without a ribbon shows neither.
        butlerDeskObj.SetActive(false == (IsCollabo || IsItemCollabo));
        butlerEventView.gameObject.SetActive(IsCollabo == true && IsItemCollabo == true);
        if(IsCollabo == true)
        {
        	if(IsItemCollabo == true)
        	{
            	// The panel is filled in only when it is visible.
            	butlerEventView.Initialize();
        	}
        }
    }
}
