/*
 * Scene singleton exposing inspector-assigned parents: the sheet that cards are added to, the
 * transform whose local position is the grid origin, and the sheet that lines are added to.
 */
using UnityEngine;

public class FamilyTreeUIRoot : SingletonBehaviour<FamilyTreeUIRoot> {
  [SerializeField] GameObject familyRecordSheet;
  public GameObject FamilyRecordSheet {
    get {
      return familyRecordSheet;
    }
  }

  [SerializeField] Transform familyRecordSheetOrigin;
  public Transform FamilyRecordSheetOrigin {
    get {
      return familyRecordSheetOrigin;
    }
  }

  [SerializeField] GameObject lineSheet;
  public GameObject LineSheet {
    get {
      return lineSheet;
    }
  }
}
