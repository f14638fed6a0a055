/*
 * Construction work parameters for each facility. FindByMstFacilityID returns the first row for
 * the facility or null, and MstFacility.Construction reads it through that method.
 */
using System;

[Serializable]
public class MstFacilityConstruction {
  public int id;
  public int mstFacilityId;
  public int workLoad;
  public float intelligenceMultiplier;
  public float vitalityMultiplier;
  public int crystalMultiplier;

  public static MstFacilityConstruction FindByMstFacilityID(int mstFacilityId) {
    return Array.Find(Mst.Instance.mstFacilityConstruction, construction => {
      return construction.mstFacilityId == mstFacilityId;
    });
  }
}
