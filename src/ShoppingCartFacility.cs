using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shopping cart stand. It holds one ShoppingCart per cart slot of the player. An avatar sent
/// shopping walks to its cart, takes it along the go path out of the territory and waits there
/// until the shopping is over; it then comes back along the return path with the goods and goes
/// home.
/// </summary>
public class ShoppingCartFacility : FacilityBase
{
	/// <summary>
	/// Cart made for each cart slot.
	/// </summary>
	[SerializeField]
	private Prefab cartPrefab;

	/// <summary>
	/// Where each cart stands, local to the facility. Carts beyond the list stand on the
	/// facility's own position.
	/// </summary>
	[SerializeField]
	private Vector3[] cartLocalPositions = new Vector3[0];

	/// <summary>
	/// Route from the carts out of the territory, local to the facility.
	/// </summary>
	[SerializeField]
	private Vector2Path gotoLocalPath = new Vector2Path();

	/// <summary>
	/// Route from outside the territory back to the carts, local to the facility.
	/// </summary>
	[SerializeField]
	private Vector2Path returnLocalPath = new Vector2Path();

	[SerializeField]
	private string collectionSe = string.Empty;

	private readonly List<ShoppingCart> carts = new List<ShoppingCart>();

	/// <summary>
	/// The cart of the avatar that set off last.
	/// </summary>
	private ShoppingCart targetCart;

	private ShoppingCartWindow window;

	public Vector2Path GotoLocalPath
	{
		get { return gotoLocalPath; }
	}

	public Vector2Path ReturnLocalPath
	{
		get { return returnLocalPath; }
	}

	/// <summary>
	/// Position of the cart the avatar on its way is going to fetch, local to the facility.
	/// </summary>
	public Vector2 TargetCartPosition
	{
		get
		{
			if (targetCart == null)
			{
				return Vector2.zero;
			}
			return transform.InverseTransformPoint(targetCart.transform.position);
		}
	}

	/// <summary>
	/// Makes the carts from the player's cart models and brings back the avatars that are out
	/// shopping. Only the home territory has carts.
	/// </summary>
	public override void Restore()
	{
		base.Restore();

		if (!IngameController.IsHome || IngameController.Instance.ShoppingCartModels == null)
		{
			return;
		}

		ShoppingCartModel[] models = IngameController.Instance.ShoppingCartModels;
		for (int i = 0; i < models.Length; ++i)
		{
			ShoppingCart cart = (i < carts.Count) ? carts[i] : CreateCart(i);
			if (cart == null)
			{
				continue;
			}
			cart.Initialize(this, models[i]);

			// An avatar that is out shopping waits outside the territory.
			if (models[i].IsShopping && models[i].avatarId != null)
			{
				AvatarModel avatarModel = SingletonBehaviour<AvatarManager>.Instance.FindModelByID(models[i].avatarId.Value);
				if (avatarModel != null)
				{
					targetCart = cart;
					cart.Avatar = LinkAvatar(avatarModel, true);
				}
			}
		}
	}

	private ShoppingCart CreateCart(int index)
	{
		if ((GameObject)cartPrefab == null)
		{
			return null;
		}
		GameObject obj = Util.InstantiateTo(gameObject, cartPrefab);
		obj.transform.localPosition = (index < cartLocalPositions.Length) ? cartLocalPositions[index] : Vector3.zero;
		ShoppingCart cart = obj.GetComponent<ShoppingCart>();
		carts.Add(cart);
		return cart;
	}

	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);

		if (!isHome)
		{
			return;
		}

		if (!Model.IsRequiredRankLevelMet(IngameController.Instance.User))
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage(Model.LockedMessage, GetCenterPoint());
			return;
		}

		SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.ShoppingCartTap, () =>
		{
			if (window == null)
			{
				window = SingletonBehaviour<UIManager>.Instance.PresentUI<ShoppingCartWindow>("ShoppingCartWindow");
				window.Initialize(carts.ToArray());
			}
		});
	}

	/// <summary>
	/// Sends the avatar to fetch the cart. onArrived runs when it reaches the cart and takes it.
	/// </summary>
	public void OnShoppingStart(ShoppingCart cart, AvatarModel avatarModel, Action onArrived)
	{
		targetCart = cart;
		AvatarControl control = LinkAvatar(avatarModel, false);
		if (control == null)
		{
			return;
		}
		cart.Avatar = control;

		// The walk to the stand also reports an arrival, at the entrance; only the one at the
		// cart itself counts.
		control.onArrivedTargetFacility = (c) =>
		{
			if (((Vector2)cart.transform.position - c.Position).sqrMagnitude > 1f)
			{
				return;
			}
			c.onArrivedTargetFacility = null;
			OverrideShoppingAnimation(c);
			if (onArrived != null)
			{
				onArrived();
			}
		};
	}

	/// <summary>
	/// The shopping of the cart is over. With immediate the avatar had not reached the cart yet
	/// and just goes home. Otherwise it comes back with the cart, and onReturned runs when it has
	/// brought the cart back to the stand.
	/// </summary>
	public void OnShoppingReturned(ShoppingCart cart, bool immediate, Action onReturned = null)
	{
		AvatarControl control = cart.Avatar;
		if (control == null || !avatars.Contains(control))
		{
			if (onReturned != null)
			{
				onReturned();
			}
			return;
		}

		control.onArrivedTargetFacility = null;
		if (immediate)
		{
			UnlinkAvatar(control);
			return;
		}

		control.gameObject.SetActive(true);
		targetCart = cart;
		control.onArrivedFromFacility = (c) =>
		{
			c.onArrivedFromFacility = null;
			c.ResetAnimator();
			if (onReturned != null)
			{
				onReturned();
			}
		};
		UnlinkAvatar(control);
		// The avatar pushes the cart all the way back.
		OverrideShoppingAnimation(control);
	}

	private static void OverrideShoppingAnimation(AvatarControl control)
	{
		AvatarAnimation animation = SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation("Shopping");
		if (animation != null)
		{
			control.OverrideAnimation(animation);
		}
	}

	/// <summary>
	/// Where an avatar out shopping waits: the end of the go path.
	/// </summary>
	public override Vector2 GetRestoreAvatarPosition(AvatarControl avatar)
	{
		Vector2[] path = gotoLocalPath.path;
		if (path == null || path.Length == 0)
		{
			return base.GetRestoreAvatarPosition(avatar);
		}
		return transform.TransformPoint(path[path.Length - 1]);
	}

	/// <summary>
	/// Goods of the carts were bought by players in other territories: the carts with these
	/// numbers take the new state from the server and come back.
	/// </summary>
	public void CartReturnFromOtherTerritory(int[] numbers)
	{
		if (numbers == null || numbers.Length == 0)
		{
			return;
		}
		IngameController.Instance.UpdateShoppingCartModels((models) =>
		{
			foreach (ShoppingCart cart in carts)
			{
				if (cart == null || cart.Model == null)
				{
					continue;
				}
				if (Array.IndexOf(numbers, cart.Model.cartNumber) >= 0)
				{
					cart.BoughtFromUser(models);
				}
			}
		});
	}

	/// <summary>
	/// Goods were taken from a cart.
	/// </summary>
	public void OnCollect()
	{
		if (collectionSe != string.Empty)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(collectionSe);
		}
	}
}
