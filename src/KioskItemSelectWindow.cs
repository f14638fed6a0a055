using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts goods on an empty kiosk basket. Three tabs list the crops of the silo, the goods of the barn
/// and the costumes of the cabin; choosing one shows it in the details, where the amount and the
/// price are set, and the exhibit button puts it on the basket. A costume is chosen with its colour.
/// </summary>
public class KioskItemSelectWindow : WindowUI
{
	private enum TabType
	{
		Silo,
		Barn,
		Costume
	}

	[SerializeField]
	private KioskItemSelectView siloView;

	[SerializeField]
	private KioskItemSelectView barnView;

	[SerializeField]
	private KioskItemSelectView costumeView;

	[SerializeField]
	private KioskItemSelectDetails details;

	[SerializeField]
	private UIButton exhibitButton;

	[SerializeField]
	private string exhibitSe = "se_common_decide";

	private KioskBasket basket;

	private TabType currentTab;

	private KioskInventoryItem selectedItem;

	private int? selectedColorId;

	private CostumeColorPickerWithDetail colorPicker;

	public void Initialize(KioskBasket basket)
	{
		this.basket = basket;
		GameController game = SingletonBehaviour<GameController>.Instance;
		ItemCollection items = game.Items;
		FacilityCollection facilities = game.Facilities;

		FacilityModel silo = facilities.Silo;
		siloView.Initialize(silo.Mst.name, string.Format("{0}/{1}", items.SiloCount(), silo.Capacity), Ratio(items.SiloCount(), silo.Capacity), Sellable(items.SiloItems()));

		FacilityModel barn = facilities.Barn;
		barnView.Initialize(barn.Mst.name, string.Format("{0}/{1}", items.BarnCount(), barn.Capacity), Ratio(items.BarnCount(), barn.Capacity), Sellable(items.BarnItems()));

		FacilityModel cabin = facilities.CostumeCabin;
		CostumeItemCollection costumes = new CostumeItemCollection(game.CostumeInventory);
		CostumeItemCollection sellableCostumes = new CostumeItemCollection();
		foreach (CostumeItemModel costume in costumes)
		{
			if (costume.SumAmount > 0 && costume.MstProduct != null && costume.MstProduct.kioskSellStyle != KioskSellStyle.Hidden)
			{
				sellableCostumes.Add(costume);
			}
		}
		costumeView.Initialize(cabin.Mst.name, string.Format("{0}/{1}", costumes.SumAmount, cabin.Capacity), Ratio(costumes.SumAmount, cabin.Capacity), sellableCostumes);

		foreach (KioskItemSelectView view in new KioskItemSelectView[] { siloView, barnView, costumeView })
		{
			view.onSelectItem = OnSelectItem;
			view.onLongPressItem = OnLongPressItem;
		}
		ChangeTab(TabType.Silo);
	}

	private static float Ratio(int count, int capacity)
	{
		return capacity > 0 ? (float)count / capacity : 0f;
	}

	/// <summary>
	/// Only goods with a product entry can be sold; the view leaves out those without stock or price.
	/// </summary>
	private static List<ItemModel> Sellable(List<ItemModel> items)
	{
		return items.FindAll(i => i.MstProduct != null);
	}

	public void OnSiloTab()
	{
		ChangeTab(TabType.Silo);
	}

	public void OnBarnTab()
	{
		ChangeTab(TabType.Barn);
	}

	public void OnCostumeTab()
	{
		ChangeTab(TabType.Costume);
	}

	private void ChangeTab(TabType tab)
	{
		currentTab = tab;
		siloView.gameObject.SetActive(tab == TabType.Silo);
		barnView.gameObject.SetActive(tab == TabType.Barn);
		costumeView.gameObject.SetActive(tab == TabType.Costume);
		Select(null, null);
	}

	private void OnSelectItem(KioskInventoryItem item)
	{
		if (currentTab != TabType.Costume)
		{
			Select(item, null);
			return;
		}
		// A costume in one colour is taken at once; otherwise its colour is chosen first.
		CostumeItemModel costume = item.CostumeItemModel;
		int[] colors = costume.MstCostume.colors ?? new int[0];
		List<int> owned = new List<int>(Array.FindAll(colors, c => costume.Amount(c) > 0));
		if (owned.Count == 1)
		{
			Select(item, owned[0]);
			return;
		}
		OpenColorPicker(item, (CostumeItemModel c, int colorId) =>
		{
			if (costume.Amount(colorId) > 0)
			{
				Select(item, colorId);
			}
		});
	}

	/// <summary>
	/// Only costume cells report a long press. Holding one shows its colours and production detail
	/// until it is released.
	/// </summary>
	private void OnLongPressItem(KioskInventoryItem item, bool isDown)
	{
		if (!isDown)
		{
			CloseColorPicker();
			return;
		}
		OpenColorPicker(item, null);
	}

	private void OpenColorPicker(KioskInventoryItem item, Action<CostumeItemModel, int> onDecide)
	{
		CloseColorPicker();
		colorPicker = SingletonBehaviour<UIManager>.Instance.GenerateUI<CostumeColorPickerWithDetail>("CostumeColorPickerWithDetail");
		AddChild(colorPicker);
		colorPicker.Initialize(item.CostumeItemModel, onDecide, item.transform);
		colorPicker.Open();
	}

	private void CloseColorPicker()
	{
		if (colorPicker != null)
		{
			colorPicker.Close();
			colorPicker = null;
		}
	}

	private void Select(KioskInventoryItem item, int? colorId)
	{
		if (selectedItem != null && selectedItem != item)
		{
			selectedItem.SetActiveSelectCursor(false);
		}
		selectedItem = item;
		selectedColorId = colorId;
		if (item == null)
		{
			details.ResetView();
			exhibitButton.isEnabled = false;
			return;
		}
		item.SetActiveSelectCursor(true);
		if (currentTab == TabType.Costume)
		{
			CostumeItemModel costume = item.CostumeItemModel;
			details.UpdateView(costume.Amount(colorId.Value), costume.MstProduct, CostumeModel.ThumbnailPath(costume.MstCostumeId, colorId.Value));
		}
		else
		{
			ItemModel itemModel = item.ItemModel;
			details.UpdateView(itemModel.amount, itemModel.MstProduct, itemModel.MstItem.imagePath);
		}
		exhibitButton.isEnabled = details.NumCount > 0;
	}

	/// <summary>
	/// The goods leave the stock once the server has taken the exhibit.
	/// </summary>
	public void OnExhibitButton()
	{
		if (selectedItem == null || details.NumCount <= 0)
		{
			return;
		}
		KioskProductModel product = new KioskProductModel();
		product.basketNumber = basket.Kiosk.basketNumber;
		product.amount = details.NumCount;
		product.price = details.SellPrice;
		if (currentTab == TabType.Costume)
		{
			product.mstCostumeId = selectedItem.CostumeItemModel.MstCostumeId;
			product.mstCostumeColorId = selectedColorId.Value;
		}
		else
		{
			product.mstItemId = selectedItem.ItemModel.mstItemId;
		}

		exhibitButton.isEnabled = false;
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		product.Exhibition((KioskProductModel created) =>
		{
			SingletonBehaviour<UIManager>.Instance.Unlock();
			// The reply names the new exhibit; the rest stays as it was sent.
			product.id = created.id;
			if (basket != null)
			{
				basket.Exhibition(product);
			}
			SingletonBehaviour<SoundManager>.Instance.PlaySound(exhibitSe);
			if (!AlreadyDestroyed())
			{
				Close();
			}
		});
	}
}
