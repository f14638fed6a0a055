/*
 * Shows one balloon ranking row: rank, medal, rank icon, player name, level and points. The
 * current user's own row gets a different background and cannot be visited; any other row's button
 * visits that player's home as a watcher.
 */
using UnityEngine;

public class BalloonRankingListItem : MonoBehaviour
{
	[SerializeField]
	private AvatarIconView iconView;

	[SerializeField]
	private UILabel userNameLabel;

	[SerializeField]
	private UILabel pointLabel;

	[SerializeField]
	private UILabel levelLabel;

	[SerializeField]
	private UISprite medalSprite;

	[SerializeField]
	private RankIcon rankIcon;

	[SerializeField]
	private UILabel rankingNumberLabel;

	[SerializeField]
	private UIButton gotoOtherButton;

	[SerializeField]
	private GameObject myRankingBg;

	[SerializeField]
	private GameObject otherRankingBg;

	private BalloonRankingModel model;

	public void Initialize(BalloonRankingModel model)
	{
		this.model = model;
		UpdateView();
	}

	private void UpdateView()
	{
		iconView.Model = model.player.thumbnail;
		rankingNumberLabel.text = model.rankNum.ToString();
		userNameLabel.text = model.player.Nickname;
		pointLabel.text = model.point.ToString();
		levelLabel.text = model.player.status.level.ToString();
		medalSprite.spriteName = RankingModel.MedalSpriteName(model.rankNum);
		rankIcon.Initialize(model.player.status.mstRankId);
		// Comparing with the current user's id picks the background and disables the visit button
		// on the user's own row.
		bool flag = model.player.id == SingletonBehaviour<GameController>.Instance.User.id;
		myRankingBg.SetActive(flag);
		otherRankingBg.SetActive(!flag);
		gotoOtherButton.isEnabled = !flag;
	}

	public void OnGotoOtherButton()
	{
		AvatarModel familyHead = SingletonBehaviour<GameController>.Instance.Avatars.FamilyHead;
		// Visits with the family head as the visiting avatar and watcher permission.
		IngameController.Instance.VisitFriend(familyHead, model.player.id.Value, NeighborModel.Permission.Watcher);
	}
}
