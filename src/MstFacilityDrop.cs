/*
 * Facility drop rows whose item, money, crystal and weight may each be absent. FindByID returns
 * the first row with the id or null.
 */
using System;

[Serializable]
public class MstFacilityDrop {
  public int id;
  public int mstFacilityId;
  public int? mstItemId;
  public int? money;
  public int? crystal;
  public int? relativeProbability;

  // 明示的な制限指定
  public int requiredMstItemId;



  public static MstFacilityDrop FindByID(int id) {
    return Array.Find(Mst.Instance.mstFacilityDrop, facility => {
      return facility.id == id;
    });
  }
}
