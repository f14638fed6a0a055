using System;
using UnityEngine;

/// <summary>
/// The shopping panel of a cart row in the shopping cart window: the avatar out shopping, the
/// time left, and the button to finish the shopping at once for crystals. It keeps its own
/// countdown for the display; the cart keeps the one that ends the shopping.
/// </summary>
public class Shopping : MonoBehaviour
{
	/// <summary>
	/// Called once the cart's shopping has ended, by the clock or for crystals.
	/// </summary>
	public Action OnShoppingComplete;

	[SerializeField]
	private InnerUIRemainingTime remainingTime;

	[SerializeField]
	private GameObject avatarPosition;

	private ShoppingCart cart;

	private int viewDepth;

	private ShoppingCartCounter counter;

	private NGUIAvatarControl avatar;

	private int? shownAvatarId;

	private bool isShopping;

	public void Initialize(ShoppingCart cart, int viewDepth)
	{
		this.cart = cart;
		this.viewDepth = viewDepth;
	}

	/// <summary>
	/// Starts the countdown of the cart's current shopping. A cart that is not shopping gets none.
	/// </summary>
	public void SetupTimer()
	{
		ReleaseCounter();

		ShoppingCartModel model = cart.Model;
		isShopping = model != null && model.IsShopping;
		if (!isShopping || model.shoppingStartAt == null || model.shoppingEndAt == null)
		{
			return;
		}

		counter = new ShoppingCartCounter(model);
		counter.Initialize((GameTime)model.shoppingStartAt, (GameTime)model.shoppingEndAt);
		RemainingTimeExecuter.StartTimer(counter);

		if (remainingTime != null)
		{
			remainingTime.Initialize(counter);
			remainingTime.OnCrystalUsed = OnCrystalUsed;
		}
	}

	/// <summary>
	/// Stops the panel's countdown. The cart's own timer keeps running.
	/// </summary>
	public void ReleaseCounter()
	{
		if (counter != null)
		{
			RemainingTimeExecuter.StopTimer(counter);
			counter = null;
		}
	}

	/// <summary>
	/// Shows the avatar that is out shopping and the time left.
	/// </summary>
	public void UpdateView()
	{
		ShoppingCartModel model = cart.Model;
		if (model != null && model.avatarId != shownAvatarId)
		{
			ShowAvatar(model.avatarId);
		}
		if (remainingTime != null)
		{
			remainingTime.AppplyView();
		}
	}

	private void ShowAvatar(int? avatarId)
	{
		shownAvatarId = avatarId;
		if (avatarPosition == null)
		{
			return;
		}
		Util.DeleteAllChildren(avatarPosition.transform);
		avatar = null;

		if (avatarId == null)
		{
			return;
		}
		AvatarModel model = SingletonBehaviour<AvatarManager>.Instance.FindModelByID(avatarId.Value);
		if (model == null)
		{
			return;
		}
		avatar = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(model, avatarPosition, viewDepth);
		avatar.AnimationChange(AnimationStatus.Idle, "Shopping");
	}

	/// <summary>
	/// Crystals were agreed on for the time left: the cart comes back now and the crystals are
	/// charged when the server has accepted.
	/// </summary>
	private void OnCrystalUsed(int needCrystal, Action<int, Vector3> applyMethod)
	{
		cart.ChopTime(() =>
		{
			if (applyMethod != null)
			{
				applyMethod(needCrystal, Vector3.zero);
			}
		},
		(message) =>
		{
			ConfirmDialog.Generate(message, Localization.Get("Common.Dialog.OKButtonText"));
		});
	}

	private void Update()
	{
		if (!isShopping || cart == null || cart.Model == null)
		{
			return;
		}
		if (cart.Model.IsShopping)
		{
			return;
		}

		isShopping = false;
		ReleaseCounter();
		if (OnShoppingComplete != null)
		{
			OnShoppingComplete();
		}
	}

	private void OnDestroy()
	{
		ReleaseCounter();
	}
}
