/*
 * Costume master rows held in Mst.Instance.mstCostume, with static lookups that scan that shared
 * array in order and return the first match or null. Instance properties interpret one row:
 * display is read one character per body part, where '1' means the part is shown.
 * FileNameFormatResourcePath turns the numeric imagePath into a padded file name. MstProduct links
 * the row to its product entry through MstProduct.FindByProductIdAsCostume.
 */
using System;

[Serializable]
public class MstCostume {
  public int id;
  public int costumePatternId;
  public AvatarModel.Gender gender;
  public int rarity;
  public string name;
  public string imagePath;
  public string display;
  public int[] colors;
  public int crystal;

  // 色数取得
  public int ColorAmount {
    get {
      // A null colors array throws NullReferenceException here rather than giving zero.
      return colors.Length;
    }
  }

  // 画像リソース
  public string ResourcePath {
    get {
      return this.imagePath;
    }
  }

  /// <summary>
  /// ジェンダー名を取得
  /// </summary>
  /// <returns></returns>
  public string GenderPrefix() {
    // Any gender whose enum name is not "Male" maps to "f", including a value with no defined
    // name, for which Enum.GetName returns null.
    return Enum.GetName(typeof(AvatarModel.Gender), this.gender) == "Male" ? "m" : "f";
  }

  // 画像リソース
  public string FileNameFormatResourcePath {
    get {
      // The format pads to at least three digits without truncating, e.g. "7" gives "007" and
      // "1234" stays "1234". A non-numeric imagePath throws FormatException.
      return String.Format("{0:000}", int.Parse(this.imagePath));
    }
  }

  // 全コスチュームテーブル取得
  public static MstCostume[] All {
    get {
      return Mst.Instance.mstCostume;
    }
  }

  // 特定コスチュームテーブル取得
  public static MstCostume FindByID(int id) {
    // When ids repeat, the earliest row wins.
    return Array.Find(Mst.Instance.mstCostume, costume => {
      return costume.id == id;
    });
  }

  // 柄アイテムIDからの特定コスチュームテーブル取得
  public static MstCostume FindByPatternID(int id) {
    // When several costumes share a pattern id, only the first in table order is returned.
    return Array.Find(Mst.Instance.mstCostume, costume => {
      return costume.costumePatternId == id;
    });
  }

  /// <summary>
  /// モデルで装着するデフォルトのコスチュームを検索
  /// </summary>
  /// <param name="gender"></param>
  /// <returns></returns>
  public static MstCostume FindDefaultCostume(AvatarModel.Gender gender) {
    // Returns the first costume of that gender whose rarity is 0, or null if there is none.
    return Array.Find(Mst.Instance.mstCostume, costume =>
      costume.gender == gender && costume.IsDefaultCostume);
  }

	/// <summary>
	/// デフォルトコスチュームであるか
	/// </summary>
	public bool IsDefaultCostume {
		get {
			return this.rarity == 0; // この値でしか判別できない
		}
	}


  /// <summary>
  /// 帽子表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsHat {
    get {
      // Each display flag reads one character by index, from hat at 0 to hood at 10. For example,
      // display "1010000000" makes IsHat and IsTopsL true and IsGlass false. A string shorter than
      // the index throws IndexOutOfRangeException.
      return this.display[0].ToString() == "1";
    }
  }

  /// <summary>
  /// メガネ表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsGlass {
    get {
      return this.display[1].ToString() == "1";
    }
  }

  /// <summary>
  /// 腕左表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsTopsL {
    get {
      return this.display[2].ToString() == "1";
    }
  }

  /// <summary>
  /// 腕右表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsTopsR {
    get {
      return this.display[3].ToString() == "1";
    }
  }

  /// <summary>
  /// 上半身表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsTopsC {
    get {
      return this.display[4].ToString() == "1";
    }
  }

  /// <summary>
  /// 上半身下部表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsTopsB {
    get {
      return this.display[5].ToString() == "1";
    }
  }

  /// <summary>
  /// 足左表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsBottomsL {
    get {
      return this.display[6].ToString() == "1";
    }
  }

  /// <summary>
  /// 足右表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsBottomsR {
    get {
      return this.display[7].ToString() == "1";
    }
  }

  /// <summary>
  /// ズボン表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsBottomsC {
    get {
      return this.display[8].ToString() == "1";
    }
  }

  /// <summary>
  /// 腰(スカート)表示をするか
  /// </summary>
  /// <returns></returns>
  public bool IsSkirt {
    get {
      return this.display[9].ToString() == "1";
    }
  }
  /// <summary>
  /// Reads index 10, so display needs at least eleven characters before this property can be read.
  /// </summary>
  public bool IsHood {
    get {
      return this.display[10].ToString() == "1";
    }
  }

  /// <summary>
  /// 商品テーブル取得
  /// </summary>
  /// <returns></returns>
  public MstProduct MstProduct {
    get {
      // Null when no costume-type product row uses this id.
      return MstProduct.FindByProductIdAsCostume(id);
    }
  }

}
