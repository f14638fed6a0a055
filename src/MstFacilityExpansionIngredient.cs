/*
 * Expansion ingredient row that resolves its item through MstItem.FindByID on first access and
 * caches it in _mstItem.
 */
using System;

[Serializable]
public class MstFacilityExpansionIngredient {
  public int id;
  public int mstFacilityExpansionId;
  public int mstItemId;
  public int amount;

  //　非シリアライズ
  private MstItem _mstItem;


  public MstItem MstItem {
    get {
      // A failed lookup leaves null cached, so the search runs again on the next access.
      if(_mstItem == null) {
        _mstItem = MstItem.FindByID(this.mstItemId);
      }
      return _mstItem;
    }
  }
}
