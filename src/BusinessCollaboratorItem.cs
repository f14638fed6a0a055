/*
 * Fills one row of a collaborator ranking from a player record: name, level, avatar thumbnail,
 * count, ranking position and rank icon. Its button is wired so that tapping it visits that
 * player's home with watcher permission.
 */
using UnityEngine;

public class BusinessCollaboratorItem : MonoBehaviour
{
	[SerializeField] private AvatarIconView iconView;
	[SerializeField] private UILabel rankingNumberLabel;
	[SerializeField] private UILabel userNameLabel;
	[SerializeField] private UILabel levelLabel;
	[SerializeField] private UILabel countLabel;
	[SerializeField] private RankIcon rankIcon;
	[SerializeField] private UIButton gotoOtherButton;

	public void Initialize(int ranking, int count, PlayerModel player)
	{
		userNameLabel.text = player.Nickname;
		levelLabel.text = player.status.level.ToString ();
		iconView.Model = player.thumbnail;
		countLabel.text = count.ToString ();
		rankingNumberLabel.text = ranking.ToString ();
		rankIcon.Initialize (player.status.mstRankId);
		// Clearing first means that calling Initialize again on the same row replaces the visit
		// target instead of adding a second handler.
		gotoOtherButton.onClick.Clear ();
		gotoOtherButton.onClick.Add (new EventDelegate (VisitTo (player.id.Value)));
	}

	private EventDelegate.Callback VisitTo(int id)
	{
		return () => {
			IngameController.Instance.VisitFriend (SingletonBehaviour<AvatarManager>.Instance.FamilyHead, id, NeighborModel.Permission.Watcher);
		};
	}
}
