/*
 * Shop configuration rows with level gates, an allowed amount and an optional money or crystal
 * price.
 */
using System;

[Serializable]
public class MstShopConfig {
  public const int MAX_ALLOWED_AMOUNT = int.MaxValue;
  public int id;
  public int requiredLevel;
  public int displayLevel;
  public int allowedAmount;
  public int? money;
  public int? crystal;
}
