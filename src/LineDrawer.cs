/*
 * Creates line objects under the UI root's line sheet. A marriage line is centred between two
 * cards. A child line's prefab depends on whether it drops straight down and whether the child is
 * adopted.
 */
using System;
using UnityEngine;

[Serializable]
public class LineDrawer {
  [SerializeField] UISprite marriageLinePrefab;
  [SerializeField] ChildLine childLinePrefab;
  [SerializeField] ChildLine straightChildLinePrefab;
  [SerializeField] ChildLine adopteeLinePrefab;
  [SerializeField] ChildLine straightAdopteeLinePrefab;

  public void DrawMarrigeLine(Vector3 start, Vector3 end) {
    GameObject line = Util.InstantiateTo(SingletonBehaviour<FamilyTreeUIRoot>.Instance.LineSheet, marriageLinePrefab.gameObject);
    line.transform.localPosition = Vector3.Lerp(start, end, 0.5f);
  }

  public void DrawChildLine(Vector3 start, float endX, bool isAdopted) {
    ChildLine prefab = SelectChildLinePrefab(start, endX, isAdopted);
    GameObject line = Util.InstantiateTo(SingletonBehaviour<FamilyTreeUIRoot>.Instance.LineSheet, prefab.gameObject);
    line.GetComponent<ChildLine>().Layout(start, endX);
  }

  private ChildLine SelectChildLinePrefab(Vector3 start, float endX, bool isAdopted) {
    // Counts as straight when the x values round to the same whole unit, e.g. 100.3 against 100.0
    // is straight, while 100 against 140 is not.
    if (Mathf.RoundToInt(start.x - endX) == 0) {
      return isAdopted ? straightAdopteeLinePrefab : straightChildLinePrefab;
    } else {
      return isAdopted ? adopteeLinePrefab : childLinePrefab;
    }
  }
}
