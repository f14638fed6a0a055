/*
 * Order rows with a level band and rewards, each holding its required items inline as MstOrderItem
 * entries.
 */
using System;

[Serializable]
public class MstOrderItem {
  public int id;
  public int mstOrderId;
  public int mstItemId;
  public int amount;
}

[Serializable]
public class MstOrder {
  public int id;
  public Category category;
  public int lowerLevel;
  public int upperLevel;
  public int money;
  public int expPoint;
  public int rankPoint;
  public int inactiveUntilSec;
  public string title;
  public MstOrderItem[] requiredItems;
}
