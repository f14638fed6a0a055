using UnityEngine;

/// <summary>
/// A player's card: the family head's avatar, the name, the level and the family rank.
/// </summary>
public class PlayerAvatarItem : MonoBehaviour
{
	[SerializeField]
	private GameObject thumbnailObj;

	[SerializeField]
	private UILabel userNameLabel;

	[SerializeField]
	private UILabel levelLabel;

	[SerializeField]
	private UILabel familyRankLabel;

	[SerializeField]
	private RankIcon rankIcon;

	public void Initialize(PlayerModel player)
	{
		Util.DeleteAllChildren(thumbnailObj.transform);
		if (player.thumbnail != null)
		{
			SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(player.thumbnail, thumbnailObj);
		}
		userNameLabel.text = player.Nickname;
		levelLabel.text = player.status.level.ToString();
		MstRank rank = player.MstRank;
		if (rank != null)
		{
			familyRankLabel.text = rank.name;
			rankIcon.Initialize(rank.level);
		}
	}
}
