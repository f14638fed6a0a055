/*
 * Expansion master row that carries its ingredient list inline.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MstFacilityExpansion {
  public int id;
  public int mstFacilityId;
  public int requiredLevel;
  public int sizeIncrease;

  // リレーション
  public List<MstFacilityExpansionIngredient> mstFacilityExpansionIngredient = new List<MstFacilityExpansionIngredient>();

  // getter
  public List<MstFacilityExpansionIngredient> Ingredients {
    get {
      // Returns the stored list itself, so a change made by a caller changes this row.
      return mstFacilityExpansionIngredient;
    }
  }

  #region find

  public static MstFacilityExpansion FindByID(int? id) {
    // A null id returns null before any scan, so the HasValue test inside the predicate is always
    // true.
    if (!id.HasValue) return null;
    return Array.Find (
      Mst.Instance.mstFacilityExpansion,
      facility => (facility.id == id.GetValueOrDefault() && id.HasValue)
    );
  }

  #endregion

}
