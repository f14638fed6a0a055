/*
 * Drives the roulette screen. Start fills the labels and the wheel. Play checks that the event is
 * active and, for a paid spin, waits for crystal confirmation. ExcutePlay spins the wheel during
 * the server call and stops it on the won prize. The wheel's stop callback opens the result popup,
 * and closing that popup grants the prize. The fields result and resultPrize carry the prize from
 * the server reply to RecievePrize.
 */
using System;
using UnityEngine;

public class RouletteView : BaseUI
{
	private OprRoulette oprRoulette;

	private OprRoulette.Result result;

	private OprRoulettePrize resultPrize;

	private RouletteListWindow listWindow;

	private UserModel user;

	private ConfirmDialog confirm;

	[SerializeField]
	private RouletteWheel wheel;

	[SerializeField]
	private UILabel periodLabel;

	[SerializeField]
	private UILabel priceLabel;

	[SerializeField]
	private UILabel discountedPriceLabel;

	[SerializeField]
	private UILabel cristalLabel;

	[SerializeField]
	private BannerLoader banner;

	[SerializeField]
	private GameObject paidStartButton;

	[SerializeField]
	private GameObject freeStartButton;

	[SerializeField]
	private GameObject discountedStartButton;

	[SerializeField]
	private GameObject wheelPosition;

	public Action OnPlay;

	public Action OnRecievePrize;

	[SerializeField]
	private string startButtonSE = "se_common_decide";

	private void Start()
	{
		this.oprRoulette = OprRoulette.Current;
		this.user = SingletonBehaviour<GameController>.Instance.User;
		// Without a roulette or the user's roulette data, the wheel is never initialized and the
		// labels stay unfilled.
		if (this.oprRoulette == null || this.user.roulette == null)
		{
			return;
		}
		this.wheel.Initialize(this.oprRoulette.roulettePrizes);
		this.wheel.onStop = new Action(this.OnWheelStop);
		this.UpdateView();
	}

	private Vector3 WorldWheelPosition
	{
		get
		{
			return UIManager.ConvertNGUILocalToNGUIWorld(this.wheelPosition.transform);
		}
	}

	private void UpdateView()
	{
		this.periodLabel.text = Localization.Format("RouletteView.Period", new object[]
		{
			this.oprRoulette.startAt.ToString("M/d H:mm"),
			this.oprRoulette.endAt.ToString("M/d H:mm")
		});
		this.UpdateCrystalView();
		this.UpdateStartButton();
		this.banner.LoadImage(this.oprRoulette.bannerImagePath);
	}

	private void UpdateCrystalView()
	{
		this.cristalLabel.text = this.user.Crystal.ToString();
	}

	private void SetStartLabel(bool isDiscounted, int price)
	{
		// All three buttons are hidden first so that exactly one is shown. A discount with price 0
		// shows the free button, a discount with another price shows the discounted button and its
		// formatted price, and any other case shows the paid button.
		this.freeStartButton.SetActive(false);
		this.paidStartButton.SetActive(false);
		this.discountedStartButton.SetActive(false);
		if (isDiscounted)
		{
			if (price == 0)
			{
				this.freeStartButton.SetActive(true);
			}
			else
			{
				this.discountedStartButton.SetActive(true);
				this.discountedPriceLabel.text = Localization.Format("RouletteView.DiscountedPrice", new object[]
				{
					price
				});
			}
		}
		else
		{
			this.paidStartButton.SetActive(true);
			this.priceLabel.text = price.ToString();
		}
	}

	private void UpdateStartButton()
	{
		// Both values depend on the play count, so this runs again after each play is counted.
		int price = this.oprRoulette.Price(this.user.roulette.roulettePlayCount);
		bool isDiscounted = this.oprRoulette.Discounted(this.user.roulette.roulettePlayCount);
		this.SetStartLabel(isDiscounted, price);
	}

	public void OnBannerClicked()
	{
		// While the stored reference is non-null, banner clicks open no further window.
		if (this.listWindow == null)
		{
			this.listWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<RouletteListWindow>("RouletteListWindow");
		}
	}

	public void Play()
	{
		if (!this.oprRoulette.IsActive())
		{
			this.ShowExpirationMessage();
			return;
		}
		int price = this.oprRoulette.Price(this.user.roulette.roulettePlayCount);
		if (price == 0)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(this.startButtonSE, 0);
			this.ExcutePlay(null);
		}
		else
		{
			UseDiamondWindow window = UseDiamondWindow.Generate(Localization.Get("RouletteView.UseDiamondWindow.Message"), price, Localization.Get("RouletteView.UseDiamondWindow.OK"), Localization.Get("RouletteView.UseDiamondWindow.Cancel"), string.Empty);
			window.onUseCrystal = delegate(Action<int, Vector3> applyMethod)
			{
				// Activity is checked again because the event may have ended while the crystal
				// window was open.
				if (!this.oprRoulette.IsActive())
				{
					this.ShowExpirationMessage();
					window.Close();
				}
				else
				{
					this.ExcutePlay(applyMethod);
				}
			};
		}
	}

	private void ShowExpirationMessage()
	{
		// An open dialog blocks a second one. When it disappears, the field is cleared and the
		// navigation's base UI closes.
		if (this.confirm)
		{
			return;
		}
		this.confirm = ConfirmDialog.Generate(Localization.Get("RouletteView.Expiration.Message"), Localization.Get("RouletteView.Expiration.OK"), null, null, false);
		this.confirm.OnDisappeared = delegate
		{
			this.confirm = null;
			this.navigation.BaseUI.Close();
		};
	}

	private void ExcutePlay(Action<int, Vector3> crystalApplyCallBack)
	{
		if (this.OnPlay != null)
		{
			this.OnPlay();
		}
		// The UI lock and the locked buttons last until the wheel stops or the server call fails.
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Transparent);
		this.LockButtons();
		this.wheel.StartPlay();
		this.oprRoulette.Play(delegate(OprRoulette.Result result)
		{
			IngameController.Instance.Achieve(MstAchievement.Category.PlayRoulette, 1, null);
			if (crystalApplyCallBack != null)
			{
				// The price is read before the play count is incremented, so it is the cost of
				// this play. It goes to the callback with the wheel's world position.
				int price = this.oprRoulette.Price(this.user.roulette.roulettePlayCount);
				crystalApplyCallBack(price, this.WorldWheelPosition);
				this.UpdateCrystalView();
			}
			this.user.roulette.roulettePlayCount++;
			this.result = result;
			this.resultPrize = Array.Find<OprRoulettePrize>(this.oprRoulette.roulettePrizes, (OprRoulettePrize p) => p.wheelIndex == result.prize.wheelIndex);
			this.wheel.Stop(result.prize.wheelIndex);
		}, delegate(string message)
		{
			// Clearing onStop means the wheel, stopped on a random segment only to end the spin,
			// opens no result popup.
			this.wheel.onStop = null;
			this.wheel.Stop(UnityEngine.Random.Range(0, this.oprRoulette.roulettePrizes.Length));
			SingletonBehaviour<UIManager>.Instance.Unlock();
			this.ShowExpirationMessage();
		});
	}

	private void OnWheelStop()
	{
		SingletonBehaviour<UIManager>.Instance.Unlock();
		RouletteResultView rouletteResultView = SingletonBehaviour<UIManager>.Instance.PresentUI<RouletteResultView>("RouletteResultView");
		rouletteResultView.Initialize(this.resultPrize.MstShop);
		// The prize is granted only after the popup disappears.
		rouletteResultView.OnDisappeared = new Action(this.RecievePrize);
		base.AddChild(rouletteResultView);
		Util.Reparent(this.wheelPosition, rouletteResultView.gameObject);
	}

	private void RecievePrize()
	{
		// Outside an IngameController scene this returns before it grants the prize, unlocks the
		// buttons or raises OnRecievePrize.
		if (!(SceneController.Current is IngameController))
		{
			return;
		}
		SingletonBehaviour<FacilityManager>.Instance.AddPresentDecoration(this.result.decorationFacility);
		HomingIcon followIcon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingDecorationIcon(this.WorldWheelPosition, this.resultPrize.MstShop.imagePath, 1);
		ShopStorage.Record(this.resultPrize.MstShop);
		IngameController.Instance.IngameUIRoot.Shop.UpdateMenuItem();
		followIcon.FacilityPanel.depth = UIPanel.nextUnusedDepth;
		Util.InstantiateTo(followIcon.gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("UIEffFollow"), true, false);
		this.result = null;
		this.resultPrize = null;
		// Refreshes the start button for the incremented play count, since the next price may
		// differ.
		this.UpdateStartButton();
		this.UnlockButtons();
		if (this.OnRecievePrize != null)
		{
			this.OnRecievePrize();
		}
	}
}
