/*
 * Costume color master rows from Mst.Instance.mstCostumeColor, with lookup by id, the full table
 * and a row count. FileNameFormatResourcePath parses imagePath and pads it to two digits, e.g. "3"
 * becomes "03".
 */
using System;

public class MstCostumeColor {
  public int id;
  public string imagePath;

  public MstCostumeColor() {}

  // 画像リソース
  public string ResourcePath {
    get {
      return this.imagePath;
    }
  }

  // 画像リソース
  public string FileNameFormatResourcePath {
    get {
      return String.Format("{0:00}", int.Parse(this.imagePath));
    }
  }

  // 特定コスチュームカラーテーブル取得
  public static MstCostumeColor FindByID(int id) {
    return Array.Find(Mst.Instance.mstCostumeColor, costume => {
      return costume.id == id;
    });
  }

  // 特定コスチュームカラーテーブル取得
  public static MstCostumeColor[] All {
    get {
      return Mst.Instance.mstCostumeColor;
    }
  }

  // 存在する最大パターンの取得
  public static int ColorPatternMax {
    get {
      // This is the number of rows, not the largest id.
      return MstCostumeColor.All.Length;
    }
  }
}
