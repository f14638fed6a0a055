using System;
using UnityEngine;

/// <summary>
/// Base of the full-screen cut-ins. The cut-in type picks the avatar animations; a tap on the
/// halftone closes it, and onWindowClose runs once it has closed.
/// </summary>
public class CutinWindowBase : WindowUI
{
	public Action onWindowClose;

	[SerializeField]
	private string cutinSe = string.Empty;

	protected CutinType type = CutinType.Invalid;

	/// <summary>
	/// Call before the avatars are set up, since their cut-in animation is chosen by this type.
	/// </summary>
	public void ReceiveSettings(CutinType cutinType)
	{
		type = cutinType;
		if (!string.IsNullOrEmpty(cutinSe))
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(cutinSe);
		}
	}

	/// <summary>
	/// Fills a grid with one icon per item and amount, the items a level or rank brings.
	/// </summary>
	protected void ShowItems(UIGrid grid, Prefab itemPrefab, int[] mstItemIds, int[] amounts)
	{
		Util.DeleteAllChildren(grid.transform);
		for (int i = 0; i < mstItemIds.Length; i++)
		{
			ItemModel item = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(mstItemIds[i]);
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
			itemObject.name = string.Format("item{0:000}", i);
			InventoryItem inventoryItem = itemObject.GetComponent<InventoryItem>();
			inventoryItem.Initialize(item);
			inventoryItem.SetAmountLabelText(amounts[i].ToString());
		}
		grid.Reposition();
	}

	/// <summary>
	/// Fills a grid with the pictures of what becomes available.
	/// </summary>
	protected void ShowImages(UIGrid grid, Prefab imagePrefab, string[] imagePaths)
	{
		Util.DeleteAllChildren(grid.transform);
		for (int i = 0; i < imagePaths.Length; i++)
		{
			GameObject imageObject = Util.InstantiateTo(grid.gameObject, imagePrefab);
			imageObject.name = string.Format("image{0:000}", i);
			UI2DSprite sprite = imageObject.GetComponent<UI2DSprite>();
			SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(imagePaths[i], s =>
			{
				if (sprite != null)
				{
					sprite.sprite2D = s;
				}
			});
		}
		grid.Reposition();
	}

	protected override void OnDisappear()
	{
		base.OnDisappear();
		if (onWindowClose != null)
		{
			onWindowClose();
		}
	}
}
