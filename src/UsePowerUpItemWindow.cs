using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Uses a power-up item on an avatar. Two tabs list the ability items and the skill items in stock;
/// items for the other gender are listed but cannot be used. A used item raises the avatar through
/// the server, and onPowerUp reports the result. A refusal from the server shows its message, and
/// closing it closes this window and calls onConflictDialogClose.
/// </summary>
public class UsePowerUpItemWindow : WindowUI
{
	public enum ItemType
	{
		Ability,
		Skill
	}

	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UILabel itemNameLabel;

	[SerializeField]
	private UILabel descriptionLabel;

	[SerializeField]
	private UIButton useButton;

	[SerializeField]
	private GameObject abilityTabActiveObj;

	[SerializeField]
	private GameObject skillTabActiveObj;

	[SerializeField]
	private GameObject nothingObj;

	public Action<AvatarModel, MstItem, AvatarModel.PowerupResult> onPowerUp;

	public Action onConflictDialogClose;

	private ItemType itemType;

	private AvatarModel avatar;

	private UseAvatarPowerUpItem selectedItem;

	public void Initialize(ItemType type, AvatarModel avatar)
	{
		this.avatar = avatar;
		itemType = type;
		UpdateView();
	}

	public void OnAbilityTab()
	{
		ChangeTab(ItemType.Ability);
	}

	public void OnSkillTab()
	{
		ChangeTab(ItemType.Skill);
	}

	private void ChangeTab(ItemType type)
	{
		if (itemType == type)
		{
			return;
		}
		itemType = type;
		UpdateView();
	}

	private void UpdateView()
	{
		abilityTabActiveObj.SetActive(itemType == ItemType.Ability);
		skillTabActiveObj.SetActive(itemType == ItemType.Skill);
		Select(null);

		Util.DeleteAllChildren(grid.transform);
		List<ItemModel> items = SingletonBehaviour<GameController>.Instance.Items.Items().FindAll(i =>
			i.amount > 0 && (itemType == ItemType.Ability ? i.MstItem.IsAbilityItem : i.MstItem.IsSkillItem));
		nothingObj.SetActive(items.Count == 0);
		foreach (ItemModel item in items)
		{
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, itemPrefab);
			itemObject.name = string.Format("{0:0000}", item.mstItemId);
			UseAvatarPowerUpItem cell = itemObject.GetComponent<UseAvatarPowerUpItem>();
			cell.Initialize(item, IsUsable(item.MstItem));
			cell.onTap = Select;
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Male-only items cannot be used on a female avatar, and the reverse.
	/// </summary>
	private bool IsUsable(MstItem mstItem)
	{
		if (mstItem.IsUsableOnlyMale && avatar.gender != AvatarModel.Gender.Male)
		{
			return false;
		}
		if (mstItem.IsUsableOnlyFemale && avatar.gender != AvatarModel.Gender.Female)
		{
			return false;
		}
		return true;
	}

	private void Select(UseAvatarPowerUpItem cell)
	{
		if (selectedItem != null && selectedItem != cell)
		{
			selectedItem.SetActiveSelectCursor(false);
		}
		selectedItem = cell;
		if (cell == null)
		{
			itemNameLabel.text = string.Empty;
			descriptionLabel.text = string.Empty;
			useButton.isEnabled = false;
			return;
		}
		MstItem mstItem = cell.Model.MstItem;
		itemNameLabel.text = mstItem.name;
		descriptionLabel.text = mstItem.description;
		useButton.isEnabled = cell.IsAvailable;
	}

	public void OnUseButton()
	{
		if (selectedItem == null || !selectedItem.IsAvailable)
		{
			return;
		}
		ItemModel item = selectedItem.Model;
		MstItem mstItem = item.MstItem;
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		avatar.PowerUp(mstItem.id, (AvatarModel.PowerupResult result) =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			// The item and the raise are applied locally once the server has accepted them.
			SingletonBehaviour<GameController>.Instance.Items.UseItem(mstItem.id, 1);
			avatar.PowerUpStatus(mstItem, result);
			if (onPowerUp != null)
			{
				onPowerUp(avatar, mstItem, result);
			}
			if (!AlreadyDestroyed())
			{
				UpdateView();
			}
		}, (string message) =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			ConfirmDialog dialog = ConfirmDialog.Generate(message, Localization.Get("Common.Dialog.OKButtonText"));
			dialog.OnDisappeared = () =>
			{
				if (!AlreadyDestroyed())
				{
					Close();
				}
				if (onConflictDialogClose != null)
				{
					onConflictDialogClose();
				}
			};
		});
	}
}
