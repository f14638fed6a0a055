/*
 * In-app purchase product rows keyed by the store's product id string. FindByProductID scans
 * Mst.Instance.mstInAppProduct and returns the first match or null.
 */
using System;

[Serializable]
public class MstInAppProduct {
  public int id;
  public int platform;
  public string productId;
  public int amount;
  public int bonusAmount;
  public int price;
  public bool enabled;
  public string assetPath;
  public string iosAdjustCode;
  public string androidAdjustCode;

  /// <summary>
  /// IDから引く
  /// </summary>
  /// <param name="productId"></param>
  /// <returns></returns>
  public static MstInAppProduct FindByProductID(string productId) {
    return Array.Find(Mst.Instance.mstInAppProduct, product => {
      return product.productId == productId;
    });
  }

  public string AdjustCode {
    get {
      // Always returns androidAdjustCode, whatever the platform field holds.
      return this.androidAdjustCode;
    }
  }
}
