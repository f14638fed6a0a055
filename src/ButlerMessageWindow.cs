/*
 * Tutorial message window that shows a text next to the butler avatar, and when it closes it
 * advances the tutorial by one step unless it is in notice mode.
 */
using UnityEngine;

public class ButlerMessageWindow : TutorialBaseWindow {
	[SerializeField]
	private UIAvatar uiAvatar;

	[SerializeField]
	private UILabel label;
	/// <summary>
	/// When true, the window is only showing a notice, and closing it does not count as a tutorial
	/// step.
	/// </summary>
	private bool noticeMessageMode = false;
	public bool NoticeMessageMode{
		get{return noticeMessageMode;} 
		set{noticeMessageMode = value;}
	}

	public void Initialize(string message)
	{
		label.text = message;
		uiAvatar.ReceiveSetting(AvatarModel.Dummy.Butler);
	}
	
	protected override void OnDisappear()
	{
		base.OnDisappear();
		// チュートリアルを実行中かどうか
		if (!noticeMessageMode) {
			SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
		}
	}
}
