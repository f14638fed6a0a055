using System;
using UnityEngine;

/// <summary>
/// Shows an avatar speaking a comment in a balloon, with a line of text below. It only informs;
/// OK, the close button or a tap on the halftone closes it. onClose runs once it has fully closed.
/// </summary>
public class AvatarCommentWindow : WindowUI
{
	public Action onClose;

	[SerializeField]
	private GameObject NGUIAvatar;

	[SerializeField]
	private GameObject uiAvatarObj;

	[SerializeField]
	private UILabel commentLabel;

	[SerializeField]
	private UILabel textLabel;

	/// <summary>
	/// Without an animation the avatar keeps the motion of its current state.
	/// </summary>
	public void Initialize(AvatarModel avatar, string avatarComment, string text, AnimationStatus? animStatus = null)
	{
		GameObject avatarObject = Util.InstantiateTo(uiAvatarObj, NGUIAvatar);
		UIAvatar uiAvatar = avatarObject.GetComponent<UIAvatar>();
		uiAvatar.ReceiveSetting(avatar, null, true, animStatus, false);
		commentLabel.text = avatarComment;
		textLabel.text = text;
	}

	public void OnOKButtonClicked()
	{
		Close();
	}

	protected override void OnDisappear()
	{
		base.OnDisappear();
		if (onClose != null)
		{
			onClose();
		}
	}
}
