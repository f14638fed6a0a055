/*
 * Obstacle removal drop rows whose item, money and crystal may be absent, with lookup by id.
 */
using System;

/// <summary>
/// 障害物撤去報酬テーブル
/// </summary>
[Serializable]
public class MstObstacleDrop {
  public int id;
  public int category;
  public int? mstItemId;
  public int? money;
  public int? crystal;
  public int relative_probability;

  public MstItem MstItem {
    get {
      // A null mstItemId searches for item id 0, giving null unless such a row exists.
      return MstItem.FindByID( mstItemId.GetValueOrDefault() );
    }
  }

  /// <summary>
  /// 指定されたIDの障害物データを取得
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static MstObstacleDrop FindByID(int id) {
    return Array.Find (
      Mst.Instance.mstObstacleDrop,
      drop => (drop.id == id)
    );
  }
}
