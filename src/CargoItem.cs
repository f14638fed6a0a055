/*
 * Shows one cargo slot of a balloon in one of three states: waiting to be redrawn with a
 * countdown, packed, or empty and open for packing. Initialize sets the slot up for the player's
 * own balloon and InitializeNeighbor for a visitor, and UpdateView redraws it from the stored
 * model. For the player's own slots, a RemainingTime widget fed by a RemainingCounter shows the
 * countdown, and UpdateView runs again when the counter completes. Spending crystals calls
 * model.Ready to finish early. OnTap reports the selection through onTap unless the slot is
 * packed, disabled or blocked for the visitor.
 */
using System;
using UnityEngine;

public class CargoItem : MonoBehaviour
{
	[SerializeField] UISprite select;
	[SerializeField] UISprite check;
	[SerializeField] UILabel helpLabel;
	[SerializeField] GameObject helpObj;
	[SerializeField] UILabel sellingUserLabel;
	[SerializeField] GameObject sellingUserObj;
	[SerializeField] GameObject empty;
	[SerializeField] GameObject change;
	[SerializeField] GameObject full;
	[SerializeField] UISprite emptyDisableSprite;
	[SerializeField] UISprite changeDisableSprite;
	[SerializeField] UITable remainingTimerTable;

	bool isOwn;
	PlayerModel playerModel;
	BalloonCargoModel model;
	RemainingCounter counter;
	RemainingTime remainingTime;
	int remainTimeDepth;

	public BalloonCargoModel Model
	{
		get
		{
			return model;
		}
	}
	
	public Action<string> onRemainingTimeConflict;
	public Action<CargoItem> onTap;
	InventoryItem inventoryItem;

	/// <summary>
	/// True when a visitor may pack this cargo: help was requested, the user's level meets
	/// RequiredLevel, and a friend-only request is open only to friends. For example, a GlobalHelp
	/// cargo at level 5 is packable by any visitor of level 5 or more. It reads playerModel, which
	/// only InitializeNeighbor sets.
	/// </summary>
	bool IsPackableNeighbors 
	{
		get
		{
			bool helpTypeDisable = model.helpType == BalloonCargoModel.HelpType.NoHelp;
			bool levelDisable = SingletonBehaviour<GameController>.Instance.User.Level < model.RequiredLevel;
			bool friendTypeDisable = !playerModel.IsFriend && model.helpType == BalloonCargoModel.HelpType.FriendHelp;

			return !(helpTypeDisable || levelDisable || friendTypeDisable);
		}
	}

	public void Initialize(BalloonCargoModel model, int remainTimeDepth)
	{
		this.model = model;
		isOwn = true;
		// Stored so the public GenerateRemainingTime can build the countdown later at the same
		// depth.
		this.remainTimeDepth = remainTimeDepth;

		if (!this.model.IsEnable && model.redrawAt != null && isOwn)
		{
			GenerateRemainingTime(remainTimeDepth);
		}
		
		remainingTimerTable.Reposition();
		UpdateView();
	}

	public void InitializeNeighbor(BalloonCargoModel model, PlayerModel playerModel)
	{
		this.model = model;
		isOwn = false;
		this.playerModel = playerModel;

		remainingTimerTable.Reposition();
		UpdateView();
	}

	public void UpdateView()
	{
		// A disabled cargo with a redraw time shows the change state, with no item icon and with
		// the countdown running. Visitors also see the change slot greyed out.
		if (!model.IsEnable && model.redrawAt != null)
		{
			empty.SetActive(false);
			change.SetActive(true);
			full.SetActive(false);

			SetItemIcon(false);
			check.enabled = false;
			changeDisableSprite.enabled = !isOwn;
			SetEmptyDisableSprite();
			SetRemainingTimer();
			return;
		}

		// itemModel is used directly by SetItemIcon and SetCheckIcon, so the user's collection
		// must hold an entry for this item.
		ItemModel itemModel = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(model.MstItem.id);

		SetItemIcon(true, itemModel);

		SetCheckIcon(itemModel);
		
		changeDisableSprite.enabled = false;
		SetEmptyDisableSprite();

		if (model.IsPacked)
		{
			empty.SetActive(false);
			change.SetActive(false);
			full.SetActive(true);

			// A cargo packed by a helper shows that helper's name. For the player's own packing,
			// the name row is hidden instead.
			if (model.helpType != BalloonCargoModel.HelpType.NoHelp) 
			{
				sellingUserLabel.text = model.PackedUserName;
			} 
			else 
			{
				sellingUserObj.SetActive (false);
			}

			return;
		}

		empty.SetActive(true);
		change.SetActive(false);
		full.SetActive(false);

		UpdateHelpView();
	}

	void SetCheckIcon(ItemModel itemModel)
	{
		if (model.IsPacked)
		{
			check.enabled = false;
			return;
		}

		// IsEnough decides whether the user holds model.amount of the item. A visitor also needs
		// IsPackableNeighbors to be true.
		bool packable = itemModel.IsEnough(model.amount);

		if (isOwn)
		{
			check.enabled = packable;
		}
		else
		{
			check.enabled = packable && IsPackableNeighbors;
		}
	}

	void SetEmptyDisableSprite()
	{
		// Packed slots return early and leave the sprite in its previous state.
		if (model.IsPacked)
		{
			return;
		}

		if (isOwn) 
		{
			emptyDisableSprite.enabled = false;
		} 
		else 
		{
			emptyDisableSprite.enabled = !IsPackableNeighbors;
		} 
	}

	void UpdateHelpView()
	{
		switch (model.helpType)
		{
		case BalloonCargoModel.HelpType.NoHelp:
			helpObj.SetActive(false);
			break;

		case BalloonCargoModel.HelpType.FriendHelp:
			helpObj.SetActive(true);

			if (isOwn)
			{
				helpLabel.text = Localization.Get("CargoItem.FriendHelp.Own.Text");
			}
			else
			{
				helpLabel.text = Localization.Get("CargoItem.FriendHelp.Others.Text");
			}
			break;

		case BalloonCargoModel.HelpType.GlobalHelp:
			helpObj.SetActive(true);

			if (isOwn)
			{
				helpLabel.text = Localization.Get("CargoItem.GlobalHelp.Own.Text");
			}
			else
			{
				helpLabel.text = Localization.Get("CargoItem.GlobalHelp.Others.Text");
			}
			break;
		}
	}

	void SetItemIcon(bool enable, ItemModel itemModel = null)
	{
		// The InventoryItem on the same object is looked up on first use and then cached.
		if (inventoryItem == null)
		{
			inventoryItem = GetComponent<InventoryItem>();
		}

		if (enable)
		{
			inventoryItem.Initialize(itemModel);
			inventoryItem.SetAmountLabelText(model.amount.ToString());
		}

		// When enable is false the icon is only switched off, and no item is loaded.
		inventoryItem.SetEnable(enable);
	}

	public void SetActiveSelectCursor(bool isActive)
	{
		select.enabled = isActive;
	}

	/// <summary>
	/// Public entry point that builds the countdown only for the player's own disabled cargo. The
	/// private overload does nothing if a countdown already exists.
	/// </summary>
	public void GenerateRemainingTime()
	{
		if (model.IsEnable || !isOwn)
		{
			return;
		}

		GenerateRemainingTime(remainTimeDepth);
	}

	void GenerateRemainingTime(int remainTimeDepth)
	{
		if (remainingTime != null)
		{
			return;
		}

		remainingTime = SingletonBehaviour<UIManager>.Instance.GenerateUI<RemainingTime>
			("BalloonRequestRemainingTime");
		// The widget is placed under remainingTimerTable and given the stored depth.
		Util.Reparent(remainingTimerTable.gameObject, remainingTime.gameObject);
		remainingTime.BaseDepth = remainTimeDepth;
	}

	void SetRemainingTimer()
	{
		if (remainingTime == null)
		{
			return;
		}

		// The running counter is stopped before a new one replaces it, so each slot has at most
		// one timer started with RemainingTimeExecuter.
		if (counter != null)
		{
			RemainingTimeExecuter.StopTimer(counter);
		}

		counter = new RemainingCounter();
		counter.OnCompleted = () =>
		{
			UpdateView();
		};

		// Both values are read with .Value, so enableAt as well as redrawAt must be set here;
		// UpdateView only checks redrawAt.
		counter.Initialize(model.redrawAt.Value, model.enableAt.Value);
		RemainingTimeExecuter.StartTimer(counter);

		remainingTime.Initialize(counter);
		remainingTime.OnCrystalUsed = OnCrystalUsed;
	}

	void OnCrystalUsed(int needCrystal, Action<int, Vector3> applyMethod)
	{
		// The UI stays locked while Ready runs and is unlocked in both outcomes.
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);

		model.Ready(
			onSuccess: () =>
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				if (applyMethod != null)
				{
					// Unity's destroyed-object check makes the timer and view updates happen only
					// while this slot still exists; applyMethod runs either way.
					if (this != null)
					{
						RemainingTimeExecuter.StopTimer(counter);
						UpdateView();
					}
					applyMethod(needCrystal, Vector3.zero);
				}
			},
			onConflict: (string error) =>
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				// On conflict, the crystal dialog is closed and the error text is passed to
				// onRemainingTimeConflict if a handler is set.
				remainingTime.CloseDiamondWindow();

				if (onRemainingTimeConflict != null)
				{
					onRemainingTimeConflict(error);
				}
			});
	}

	void OnDestroy()
	{
		// Pairs with StartTimer in SetRemainingTimer, so the counter is stopped when the slot is
		// destroyed.
		if (counter != null)
		{
			RemainingTimeExecuter.StopTimer(counter);
		}
	}

	#region called by UIButton

	public void OnTap()
	{
		if (model.IsPacked || !model.IsEnable)
		{
			return;
		}

		//ピンクアイコン(ヘルパー許可エリア外判定)で反応させない
		if (!isOwn)
		{
			if (emptyDisableSprite.isActiveAndEnabled || changeDisableSprite.isActiveAndEnabled)
			{
				return;
			}
		}

		if (onTap != null)
		{
			onTap(this);
		}

		SetActiveSelectCursor(true);
	}

	#endregion
}
