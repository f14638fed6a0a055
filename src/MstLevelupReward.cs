/*
 * Level-up reward rows, with a per-level finder and a check for whether an item was already
 * granted.
 */
using System;

/// <summary>
/// レベルアップ報酬テーブル
/// </summary>
[Serializable]
public class MstLevelupReward {
  public int id;
  public int level;
  public int mstItemId;
  public int amount;

  public static MstLevelupReward[] FindAllByLevel(int level) {
    return Array.FindAll (
      Mst.Instance.mstLevelupReward,
      r => r.level == level
    );
  }

  /// <summary>
  /// 指定されたレベルで最後に受けとったLvの時の報酬だったかどうか
  /// </summary>
  /// <param name="mstItemId">報酬のアイテムID</param>
  /// <returns></returns>
  public static bool CheckRewarded(int level, int mstItemId) {
    // Any row at or below the level counts, not just the exact level. For example, an item
    // rewarded at level 3 makes the check true for level 10. The loop stops at the first matching
    // item id.
    bool rewarded = false;

    // レベル以下で同じ報酬を受けとっていたらtrue
    var rewardes = Array.FindAll (
      Mst.Instance.mstLevelupReward,
      r => r.level <= level
    );
    foreach(MstLevelupReward reward in rewardes) {
      if( reward.mstItemId == mstItemId ) {
        rewarded = true;
        break;
      }
    }

    return rewarded;
  }
}
