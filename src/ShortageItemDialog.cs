/*
 * A crystal-spending window that lists the items or costumes the player lacks and totals their
 * crystal price. Each Generate overload presents the prefab and runs a matching Initialize. That
 * Initialize adds one grid entry per shortfall, sums needCrystalNum, and hands the total to
 * UseDiamondWindow's initializer, so OK and the spend flow come from the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShortageItemDialog : UseDiamondWindow
{
	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private Prefab ingredientItemPrefab;

	[SerializeField]
	private Prefab InventoryCostumeItemPrefab;

	private int needCrystalNum;

	public int NeedCrystalAmount => needCrystalNum;

	public static ShortageItemDialog Generate(string noticeMessage, string okString, string cancelString, MstItemRecipe recipe, string detailText = "")
	{
		ShortageItemDialog shortageItemDialog = UIManager.Instance.PresentUI<ShortageItemDialog>("ShortageItemDialog");
		shortageItemDialog.Initialize(noticeMessage, okString, cancelString, recipe, detailText);
		return shortageItemDialog;
	}

	public static ShortageItemDialog Generate(string noticeMessage, string okString, string cancelString, Dictionary<ItemModel, int> itemRequireAmountList, string detailText = "")
	{
		ShortageItemDialog shortageItemDialog = UIManager.Instance.PresentUI<ShortageItemDialog>("ShortageItemDialog");
		shortageItemDialog.Initialize(noticeMessage, okString, cancelString, itemRequireAmountList, detailText);
		return shortageItemDialog;
	}

	public static ShortageItemDialog Generate(string noticeMessage, string okString, string cancelString, Dictionary<KeyValuePair<int, int>, int> costumeRequireAmountList, string detailText = "")
	{
		ShortageItemDialog shortageItemDialog = UIManager.Instance.PresentUI<ShortageItemDialog>("ShortageItemDialog");
		shortageItemDialog.Initialize(noticeMessage, okString, cancelString, costumeRequireAmountList, detailText);
		return shortageItemDialog;
	}

	/// <summary>
	/// Only ingredients that fail the IsEnough check are listed and priced, and the others add
	/// nothing.
	/// </summary>
	private void Initialize(string noticeMessage, string okString, string cancelString, MstItemRecipe recipe, string detailText)
	{
		MstItemRecipeIngredient[] ingredients = recipe.ingredients;
		needCrystalNum = 0;
		int i = 0;
		for (int num = ingredients.Length; i < num; i++)
		{
			ItemModel itemModel = GameController.Instance.Items.FindByMstID(ingredients[i].mstItemId);
			int ingredientAmount = ingredients[i].amount;
			if (!itemModel.IsEnough(ingredientAmount))
			{
				CreateIngredientItems(itemModel, ingredientAmount);
				needCrystalNum += CalculatePrice(itemModel, ingredientAmount);
			}
		}
		grid.Reposition();
		// An empty detail text is replaced by the default shortage message, while null is passed
		// on unchanged.
		if (detailText == string.Empty)
		{
			detailText = Localization.Get("ShortageItemDialog.Message");
		}
		// The detail text becomes the base message and noticeMessage becomes the notice line, the
		// reverse of their parameter names.
		Initialize(detailText, needCrystalNum, okString, cancelString, noticeMessage);
	}

	/// <summary>
	/// Unlike the recipe overload, every entry is listed and priced with no IsEnough check, and the
	/// price still subtracts the owned amount.
	/// </summary>
	private void Initialize(string noticeMessage, string okString, string cancelString, Dictionary<ItemModel, int> itemRequireAmountList, string detailText)
	{
		needCrystalNum = 0;
		foreach (KeyValuePair<ItemModel, int> itemRequireAmount in itemRequireAmountList)
		{
			CreateIngredientItems(itemRequireAmount.Key, itemRequireAmount.Value);
			needCrystalNum += CalculatePrice(itemRequireAmount.Key, itemRequireAmount.Value);
		}
		grid.Reposition();
		if (detailText == string.Empty)
		{
			detailText = Localization.Get("ShortageItemDialog.Message");
		}
		Initialize(detailText, needCrystalNum, okString, cancelString, noticeMessage);
	}

	private void Initialize(string noticeMessage, string okString, string cancelString, Dictionary<KeyValuePair<int, int>, int> costumeRequireAmountList, string detailText)
	{
		needCrystalNum = 0;
		CostumeItemCollection costumeItemCollection = new CostumeItemCollection(GameController.Instance.CostumeInventory);
		foreach (KeyValuePair<KeyValuePair<int, int>, int> costumeRequireAmount in costumeRequireAmountList)
		{
			// The key pairs a costume master id with a colour id, and the value is the required
			// amount.
			CostumeItemModel itemModel = costumeItemCollection.FindByMstID(costumeRequireAmount.Key.Key);
			GameObject gameObject = Util.InstantiateTo(grid.gameObject, InventoryCostumeItemPrefab);
			InventoryCostumeItem component = gameObject.GetComponent<InventoryCostumeItem>();
			int mstCostumeColorId = costumeRequireAmount.Key.Value;
			component.Initialize(itemModel, mstCostumeColorId);
			// The shortfall is required minus owned for that colour. For example, needing 3 and
			// owning 1 shows 2 and costs 2 times the costume's crystal price.
			component.SetAmountLabelText(costumeRequireAmount.Value - itemModel.Amount(mstCostumeColorId));
			component.SetColor(Color.white);
			needCrystalNum += (costumeRequireAmount.Value - itemModel.Amount(mstCostumeColorId)) * itemModel.MstCostume.crystal;
		}
		grid.Reposition();
		if (detailText == string.Empty)
		{
			detailText = Localization.Get("ShortageItemDialog.Message");
		}
		Initialize(detailText, needCrystalNum, okString, cancelString, noticeMessage);
	}

	private void CreateIngredientItems(ItemModel itemModel, int ingredientAmount)
	{
		GameObject gameObject = Util.InstantiateTo(grid.gameObject, ingredientItemPrefab);
		IngredientItem component = gameObject.GetComponent<IngredientItem>();
		component.Initialize(itemModel, ingredientAmount);
		component.SetIconColor(Color.white);
	}

	/// <summary>
	/// Price is (required - owned) * crystal per item, so needing 5, owning 2 at 10 crystals gives
	/// 30. The result is negative when more are owned than required.
	/// </summary>
	private int CalculatePrice(ItemModel itemModel, int ingredientAmount)
	{
		return (ingredientAmount - itemModel.amount) * itemModel.MstItem.crystal;
	}
}
