/*
 * Item master rows from Mst.Instance.mstItem. Gender restriction is decided by category, and item
 * kinds by comparing the type string with fixed class names. CostumeRarities merges the rarity
 * lists from config entries whose rank the given rank has reached. The static finders scan the
 * shared array in order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MstItem {
  public static readonly int CRYSTAL_ID = 10000;
  public int id;
  public string type;
  public string name;
  public string keyword;
  public string description;
  public string imagePath;
  public ItemStoreType stored;
  public ItemCategory category;
  public int crystal;
  public int power;
  public int limitValue; // 所持制限数 短期イベント用
  // 他性別隠蔽
  public bool IsUsableOnlyFemale {
    get {
      // Categories not listed here, including every non-gendered one, return false in both this
      // property and IsUsableOnlyMale, so an item can be usable by both.
      switch (this.category) {
      case ItemCategory.VitalityFemale:
      case ItemCategory.IntelligenceFemale:
      case ItemCategory.CharmFemale:
      case ItemCategory.PersonalityFemale:
      case ItemCategory.FarmingFemale:
      case ItemCategory.FishingFemale:
      case ItemCategory.HuntingFemale:
      case ItemCategory.MiningFemale:
      case ItemCategory.SmithingFemale:
      case ItemCategory.CookingFemale:
      case ItemCategory.TailoringFemale:  
        return true;
      default:
        return false;
      }
    }
  }

  public bool IsUsableOnlyMale {
    get {
      switch (this.category) {
      case ItemCategory.VitalityMale:
      case ItemCategory.IntelligenceMale:
      case ItemCategory.CharmMale:
      case ItemCategory.PersonalityMale:
      case ItemCategory.FarmingMale:
      case ItemCategory.FishingMale:
      case ItemCategory.HuntingMale:
      case ItemCategory.MiningMale:
      case ItemCategory.SmithingMale:
      case ItemCategory.CookingMale:
      case ItemCategory.TailoringMale:
        return true;
      default:
        return false;
      }
    }
  }

  // コスチューム柄アイテムか？
  public bool IsCostumePattern {
    get {
      return this.category == ItemCategory.CostumePattern;
    }
  }

  #region from trunk server

  public bool IsAbilityItem {
    get {
      return this.type == "Mst::AbilityItem";
    }
  }

  public bool IsSkillItem {
    get {
      return this.type == "Mst::SkillItem";
	  }
	}

  public bool IsExpansionItem {
    get {
      // Land items count as expansion items too.
      return this.type == "Mst::ExpansionItem" || this.type == "Mst::LandItem";
    }
  }

  public bool IsToolItem {
    get {
      return this.type == "Mst::ToolItem";
    }
  }

  public bool IsEvtCostumePattern {
    get {
      return this.type == "Evt::CostumePattern";
    }
  }

  /// <summary>
  /// ランクで使用可能なコスチュームのレアリティ一覧
  /// </summary>
  public static List<int> CostumeRarities(int rank) {
    // MstConfig.rankCostumeRarities に基づく
    var results = new List<int>();
    // Each config entry with rank at or below the argument adds its rarities, and duplicates are
    // kept. For example, entries rank 1 with [1,2] and rank 5 with [3] give [1,2,3] for rank 5 and
    // [1,2] for rank 4.
    foreach (var r in Mst.Instance.mstConfig.rankCostumeRarities) {
      if (rank >= r.rank) {
        results.AddRange(r.rarity);
      }
    }
    return results;
  }

  #endregion

  /// <summary>
  /// 商品テーブル取得
  /// </summary>
  /// <returns></returns>
  public MstProduct MstProduct {
    get {
      // Null when no item-type product row has this id.
      return MstProduct.FindByProductIdAsItem(id);
    }
  }

  #region 指定値を引いてくるメソッド

  /// <summary>
  /// 指定されたIDのアイテムデータを取得
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static MstItem FindByID(int id) {
    return Array.Find (
      Mst.Instance.mstItem,
      item => (item.id == id)
    );
  }

  /// <summary>
  /// 指定したストアのアイテムデータを全て返却
  /// </summary>
  /// <param name="t"></param>
  /// <returns></returns>
  public static MstItem[] FindAllByStored(ItemStoreType t) {
    // Returns an empty array, not null, when no item uses that store type.
    return Array.FindAll (
      Mst.Instance.mstItem,
      item => (item.stored == t)
    );
  }

  #endregion
}
