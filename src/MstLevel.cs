/*
 * Level table for the main character. Besides lookup by level, it offers two experience helpers
 * that read the rows for lv-1 and lv-2, plus per-level unlock and reward lists. Any missing row
 * makes the helpers throw NullReferenceException.
 */
using System;

/// <summary>
/// 主人用レベルアップテーブル
/// </summary>
[Serializable]
public class MstLevel {
  public int level;
  public int expPoint;

  // 指定レベルの取得
  public static MstLevel FindByLevel(int level) {
    return Array.Find(Mst.Instance.mstLevel, value => {
      return value.level == level;
    });
  }

	/// <summary>
	/// 次のレベルのために必要な経験値の総量(メーターの最大値)。
	/// </summary>
	/// <returns>The level up sum exp point.</returns>
	/// <param name="lv">この経験値を保持したときのレベル。</param>
  public static int GetLevelUpSumExpPoint(int lv) {
    MstLevel level = Array.Find(Mst.Instance.mstLevel, value => {
      return value.level == (lv - 1);
    });
    // For lv 3 this reads the level-2 row, so an expPoint of 100 gives 101.
    return level.expPoint + 1;
  }

	/// <summary>
	/// 与えたレベルから、次のレベルに行くために必要な経験値量を算出。
	/// </summary>
	/// <returns>The level up exp point.</returns>
	/// <param name="lv">Lv.</param>
  public static int GetLevelUpExpPoint(int lv) {
    MstLevel level = Array.Find(Mst.Instance.mstLevel, value => {
      return value.level == (lv - 1);
    });
    MstLevel beforeLevel = Array.Find(Mst.Instance.mstLevel, value => {
      return value.level == (lv - 2);
    });
    // For lv 3 this reads rows 2 and 1, e.g. 100 - 40 = 60. For lv 1 or 2, the rows for levels 0
    // and -1 must exist, or this throws.
    return level.expPoint - beforeLevel.expPoint;
  }

  public MstLevelupActivation[] LevelupActivation {
    get {
      return MstLevelupActivation.FindAllByLevel(this.level);
    }
  }

  public MstLevelupReward[] LevelupReward {
    get {
      return MstLevelupReward.FindAllByLevel(this.level);
    }
  }
}
