/*
 * Runs one cart of a shopping-cart facility through a small state machine. GoToShopping pays and
 * sends an avatar off, and a ShoppingCartCounter times the trip. The trip ends by timer, by
 * ChopTime or by BoughtFromUser; the bought product then sits on the cart until Collect moves it
 * into inventory. The facility is told of each step through OnShoppingStart, OnShoppingReturned
 * and OnCollect. Initialize must supply the facility and model first; GoToShopping, ChopTime,
 * BoughtFromUser and Collect do nothing until then.
 */
using System;
using UnityEngine;

public class ShoppingCart : FieldObject
{
	private enum ShoppingStatus
	{
		Empty,
		WaitForAvatar,
		Shopping,
		GoBack,
		LoadItem
	}

	public ShoppingCartModel Model { get { return model; } }

	private ShoppingCartFacility facility;
	private ShoppingCartCounter counter;
	private ShoppingCartModel model;
	private FacilityProduct product;
	/// <summary>
	/// Starts as Empty, the enum's first value. A normal trip moves it through WaitForAvatar,
	/// Shopping, GoBack and LoadItem, then back to Empty.
	/// </summary>
	private ShoppingCart.ShoppingStatus status;
	private AvatarNamePlate plate;
	private readonly Vector3 namePlateOffset = new Vector3 (0, 45f);
	[SerializeField] private GameObject productPosition;
	[SerializeField] private SpriteRenderer spRenderer;
	public AvatarControl Avatar { get; set; }

	public ShoppingCartCounter Counter {
		get { return counter; }
	}

	public void Initialize (ShoppingCartFacility facility, ShoppingCartModel model)
	{
		this.facility = facility;
		this.model = model;
		StateUpdate ();
	}

	private void StateUpdate ()
	{
		if (model == null) {
			return;
		}
		// Restores a cart loaded mid-trip or already bought. A cart still shopping restarts its
		// timer and hides its sprite, and a purchased one spawns its product; any other model
		// leaves the status unchanged.
		if (model.IsShopping) {
			SetRemainingTimer ();
			spRenderer.enabled = false;
			status = ShoppingCart.ShoppingStatus.Shopping;
		} else if (model.IsPurchased) {
			InstantiateProduct ();
			status = ShoppingCart.ShoppingStatus.LoadItem;
		}
	}

	private bool IsInitialized {
		get { return this.facility != null && this.model != null; }
	}

	private void SetRemainingTimer ()
	{
		// Any earlier counter is stopped first, so two timers never run for one cart.
		if (counter != null) {
			RemainingTimeExecuter.StopTimer (counter);
		}

		counter = new ShoppingCartCounter (model);
		counter.Initialize (
			(GameTime)model.shoppingStartAt, 
			(GameTime)model.shoppingEndAt);
		counter.OnCompleted = OnCompleted;
		RemainingTimeExecuter.StartTimer (counter);
	}

	public bool HasFieldProduct {
		get { return product != null; }
	}

	public void GoToShopping (AvatarModel avatar, MstProduct product, int? colorId, int amount, Action callback)
	{
		if (!IsInitialized) {
			return;
		}

		UserModel user = SingletonBehaviour<GameController>.Instance.User;
		// Example: a kiosk price of 120 and an amount of 3 need 360 money. Without enough money
		// the call returns without running the callback.
		int requiredMoney = product.kioskDefaultMoney * amount;
		if (!user.IsEnoughMoney (requiredMoney)) {
			return;
		}

		Model.GoCart (avatar, product.id, amount, colorId,
			() => {
				// Money is deducted locally only after GoCart reports success. On failure a dialog
				// is shown and the callback still runs.
				user.Money -= requiredMoney;
				SingletonBehaviour<IconLauncher>.Instance.CreateFallMoneyIcon (Vector3.zero, requiredMoney);

				facility.OnShoppingStart (this, avatar, OnAvatarArrived);
				status = ShoppingCart.ShoppingStatus.WaitForAvatar;

				SetRemainingTimer ();
				if (callback != null) {
					callback ();
				}
			},
			(string message) => {
				ConfirmDialog.Generate (message, Localization.Get ("Common.Dialog.OKButtonText"), null, null);
				if (callback != null) {
					callback ();
				}
			}
		);
	}

	private void OnAvatarArrived ()
	{
		this.status = ShoppingCart.ShoppingStatus.Shopping;
		spRenderer.enabled = false;
	}

	private void OnCompleted ()
	{
		if (!model.IsShopping) {
			return;
		}
		model.Complete ();
		ReturnFormShopping ();
	}

	public void ChopTime (System.Action callback = null, Action<string> conflict = null)
	{
		if (!IsInitialized) {
			return;
		}
		if (!model.IsShopping) {
			return;
		}
		// The return starts at once, without waiting for the model's callback or conflict handler.
		model.ChopTime (callback, conflict);
		ReturnFormShopping ();
	}

	public void BoughtFromUser (ShoppingCartModel[] models)
	{
		if (!IsInitialized) {
			return;
		}
		if (!model.IsShopping) {
			return;
		}
		model = Array.Find (models, a => a.cartNumber == model.cartNumber);
		ReturnFormShopping ();
	}

	private void ReturnFormShopping ()
	{
		if (counter != null) {
			// The completion handler is detached before stopping, so the counter cannot call
			// OnCompleted again.
			counter.OnCompleted = null;
			RemainingTimeExecuter.StopTimer (counter);
			counter = null;
		}

		bool isWaitForAvatar = status == ShoppingCart.ShoppingStatus.WaitForAvatar;
		// If the avatar never arrived, the cart returns at once. Otherwise it waits in GoBack
		// until the facility calls OnAvatarReturned.
		if (isWaitForAvatar) {
			facility.OnShoppingReturned (this, true);
			OnAvatarReturned ();
		} else {
			facility.OnShoppingReturned (this, false, () => OnAvatarReturned ());
			status = ShoppingCart.ShoppingStatus.GoBack;
		}
	}

	private void OnAvatarReturned ()
	{
		spRenderer.enabled = true;
		Avatar = null;
		if (model.IsPurchased) {
			InstantiateProduct ();
		}
		status = ShoppingCart.ShoppingStatus.LoadItem;
	}

	private void InstantiateProduct ()
	{
		// Spawning is skipped when there is no anchor or a product is already shown. The name
		// plate, made from the seller's name and a localized suffix, appears only for a
		// NormalComplete model.
		if (productPosition == null) {
			return;
		}
		if (product != null) {
			return;
		}
		Prefab prefab = SingletonBehaviour<SharedPrefab>.Instance.Find ("FacilityProduct");
		var gameObject = Util.InstantiateTo (productPosition,prefab);
		product = gameObject.GetComponent<FacilityProduct> ();
		MstProduct mstProduct = MstProduct.FindById ((int)model.mstProductId);

		if (mstProduct.IsItem) {
			product.Initialize (mstProduct.MstItem, facility.OrderInLayer, OnProductTapped);
		} else if (mstProduct.IsCostume) {
			MstCostumeColor color = MstCostumeColor.FindByID ((int)model.mstCostumeColorId);
			product.Initialize (mstProduct.MstCostume, color, facility.OrderInLayer, OnProductTapped);
		}

		if (model.NormalComplete) {
			var userName = model.soldUserName + Localization.Get ("User.NickName");
			plate = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarNamePlate> ("AvatarNamePlate");
			plate.Initialize (product.gameObject, namePlateOffset, userName);
		}
	}

	private void OnProductTapped (FacilityProduct product)
	{
		Collect ();
	}

	public bool Collect ()
	{
		if (!IsInitialized) {
			return false;
		}
		if (!model.IsPurchased) {
			return false;
		}

		// Products that are neither items nor costumes skip the inventory checks and are collected
		// directly.
		MstProduct mstProduct = MstProduct.FindById ((int)model.mstProductId);
		if (mstProduct.IsItem) {
			if (!CollectAsItem ()) {
				return false;
			}
		} else if (mstProduct.IsCostume) {
			if (!CollectAsCostume ()) {
				return false;
			}
		}

		// The model is told to collect before the product and plate are removed; the empty
		// callback means nothing waits on its result.
		model.Collect (() => {
		});
		if (HasFieldProduct) {
			Destroy (product.gameObject);
			product = null;
		}
		status = ShoppingCart.ShoppingStatus.Empty;
		if (plate != null) {
			this.plate.Close ();
		}
		facility.OnCollect ();
		return true;
	}

	private void FieldMessage (string mess)
	{
		SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage (mess, 
			transform.position, 
			2,
			SeType.Normal);
	}

	private Vector3 GetIconPosition ()
	{
		if (HasFieldProduct) {
			return SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint (product.transform);
		} else {
			return Vector3.zero;
		}
	}

	private bool CollectAsItem ()
	{
		MstProduct mstProduct = MstProduct.FindById ((int)model.mstProductId);

		if (!SingletonBehaviour<GameController>.Instance.Items.CanObtain (
			    mstProduct.productId, model.amount)) {
			// A full inventory shows the barn or silo message, depending on where the item is
			// stored, and nothing is collected.
			if (mstProduct.MstItem.stored == ItemStoreType.InBarn) {
				FieldMessage (Localization.Get ("FacilitySlot.InventoryMax.Barn"));
			} else {
				FieldMessage (Localization.Get ("FacilitySlot.InventoryMax.Silo"));
			}
			return false;
		}

		Vector3 iconPosition = GetIconPosition ();
		IngameController.Instance.ObtainItemWithHomingIcon (mstProduct.MstItem, model.amount, iconPosition);
		// Experience equals the amount, so collecting 5 units gives 5 exp.
		IngameController.Instance.IncreaseExp (model.amount, iconPosition, IconLauncher.IconType.Homing);

		return true;
	}

	private bool CollectAsCostume ()
	{
		// Costumes go straight into CostumeInventory with their color, and they grant experience
		// equal to the amount.
		if (!SingletonBehaviour<GameController>.Instance.CostumeInventory.CanObtain (model.amount)) {
			FieldMessage (Localization.Get ("ApparelWorkshopSlot.InventoryMax"));
			return false;
		}

		MstProduct mstProduct = MstProduct.FindById ((int)model.mstProductId);
		Vector3 iconPosition = GetIconPosition ();
		SingletonBehaviour<IconLauncher>.Instance.CreateHomingCostumeIcon (iconPosition,
			mstProduct.MstCostume.id,
			(int)model.mstCostumeColorId,
			model.amount);
		SingletonBehaviour<GameController>.Instance.CostumeInventory.Add (
			mstProduct.MstCostume.id, (int)model.mstCostumeColorId, model.amount);
		IngameController.Instance.IncreaseExp (model.amount, iconPosition, IconLauncher.IconType.Homing);
		return true;
	}
}
