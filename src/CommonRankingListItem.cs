/*
 * Fills one row of a ranking list with a player's avatar, name, level and rank icon, their rank
 * number with a medal sprite, an arrow for rank movement, and a point value with an optional icon.
 * Initialize binds the player data and rewires the visit button. The SetRanking and
 * SetRankingPoint calls fill the rank and point parts separately.
 */
using UnityEngine;

public class CommonRankingListItem : MonoBehaviour
{
    public enum RankingPointIcon
    {
        Heart,
        PresentBox,
        None,
    }

	/// <summary>
	/// Sprite names for the movement arrow, chosen in SetRankingSituation.
	/// </summary>
	readonly static string UpperSprite = "RankingArrow0";
	readonly static string LowerSprite = "RankingArrow1";
	readonly static string SameSprite  = "RankingArrow2";

	[SerializeField]
	AvatarIconView iconView;
	[SerializeField]
	RankIcon rankIcon;
	[SerializeField]
	UILabel  playerName;
	[SerializeField]
	UILabel  playerLavel;
	[SerializeField]
	UILabel  rankingPointLabel;
	[SerializeField]
	UIButton gotoOtherButton;
	[SerializeField]
	UILabel  rankingNumber;
	[SerializeField]
	UISprite medalSprite;
    [SerializeField]
    GameObject icons;
    [SerializeField]
    GameObject heartRankingIcon;
    [SerializeField]
    GameObject presentBoxIcon;
    
	[SerializeField]
	UISprite stateSprite;

	public void Initialize(PlayerModel player)
	{
		iconView.Model       = player.thumbnail;
		playerName.text      = player.Nickname;
		playerLavel.text     = player.status.level.ToString();
		rankIcon.Initialize(player.status.mstRankId);
		

		// 他のプレイヤーに移動するボタン設定
		gotoOtherButton.onClick.Clear();
        // Clearing first keeps a reused row from also visiting earlier players. The id is read now
        // and passed into the closure, so the button targets this player.
        gotoOtherButton.onClick.Add(new EventDelegate(VisitTo(player.id.Value)));
	}

    public void SetRankingPoint(int point, RankingPointIcon icon)
	{
        SetRankingPoint(point.ToString(), icon);
	}

    public void SetRankingPoint(string pointString, RankingPointIcon icon)
    {
        rankingPointLabel.text = pointString;
        ShowRankingPointIcon(icon);
    }

	public void SetRanking(int ranking)
	{
		rankingNumber.text = ranking.ToString();
		medalSprite.spriteName  = RankingModel.MedalSpriteName(ranking);
	}

	public void SetRankingSituation(RankingModel.Situation situation)
	{
		// The arrow is re-enabled on every call because the None case hides it. Without this, a
		// row that once showed None would stay hidden for later situations.
		stateSprite.enabled = true;
		switch(situation){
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

	public void SetRankingWithSituation(int rankingNumber, RankingModel.Situation situation)
	{
		SetRanking(rankingNumber);
		SetRankingSituation(situation);
	}

	/// <summary>
	/// Returns a closure, so each row's button visits its own player as a watcher, passing the
	/// avatar manager's FamilyHead as the visitor.
	/// </summary>
	EventDelegate.Callback VisitTo(int id)
	{
		return () =>
		{
            IngameController.Instance.VisitFriend(
                    SingletonBehaviour<AvatarManager>.Instance.FamilyHead,
                    id,
                    NeighborModel.Permission.Watcher
            );
		};
	}

    void ShowRankingPointIcon(RankingPointIcon icon)
    {
        switch (icon)
        {
        case RankingPointIcon.Heart:
            this.heartRankingIcon.SetActive(true);
            break;
        case RankingPointIcon.PresentBox:
            this.presentBoxIcon.SetActive(true);
            break;
        // None, or any value not listed, hides the whole icon group. It then moves the point label
        // to local position (15, -7) to take the icon's place.
        default:
            this.icons.SetActive(false);
            this.rankingPointLabel.transform.localPosition = new Vector2(15f, -7f);
            break;
        }
    }
}
