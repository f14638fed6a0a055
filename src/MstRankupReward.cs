/*
 * Rank-up reward rows. FindAllByRank returns every row for that rank level, or an empty array.
 */
using System;

/// <summary>
/// ランクアップ報酬テーブル
/// </summary>
[Serializable]
public class MstRankupReward {
  public int id;
  public int rankLevel;
  public int mstItemId;
  public int amount;

  public static MstRankupReward[] FindAllByRank(int rank) {
    return Array.FindAll (Mst.Instance.mstRankupReward,
                          r => r.rankLevel == rank);
  }
}
