/*
 * A confirm dialog for spending crystals, showing the cost, an optional notice line, an optional
 * item or costume icon, and a background chosen by Type. The cost is fixed or, with a
 * RemainingCounter, recomputed every frame until the counter completes and the window closes. OK
 * locks the buttons and asks GameController to consume the cost. Success hands onUseCrystal an
 * apply callback that finishes, unlocks and closes, while failure unlocks and calls
 * onChargeCrystal. Subclasses feed their own totals through the protected Initialize.
 */
using System;
using UnityEngine;

public class UseDiamondWindow : ConfirmDialog
{
	public enum WindowType
	{
		Common,
		Church
	}

	[SerializeField]
	private UILabel noticeLabel;

	[SerializeField]
	private UILabel diamondLabel;

	[SerializeField]
	private UIGrid labelGrid;

	[SerializeField]
	private UI2DSprite icon;

	[SerializeField]
	private UISprite commonBackground;

	[SerializeField]
	private UISprite churchBackground;

	[SerializeField]
	private GameObject genderObj;

	[SerializeField]
	private GameObject maleIcon;

	[SerializeField]
	private GameObject femaleIcon;

	private int needCrystal;

	private RemainingCounter counter;

	private WindowType type;

	public Action<Action<int, Vector3>> onUseCrystal;

	public Action onChargeCrystal;

	private bool isCompletedWork;

	/// <summary>
	/// Only Common shows the common background, and any other value shows the church one.
	/// </summary>
	public WindowType Type
	{
		get
		{
			return type;
		}
		set
		{
			type = value;
			if (type == WindowType.Common)
			{
				commonBackground.gameObject.SetActive(value: true);
				churchBackground.gameObject.SetActive(value: false);
			}
			else
			{
				commonBackground.gameObject.SetActive(value: false);
				churchBackground.gameObject.SetActive(value: true);
			}
		}
	}

	public static UseDiamondWindow Generate(string message, int needDiamond, string okString, string cancelString, string noticeMessage = "")
	{
		UseDiamondWindow useDiamondWindow = UIManager.Instance.PresentUI<UseDiamondWindow>("UseDiamondWindow");
		useDiamondWindow.Initialize(message, needDiamond, okString, cancelString, noticeMessage);
		return useDiamondWindow;
	}

	public static UseDiamondWindow Generate(string message, RemainingCounter counter, string okString, string cancelString, string noticeMessage = "")
	{
		UseDiamondWindow useDiamondWindow = UIManager.Instance.PresentUI<UseDiamondWindow>("UseDiamondWindow");
		useDiamondWindow.Initialize(message, counter, okString, cancelString, noticeMessage);
		return useDiamondWindow;
	}

	protected void Initialize(string message, int needDiamond, string okString, string cancelString, string noticeMessage = "")
	{
		InitializeCommon(message, needDiamond, okString, cancelString, noticeMessage);
	}

	protected void Initialize(string message, RemainingCounter counter, string okString, string cancelString, string noticeMessage = "")
	{
		this.counter = counter;
		InitializeCommon(message, this.counter.CalculateAmountOfCrystal(), okString, cancelString, noticeMessage);
	}

	private void InitializeCommon(string message, int needCrystal, string okString, string cancelString, string noticeMessage)
	{
		this.needCrystal = needCrystal;
		diamondLabel.text = needCrystal.ToString();
		UpdateView(message, okString, cancelString);
		// Only an empty notice hides the notice label, because null is not equal to empty and
		// would be assigned as the text.
		if (noticeMessage != string.Empty)
		{
			noticeLabel.text = noticeMessage;
			noticeLabel.gameObject.SetActive(value: true);
		}
		else
		{
			noticeLabel.gameObject.SetActive(value: false);
		}
		if (labelGrid != null)
		{
			labelGrid.Reposition();
		}
		// The icon starts cleared and hidden until SetItemIcon or SetCostumeIcon supplies one.
		if ((bool)icon)
		{
			icon.sprite2D = null;
			SetIconActive(active: false);
		}
	}

	public void SetItemIcon(int mstItemId)
	{
		// Here the icon becomes visible only after the sprite has arrived.
		if (!(icon == null))
		{
			MstItem itemData = MstItem.FindByID(mstItemId);
			AssetManager.Instance.Get(itemData.imagePath, delegate(Sprite sprite)
			{
				icon.sprite2D = sprite;
				SetIconActive(active: true);
			});
		}
	}

	public void SetCostumeIcon(int mstCostumeId, int mstCostumeColorId)
	{
		if (!(icon == null))
		{
			// Here the icon is made visible at once, and the sprite is applied later only if the
			// window still exists and the load returned a sprite.
			AssetManager.Instance.Get(CostumeModel.ThumbnailPath(mstCostumeId, mstCostumeColorId), delegate(Sprite sprite)
			{
				if (!AlreadyDestroyed() && sprite != null)
				{
					icon.sprite2D = sprite;
				}
			});
			SetIconActive(active: true);
		}
	}

	public void SetGenderIcon(AvatarModel.Gender gender)
	{
		genderObj.SetActive(value: true);
		bool active = gender == AvatarModel.Gender.Male;
		maleIcon.SetActive(active);
		femaleIcon.SetActive(!active);
	}

	private void SetIconActive(bool active)
	{
		// A shown icon is made square by setting its width to its height, and a hidden one gets
		// zero width.
		if (active)
		{
			icon.width = icon.height;
			icon.enabled = true;
		}
		else
		{
			icon.width = 0;
			icon.enabled = false;
		}
	}

	public override void OnOKButtonClicked()
	{
		if (onOK != null)
		{
			Debug.LogError("Invalid onOK delegate. Instead use onUseCrystal.");
		}
		LockButtons();
		// Recomputing at click time uses the counter's current cost, not the one shown when the
		// window opened.
		if (counter != null)
		{
			needCrystal = counter.CalculateAmountOfCrystal();
		}
		GameController.Instance.TryConsumeCrystal(needCrystal, delegate(Action<int, Vector3> applyMethod)
		{
			if (onUseCrystal != null)
			{
				Action<int, Vector3> obj = delegate(int amount, Vector3 pos)
				{
					applyMethod(amount, pos);
					UnlockButtons();
					Close();
				};
				// Disabling the component stops Update from closing the window or changing the
				// cost while the caller applies the spend.
				base.enabled = false;
				onUseCrystal(obj);
			}
		}, delegate
		{
			UnlockButtons();
			if (onChargeCrystal != null)
			{
				onChargeCrystal();
			}
		});
	}

	public override void Close(bool animation)
	{
		base.enabled = false;
		base.Close(animation);
	}

	/// <summary>
	/// Lets the caller unlock the buttons when it drops the apply callback without invoking it.
	/// </summary>
	public void CancelUseCrystal()
	{
		UnlockButtons();
	}

	private void Update()
	{
		if (counter != null)
		{
			needCrystal = counter.CalculateAmountOfCrystal();
			diamondLabel.text = needCrystal.ToString();
			if (counter.IsCompleted())
			{
				Close();
			}
		}
	}
}
