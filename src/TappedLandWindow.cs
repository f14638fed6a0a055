/*
 * Shows each required material against the stock in Start, then checks the stock again when OK is
 * pressed. Materials that fall short are gathered together with their required amounts. Either way
 * the window closes before the caller's callback runs. The window sends no server request itself;
 * the callbacks act on the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Confirms opening a locked plot of land. It lists the materials the master setting asks for
/// against the stock; with every material at hand OK calls TappedCallback, otherwise the shortage is
/// offered for crystals and TappedWithUseCrystalCallback gets the price and the apply method.
/// </summary>
public class TappedLandWindow : WindowUI
{
	[SerializeField]
	private Prefab ingredientItemPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel messageLabel;

	public Action TappedCallback;

	public Action<int, Action<int, Vector3>> TappedWithUseCrystalCallback;

	/// <summary>
	/// With no setting or no list there are no requirements, so the grid is empty and OK goes
	/// straight to TappedCallback.
	/// </summary>
	private MstUntappedLandSetting.RequiredItem[] RequiredItems
	{
		get
		{
			MstUntappedLandSetting setting = Mst.Instance.mstUntappedLandSetting;
			if (setting == null || setting.requiredItems == null)
			{
				return new MstUntappedLandSetting.RequiredItem[0];
			}
			return setting.requiredItems;
		}
	}

	private void Start()
	{
		UpdateView();
	}

	private void UpdateView()
	{
		messageLabel.text = Localization.Get("TappedLandWindow.Message");
		Util.DeleteAllChildren(grid.transform);
		ItemCollection inventory = SingletonBehaviour<GameController>.Instance.Items;
		foreach (MstUntappedLandSetting.RequiredItem required in RequiredItems)
		{
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, ingredientItemPrefab);
			itemObject.name = string.Format("{0:0000}", required.mstItemId);
			IngredientItem ingredient = itemObject.GetComponent<IngredientItem>();
			ingredient.Initialize(inventory.FindByMstID(required.mstItemId), required.amount);
		}
		grid.Reposition();
	}

	public void OnOKButtonClicked()
	{
		ItemCollection inventory = SingletonBehaviour<GameController>.Instance.Items;
		Dictionary<ItemModel, int> shortageItems = new Dictionary<ItemModel, int>();
		// The stock is read when OK is pressed, not reused from what Start displayed.
		foreach (MstUntappedLandSetting.RequiredItem required in RequiredItems)
		{
			ItemModel item = inventory.FindByMstID(required.mstItemId);
			if (!item.IsEnough(required.amount))
			{
				// The full required amount is stored for each short material, not only the missing
				// part.
				shortageItems.Add(item, required.amount);
			}
		}

		if (shortageItems.Count == 0)
		{
			Close();
			if (TappedCallback != null)
			{
				TappedCallback();
			}
			return;
		}

		ShortageItemDialog dialog = ShortageItemDialog.Generate(
			Localization.Get("ShortageItemDialog.Notice"),
			Localization.Get("TappedLandWindow.ShortageItemDialog.OK"),
			Localization.Get("TappedLandWindow.ShortageItemDialog.Cancel"),
			shortageItems);
		// The crystal price and applyMethod are passed to the callback unapplied; nothing is
		// deducted in this window.
		dialog.onUseCrystal = (Action<int, Vector3> applyMethod) =>
		{
			Close();
			if (TappedWithUseCrystalCallback != null)
			{
				TappedWithUseCrystalCallback(dialog.NeedCrystalAmount, applyMethod);
			}
		};
	}

	public void OnCancelButtonClicked()
	{
		Close();
	}
}
