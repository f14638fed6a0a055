/*
 * A yes/no confirm dialog with an avatar and a speech comment above the message text. Generate
 * presents the prefab and fills it. Initialize instantiates the avatar prefab under uiAvatarObj,
 * configures it, and hooks OnDisappeared so that onClose fires once the window has disappeared.
 */
using System;
using UnityEngine;

public class ConfirmAvatarCommentWindow : ConfirmDialog
{
	public Action onClose;

	private const int avatarDepth = 350;

	[SerializeField]
	private GameObject NGUIAvatar;

	[SerializeField]
	private UILabel commentLabel;

	[SerializeField]
	private GameObject uiAvatarObj;

	public static ConfirmAvatarCommentWindow Generate(AvatarModel avatar, string avatarComment, string text, AnimationStatus? animStatus = null)
	{
		ConfirmAvatarCommentWindow confirmAvatarCommentWindow = UIManager.Instance.PresentUI<ConfirmAvatarCommentWindow>("ConfirmAvatarCommentWindow");
		confirmAvatarCommentWindow.Initialize(avatar, avatarComment, text, animStatus);
		return confirmAvatarCommentWindow;
	}

	public void Initialize(AvatarModel avatar, string avatarComment, string text, AnimationStatus? animStatus = null)
	{
		// The button labels are fixed Japanese yes and no strings, and the cancel label is
		// non-null, so both buttons stay visible.
		UpdateView(text, "はい", "いいえ");
		GameObject gameObject = Util.InstantiateTo(NGUIAvatar, uiAvatarObj);
		UIAvatar component = gameObject.GetComponent<UIAvatar>();
		component.ReceiveSetting(avatar, null, true, animStatus, false);
		commentLabel.text = avatarComment;
		OnDisappeared = delegate
		{
			Disappeared();
		};
	}

	private void Disappeared()
	{
		if (onClose != null)
		{
			onClose();
		}
	}
}
