/*
 * One row of the ranking list, filled from a RankingModel. It shows rank, nickname, popularity,
 * level and rank icon, a medal sprite that RankingModel picks from the rank number, and an arrow
 * sprite for the rank movement. The logged-in user's own row gets a highlight background and a
 * disabled visit button. Other rows let the player visit that user as a watcher from the
 * family-head avatar.
 */
using UnityEngine;

public class RankingListItem : MonoBehaviour
{
	[SerializeField]
	private AvatarIconView iconView;
	[SerializeField]
	private UILabel rankingNumberLabel;
	[SerializeField]
	private UILabel userNameLabel;
	[SerializeField]
	private UILabel popularLabel;
	[SerializeField]
	private UILabel levelLabel;
	[SerializeField]
	private UISprite stateSprite;
	[SerializeField]
	private UISprite medalSprite;
	[SerializeField]
	private RankIcon rankIcon;
	[SerializeField]
	private GameObject myRankingBg;
	[SerializeField]
	private UIButton gotoOtherButton;
	RankingModel model;

	private static readonly string UpperSprite = "RankingArrow0";
	private static readonly string SameSprite = "RankingArrow2";
	private static readonly string LowerSprite = "RankingArrow1";

	public void Initialize (RankingModel model)
	{
		this.model = model;
		iconView.Model = model.player.thumbnail;
		rankingNumberLabel.text = model.rankingNumber.ToString ();
		userNameLabel.text = model.player.Nickname;
		popularLabel.text = model.playerPopularity.ToString ();
		levelLabel.text = model.playerLevel.ToString ();
		SetMedalSprite (model.rankingNumber);
		SetStateSprite (model.situation);
		rankIcon.Initialize (model.player.status.mstRankId);
		// The row counts as the player's own when its player id equals the current user's id.
		var isOmmad = model.player.id == SingletonBehaviour<GameController>.Instance.User.id;
		myRankingBg.SetActive (isOmmad);
		gotoOtherButton.isEnabled = !isOmmad;
	}

	void SetMedalSprite (int rankingNumber)
	{
		medalSprite.spriteName = RankingModel.MedalSpriteName (rankingNumber);
	}

	void SetStateSprite (RankingModel.Situation situation)
	{
		// The sprite is enabled first so that only the None case hides it. A situation outside the
		// four listed keeps whatever sprite name it had before.
		stateSprite.enabled = true;
		switch (situation) {
		case RankingModel.Situation.Upper:
			stateSprite.spriteName = UpperSprite;
			break;
		case RankingModel.Situation.Same:
			stateSprite.spriteName = SameSprite;
			break;
		case RankingModel.Situation.Lower:
			stateSprite.spriteName = LowerSprite;
			break;
		case RankingModel.Situation.None:
			stateSprite.enabled = false;
			break;
		}
	}

	public void OnGotoOtherButton ()
	{
		var avatars = SingletonBehaviour<GameController>.Instance.Avatars;
		// model.player.id is read through .Value, so this relies on Initialize having run with a
		// player whose id is set.
		IngameController.Instance.VisitFriend (avatars.FamilyHead, model.player.id.Value, NeighborModel.Permission.Watcher);
	}
}
