/*
 * Facility master data: a slot config row and the facility row that embeds it. FindByID scans
 * Mst.Instance.mstFacility for the first id match. The type predicates compare the type string
 * with fixed class-name strings. The decoration variants combine IsDecoration with category or
 * playable. RankedAssetPath builds a rank-dependent model path for five categories and returns
 * assetPath unchanged for all others.
 */
using System;

/// <summary>
/// 施設スロットのマスタデータ
/// </summary>
/// <see cref="FacilityBase.slotMax"/>
public class MstFacilitySlotConfig {
  public int id;
  public int mstFacilityId;
  public string name;
  /// <summary>
  /// 初期値
  /// </summary>
  /// <see cref="FacilityBase.SlotAvailableCount"/>
  public int initial;
  /// <summary>
  /// 上限（増やすことが可能な場合のみ）
  /// </summary>
  /// <see cref="FacilityBase.SlotMax"/>
  public int max;
}

[Serializable]
public class MstFacility {
  public int id;
  public string name;
  public string type;
  public FacilityCategory category;
  public string description;
  public int cost;
  public int sizeU;
  public int sizeV;
  public bool movable;
  public bool rotatable;
  public string assetPath;
  public MstFacilitySlotConfig slotConfig;
  public bool preactivated;
  public bool playable;
  public Skill.Type? manneriCheckSkillType;
  public int requiredRankLevel;
  public int requiredLevel;

  /// <summary>
  /// 指定されたIDに紐づくマスタデータを取得
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static MstFacility FindByID(int id) {
    return Array.Find (
      Mst.Instance.mstFacility,
      facility => facility.id == id
    );
  }

  /// <summary>
  /// 木か否か
  /// </summary>
  /// <returns></returns>
  public bool IsTree() {
    return this.type == "Mst::TreeFacility";
  }

  /// <summary>
  /// 飾りか否か
  /// </summary>
  /// <returns></returns>
  public bool IsDecoration() {
    // Fence facilities count as decorations, so a fence row of the Road or Flower category also
    // passes IsRoadDecoration or IsFlowerDecoration.
    return this.type == "Mst::DecorationFacility" || this.type == "Mst::FenceFacility";
  }

  /// <summary>
  /// 柵の飾りか否か
  /// </summary>
  /// <returns></returns>
  public bool IsFenceDecoration() {
    return this.type == "Mst::FenceFacility";
  }

  /// <summary>
  /// 道路装飾か否か
  /// </summary>
  /// <returns></returns>
  public bool IsRoadDecoration() {
    return this.IsDecoration() && this.category == FacilityCategory.Road;
  }

  /// <summary>
  /// 花装飾か否か
  /// </summary>
  /// <returns></returns>
  public bool IsFlowerDecoration() {
    return this.IsDecoration() && this.category == FacilityCategory.Flower;
  }

  /// <summary>
  /// インタラクション付き装飾か否か
  /// </summary>
  /// <returns></returns>
  public bool IsActionDecoration() {
    return this.IsDecoration() && this.playable;
  }

  // 施設ごとの作業マスタ取得
  public MstFacilityConstruction Construction {
    get {
      // Null when no construction row has this facility id.
      return MstFacilityConstruction.FindByMstFacilityID(this.id);
    }
  }

  /// <summary>
  /// ゲーム内ランク条件付き3Dモデルパス取得
  /// <see cref="HomeViewController.AddFacility"/>
  /// </summary>
  /// <param name="userRankLevel"></param>
  /// <returns></returns>
  public string RankedAssetPath(int userRankLevel) {
    string path = this.assetPath;

    bool rankForNursery = this.category == FacilityCategory.Nursery;
    bool rankForHouse = this.category == FacilityCategory.House;
    bool rankForBarn = this.category == FacilityCategory.Barn;
    bool rankForSilo = this.category == FacilityCategory.Silo;
    bool rankForCostumeCapin = this.category == FacilityCategory.CostumeCabin;
    if (rankForNursery || rankForHouse || rankForBarn || rankForSilo || rankForCostumeCapin) {
      // 主人のランクでAssetPath変化（施設名_ランクモデル文字列）
      int rank_suffix = (userRankLevel - 1) / 5; // 1-5=0, 6-10=1, 11-15=2
      path += "_" + rank_suffix;
      // The suffix is appended before the root directory is prefixed. This gives "root/House_1",
      // with the root path taken from the same rank level.
      path = AssetManager.GetRankFacilityAssetRootPath(userRankLevel) + "/" + path;
    }

    return path;
  }
}
