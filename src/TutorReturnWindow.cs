/*
 * Window shown for a tutor who is currently present: it spawns the tutor avatar with its teacher
 * animation and shows the tutor description and the remaining time. The return button asks for
 * confirmation; on yes it goes back in the navigation and then calls the callback given to
 * Initialize.
 */
using UnityEngine;

public class TutorReturnWindow : WindowUI {

	private const int avatarDepth = 310;

	[SerializeField]
	private string hourStr;					///< 時間(日本語)
	[SerializeField]
	private GameObject avatorPos;			///< アバターPos
	[SerializeField]
	private UILabel balloonLabel;			///< ふきだしメッセージ
	[SerializeField]
	private UILabel timeLabel;				///< 枠を借りている時間

	private ConfirmDialog confirm;			///< 確認ダイアログ

	
	//イベントハンドラ(戻る用)
	private System.Action onTap;

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(MstTutor tutor, RemainingCounter counter, System.Action onTapCallBack)
	{
		this.onTap = onTapCallBack;

		NGUIAvatarControl avatar = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(tutor.AvatarModel, this.avatorPos, TutorReturnWindow.avatarDepth);
		string teacherAnimationName = SingletonBehaviour<NPCAvatarManager>.Instance.GetTeacherAnimationName(tutor.AvatarModel.npc);
		avatar.AnimationChange(AnimationStatus.Idle, teacherAnimationName);
		avatar.transform.localPosition = Vector3.zero;
		
		this.balloonLabel.text = tutor.description;
		// Remaining time comes from the counter's seconds at the moment Initialize runs and is not
		// refreshed afterwards.
		this.timeLabel.text = GameTimeHelper.GetTimeText(counter.RemainSeconds, true);
	}
	
	/// <summary>
	/// 帰宅させるボタン
	/// </summary>
	public void OnReturnClicked()
	{
		// 他のダイアログ表示を制御
		if(this.confirm != null)
		{
			return;
		}

		this.confirm = ConfirmDialog.Generate
		(
			Localization.Get("TutorReturnWindow.ConfirmMessage.Leave"),
			Localization.Get("Common.Dialog.YesButtonText"),
			Localization.Get("Common.Dialog.NoButtonText"),
			null,
			true
		);
		this.confirm.onOK = (d) => {
			if(this.navigation != null)
			{
				// Goes back in the navigation first and then calls the callback, so the callback
				// runs after this window is popped.
				this.navigation.Back(true);
			}

			if(this.onTap != null)
			{
				this.onTap();
			}
		};
	}
}
