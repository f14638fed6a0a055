/*
 * Rank-up unlock rows and a fixed map from order board slot index to the rank category that
 * unlocks it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MstRankupActivation {
  public int id;
  public int rankLevel;
  public string imagePath;
  public int? mstFacilityId;
  public int? groupNum;
  public int? amount;

  /// <summary>
  /// 注文ボードアイコンの解禁ランク
  /// </summary>
  static private readonly Dictionary<int, RankCategory> orderUnlock =
    new Dictionary<int, RankCategory>() {
    {0,RankCategory.Under}, {1,RankCategory.Middle}, {2,RankCategory.Under},
    {3,RankCategory.Under}, {4,RankCategory.Under}, {5,RankCategory.Lower},
    {6,RankCategory.Middle}, {7,RankCategory.Upper}, {8,RankCategory.Rich}
  };

  public static MstRankupActivation[] FindAllByRank(int rank) {
    // Matches on rankLevel and returns an empty array when nothing matches.
    return Array.FindAll(Mst.Instance.mstRankupActivation, r => r.rankLevel == rank);
  }

  /// <summary>
  /// 注文ボードアイコンの解禁ランク
  /// </summary>
  /// <param name="orderItemIndex"></param>
  /// <returns></returns>
  static public RankCategory? OrderBoardUnlockRank(int orderItemIndex) {
    // Indexes 0-8 are mapped, and any other index, negative or not, returns null. For example, 1
    // gives Middle and 9 gives null.
    return (0 <= orderItemIndex && orderUnlock.ContainsKey(orderItemIndex))?orderUnlock[orderItemIndex]:(RankCategory?)null;
  }
}
