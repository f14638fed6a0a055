/*
 * Unlock rows tied to a level. FindAllByLevel returns every row for that level, or an empty array,
 * and MstLevel.LevelupActivation uses it.
 */
using System;

/// <summary>
/// レベルが上がると解禁される物
/// <see cref="MstRankupActivation"/>
/// </summary>
[Serializable]
public class MstLevelupActivation {
  public int id;
  public int level;
  public string imagePath;
  public int? groupNum;
  public int? amount;
  public bool newIcon;

  public static MstLevelupActivation[] FindAllByLevel(int level) {
    return Array.FindAll (
      Mst.Instance.mstLevelupActivation,
      r => r.level == level
    );
  }
}
