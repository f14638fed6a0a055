/*
 * Popup showing an avatar playing a chosen animation beside a message and a title. Generate
 * presents the prefab through UIManager and then calls Initialize, which builds the avatar under
 * the NGUIAvatar anchor, plays animStatus (Idle by default) and sets both labels.
 */
using UnityEngine;

/// <summary>
/// 看護師の赤ちゃんへのメッセージポップアップ
/// </summary>
public class NurseryChildMessagePopup : WindowUI {
	/// <summary>
	/// 赤ちゃんのデプス
	/// </summary>
	const int avatarDepth = 350;

	/// <summary>
	/// 表示アバター
	/// </summary>
	[SerializeField]
	GameObject NGUIAvatar;

	/// <summary>
	/// メッセージラベル
	/// </summary>
	[SerializeField]
	UILabel label;

	/// <summary>
	/// タイトルラベル
	/// </summary>
	[SerializeField]
	UILabel titleLabel;

	/// <summary>
	/// ポップアップ生成
	/// </summary>
	public static void Generate(AvatarModel model, string message, string title = "", AnimationStatus animStatus = AnimationStatus.Idle)
	{
		// Initialize fills the instance that PresentUI returns, so it runs after presentation.
		var dialog = SingletonBehaviour<UIManager>.Instance.PresentUI<NurseryChildMessagePopup>("NurseryChildMessagePopup");
		dialog.Initialize(model, message, title, animStatus);
	}

	public void Initialize(AvatarModel model, string message, string title, AnimationStatus animStatus)
	{
		//アバター作成
		var ngui = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(model, NGUIAvatar, 0, false, false);

		//指定した動きに
		ngui.AnimationChange(animStatus);
		//メッセージ設定
		this.label.text = message;

		this.titleLabel.text = title;
	}

}
