/*
 * Client-side record of the player's shopping carts. The read-only properties derive each cart's
 * state from its product, completion flag and rental times. Static Index loads the carts and
 * always yields four slots. The instance methods move one cart through renting, sending out with a
 * product, completing normally or by force, and collecting, changing the fields those properties
 * read and posting to a matching server endpoint. Rental, FreeRental, Complete, ChopTime and
 * Collect change local fields before the request is sent, while GoCart changes them only once the
 * server accepts it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Net;

public class ShoppingCartModel : BaseModel
{
	public int cartNumber;
	public int? avatarId;
	public int? mstProductId;
	public int? mstCostumeColorId;
	public int amount;

	public GameTime? rentalStartAt;
	public GameTime rentalEndAt;
	public GameTime? shoppingStartAt;
	public GameTime? shoppingEndAt;
	public bool completed;
	public string soldUserName;
	public bool forceComplete;

	private static readonly string ResourcePath = "/api/shopping_carts";

	private static readonly int CartMax = 4;

	/// <summary>
	/// A cart is out shopping once a product is assigned and it has not completed yet.
	/// </summary>
	public bool IsShopping
	{
		get
		{
			return mstProductId != null && !completed;
		}
	}

    public bool IsPurchased
    {
	    get
	    {
		    return mstProductId != null && completed;
	    }
    }

	/// <summary>
	/// Both IsShopping and IsPurchased need a product, so this is true exactly when mstProductId is
	/// null, as after Collect.
	/// </summary>
	public bool IsGoToShopping
	{
		get
		{
			return !IsShopping && !IsPurchased;
		}
	}

	/// <summary>
	/// GoCart's conflict handler sets rentalEndAt to now, which makes this false at once.
	/// </summary>
	public bool IsRented
	{
		get
		{
			return GameTime.Now < rentalEndAt;
		}
	}

	/// <summary>
	/// A free cart that cannot be rented for free right now, because it is still rented or its
	/// recovery span has not passed.
	/// </summary>
	public bool IsNotRentFreeCart
	{
		get
		{
			return IsFreeCart && !IsRentableFree;
		}
	}

	/// <summary>
	/// A cart that was never rented has no start time, including the placeholders Index makes for
	/// missing cart numbers.
	/// </summary>
	bool IsEmptyModel
	{
		get
		{
			return rentalStartAt == null;
		}
	}

	/// <summary>
	/// Only cart number 1 is the free cart.
	/// </summary>
	public bool IsFreeCart
	{
		get
		{
			return cartNumber == 1;
		}
	}

	public bool IsRentableFreeFirst
	{
		get
		{
			return IsFreeCart && IsEmptyModel;
		}
	}

	/// <summary>
	/// A rented free cart is never free-rentable; otherwise it is rentable if it was never rented
	/// or if the recovery span has passed since the last rental start.
	/// </summary>
	public bool IsRentableFree
	{
		get
		{
			if (!IsFreeCart || IsRented)
			{
				return false;
			}
			return IsRentableFreeFirst || NextRentableFreeTime < GameTime.Now;
		}
	}

	/// <summary>
	/// Last rental start plus the recovery span in seconds; IsRentableFree reaches this only after
	/// the never-rented case has been ruled out.
	/// </summary>
	public GameTime NextRentableFreeTime
	{
		get
		{
			int span = MstShoppingCart.FreeRentalRecoverSpan;
			return rentalStartAt.GetValueOrDefault().AddSeconds(span);
		}
	}

	/// <summary>
	/// The int cast drops the fraction, so 90.7 seconds left becomes 90; after expiry the negative
	/// count is passed on unchanged.
	/// </summary>
	public string RemaingTimeRental
	{
		get
		{
			var timeSpan = rentalEndAt - GameTime.Now;
			var totalSec = (int)timeSpan.TotalSeconds;
			return GameTimeHelper.GetTimeText(totalSec, true);
		}
	}

	/// <summary>
	/// Null when no product is set or when the product is neither an item nor a costume; an unset
	/// costume color is passed as 0.
	/// </summary>
	public string ProductIconPath
	{
		get
		{
			if (mstProductId == null)
			{
				return null;
			}
			var mstProduct = MstProduct.FindById(mstProductId.Value);
			if (mstProduct.IsItem)
			{
				return mstProduct.MstItem.imagePath;
			}
			if (mstProduct.IsCostume)
			{
				return CostumeModel.ThumbnailPath(mstProduct.productId, mstCostumeColorId.GetValueOrDefault());
			}
			return null;
		}
	}

	/// <summary>
	/// False only after ChopTime; Complete and Collect clear the flag.
	/// </summary>
	public bool NormalComplete
	{
		get
		{
			return !forceComplete;
		}
	}

	/// <summary>
	/// Wraps the callback-based GET in an observable; the returned Disposable.Empty means
	/// unsubscribing does not cancel the request.
	/// </summary>
	public static UniRx.IObservable<ShoppingCartModel[]> Index()
	{
		return UniRx.Observable.Create<ShoppingCartModel[]>(
			observer =>
		{
				Net.HTTP.GetAndParse<ShoppingCartModel[]>(ResourcePath, 
						null, 
						models =>
						{
							// Fills slots 1 to CartMax by number, so if the server returns carts 1
							// and 3 the result is cart 1, an empty cart 2, cart 3 and an empty
							// cart 4.
							ShoppingCartModel[] completed = new ShoppingCartModel[CartMax];
							for (int i = 0; i < CartMax; i++)
							{
								int cartNum = i + 1;
								ShoppingCartModel model = Array.Find(models, m => {return m.cartNumber == cartNum;});
								if (model == null)
								{
									model = new ShoppingCartModel(){
										cartNumber = cartNum,
									};
								}
								completed[i] = model;
							}
							Array.Sort(completed, (a, b) => a.cartNumber.CompareTo(b.cartNumber));

							observer.OnNext(completed);
							observer.OnCompleted();
						},
						onError: null,
						onConflict: null);
				return UniRx.Disposable.Empty;
		}
			);
	}


	/// <summary>
	/// Rental times are computed from the client clock before posting, so they change even if the
	/// request fails; onSuccess runs only on success.
	/// </summary>
	public void Rental(RentalCartCourse course, Action onSuccess)
	{
		GameTime now = GameTime.Now;
        int span = course.Span;
		rentalStartAt = now;
		rentalEndAt = now.AddSeconds(span);

		WWWForm param = new WWWForm();
		param.AddField("cart_number", cartNumber);
		param.AddField("mst_shopping_cart_id", course.mstShoppingCartSettingId);

		Net.HTTP.Post(ResourcePath + "/rental", 
					param, 
					model =>
					{
						onSuccess();
					});
	}

	/// <summary>
	/// Same local time update as Rental, but the request carries no form fields.
	/// </summary>
	public void FreeRental(RentalCartCourse course, Action onSuccess)
	{
		GameTime now = GameTime.Now;
		int span = course.Span;
		rentalStartAt = now;
		rentalEndAt = now.AddSeconds(span);
		Net.HTTP.Post(ResourcePath + "/free_rental",
			null,
			model => {
				onSuccess();
			});
	}

	/// <summary>
	/// Product, amount, avatar and shopping times are stored only in the success callback. The
	/// expected end is now plus ShoppingTimeSec for this avatar.
	/// </summary>
	public void GoCart(AvatarModel avatar, int mstProductId, int amount, int? mstCostumeColorId, Action onSuccess, Action<string> onConflict = null)
	{
		WWWForm param = new WWWForm();
		param.AddField("cart_number", cartNumber);
		param.AddField("avatar_id", (avatar.id).ToString());
		param.AddField("mst_product_id", mstProductId);
		if (mstCostumeColorId != null)
		{
			param.AddField("mst_costume_color_id", (int)mstCostumeColorId);
		}

		param.AddField("amount", amount);

		Net.HTTP.Post(ResourcePath + "/go", param, model =>
		{
			avatarId = avatar.id;
			this.amount = amount;
			this.mstProductId = mstProductId;
			this.mstCostumeColorId = mstCostumeColorId;
			this.shoppingStartAt = GameTime.Now;
			this.shoppingEndAt	= GameTime.Now.AddSeconds(ShoppingTimeSec(avatar));

			onSuccess();
		},
		message => {
			// On conflict the rental is treated as ended locally before the caller's handler runs.
			rentalEndAt = GameTime.Now;
			if (onConflict != null)
			{
				onConflict(message);
			}
		});
	}

	/// <summary>
	/// Marks the cart completed and frees the avatar before posting, so the UI sees the purchase at
	/// once.
	/// </summary>
	public void Complete(Action onSuccess = null)
	{
		this.completed = true;
		this.shoppingEndAt = GameTime.Now;
		this.avatarId = null;
		this.forceComplete = false;

		WWWForm param = new WWWForm();
		param.AddField("cart_number", cartNumber);

		Net.HTTP.Post(ResourcePath + "/complete", param, model =>
		{
			if (onSuccess != null)
			{
				onSuccess();
			}
		});
	}

	/// <summary>
	/// Same local changes as Complete, but flags a forced finish and posts to force_complete; the
	/// local fields stay changed when a conflict is reported.
	/// </summary>
	public void ChopTime(Action onSuccess = null, Action<string> onConflict = null)
	{
		this.completed = true;
		this.shoppingEndAt = GameTime.Now;
		this.avatarId = null;
		this.forceComplete =  true;

		WWWForm param = new WWWForm();
		param.AddField("cart_number", cartNumber);

		Net.HTTP.Post(ResourcePath + "/force_complete", param, model =>
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
			}, 
			message => 
			{
                if (onConflict != null)
                {
                    onConflict(message);
                }
			});
	}

	/// <summary>
	/// Clears every product and shopping field but keeps the rental times, so the cart goes back to
	/// IsGoToShopping while still rented.
	/// </summary>
	public void Collect(Action onSuccess)
	{
		this.completed = false;
		this.avatarId = null;
        this.mstProductId = null;
        this.mstCostumeColorId = null;
		this.amount = 0;
        this.shoppingStartAt = null;
        this.shoppingEndAt = null;
        this.soldUserName = null;

		this.forceComplete = false;

		WWWForm param = new WWWForm();
		param.AddField("cart_number", cartNumber);

		Net.HTTP.Post(ResourcePath + "/collect", param, model =>
			{
				onSuccess();
			});
	}

	/// <summary>
	/// Sells a neighbor's cart; model.id and model.mstProductId must be set, because .Value on a
	/// null nullable throws.
	/// </summary>
	public static void Sell(ShoppingCartNeighborModel model, Action onSuccess, Action<string> onConflict)
	{
		WWWForm param = new WWWForm();
		param.AddField("id", model.id.Value);
		param.AddField("mst_product_id", model.mstProductId.Value);
		param.AddField("amount", model.amount);
		if (model.mstCostumeColorId != null)
		{
			param.AddField("mst_costume_color_id", model.mstCostumeColorId.Value);
		}

		Net.HTTP.Post(ResourcePath + "/sell", param, m => onSuccess(), onConflict);
	}

	
	/// <summary>
	/// Base return span divided by the avatar's work velocity and truncated, e.g. 600 and 2 give
	/// 300 seconds.
	/// </summary>
	public static int ShoppingTimeSec(AvatarModel avatar)
	{
		return (int)(MstShoppingCart.ReturningSpan / avatar.ability.WorkVelocity);
	}
}
