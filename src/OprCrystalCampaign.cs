/*
 * Decides from the shared Opr.Instance data whether a crystal campaign is running. It can run
 * through purchase-limited discounts or through time-windowed crystal increases. Each static check
 * returns false when Opr.Instance or its list is null or empty.
 */
using System;
using UnityEngine;

[Serializable]
public class OprDiscount
{
    public string beforeProductId;
    public string afterProductId;
    public int allowedAmount;
    public int? displayPercentage;

    public static bool IsCrystalCampaign
    {
        get
        {
            if (Opr.Instance == null) return false;
            if (Opr.Instance.discounts == null) return false;
            if (Opr.Instance.discounts.Count <= 0) return false;

            // True as soon as any discount still has purchases left. With no receipts at all, the
            // first discount already counts. Find matches only the first receipt whose productId
            // equals afterProductId.
            foreach (OprDiscount opr_discount in Opr.Instance.discounts)
            {
                if (Opr.Instance.discountReceipts == null || Opr.Instance.discountReceipts.Count <= 0) return true;

                OprDiscountReceipt discount_receipt = Opr.Instance.discountReceipts.Find(r => r.productId == opr_discount.afterProductId);
                if (discount_receipt == null) return true;

                // Example: allowedAmount 2 and purchasedCount 1 gives true, while purchasedCount 2
                // moves on to the next discount.
                if (opr_discount.allowedAmount > discount_receipt.purchasedCount) return true;
            }

            return false;
        }
    }
}
[Serializable]
public class OprDiscountReceipt
{
    public string productId;
    public int purchasedCount;
}

[Serializable]
public class OprIncreaseCrystal
{
    public string productId;
    public int displayPercentage;
    public int previousCrystal;
    public int newCrystal;
    public GameTime startAt;
    public GameTime endAt;

    public static bool IsCrystalCampaign
    {
        get
        {
            if (Opr.Instance == null) return false;
            if (Opr.Instance.increaseCrystals == null) return false;
            if (Opr.Instance.increaseCrystals.Count <= 0) return false;

            GameTime now = GameTime.Now;
            foreach (OprIncreaseCrystal increase_crystal in Opr.Instance.increaseCrystals)
            {
                // The window includes startAt and excludes endAt, so at exactly endAt this entry
                // no longer counts.
                if (increase_crystal.startAt <= now && now < increase_crystal.endAt) return true;
            }

            return false;
        }
    }
}
