/*
 * Rank master rows, with lookup by level or id, the unlocks and rewards for a rank, and helpers
 * that build icon names from the rank number. Ranks are grouped in tiers of five: the tier picks
 * the rank icon and background, and the position within the tier picks the star icon. Category
 * names come from a fixed switch over RankCategory.
 */
using System;

[Serializable]
public class MstRank {
  public static readonly int ASK_FOR_STORE_REVIEW_RANK = 6;
  public int id;
  public int level;
  public string name;
  public int category;
  public int rangeMin;
  public int rangeMax;
  public int avatarModifier;
  public int userLevelLimit;

  public RankCategory Category {
    get {
      // The cast is unchecked, so an int with no enum member gives an undefined value, which
      // GetCategoryName maps to an empty string.
      return(RankCategory)this.category;
    }
  }

  /// <summary>
  /// 解禁(Activate)マスタ
  /// </summary>
  public MstRankupActivation[] RankupActivation {
    get {
      // Matched by level, not id.
      return MstRankupActivation.FindAllByRank(this.level);
    }
  }

  /// <summary>
  /// 報酬マスタ
  /// </summary>
  public MstRankupReward[] RankupReward {
    get {
      return MstRankupReward.FindAllByRank(this.level);
    }
  }

  /// <summary>
  /// ランクで指定
  /// </summary>
  public static MstRank FindByRankLevel(int rankLevel) {
    return Array.Find(Mst.Instance.mstRank, rank => {
      return rank.level == rankLevel;
    });
  }

  /// <summary>
  /// IDで指定
  /// </summary>
  public static MstRank FindByID(int id) {
    return Array.Find(Mst.Instance.mstRank, rank => {
      return rank.id == id;
    });
  }

  /// <summary>
  /// ランクアイコンのパスを取得
  /// </summary>
  public static string GetRankIconPath(int rank) {
    string path = "UserRank0";
    // Ranks 1-5 give 1 and 6-10 give 2, so rank 7 yields "UserRank02Ico". Rank 50 gives suffix 10
    // and "UserRank010Ico", because the "0" is fixed text.
    int suffix = (((rank - 1) / 5) + 1);
    return path + suffix.ToString () + "Ico";
  }

  /// <summary>
  /// ランクのスターアイコンのパスを取得
  /// </summary>
  public static string GetRankStarIconPath(int rank) {
    string path = "UserRankStar0";
    // Position within the tier: rank 7 gives 2, yielding "UserRankStar02Ico", and rank 10 gives 5.
    int suffix = (((rank - 1) % 5) + 1);
    return path + suffix.ToString () + "Ico";
  }

  public static string GetRankBgIconPath(int rank) {
    string path = "UserRank0";
    // Same tier number as the icon, but with the "Img" suffix.
    int suffix = (((rank - 1) / 5) + 1);
    return path + suffix.ToString () + "Img";
  }

  public static string GetCategoryName(RankCategory category) {
    string name = string.Empty;
    switch (category) {
      case RankCategory.Under:
        name = "貧家";
        break;
      case RankCategory.Lower:
        name = "庶民";
        break;
      case RankCategory.Middle:
        name = "良家";
        break;
      case RankCategory.Upper:
        name = "富豪"; ;
        break;
      case RankCategory.Rich:
        name = "名家";
        break;
      case RankCategory.Viscount:
        name = "子爵";
        break;
      case RankCategory.Royal:
        name = "侯爵";
        break;
      case RankCategory.King:
        name = "王家";
        break;
    }
    // Empty for any category without a case.
    return name;
  }

  public static string GetRankName(int rank) {
    // The argument is resolved with FindByID, so it is matched against the id column, not level. A
    // missing row logs a warning and yields an empty string.
    MstRank re = FindByID(rank);
    if (re == null) {
      UnityEngine.Debug.LogWarning("MstRank Null Err: " + rank);
      return string.Empty;
    }
    return GetCategoryName(re.Category);
  }
}
