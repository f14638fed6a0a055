/*
 * One entry in a crystal purchase list, showing a store product's title, price, icon and crystal
 * amount. Initialize picks one of three displays. A discount sale is shown when a discount targets
 * this product and a receipt still has purchases left under its allowance. A timed bonus is shown
 * when no discount exists and an active increase entry matches. Otherwise only the normal amount
 * is shown and the sale panel is hidden. Clicks are passed to the owner's callback with this
 * entry, and the product and receipt are exposed for it.
 */
using System;
using UnityEngine;

public class DiamondChargeContent : MonoBehaviour
{
	private const string defaultSpriteName = "Icons/Purchase/ChargeIcon01";

	[SerializeField]
	private UILabel productNameLabel;

	[SerializeField]
	private UILabel payLabel;

	[SerializeField]
	private ImageLoader crystalIcon;

	[SerializeField]
	private UIButton button;

	[SerializeField]
	private GameObject saleObject;

	[SerializeField]
	private UILabel saleDateLabel;

	[SerializeField]
	private UILabel saleCountLabel;

	[SerializeField]
	private UILabel saleBeforeLebel;

	[SerializeField]
	private UILabel saleAfterLabel;

	[SerializeField]
	private UILabel percentageLabel;

	[SerializeField]
	private UILabel saleSteadyLabel;

	private InAppProduct product;

	private OprDiscountReceipt discountReceipt;

	private Action<DiamondChargeContent> onButtonClick;

	public InAppProduct Product => product;

	public OprDiscountReceipt DiscountReceipt => discountReceipt;

	public void Initialize(InAppProduct product, Action<DiamondChargeContent> onClickContent)
	{
		this.product = product;
		productNameLabel.text = product.title;
		payLabel.text = product.price;
		onButtonClick = onClickContent;
		SetCrystalIcon();
		OprDiscount discount = GetDiscount();
		// When a discount exists but no receipt qualifies, the increase-crystal path is not tried
		// and control falls through to the normal display.
		if (discount != null)
		{
			discountReceipt = GetDiscountReceipt(discount);
			if (discountReceipt != null)
			{
				UpdateSaleView(discount);
				return;
			}
		}
		else
		{
			OprIncreaseCrystal oprIncreaseCrystal = GetOprIncreaseCrystal();
			if (oprIncreaseCrystal != null)
			{
				UpdateSaleView(oprIncreaseCrystal);
				return;
			}
		}
		MstInAppProduct mstInAppProduct = MstInAppProduct.FindByProductID(product.productId);
		// The shown amount is base plus bonus, for example 100 + 20 gives 120. A master record
		// must exist here, because unlike GetSpriteName there is no null fallback.
		int num = mstInAppProduct.amount + mstInAppProduct.bonusAmount;
		saleBeforeLebel.text = Localization.Format("DiamondChargeView.Content.NormalCrystalAmount", num);
		saleObject.SetActive(value: false);
	}

	public void OnButtonClicked()
	{
		if (onButtonClick != null)
		{
			onButtonClick(this);
		}
	}

	/// <summary>
	/// Falls back to the default charge icon when the product has no master record.
	/// </summary>
	private string GetSpriteName(InAppProduct product)
	{
		MstInAppProduct mstInAppProduct = MstInAppProduct.FindByProductID(product.productId);
		if (mstInAppProduct == null)
		{
			return "Icons/Purchase/ChargeIcon01";
		}
		return mstInAppProduct.assetPath;
	}

	/// <summary>
	/// Matches on afterProductId, so this entry must be the discounted product. Returns null if Opr
	/// or its discount list is missing.
	/// </summary>
	private OprDiscount GetDiscount()
	{
		if (Opr.Instance == null)
		{
			return null;
		}
		if (Opr.Instance.discounts == null)
		{
			return null;
		}
		OprDiscount oprDiscount = Opr.Instance.discounts.Find((OprDiscount d) => d.afterProductId == product.productId);
		if (oprDiscount == null)
		{
			return null;
		}
		return oprDiscount;
	}

	private OprDiscountReceipt GetDiscountReceipt(OprDiscount discount)
	{
		if (discount == null)
		{
			return null;
		}
		if (Opr.Instance.discountReceipts == null)
		{
			return null;
		}
		// A receipt only counts while purchasedCount is below allowedAmount, for example 2 of 3
		// bought qualifies and 3 of 3 does not.
		OprDiscountReceipt receipt = Opr.Instance.discountReceipts.Find((OprDiscountReceipt r) => r.productId == product.productId && r.purchasedCount < discount.allowedAmount);
		return receipt;
	}

	private OprIncreaseCrystal GetOprIncreaseCrystal()
	{
		if (Opr.Instance == null)
		{
			return null;
		}
		if (Opr.Instance.increaseCrystals == null)
		{
			return null;
		}
		OprIncreaseCrystal oprIncreaseCrystal = Opr.Instance.increaseCrystals.Find((OprIncreaseCrystal i) => i.productId == product.productId);
		if (oprIncreaseCrystal == null)
		{
			return null;
		}
		// The entry is active from startAt inclusive up to endAt exclusive, and null is returned
		// outside that window.
		GameTime now = GameTime.Now;
		if (oprIncreaseCrystal.startAt > now || oprIncreaseCrystal.endAt <= now)
		{
			oprIncreaseCrystal = null;
		}
		return oprIncreaseCrystal;
	}

	public void SetEnable(bool act)
	{
		button.isEnabled = act;
	}

	private void UpdateSaleView(OprDiscount discount)
	{
		// The before amount comes from beforeProductId and the after amount from afterProductId,
		// each as base plus bonus. This view shows a remaining count and hides the sale date.
		MstInAppProduct mstInAppProduct = MstInAppProduct.FindByProductID(discount.beforeProductId);
		int num = mstInAppProduct.amount + mstInAppProduct.bonusAmount;
		MstInAppProduct mstInAppProduct2 = MstInAppProduct.FindByProductID(discount.afterProductId);
		int num2 = mstInAppProduct2.amount + mstInAppProduct2.bonusAmount;
		saleObject.SetActive(value: true);
		saleBeforeLebel.text = Localization.Format("DiamondChargeView.Content.BeforeCrystalAmount", num);
		saleAfterLabel.text = Localization.Format("DiamondChargeView.Content.NormalCrystalAmount", num2);
		percentageLabel.text = Localization.Format("DiamondChargeView.Content.DisplayPercentage", discount.displayPercentage);
		saleDateLabel.enabled = false;
		saleSteadyLabel.enabled = true;
		SetSaleCountLabel(discount);
	}

	private void UpdateSaleView(OprIncreaseCrystal increaseCrystal)
	{
		saleObject.SetActive(value: true);
		saleBeforeLebel.text = Localization.Format("DiamondChargeView.Content.BeforeCrystalAmount", increaseCrystal.previousCrystal);
		saleAfterLabel.text = Localization.Format("DiamondChargeView.Content.NormalCrystalAmount", increaseCrystal.newCrystal);
		percentageLabel.text = Localization.Format("DiamondChargeView.Content.DisplayPercentage", increaseCrystal.displayPercentage);
		// The end time is shown in local time as month/day, then a line break, then hours and
		// minutes.
		saleDateLabel.text = Localization.Format("DiamondChargeView.Content.SaleTime", increaseCrystal.endAt.ToLocalTime().ToString("M/d\nHH:mm"));
		saleSteadyLabel.enabled = false;
		saleCountLabel.enabled = false;
	}

	private void SetSaleCountLabel(OprDiscount discount)
	{
		// Remaining purchases are allowedAmount minus purchasedCount, so 3 - 1 shows 2. This needs
		// discountReceipt, which Initialize sets before calling UpdateSaleView.
		int num = discount.allowedAmount - discountReceipt.purchasedCount;
		saleCountLabel.enabled = true;
		saleCountLabel.text = Localization.Format("DiamondChargeView.Content.SaleRemainCount", num);
	}

	private void SetCrystalIcon()
	{
		crystalIcon.LoadingIconFlg = false;
		crystalIcon.Depth = 340;
		crystalIcon.ImagePath = GetSpriteName(product);
	}
}
