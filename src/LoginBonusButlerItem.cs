using UnityEngine;

/// <summary>
/// The last cell of the login bonus row: the butler with a message balloon.
/// </summary>
public class LoginBonusButlerItem : MonoBehaviour
{
	[SerializeField]
	private GameObject avatarPos;

	[SerializeField]
	private UILabel messageLabel;

	[SerializeField]
	private GameObject messageBalloon;

	[SerializeField]
	private string poseAnimationName = "LoginBonusButler";

	private NGUIAvatarControl control;

	/// <summary>
	/// depth is the panel depth the butler is drawn at.
	/// </summary>
	public void Initialize(string message, AnimationStatus animStatus, int depth)
	{
		messageLabel.text = message;
		messageBalloon.SetActive(!string.IsNullOrEmpty(message));
		Util.DeleteAllChildren(avatarPos.transform);
		control = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(AvatarModel.Dummy.Butler, avatarPos, depth, false, false);
		control.AnimationChange(animStatus);
	}

	public void PlayPoseButler()
	{
		if (control != null)
		{
			control.AnimationChange(AnimationStatus.FacilityAction, poseAnimationName);
		}
	}
}
