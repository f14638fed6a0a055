/*
 * Product rows that point to an item or a costume through productType and productId. The typed
 * getters return null when the type does not match. The finders filter Mst.Instance.mstProduct by
 * id, by type, or both.
 */
using System;

public class MstProduct {
  public int id;
  public string productType;
  public int productId;
  public int kioskMinMoney;
  public int kioskMaxMoney;
  public int kioskDefaultMoney;
  public int shoppingCartMoney;
  public int balloonRankPoint;
  public int balloonPoint;
  public int balloonExpPoint;
  public int balloonMoney;
  public int balloonRequiredLevel;
  public bool shoppingCartFlg;
  public bool princessOrderFlg;
  public KioskSellStyle kioskSellStyle;

  public bool IsItem {
    get {
      return this.productType == "Mst::Item";
    }
  }

  public bool IsCostume {
    get {
      return this.productType == "Mst::Costume";
    }
  }

  /// <summary>
  /// 商品アイテムに対応するマスタ
  /// </summary>
  public MstItem MstItem {
    get {
      if(!this.IsItem) return null;
      // Null for a costume product or when no item has that id.
      return MstItem.FindByID(this.productId);
    }
  }

  /// <summary>
  /// 商品コスチュームに対応するマスタ
  /// </summary>
  public MstCostume MstCostume {
    get {
      if(!this.IsCostume) return null;
      return MstCostume.FindByID(this.productId);
    }
  }

  /// <summary>
  /// ショッピングカートフラグ
  /// </summary>
  public bool IsAvailableForShopping {
    get {
      return this.shoppingCartFlg;
    }
  }

  /// <summary>
  /// 指定されたIDのアイテムの商品データを取得
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static MstProduct FindByProductIdAsItem(int id) {
    // Both the id and the type must match, since productId alone does not say which table it
    // refers to.
    return Array.Find (
      Mst.Instance.mstProduct,
      p => (p.productId == id && p.IsItem)
    );
  }

  /// <summary>
  /// 指定されたIDのコスチュームの商品データを取得
  /// </summary>
  /// <param name="id"></param>
  /// <returns></returns>
  public static MstProduct FindByProductIdAsCostume(int id) {
    return Array.Find (
      Mst.Instance.mstProduct,
      p => (p.productId == id && p.IsCostume)
    );
  }

  public static MstProduct FindById(int id){
    // Matches the product row's own id, not productId.
    return Array.Find (Mst.Instance.mstProduct ,
		p => (p.id == id));
  }

  /// <summary>
  /// 全商品テーブル取得
  /// </summary>
  public static MstProduct[] All {
    get {
      // Returns the shared table array itself, not a copy.
      return Mst.Instance.mstProduct;
    }
  }

  public static MstProduct[] Items {
    get {
      // Builds a new filtered array on every access.
      return Array.FindAll (Mst.Instance.mstProduct,
                            p => (p.productType == "Mst::Item"));
    }
  }

  public static MstProduct[] Costumes {
    get {
      return Array.FindAll (Mst.Instance.mstProduct,
                            p => (p.productType == "Mst::Costume"));
    }
  }
}
