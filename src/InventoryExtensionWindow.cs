/*
 * Confirms and runs a facility capacity expansion, listing the items the next expansion consumes.
 * When the expand button is pressed, it opens either a shortage dialog or a yes/no confirmation.
 * Initialize must run first: it caches the player's item collection and the facility, writes the
 * message (the new capacity, or that no expansion exists) and builds the ingredient grid through
 * UpdateView. After the expansion request completes, the window navigates back. It then invokes
 * the callback registered with SetExpandCallback, passing itself, so the caller can refresh its
 * own view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InventoryExtensionWindow : WindowUI
{
	[SerializeField] Prefab inventoryItemPrefab;
	[SerializeField] UIGrid grid;
	[SerializeField] UILabel messageLabel;
	[SerializeField] UIButton expandButton;

	FacilityModel facility;
	ItemCollection inventory;

	/// <summary>
	/// Stays null unless SetExpandCallback is called, and both expansion paths check it before
	/// calling.
	/// </summary>
	Action<InventoryExtensionWindow> expandCallback = null;

	public void Initialize(FacilityModel facility)
	{
		inventory = GameController.Instance.Items;
		this.facility = facility;

		string facilityName = facility.Mst.name;
		int currentCapacity = facility.Capacity;

		var next = facility.NextExpansion;
		if (next != null)
		{
			// Shows the capacity after expansion; e.g. a current capacity of 40 with a
			// sizeIncrease of 10 displays 50. The bracketed codes are label colour markup.
			messageLabel.text = string.Format("[000000]{0}を[33cc33]{1}[-]に\n増築します[-]", facilityName, currentCapacity + next.sizeIncrease);
		}
		else
		{
			messageLabel.text = string.Format("[000000]{0}を拡張する事はできません[-]", facilityName);
			// With no further expansion, the button is greyed and its collider is shrunk to zero
			// size so it no longer receives taps.
			expandButton.defaultColor = Color.grey;
			var col = expandButton.collider as BoxCollider;
			col.size = Vector3.zero;
		}
		UpdateView();
	}

	public void SetExpandCallback(Action<InventoryExtensionWindow> callback)
	{
		expandCallback = callback;
	}

	public void UpdateView()
	{
		MstFacilityExpansion exp = facility.NextExpansion;
		if (exp == null)
		{
			return;
		}
		foreach (MstFacilityExpansionIngredient ing in exp.Ingredients)
		{
			ItemModel item = inventory.FindByMstID(ing.mstItemId);
			var launchObject = Util.InstantiateTo(grid.gameObject, inventoryItemPrefab);
			var component = launchObject.GetComponent<ExtensionInventoryItem>();
			// Names each row with the item's master id zero-padded to four digits, e.g. 7 becomes
			// "0007".
			component.gameObject.name = string.Format("{0:0000}", item.mstItemId);
			component.Initialize(item, ing.amount, facility.mstFacilityId);
		}
		grid.Reposition();
	}

	public void onInventoryBack()
	{
		if (navigation != null)
		{
			navigation.Back();
		}
	}

	public void onExpandButton()
	{
		// 不足アイテムを取得し、ダイアログで表示
		Dictionary<ItemModel, int> shortageItems = new Dictionary<ItemModel, int>();
		string name = facility.Mst.name;
		foreach (var ing in facility.NextExpansion.Ingredients)
		{
			ItemModel item = inventory.FindByMstID(ing.mstItemId);
			if (item.amount < ing.amount)
			{
				shortageItems.Add(item, ing.amount);
			}
		}

		if (shortageItems.Count > 0)
		{
			ShortageItemDialog dialog = ShortageItemDialog.Generate(
					Localization.Get("ShortageItemDialog.Notice")
					, Localization.Get("InventoryExtensionWindow.ShortageItemDialog.OK")
					, Localization.Get("InventoryExtensionWindow.ShortageItemDialog.Cancel")
					, shortageItems);
			// Runs when the player chooses to cover the shortage with crystals. The achievement is
			// recorded before the expansion request is made, so it counts even if the expansion
			// does not go through.
			dialog.onUseCrystal = (Action<int, Vector3> applyMethod) =>
			{
				// 施設拡張：業績更新
				// ※拡張をキャンセルした場合や、水晶が足りなかった場合でも業績とする
				IngameController.Instance.Achieve(MstAchievement.Category.ExpandFacility, 1, facility.mstFacilityId);

				facility.ExpandWithCrystal(inventory, () =>
				{
					// The expansion completes in a callback, so the window may already be gone by
					// then; returning early avoids touching destroyed UI.
					if (AlreadyDestroyed())
					{
						return;
					}

					if (applyMethod != null)
					{
						// Passes the crystal amount the dialog computed to the method supplied by
						// the dialog, before the window navigates back.
						applyMethod(dialog.NeedCrystalAmount, Vector3.zero);
					}

					navigation.Back();

					if (expandCallback != null)
					{
						expandCallback(this);
					}
				});
			};
		}
		else
		{
			ConfirmDialog dialog = ConfirmDialog.Generate(name + "を拡張しますか?", "はい", "いいえ", null);
			dialog.onOK = ((ConfirmDialog d) =>
			{
				// 施設拡張：業績更新
				// ※拡張をキャンセルした場合でも業績とする
				IngameController.Instance.Achieve(MstAchievement.Category.ExpandFacility, 1, facility.mstFacilityId);

				// Follows the same sequence as the crystal path without a crystal cost: record the
				// achievement, expand, then on completion go back and notify the caller if the
				// window still exists.
				facility.Expand(inventory, () =>
				{
					if (AlreadyDestroyed())
					{
						return;
					}

					if (navigation != null)
					{
						navigation.Back();
					}

					if (expandCallback != null)
					{
						expandCallback(this);
					}
				});
			});
		}
	}
}
