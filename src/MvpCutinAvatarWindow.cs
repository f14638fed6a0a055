using UnityEngine;

/// <summary>
/// The MVP cut-in: the helping avatar with the best-friend points it earned.
/// </summary>
public class MvpCutinAvatarWindow : CutinAvatarWindow
{
	[SerializeField]
	private UILabel friendSupportPointLabel;

	[SerializeField]
	private GameObject friendSupportPointObject;

	/// <summary>
	/// A point of 0 hides the point line.
	/// </summary>
	public void InitializeMvp(CutinType cutinType, AvatarModel avatar, int gainedFriendSupportPoint)
	{
		Initialize(cutinType, avatar);
		friendSupportPointObject.SetActive(gainedFriendSupportPoint > 0);
		friendSupportPointLabel.text = gainedFriendSupportPoint.ToString();
	}
}
