/*
 * Trades for costume patterns, and the window may open before its data arrives. Start shows a
 * loading icon unless Initialize has already run; Initialize then fills the list and picks a
 * pattern. selectedIndex is the shared state: Select sets it and the details, the arrow buttons
 * move it with wrap-around, and OnTradeButton reads it. Each trade path confirms, calls the
 * lineup's trade method and, only on success, pays locally before OnTraded grants the pattern and
 * rebuilds the list. A refused trade goes to OnTradeConflict, which closes the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trades costume patterns with the ship in the harbour. The list shows the ship's lineup, with a
/// mark on what is sold out; the chosen pattern's price is shown below, in materials or crystals.
/// A pattern paid in materials can still be had for crystals when materials are short. Sending the
/// ship away calls OnLeaveListener and closes the window.
/// </summary>
public class HarborWindow : WindowUI
{
	/// <summary>
	/// Each successful trade grants one pattern.
	/// </summary>
	private const int PatternAmount = 1;

	[SerializeField]
	private Prefab lineupItemPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UILabel nameLabel;

	[SerializeField]
	private UILabel descriptionLabel;

	[SerializeField]
	private Prefab ingredientItemPrefab;

	[SerializeField]
	private UIGrid ingredientGrid;

	[SerializeField]
	private GameObject crystalPriceObj;

	[SerializeField]
	private UILabel crystalPriceLabel;

	[SerializeField]
	private UIButton tradeButton;

	[SerializeField]
	private GameObject soldoutObj;

	[SerializeField]
	private GameObject loadingIconPos;

	[SerializeField]
	private string tradeSe = "se_common_decide";

	public Action OnLeaveListener;

	private List<CostumePatternLineupModel> lineups = new List<CostumePatternLineupModel>();

	private List<PatternLineupListItem> listItems = new List<PatternLineupListItem>();

	private FacilityModel facility;

	/// <summary>
	/// -1 means nothing is selected; Select sets it to -1 for any index outside the list.
	/// </summary>
	private int selectedIndex = -1;

	/// <summary>
	/// The window opens before the lineup arrives; until then it shows the loading icon.
	/// </summary>
	private void Start()
	{
		// If Initialize ran before Start, facility is already set and the loading icon is skipped.
		// Otherwise the trade button stays disabled until Select enables it.
		if (facility == null)
		{
			SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, 100);
			tradeButton.isEnabled = false;
		}
	}

	public void Initialize(List<CostumePatternLineupModel> lineups, FacilityModel facility)
	{
		this.lineups = lineups;
		this.facility = facility;
		// Removes the loading icon copied in Start, if there is one.
		Util.DeleteAllChildren(loadingIconPos.transform);
		UpdateList();
		// The first pattern still on offer is chosen.
		int first = lineups.FindIndex(l => !l.soldout);
		// Example: sold-out flags true, false, true select index 1. If every pattern is sold out,
		// index 0 is shown with its sold-out mark, and an empty list falls into Select's empty
		// branch.
		Select(first >= 0 ? first : 0);
	}

	private void UpdateList()
	{
		Util.DeleteAllChildren(grid.transform);
		listItems.Clear();
		for (int i = 0; i < lineups.Count; i++)
		{
			GameObject itemObject = Util.InstantiateTo(grid.gameObject, lineupItemPrefab);
			itemObject.name = string.Format("item{0:000}", i);
			PatternLineupListItem item = itemObject.GetComponent<PatternLineupListItem>();
			item.Initialize(lineups[i].MstItem, lineups[i].soldout);
			// The pressed item's index is looked up in listItems at the moment of the press.
			item.onLongPress = (PatternLineupListItem pressed) => Select(listItems.IndexOf(pressed));
			listItems.Add(item);
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	private void Select(int index)
	{
		// An index outside the list clears all details and disables trading.
		if (index < 0 || index >= lineups.Count)
		{
			selectedIndex = -1;
			nameLabel.text = string.Empty;
			descriptionLabel.text = string.Empty;
			Util.DeleteAllChildren(ingredientGrid.transform);
			crystalPriceObj.SetActive(false);
			soldoutObj.SetActive(false);
			tradeButton.isEnabled = false;
			return;
		}
		selectedIndex = index;
		CostumePatternLineupModel lineup = lineups[index];
		nameLabel.text = lineup.MstItem.name;
		descriptionLabel.text = lineup.MstItem.description;

		Util.DeleteAllChildren(ingredientGrid.transform);
		// A crystal-priced pattern shows only its price; any other pattern lists each recipe
		// ingredient.
		crystalPriceObj.SetActive(lineup.IsCrystalTrade);
		if (lineup.IsCrystalTrade)
		{
			crystalPriceLabel.text = lineup.NeedCrystal.ToString();
		}
		else
		{
			ItemCollection items = SingletonBehaviour<GameController>.Instance.Items;
			foreach (MstItemRecipeIngredient ingredient in lineup.MstItemRecipe.ingredients)
			{
				GameObject ingredientObject = Util.InstantiateTo(ingredientGrid.gameObject, ingredientItemPrefab);
				ingredientObject.name = string.Format("{0:0000}", ingredient.mstItemId);
				// Each ingredient row is given the held item found by master id together with the
				// amount the recipe needs.
				ingredientObject.GetComponent<IngredientItem>().Initialize(items.FindByMstID(ingredient.mstItemId), ingredient.amount);
			}
		}
		ingredientGrid.Reposition();
		soldoutObj.SetActive(lineup.soldout);
		// A sold-out pattern stays selectable for viewing but cannot be traded.
		tradeButton.isEnabled = !lineup.soldout;
	}

	public void OnLeftButton()
	{
		// With zero or one pattern, the arrows do nothing.
		if (lineups.Count <= 1)
		{
			return;
		}
		// Wraps around: from index 0, or from -1, it moves to the last pattern.
		Select(selectedIndex <= 0 ? lineups.Count - 1 : selectedIndex - 1);
	}

	public void OnRightButton()
	{
		if (lineups.Count <= 1)
		{
			return;
		}
		// From the last pattern it wraps to 0, and from -1 it also goes to 0.
		Select(selectedIndex >= lineups.Count - 1 ? 0 : selectedIndex + 1);
	}

	public void OnTradeButton()
	{
		// Covers both an empty selection and a sold-out pattern.
		if (selectedIndex < 0 || lineups[selectedIndex].soldout)
		{
			return;
		}
		CostumePatternLineupModel lineup = lineups[selectedIndex];
		UserModel user = SingletonBehaviour<GameController>.Instance.User;
		ItemCollection items = SingletonBehaviour<GameController>.Instance.Items;

		// Crystal-priced path: UseDiamondWindow asks for confirmation, and the trade request is
		// sent only from its onUseCrystal callback.
		if (lineup.IsCrystalTrade)
		{
			int needCrystal = lineup.NeedCrystal;
			UseDiamondWindow window = UseDiamondWindow.Generate(
				Localization.Format("HarborWindow.Trade.Crystal.Message", lineup.MstItem.name),
				needCrystal,
				Localization.Get("HarborWindow.Trade.OK"),
				Localization.Get("HarborWindow.Trade.Cancel"));
			window.SetItemIcon(lineup.mstItemId);
			window.onUseCrystal = (Action<int, Vector3> applyMethod) =>
			{
				lineup.TradeByCrystal((GameTime? operationalAt) =>
				{
					// Crystals are deducted locally through applyMethod only after the server has
					// accepted the trade.
					applyMethod(needCrystal, Vector3.zero);
					OnTraded(lineup, operationalAt);
				}, OnTradeConflict);
			};
			return;
		}

		// IsTradable is given both the crystal balance and the item stock. When it returns false,
		// the shortage path below is used.
		if (lineup.IsTradable(user.Crystal, items))
		{
			ConfirmDialog dialog = ConfirmDialog.Generate(
				Localization.Format("HarborWindow.Trade.Item.Message", lineup.MstItem.name),
				Localization.Get("HarborWindow.Trade.OK"),
				Localization.Get("HarborWindow.Trade.Cancel"));
			dialog.onOK = (ConfirmDialog d) =>
			{
				lineup.Trade((GameTime? operationalAt) =>
				{
					UseIngredients(lineup);
					OnTraded(lineup, operationalAt);
				}, OnTradeConflict);
			};
			return;
		}

		// Short of materials: what is held is used and the rest is paid in crystals.
		ShortageItemDialog shortage = ShortageItemDialog.Generate(
			Localization.Get("ShortageItemDialog.Notice"),
			Localization.Get("HarborWindow.Trade.OK"),
			Localization.Get("HarborWindow.Trade.Cancel"),
			lineup.MstItemRecipe);
		// On success the shortage is paid in crystals, then the held materials are taken, then the
		// pattern is granted.
		shortage.onUseCrystal = (Action<int, Vector3> applyMethod) =>
		{
			lineup.TradeByCrystal((GameTime? operationalAt) =>
			{
				applyMethod(shortage.NeedCrystalAmount, Vector3.zero);
				UseIngredients(lineup);
				OnTraded(lineup, operationalAt);
			}, OnTradeConflict);
		};
	}

	/// <summary>
	/// Takes the recipe's materials from the stock, as far as they are held.
	/// </summary>
	private void UseIngredients(CostumePatternLineupModel lineup)
	{
		ItemCollection items = SingletonBehaviour<GameController>.Instance.Items;
		foreach (MstItemRecipeIngredient ingredient in lineup.MstItemRecipe.ingredients)
		{
			ItemModel item = items.FindByMstID(ingredient.mstItemId);
			// Mathf.Min keeps each decrease within the amount held. For example, holding 2 of 5
			// needed takes 2, because the shortage was paid in crystals.
			item.DecreaseAmount(Mathf.Min(item.amount, ingredient.amount));
		}
	}

	/// <summary>
	/// The pattern grant and the facility's operationalAt update happen even if the window is gone;
	/// only the list refresh depends on the window still existing.
	/// </summary>
	private void OnTraded(CostumePatternLineupModel lineup, GameTime? operationalAt)
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(tradeSe);
		HomingIcon icon = IngameController.Instance.ObtainCostumePatternWithHomingIcon(lineup.MstItem, PatternAmount, Vector3.zero);
		Util.InstantiateTo(icon.gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("UIEffFollow"));
		if (facility != null)
		{
			facility.operationalAt = operationalAt;
		}
		if (AlreadyDestroyed())
		{
			return;
		}
		// The index is read before UpdateList rebuilds the rows, so the traded pattern stays
		// selected afterwards.
		int index = lineups.IndexOf(lineup);
		UpdateList();
		Select(index);
	}

	/// <summary>
	/// The server refused the trade, e.g. the ship has left; its message is shown and the window
	/// closes.
	/// </summary>
	private void OnTradeConflict(string message)
	{
		// Closing waits for the player's OK, and is skipped if the window has already been
		// destroyed.
		ConfirmDialog dialog = ConfirmDialog.Generate(message, Localization.Get("Common.Dialog.OKButtonText"));
		dialog.onOK = (ConfirmDialog d) =>
		{
			if (!AlreadyDestroyed())
			{
				Close();
			}
		};
	}

	/// <summary>
	/// Sends the ship away before its time; it comes back with a new lineup.
	/// </summary>
	public void OnLeaveButton()
	{
		ConfirmDialog dialog = ConfirmDialog.Generate(
			Localization.Get("HarborWindow.Leave.Message"),
			Localization.Get("HarborWindow.Leave.OK"),
			Localization.Get("HarborWindow.Leave.Cancel"));
		dialog.onOK = (ConfirmDialog d) =>
		{
			// The UI stays locked until the server replies, and the callback unlocks it first.
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
			CostumePatternLineupModel.ShipForceLeave((GameTime? operationalAt) =>
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				if (facility != null)
				{
					facility.operationalAt = operationalAt;
				}
				// The listener runs before Close, and it runs even if the window was destroyed
				// while the request was pending.
				if (OnLeaveListener != null)
				{
					OnLeaveListener();
				}
				if (!AlreadyDestroyed())
				{
					Close();
				}
			});
		};
	}
}
