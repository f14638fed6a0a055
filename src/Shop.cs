using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shop menu of the home territory. Open shows the items of one shop category; picking a
/// facility or decoration puts a mockup of it on the field and hands it to the TransferUI for
/// placing. When the player confirms the spot, the TransferUI calls Buy (or RebirthFacility for
/// a stored decoration put out again); a cancel calls BuyCancel or CancelRebirthFacility. Either
/// way the menu comes back. Animals are not placed: buying one adds a slot to a farm that has
/// room.
/// </summary>
public class Shop : BaseUI
{
	public enum Status
	{
		Close,
		Open,
		Buy,
		Rebirth,
	}

	public Action OnOpen;

	public Action OnClose;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private Prefab itemPrefab;

	/// <summary>
	/// Narrows the decoration category; shown with it only.
	/// </summary>
	[SerializeField]
	private DecoCategorySelector decoCategorySelector;

	private UserModel user;

	private Status status = Status.Close;

	private ShopCategory category = ShopCategory.Farm;

	private DecoCategorySelector.Category decoCategory = DecoCategorySelector.Category.All;

	private readonly List<MenuItem> items = new List<MenuItem>();

	/// <summary>
	/// The item being placed and its mockup on the field.
	/// </summary>
	private MstShop placingShop;

	private FacilityBase placingFacility;

	private bool reopen;

	public Status CurrentStatus
	{
		get { return status; }
	}

	//================================================================
	// Open and close
	//================================================================

	public override void Awake()
	{
		base.Awake();
		// The one shop instance is shown and hidden again and again.
		closeAction = CloseType.Disable;
	}

	/// <summary>
	/// The shop sells to user; the UI root that holds the shop needs nothing more from it.
	/// </summary>
	public void Initialize(UserModel user, IngameUIRoot uiRoot)
	{
		this.user = user;
	}

	public override void Open(bool animation)
	{
		reopen = false;
		status = Status.Open;
		base.Open(animation);
		UpdateMenuItem();
		if (OnOpen != null)
		{
			OnOpen();
		}
	}

	/// <summary>
	/// Closes the menu. Only an open menu closes; while an item is being placed the menu is
	/// already hidden and the placing goes on.
	/// </summary>
	public override void Close(bool animation)
	{
		reopen = false;
		if (status != Status.Open)
		{
			return;
		}
		status = Status.Close;
		base.Close(animation);
		if (OnClose != null)
		{
			OnClose();
		}
	}

	public override bool Escape(bool animation)
	{
		if (status != Status.Open || IsAnimating)
		{
			return false;
		}
		Close(animation);
		return true;
	}

	//================================================================
	// Menu
	//================================================================

	/// <summary>
	/// Category tab: the name of a ShopCategory, e.g. "Decoration".
	/// </summary>
	public void OnSelectCategory(string categoryName)
	{
		ShopCategory selected;
		if (!Enum.TryParse(categoryName, out selected) || selected == ShopCategory.Invisible)
		{
			return;
		}
		category = selected;
		UpdateMenuItem();
	}

	private void OnSelectDecoCategory(DecoCategorySelector.Category selected)
	{
		decoCategory = selected;
		UpdateMenuItem();
	}

	/// <summary>
	/// Lays out the items of the current category again, with their prices, counts and marks as
	/// they are now.
	/// </summary>
	public void UpdateMenuItem()
	{
		if (user == null || grid == null)
		{
			return;
		}

		if (decoCategorySelector != null)
		{
			bool isDecoration = category == ShopCategory.Decoration;
			decoCategorySelector.gameObject.SetActive(isDecoration);
			if (isDecoration)
			{
				decoCategorySelector.Initialize(decoCategory, OnSelectDecoCategory);
			}
		}

		Util.DeleteAllChildren(grid.transform);
		items.Clear();
		if ((GameObject)itemPrefab == null)
		{
			return;
		}

		List<MstShop> shops = new List<MstShop>(MstShop.FindAllAvailableByCategory(category));
		shops.RemoveAll(mst => mst.MstFacility == null || !IsInDecoCategory(mst));
		shops.Sort((a, b) => a.displayOrder.CompareTo(b.displayOrder));

		foreach (MstShop mst in shops)
		{
			GameObject obj = Util.InstantiateTo(grid.gameObject, itemPrefab);
			// The grid sorts its children by name.
			obj.name = string.Format("{0:0000}", items.Count);
			MenuItem item = obj.GetComponent<MenuItem>();
			item.Initialize(this, mst, HavingAmount(mst), CountOfStored(mst), user.Level, CanSelect(mst));
			items.Add(item);
		}
		grid.Reposition();
	}

	private bool IsInDecoCategory(MstShop mst)
	{
		if (mst.category != ShopCategory.Decoration)
		{
			return true;
		}

		MstFacility facility = mst.MstFacility;
		switch (decoCategory)
		{
			case DecoCategorySelector.Category.Flower:
				return facility.IsFlowerDecoration();
			case DecoCategorySelector.Category.Fence:
				return facility.IsFenceDecoration();
			case DecoCategorySelector.Category.Road:
				return facility.IsRoadDecoration();
			case DecoCategorySelector.Category.Having:
				return CountOfStored(mst) > 0;
			case DecoCategorySelector.Category.Crystal:
				return mst.IsCrystalOnly(HavingAmount(mst));
			case DecoCategorySelector.Category.Money:
				return !mst.IsCrystalOnly(HavingAmount(mst));
			case DecoCategorySelector.Category.Action:
				return facility.IsActionDecoration();
			case DecoCategorySelector.Category.Present:
				return mst.isGift;
			default:
				return true;
		}
	}

	/// <summary>
	/// How many the player has: slots for an animal, facilities (set or stored) otherwise. Prices
	/// and limits go by this number.
	/// </summary>
	private int HavingAmount(MstShop mst)
	{
		FacilityManager manager = SingletonBehaviour<FacilityManager>.Instance;
		if (mst.category == ShopCategory.Animal)
		{
			return manager.CountOfFacilitySlot(mst.purchasableId);
		}
		return manager.CountOfFacility(mst.purchasableId);
	}

	/// <summary>
	/// Facilities of the item that were put away and can be set out again without paying.
	/// </summary>
	private int CountOfStored(MstShop mst)
	{
		if (mst.category == ShopCategory.Animal)
		{
			return 0;
		}
		return SingletonBehaviour<FacilityManager>.Instance.CountOfUnsetFacility(mst.purchasableId);
	}

	/// <summary>
	/// A stored one can always be set out; a new one needs the player's level to allow one more,
	/// and an animal needs a farm with room. In the tutorial's buying steps only the step's own
	/// facility (its target's) can be picked, as the tutorial locks the rest of the field.
	/// </summary>
	private bool CanSelect(MstShop mst)
	{
		TutorialManager tutorials = SingletonBehaviour<TutorialManager>.Instance;
		if (tutorials.InTutorial && tutorials.CurrentTutorial != null && tutorials.CurrentTutorial.IsShopUseable
			&& mst.MstFacility.category != tutorials.CurrentTutorial.target.facility)
		{
			return false;
		}
		if (CountOfStored(mst) > 0)
		{
			return true;
		}
		if (!mst.CanPurchase(user.Level, HavingAmount(mst)))
		{
			return false;
		}
		if (mst.category == ShopCategory.Animal)
		{
			return FindFarmWithRoom(mst) != null;
		}
		return true;
	}

	private UtilityFacility FindFarmWithRoom(MstShop mst)
	{
		AvatarManager avatarManager = SingletonBehaviour<AvatarManager>.Instance;
		if (avatarManager.Workers.Count <= 0)
		{
			return null;
		}
		int maxWorkload = avatarManager.MaxFamilyWorkload;
		List<UtilityFacility> farms = SingletonBehaviour<FacilityManager>.Instance.FindAll<UtilityFacility>(f => f.Model.mstFacilityId == mst.purchasableId);
		return farms.Find(f => f.CanAddSlot(maxWorkload));
	}

	/// <summary>
	/// An item was picked: an animal is bought at once, anything else is put on the field at the
	/// middle of the screen for placing.
	/// </summary>
	private void OnSelectItem(MstShop mst)
	{
		if (status != Status.Open || !CanSelect(mst))
		{
			return;
		}

		if (mst.category == ShopCategory.Animal)
		{
			BuyAnimal(mst);
			return;
		}

		FacilityModel model = SingletonBehaviour<FacilityManager>.Instance.AcquireModel(mst.MstFacility);
		Vector3 center = TerritorySettings.screenToWorld(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		Vector3 position = TerritorySettings.transformToXY(TerritorySettings.transformToGridPoint(center));

		placingShop = mst;
		placingFacility = SingletonBehaviour<FacilityManager>.Instance.CreateShopMockUp(position, model);
		status = model.IsUnseted ? Status.Rebirth : Status.Buy;

		// The menu is hidden without closing the shop, so the scene stays in its shop state while
		// the mockup is placed.
		base.Close(false);
		IngameController.Instance.StartTransfer(placingFacility, this);
	}

	//================================================================
	// Buying
	//================================================================

	/// <summary>
	/// The mockup was placed: pays for the item and builds the facility on the mockup's spot. When
	/// money is short the purchase is held and the money charge is offered; crystals that are
	/// short open the crystal charge and the purchase is dropped.
	/// </summary>
	public void Buy()
	{
		MstShop mst = placingShop;
		FacilityBase mockup = placingFacility;
		placingShop = null;
		placingFacility = null;
		ReopenLater();

		if (mst == null || mockup == null)
		{
			return;
		}

		int having = HavingAmount(mst);
		if (mst.IsCrystalOnly(having))
		{
			int crystal = mst.Crystal(having);
			SingletonBehaviour<GameController>.Instance.TryConsumeCrystal(crystal,
				(applyMethod) => CreateFacility(mst, mockup, true, () => applyMethod(crystal, Vector3.zero)),
				() => mockup.Remove());
			return;
		}

		int price = mst.Price(having);
		if (!user.IsEnoughMoney(price))
		{
			MoneyChargeDialog dialog = SingletonBehaviour<UIManager>.Instance.PresentUI<MoneyChargeDialog>("MoneyChargeDialog");
			dialog.Initialize(new ShopReserveBuyItem(mst, mockup));
			return;
		}

		user.Money -= price;
		SingletonBehaviour<IconLauncher>.Instance.CreateFallMoneyIcon(Vector3.zero, price);
		CreateFacility(mst, mockup, false, null);
	}

	/// <summary>
	/// Registers the facility with the server, then replaces the mockup with it. A new building
	/// that needs construction is put up as a construction site.
	/// </summary>
	private void CreateFacility(MstShop mst, FacilityBase mockup, bool payWithCrystal, Action onPaid)
	{
		FacilityModel model = mockup.Model;
		Vector3 position = mockup.Position;
		ShopStorage.HideNewIcon(mst);

		model.Create(payWithCrystal, (created) =>
		{
			if (onPaid != null)
			{
				onPaid();
			}
			SingletonBehaviour<FacilityManager>.Instance.InstantiateFacility(position, created, (facility) =>
			{
				if (mockup != null)
				{
					mockup.Remove();
				}
				SingletonBehaviour<FacilityManager>.Instance.AddFacility(facility);
				UpdateMenuItem();
				OnBought();
			}, true);
		});
	}

	/// <summary>
	/// The placing was given up: the mockup goes and the menu comes back.
	/// </summary>
	public void BuyCancel()
	{
		RemovePlacing();
		ReopenLater();
	}

	/// <summary>
	/// A stored decoration was placed: it is set out on the mockup's spot.
	/// </summary>
	public void RebirthFacility()
	{
		FacilityBase mockup = placingFacility;
		placingShop = null;
		placingFacility = null;
		ReopenLater();

		if (mockup == null)
		{
			return;
		}

		FacilityModel model = mockup.Model;
		model.Set();
		SingletonBehaviour<FacilityManager>.Instance.InstantiateFacility(mockup.Position, model, (facility) =>
		{
			if (mockup != null)
			{
				mockup.Remove();
			}
			SingletonBehaviour<FacilityManager>.Instance.RebirthFacility(facility);
			UpdateMenuItem();
		});
	}

	/// <summary>
	/// Setting out a stored decoration was given up; it stays stored.
	/// </summary>
	public void CancelRebirthFacility()
	{
		RemovePlacing();
		ReopenLater();
	}

	private void RemovePlacing()
	{
		if (placingFacility != null)
		{
			placingFacility.Remove();
		}
		placingShop = null;
		placingFacility = null;
	}

	/// <summary>
	/// Buys an animal into the first farm of its kind that has room.
	/// </summary>
	private void BuyAnimal(MstShop mst)
	{
		UtilityFacility farm = FindFarmWithRoom(mst);
		if (farm == null)
		{
			return;
		}

		int having = HavingAmount(mst);
		if (mst.IsCrystalOnly(having))
		{
			int crystal = mst.Crystal(having);
			SingletonBehaviour<GameController>.Instance.TryConsumeCrystal(crystal, (applyMethod) =>
			{
				farm.AddSlot(true, () => { applyMethod(crystal, Vector3.zero); OnBought(); });
				ShopStorage.HideNewIcon(mst);
				UpdateMenuItem();
			}, null);
			return;
		}

		int price = mst.Price(having);
		if (!user.IsEnoughMoney(price))
		{
			SingletonBehaviour<UIManager>.Instance.PresentUI<MoneyChargeDialog>("MoneyChargeDialog").Initialize();
			return;
		}

		user.Money -= price;
		SingletonBehaviour<IconLauncher>.Instance.CreateFallMoneyIcon(Vector3.zero, price);
		farm.AddSlot(false, OnBought);
		ShopStorage.HideNewIcon(mst);
		UpdateMenuItem();
	}

	/// <summary>
	/// A purchase is the task of the tutorial's buying steps (BuyChicken, BuyBakery, BuyFeedMill).
	/// </summary>
	private void OnBought()
	{
		TutorialManager tutorials = SingletonBehaviour<TutorialManager>.Instance;
		if (tutorials.InTutorial && tutorials.CurrentTutorial != null && tutorials.CurrentTutorial.IsShopUseable)
		{
			tutorials.CompleteOneStep();
		}
	}

	/// <summary>
	/// Opens the menu again on the next frame, once the TransferUI that called has closed. The
	/// hidden shop is inactive, so the scene controller runs the wait.
	/// </summary>
	private void ReopenLater()
	{
		status = Status.Close;
		reopen = true;
		IngameController.Instance.StartCoroutine(ReopenRoutine());
	}

	private IEnumerator ReopenRoutine()
	{
		yield return null;
		if (reopen && this != null)
		{
			Open();
		}
	}

	//================================================================
	// Menu item
	//================================================================

	/// <summary>
	/// One entry of the menu: name, icon, price and how many the player has of those allowed.
	/// Clicking it picks the item.
	/// </summary>
	public class MenuItem : MonoBehaviour
	{
		[SerializeField]
		private UILabel nameLabel;

		[SerializeField]
		private UILabel priceLabel;

		[SerializeField]
		private UILabel amountLabel;

		[SerializeField]
		private UI2DSprite icon;

		[SerializeField]
		private GameObject newIcon;

		[SerializeField]
		private GameObject crystalIcon;

		[SerializeField]
		private UIButton button;

		private Shop shop;

		private MstShop mst;

		private bool selectable;

		public void Initialize(Shop shop, MstShop mst, int having, int stored, int userLevel, bool selectable)
		{
			this.shop = shop;
			this.mst = mst;
			this.selectable = selectable;

			if (nameLabel != null)
			{
				nameLabel.text = mst.Name;
			}

			bool crystalOnly = mst.IsCrystalOnly(having);
			if (priceLabel != null)
			{
				priceLabel.text = (crystalOnly ? mst.Crystal(having) : mst.Price(having)).ToString();
			}
			if (crystalIcon != null)
			{
				crystalIcon.SetActive(crystalOnly);
			}

			// Stored ones are shown as "stored/owned"; otherwise "owned/allowed".
			if (amountLabel != null)
			{
				amountLabel.text = (stored > 0)
					? string.Format("{0}/{1}", stored, having)
					: string.Format("{0}/{1}", having, mst.AllowedAmount(userLevel));
			}

			if (newIcon != null)
			{
				newIcon.SetActive(ShopStorage.ShouldShowNewIcon(mst));
			}
			if (button != null)
			{
				button.isEnabled = selectable;
			}
			if (icon != null && !string.IsNullOrEmpty(mst.imagePath))
			{
				SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(mst.imagePath, (sprite) =>
				{
					if (icon != null)
					{
						icon.sprite2D = sprite;
					}
				});
			}
		}

		public void OnClick()
		{
			if (selectable && shop != null)
			{
				shop.OnSelectItem(mst);
			}
		}
	}
}
