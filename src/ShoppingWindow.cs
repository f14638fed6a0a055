/*
 * Lets the player pick one shoppable product for an avatar's trip and send the cart. Initialize
 * loads the avatar and the product list and resets the choice. Each button handler changes the
 * product, colour or amount and then calls UpdateView, which rebuilds the icon, labels and Go
 * state from those fields. OnGoButton checks the money again, sends the cart, and its callback
 * raises OnGoShopping and closes the window.
 */
using System;
using UnityEngine;

/// <summary>
/// Sends an avatar out shopping with a rented cart. The goods on the shopping list are shown one at
/// a time, a costume with its colour; the amount is chosen and paid in coins when the avatar sets
/// off. OnGoShopping runs once the cart has left.
/// </summary>
public class ShoppingWindow : WindowUI
{
	/// <summary>
	/// The most goods one trip brings back.
	/// </summary>
	private const int AmountMax = 10;

	[SerializeField]
	private UIAvatarView avatarView;

	[SerializeField]
	private UILabel avatarNameLabel;

	[SerializeField]
	private GameObject itemIconPos;

	[SerializeField]
	private Prefab inventoryItemPrefab;

	[SerializeField]
	private Prefab costumeItemPrefab;

	[SerializeField]
	private UILabel productNameLabel;

	[SerializeField]
	private UILabel unitPriceLabel;

	[SerializeField]
	private UILabel amountLabel;

	[SerializeField]
	private UILabel totalPriceLabel;

	[SerializeField]
	private UILabel shoppingTimeLabel;

	[SerializeField]
	private GameObject colorButtons;

	[SerializeField]
	private UIButton goButton;

	public Action OnGoShopping;

	private ShoppingCart cart;

	private AvatarModel avatar;

	private MstProduct[] products = new MstProduct[0];

	private int productIndex;

	private int colorIndex;

	private int amount = 1;

	/// <summary>
	/// Must run before any button handler. It resets product, colour and amount, so a reused window
	/// starts again at the first product with amount 1.
	/// </summary>
	public void Initialize(ShoppingCart cart, AvatarModel avatar)
	{
		this.cart = cart;
		this.avatar = avatar;
		avatarView.Initialize(avatar, false, AnimationStatus.Idle);
		avatarNameLabel.text = avatar.name;
		shoppingTimeLabel.text = GameTimeHelper.GetTimeText(ShoppingCartModel.ShoppingTimeSec(avatar));
		// Only products available for shopping are listed. If none are, Product is null and
		// UpdateView blanks the labels and disables Go.
		products = Array.FindAll(MstProduct.All, p => p.IsAvailableForShopping);
		productIndex = 0;
		colorIndex = 0;
		amount = 1;
		UpdateView();
	}

	private MstProduct Product
	{
		get
		{
			// The left and right handlers wrap productIndex, so it stays inside products whenever
			// the list is not empty.
			return products.Length > 0 ? products[productIndex] : null;
		}
	}

	/// <summary>
	/// The colour of the costume shown, or null for an item.
	/// </summary>
	private int? ColorId
	{
		get
		{
			MstProduct product = Product;
			if (product == null || !product.IsCostume)
			{
				return null;
			}
			int[] colors = product.MstCostume.colors;
			if (colors == null || colors.Length == 0)
			{
				return 0;
			}
			// colorIndex only grows, so it is wrapped here. For example, with three colours a
			// colorIndex of 4 picks colors[1].
			return colors[colorIndex % colors.Length];
		}
	}

	private int TotalPrice
	{
		get
		{
			// For example, a unit price of 120 with amount 3 gives 360.
			return Product == null ? 0 : Product.kioskDefaultMoney * amount;
		}
	}

	private void UpdateView()
	{
		// The previous icon is removed first, so only one icon sits under itemIconPos after each
		// redraw.
		Util.DeleteAllChildren(itemIconPos.transform);
		MstProduct product = Product;
		if (product == null)
		{
			productNameLabel.text = string.Empty;
			unitPriceLabel.text = string.Empty;
			amountLabel.text = string.Empty;
			totalPriceLabel.text = string.Empty;
			colorButtons.SetActive(false);
			goButton.isEnabled = false;
			return;
		}

		if (product.IsCostume)
		{
			productNameLabel.text = product.MstCostume.name;
			GameObject iconObject = Util.InstantiateTo(itemIconPos, costumeItemPrefab);
			InventoryCostumeItem costumeItem = iconObject.GetComponent<InventoryCostumeItem>();
			CostumeItemCollection costumes = new CostumeItemCollection(SingletonBehaviour<GameController>.Instance.CostumeInventory);
			costumeItem.Initialize(costumes.FindByMstID(product.productId), ColorId);
			int[] colors = product.MstCostume.colors;
			// The colour button only appears when there is more than one colour to cycle through.
			colorButtons.SetActive(colors != null && colors.Length > 1);
		}
		else
		{
			productNameLabel.text = product.MstItem.name;
			GameObject iconObject = Util.InstantiateTo(itemIconPos, inventoryItemPrefab);
			InventoryItem inventoryItem = iconObject.GetComponent<InventoryItem>();
			inventoryItem.Initialize(SingletonBehaviour<GameController>.Instance.Items.FindByMstID(product.productId));
			colorButtons.SetActive(false);
		}

		unitPriceLabel.text = product.kioskDefaultMoney.ToString();
		amountLabel.text = amount.ToString();
		totalPriceLabel.text = TotalPrice.ToString();
		// Go is enabled only when the user can pay the total and the target storage can hold the
		// amount.
		goButton.isEnabled = SingletonBehaviour<GameController>.Instance.User.IsEnoughMoney(TotalPrice) && CanObtain(product);
	}

	/// <summary>
	/// The goods must fit in the storage they will go to.
	/// </summary>
	private bool CanObtain(MstProduct product)
	{
		if (product.IsCostume)
		{
			return SingletonBehaviour<GameController>.Instance.CostumeInventory.CanObtain(amount);
		}
		return SingletonBehaviour<GameController>.Instance.Items.CanObtain(product.productId, amount);
	}

	public void OnLeftButton()
	{
		if (products.Length <= 1)
		{
			return;
		}
		// Wraps around, so going left from the first product selects the last one.
		productIndex = productIndex <= 0 ? products.Length - 1 : productIndex - 1;
		// The next product starts again from its first colour.
		colorIndex = 0;
		UpdateView();
	}

	public void OnRightButton()
	{
		if (products.Length <= 1)
		{
			return;
		}
		productIndex = productIndex >= products.Length - 1 ? 0 : productIndex + 1;
		colorIndex = 0;
		UpdateView();
	}

	public void OnNextColorButton()
	{
		colorIndex++;
		UpdateView();
	}

	public void OnPlusAmountButton()
	{
		// Together with OnMinusAmountButton, this keeps amount between 1 and AmountMax.
		if (amount < AmountMax)
		{
			amount++;
			UpdateView();
		}
	}

	public void OnMinusAmountButton()
	{
		if (amount > 1)
		{
			amount--;
			UpdateView();
		}
	}

	public void OnGoButton()
	{
		MstProduct product = Product;
		if (product == null)
		{
			return;
		}
		// Money is checked again at the press. If it is short, a dialog is shown and the cart is
		// not sent.
		if (!SingletonBehaviour<GameController>.Instance.User.IsEnoughMoney(TotalPrice))
		{
			ConfirmDialog.Generate(Localization.Get("ShoppingWindow.MoneyShortage.Message"), Localization.Get("Common.Dialog.OKButtonText"));
			return;
		}
		// The button stays off while the cart is sent; the callback runs on success and on refusal.
		goButton.isEnabled = false;
		cart.GoToShopping(avatar, product, ColorId, amount, () =>
		{
			if (OnGoShopping != null)
			{
				OnGoShopping();
			}
			// The window may already be gone when the callback runs, so it is closed only while it
			// still exists.
			if (!AlreadyDestroyed())
			{
				Close();
			}
		});
	}
}
