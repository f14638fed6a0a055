/*
 * Success dialog shown after a proposal request, with the player's avatar and, when the target has
 * an id, the partner's avatar. Initialize routes the base window's OnDisappeared to onClose, so
 * callers are notified only after the window has gone.
 */
using UnityEngine;
using System;

/// <summary>
/// プロポーズリクエスト成功時
/// </summary>
public class ProposeRequestSuccessWindow : WindowUI
{

	#region SerializeFields

	[SerializeField]
	UIAvatarView avatarView;

	[SerializeField]
	GameObject familyHeadIcon;

	[SerializeField]
	UIAvatarView partnerAvatarView;

	#endregion

	#region Public Methods

	AvatarModel myAvatar;

	public System.Action onClose;

	public void Initialize (AvatarModel my, AvatarModel target)
	{
		myAvatar = my;
		AvatarModel targetAvatar = target;
		avatarView.Initialize (myAvatar, true, AnimationStatus.Idle);

		// A target whose id is null leaves the partner view uninitialized.
		if (target.id != null) {
			partnerAvatarView.Initialize (targetAvatar, false, AnimationStatus.Idle);
		}
		familyHeadIcon.SetActive (myAvatar.IsHead);
		OnDisappeared = OnClose;
		
	}

	void OnClose ()
	{
		if (onClose != null) {
			onClose ();
		}
	}

	#endregion

	
}
