using System;
using UnityEngine;

/// <summary>
/// The kiosk's stall: one basket per place of the kiosk, loaded from the server. At home an empty
/// basket stocks goods, a sold one gives its takings and a last basket offers to add places; at a
/// neighbour's the baskets on show can be bought.
/// </summary>
public class KioskWindow : WindowUI
{
	[SerializeField]
	private Prefab basketPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private GameObject loadingIconPos;

	[SerializeField]
	private UILabel titleLabel;

	private bool isHome;

	private FacilityModel facility;

	public void Initialize(bool isHome, FacilityModel facility)
	{
		this.isHome = isHome;
		this.facility = facility;
		titleLabel.text = facility.Mst.name;
		Load();
	}

	/// <summary>
	/// Loads the baskets of the town shown: the user's own at home, the neighbour's on a visit.
	/// </summary>
	private void Load()
	{
		Util.DeleteAllChildren(grid.transform);
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, 100);
		int userId = IngameController.Instance.User.id.GetValueOrDefault();
		KioskProductModel.Index(userId, (KioskProductModel[] models) =>
		{
			if (AlreadyDestroyed())
			{
				return;
			}
			Util.DeleteAllChildren(loadingIconPos.transform);
			UpdateView(models);
		});
	}

	/// <summary>
	/// Places are numbered from 1; a place the server did not send is an empty basket.
	/// </summary>
	private void UpdateView(KioskProductModel[] models)
	{
		Util.DeleteAllChildren(grid.transform);
		int count = facility.Capacity;
		foreach (KioskProductModel model in models)
		{
			count = Mathf.Max(count, model.basketNumber);
		}
		for (int number = 1; number <= count; number++)
		{
			KioskProductModel model = Array.Find(models, m => m.basketNumber == number);
			if (model == null)
			{
				model = new KioskProductModel();
				model.basketNumber = number;
			}
			KioskBasket basket = InstantiateBasket(number);
			basket.Initialize(model, isHome);
			basket.OnConflict = Load;
		}
		// At home the last basket adds places while the kiosk can still be expanded.
		if (isHome && facility.NextExpansion != null)
		{
			KioskBasket basket = InstantiateBasket(count + 1);
			basket.InitializeExpansion();
			basket.onExtension = OpenExtensionWindow;
		}
		grid.Reposition();
	}

	private KioskBasket InstantiateBasket(int number)
	{
		GameObject basketObject = Util.InstantiateTo(grid.gameObject, basketPrefab);
		basketObject.name = string.Format("basket{0:00}", number);
		return basketObject.GetComponent<KioskBasket>();
	}

	private void OpenExtensionWindow()
	{
		InventoryExtensionWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<InventoryExtensionWindow>("InventoryExtensionWindow");
		window.Initialize(facility);
		window.SetExpandCallback((InventoryExtensionWindow w) =>
		{
			if (!AlreadyDestroyed())
			{
				Load();
			}
		});
	}
}
