/*
 * Recipe master rows with their ingredient lists. productType says whether productId names an item
 * or a costume. The MstItem and MstCostume getters resolve the product lazily and cache it, and
 * the static finders filter Mst.Instance.mstItemRecipe. isSkillOk and CompleteSeconds apply the
 * recipe's skill and duration requirements to avatars.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MstItemRecipeIngredient {
  public int id;
  public int mstItemRecipeId;
  public int mstItemId;
  public int amount;
}

[Serializable]
public class MstItemRecipe {
  public int id;
  public int productId;
  public string productType;
  public int? mstFacilityId;
  public int gainedExpPoint;
  public int gainedSkillPoint;
  public int producedAmount;
  public int requiredLevel;
  public int requiredDuration;
  public Skill.Type? skillType;
  public int? requiredSkillLevel;

  public MstItemRecipeIngredient[] ingredients;
  private MstItem mstItem;
  private MstCostume mstCostume;

  // getter
  public bool IsCostumeType {
    get {
      return productType == "Mst::Costume";
    }
  }

  // getter
  public bool IsItemType {
    get {
      return productType == "Mst::Item";
    }
  }

  // getter
  public MstItem MstItem {
    get {
      // A result is cached only when found. A mismatched productType logs a warning on every
      // access and returns null.
      if(mstItem == null) {
        if(this.productType == "Mst::Item") {
          mstItem = MstItem.FindByID(productId);
        }
        else {
          UnityEngine.Debug.LogWarning("productType is not MstItem!!!");
        }
      }
      return mstItem;
    }
  }

  // getter
  public MstCostume MstCostume {
    get {
      if(mstCostume == null) {
        if(this.productType == "Mst::Costume") {
          // Same pattern as MstItem: the cache is filled only on a costume-type recipe with a
          // matching costume.
          mstCostume = MstCostume.FindByID(productId);
        }
        else {
          UnityEngine.Debug.LogWarning("productType is not MstCostume!!!");
        }
      }
      return mstCostume;
    }
  }

  /// <summary>
  /// 施設に対応するレシピを全て取得
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static MstItemRecipe[] FindAllRecipeByFacilityID(int id) {
    return Array.FindAll (
      Mst.Instance.mstItemRecipe,
      r => r.mstFacilityId.GetValueOrDefault() == id && r.mstFacilityId.HasValue
    );
  }

  /// <summary>
  /// 指定されたIDのアイテムデータを取得
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static MstItemRecipe FindByID(int id) {
    return Array.Find (
      Mst.Instance.mstItemRecipe,
      r => (r.id == id)
    );
  }

  /// <summary>
  /// 指定されたアイテムに対応するマスタを検索
  /// </summary>
  /// <param name="mstItemId"></param>
  /// <returns></returns>
  public static MstItemRecipe FindByMstItemID(int mstItemId) {
    return Array.Find (
      Mst.Instance.mstItemRecipe,
      r => (r.productType == "Mst::Item" && r.productId == mstItemId)
    );
  }

  /// <summary>
  /// 指定されたコスチュームに対応するマスタを検索
  /// </summary>
  /// <param name="mstCostumeId"></param>
  /// <returns></returns>
  public static MstItemRecipe FindByMstCostumeID(int mstCostumeId) {
    return Array.Find (
      Mst.Instance.mstItemRecipe,
      r => (r.productType == "Mst::Costume" && r.productId == mstCostumeId)
    );
  }

  /// <summary>
  /// 指定されたレベルに対応するマスタを全て検索
  /// </summary>
  /// <param name="level"></param>
  /// <returns></returns>
  public static MstItemRecipe[] FindAllRecipeByRequiredLevel(int level) {
    return Array.FindAll (
      Mst.Instance.mstItemRecipe,
      r => (r.requiredLevel == level)
    );
  }

  /// <summary>
  /// 要求スキルレベル
  /// </summary>
  public int RequiredSkillLevel {
    // A missing requirement becomes 0, so any skill level satisfies it.
    get { return this.requiredSkillLevel ?? 0; }
  }

  /// <summary>
  /// 指定スキルを保持しているか
  /// </summary>
  /// <param name="avatarAll"></param>
  public bool isSkillOk(List<AvatarModel> avatarAll) {
    // Recipes with no skill type pass without building a calculator.
    if(this.skillType == null) return true;
    var calculator = new FamilySkillCalculator(avatarAll);
    // The calculator built from avatarAll gives one level for the required skill, and that level
    // must reach RequiredSkillLevel.
    var member_maxlv = calculator[(Skill.Type)this.skillType];
    return (member_maxlv >= this.RequiredSkillLevel);
  }

  /// <summary>
  /// 作成完了までの時間(秒)
  /// </summary>
  /// <param name="avatar">アバター.nullは村人として計算</param>
  public double CompleteSeconds(AvatarModel avatar) {
    var result = (double)this.requiredDuration;
    if(avatar != null) {
      // Example: a duration of 600 with WorkVelocity 1.5 gives 400, and with 0.7 gives 857.14,
      // floored to 857. A null avatar keeps the raw duration.
      result = result/ avatar.ability.WorkVelocity;
    }
    return Math.Floor(result); //向上値は切り捨てる。
  }
}
