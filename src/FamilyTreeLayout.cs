/*
 * Places one card per person on a grid and draws the lines between them, after CoupleTreeBuilder
 * has set generation and family line. For each root child it walks the descendants twice. The
 * first pass creates and positions all cards and marriage lines. The second draws child lines,
 * which need both the parent and child cards already placed.
 */
using UnityEngine;
using System;

[Serializable]
public class FamilyTreeLayout {
  [SerializeField] FamilyRecord familyRecordPrefab;
  [SerializeField] int gridWidth;
  [SerializeField] int gridHeight;
  [SerializeField] LineDrawer lineDrawer;

  Vector3? _origin;
  Vector3 origin {
    get {
      // Read from the UI root once and cached, so later moves of the origin transform are not
      // picked up.
      if (_origin != null) {
        return _origin.Value;
      }
      _origin = SingletonBehaviour<FamilyTreeUIRoot>.Instance.FamilyRecordSheetOrigin.localPosition;
      return _origin.Value;
    }
  }

  public void Layout(PrimogenialCouple couple) {
    foreach (OffspringCouple child in couple.Children) {
      Layout(child);
    }
  }

  public void Layout(OffspringCouple couple) {
    couple.ApplyToDescendent(LayoutSingleCouple);
    couple.ApplyToDescendent(DrawChildLine);
  }

  private void LayoutSingleCouple(OffspringCouple couple) {
    couple.InstantiateBloodRelative(SingletonBehaviour<FamilyTreeUIRoot>.Instance.FamilyRecordSheet, familyRecordPrefab.gameObject);
    if (couple.HasSpouse()) {
      couple.InstantiateSpouse(SingletonBehaviour<FamilyTreeUIRoot>.Instance.FamilyRecordSheet, familyRecordPrefab.gameObject);
    }

    LayoutRecord(couple.BloodRelative, couple.Generation - 1, BloodRelativeColumn(couple.FamilyLine));
    if (couple.HasSpouse()) {
      LayoutRecord(couple.Spouse, couple.Generation - 1, SpouseColumn(couple.FamilyLine));
      DrawMarrigeLine(couple);
    }
  }

  private void DrawChildLine(OffspringCouple couple) {
    foreach (OffspringCouple child in couple.Children) {
      DrawChildLineBetween(couple, child);
    }
  }

  private void DrawChildLineBetween(OffspringCouple parent, OffspringCouple child) {
    // An unmarried parent's line starts at its own card; a married parent's starts midway between
    // both cards.
    if (parent.HasSpouse() == false) {  // 結婚していない場合
      lineDrawer.DrawChildLine(parent.BloodRelative.transform.localPosition, child.BloodRelative.transform.localPosition.x, child.IsAdopted);
    } else {
      lineDrawer.DrawChildLine(MidPositionOfCouple(parent), child.BloodRelative.transform.localPosition.x, child.IsAdopted);
    }
  }

  private int BloodRelativeColumn(int familyLine) {
    return familyLine * 2;
  }

  private int SpouseColumn(int familyLine) {
    return familyLine * 2 + 1;
  }

  private void LayoutRecord(FamilyRecord record, int row, int column) {
    record.transform.localPosition = RowColToPosition(row, column);
  }

  private Vector2 RowColToPosition(int row, int column) {
    Vector3 o = origin;
    // Rows grow downward: with a 100×80 grid, row 2, column 3 lands at origin + (300, -160).
    return new Vector2(o.x + gridWidth * column, o.y - gridHeight * row);
  }

  private void DrawMarrigeLine(OffspringCouple couple) {
    lineDrawer.DrawMarrigeLine(couple.BloodRelative.transform.localPosition, couple.Spouse.transform.localPosition); 
  }

  private Vector3 MidPositionOfCouple(OffspringCouple couple) {
    return Vector3.Lerp(couple.BloodRelative.transform.localPosition, couple.Spouse.transform.localPosition, 0.5f);
  }
}
