/*
 * Sets the star, background and name sprites from a rank level using the rank master's three path
 * lookups, the same ones IngameUIRoot uses for its rank icon.
 */
using UnityEngine;

/// <summary>
/// ランクアイコン
/// </summary>
public class RankIcon : MonoBehaviour {
    [SerializeField]
    private UISprite starSprite;
    [SerializeField]
    private UISprite bgSprite;
    [SerializeField]
    private UISprite nameSprite;

    public void Initialize(int rank)
    {
        starSprite.spriteName = MstRank.GetRankStarIconPath(rank);
        bgSprite.spriteName = MstRank.GetRankBgIconPath(rank);
        nameSprite.spriteName = MstRank.GetRankIconPath(rank);
    }
}
