/*
 * One order card on the board. Initialize stores the order, may build a lock overlay and the
 * remaining-time widget, then UpdateView picks one of three states: disappeared (lock overlay),
 * enabled (active graphic, clickable) or standby (standby graphic with a countdown). Clicking an
 * enabled card raises onSelect. Countdown completion, a crystal speed-up, unlocking and discarding
 * each change or replace the order and then rerun UpdateView. Most steps are virtual so subclasses
 * can override them.
 */
using UnityEngine;
using System;

public class OrderBoardItem : MonoBehaviour {
	[SerializeField]
	protected GameObject activeGraphic;
	[SerializeField]
	protected GameObject standbyGraphic;
	[SerializeField]
	protected GameObject checkIcon;
	[SerializeField]
	UILabel moneyLabel;
	[SerializeField]
	UILabel expLabel;
	[SerializeField]
	protected GameObject remainingTimePos;
	[SerializeField]
	Prefab lockViewPrefab;

	protected GameObject lockView;
	protected RemainingTime remainingTime;
	/// <summary>
	/// Taken in Awake; SetActiveToggle depends on it.
	/// </summary>
	UIToggle toggle;

	/// <summary>
	/// Red, used for the money label while the order money campaign is running.
	/// </summary>
	readonly Color campaignColor = new Color(0.8f, 0, 0);

	protected OrderModel order;
	public OrderModel Order { get { return order; } }

	protected RemainingCounter counter;

	public Action<OrderBoardItem> onSelect;

	protected GameObject ActiveGraphic { get { return activeGraphic; } }
	protected Prefab LockViewPrefab { get { return lockViewPrefab; } }
	protected GameObject LockView
	{
		set
		{
			lockView = value;
		}
		get
		{
			return lockView;
		}
	}

	void Awake()
	{
		toggle = gameObject.GetComponent<UIToggle>();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="model"></param>
	public virtual void Initialize(OrderModel model, int remainingTimeDepth)
	{
		order = model;

		// The order must be set first, because the lock view reads its reNumber.
		GenerateLockView();
		GenerateRemainingTime(remainingTimeDepth);

		UpdateView();
	}

	//アイコン選択時
	void OnClick()
	{
		ReceiveOrder();
	}

	/// <summary>
	/// 注文の状態に応じて表示を制御
	/// </summary>
	public virtual void UpdateView()
	{
		if(order.IsDisAppeared)
		{
			DisableView();
		}
		else if(order.IsEnabled)
		{
			EnableActiveView();
		}
		else
		{
			EnableStandbyView();
		}
	}

	/// <summary>
	/// 残り時間のUIの制御
	/// </summary>
	/// <param name="remainingTimeDepth"></param>
	protected virtual void GenerateRemainingTime(int remainingTimeDepth)
	{
		// Re-initializing reuses the existing widget instead of generating a second one.
		if(remainingTime != null) return;

		remainingTime = SingletonBehaviour<UIManager>.Instance.GenerateUI<RemainingTime>("RemainingTime");
		Util.Reparent(remainingTimePos, remainingTime.gameObject);
		remainingTime.BaseDepth = remainingTimeDepth;
	}

	/// <summary>
	/// Timerを表示残り時間を制御
	/// </summary>
	protected virtual void SetRemainingTimer()
	{
		remainingTime.gameObject.SetActive(true);
		// The counter and its completion handler are created once. Each standby refresh
		// re-initializes it from createdAt to enabledAt.Value and restarts it.
		if (counter == null)
		{
			counter = new RemainingCounter();
			counter.OnCompleted = OnComplete;
		}
		counter.Initialize(order.createdAt, order.enabledAt.Value);
		RemainingTimeExecuter.StartTimer(counter);

		remainingTime.Initialize(counter);
		remainingTime.OnCrystalUsed = OnDiamondUsed;
	}

	/// <summary>
	/// 残り時間が０になったら
	/// </summary>
	protected virtual void OnComplete()
	{
		// Unity's overloaded null check treats a destroyed object as null, so a countdown that
		// finishes after the card is gone does nothing.
		if (this != null)
			UpdateView();
	}
	
	/// <summary>
	/// 受注可能の状態だった時の表示
	/// </summary>
	protected virtual void EnableActiveView()
	{
		MstOrder mstOrder = order.mstOrder;
		// 所持金キャンペーン制御
		SetMoneyLabel(mstOrder);

		//kingの注文文言を制御
		if(expLabel != null)
		{
			expLabel.text = mstOrder.expPoint.ToString();
		}

		//必要アイテムが足りているか表示を制御
		if(order.IsPossible(SingletonBehaviour<GameController>.Instance.Items))
		{
			checkIcon.SetActive(true);
		}
		else
		{
			checkIcon.SetActive(false);
		}

		//アクティブ表示
		activeGraphic.SetActive(true);
		standbyGraphic.SetActive(false);
		if (lockView != null) lockView.SetActive (false);
		// Only the active state accepts clicks through the collider; the standby and disappeared
		// states disable it.
		collider.enabled = true;
	}

	/// <summary>
	/// 受注リストに表示はされているが受注できないときの表示
	/// </summary>
	protected void EnableStandbyView()
	{
		//受注できない状態の表示
		activeGraphic.SetActive(false);
		standbyGraphic.SetActive(true);
		if (lockView != null) lockView.SetActive (false);
		collider.enabled = false;


		//残り時間を表示
		SetRemainingTimer();

	}

	/// <summary>
	/// 受注リストに表示されないときの表示
	/// </summary>
	protected void DisableView()
	{
		activeGraphic.SetActive(false);
		standbyGraphic.SetActive(false);
		if (lockView != null) lockView.SetActive (true);
		collider.enabled = false;
	}

	/// <summary>
	/// 受注処理
	/// </summary>
	protected virtual void ReceiveOrder()
	{
		if (order == null) return;

		// Rechecked at click time because the order's state may have changed since the view was
		// last drawn.
		if(!order.IsEnabled) // check again
		{
			return;
		}

		if(onSelect != null)
			onSelect(this);
	
		// The Start animation plays only when the active graphic is visible.
		if(activeGraphic.activeSelf) activeGraphic.GetComponent<Animator>().Play("Start");
	}

	protected virtual void OnDiamondUsed(int needCrystal, Action<int, Vector3> applyMethod)
	{
		// The Reduce callback applies the crystal cost only if both the card and applyMethod still
		// exist.
		order.Reduce(newOrder =>
		{
			if (this != null && applyMethod != null)
				applyMethod(needCrystal, Vector3.zero);
		});

		// enabledAt is set locally, before the refresh and selection, without waiting for the
		// Reduce callback.
		order.enabledAt = GameTime.Now;
		UpdateView();
		SetActiveToggle(true);
		if(onSelect != null) onSelect(this);
	}

	public virtual void ThrowDustBox()
	{
		collider.enabled = false;
		SetActiveToggle(false); // 受注時点で非表示にしたいのでOnSelectは呼ばない
		order.Delete(newOrder =>
		{
			// The manager swaps the order even if the card has been destroyed; only the card's own
			// refresh is guarded.
			SingletonBehaviour<OrderBoardManager>.Instance.ChangeOrder(order, newOrder);

			if (this != null)
			{
				order = newOrder;
				UpdateView();
			}
		}, null);

		SingletonBehaviour<SoundManager>.Instance.PlaySound("se_req_order_tip", 0);
	}
	
	/// <summary>
	/// atiiveのtoggleの制御
	/// </summary>
	/// <param name="isActive"></param>
	public void SetActiveToggle(bool isActive)
	{
		if( isActive)
		{
			toggle.value = true;
		}
		else
		{
			// optionCanBeNone is raised briefly so the toggle can turn off even when it is the
			// only one selected in its group, then the rule is restored.
			toggle.optionCanBeNone = true;
			toggle.value = false;
			toggle.optionCanBeNone = false;
		}
	}
	
	/// <summary>
	/// timer停止
	/// </summary>
	public void StopCounter()
	{
		if (counter != null) 
		{
			RemainingTimeExecuter.StopTimer(counter);
			// Cleared so that the next SetRemainingTimer builds a fresh counter.
			counter = null;
		}
	}

	private void GenerateLockView()
	{
		if (lockViewPrefab == null) return;
		// No overlay for non-princess orders with reNumber below rankLockOrderNumberMin; princess
		// orders always get one when the prefab is set.
		if (!order.IsPrincessOrder && order.reNumber < OrderModel.rankLockOrderNumberMin) return;

		var state = OrderItemLockView.UnlockType.Rankup;
		if (order.reNumber >= OrderModel.lockOrderNumberMin)
			state = OrderItemLockView.UnlockType.Crystal;

		lockView = Util.InstantiateTo(gameObject, lockViewPrefab);
		OrderItemLockView lockViewScript = lockView.GetComponent<OrderItemLockView>();
		lockViewScript.Initialize(order.reNumber, state);

		// Only crystal-type locks get an unlock handler. It replaces the order in the manager and
		// here, then refreshes and selects the card.
		if (order.reNumber >= OrderModel.lockOrderNumberMin)
		{
			lockViewScript.onUnlock = newModel =>
			{
				SingletonBehaviour<OrderBoardManager>.Instance.ChangeOrder(order, newModel);

				order = newModel;
				UpdateView();
				SetActiveToggle(true);
				if (onSelect != null) onSelect(this);

				// アンロック解除フラグを付ける
				SingletonBehaviour<GameController>.Instance.Facilities.OrderBoard.UpdateNextExpansion();
			};
		}
	}


	private void SetMoneyLabel(MstOrder mstOrder)
	{
		if (moneyLabel != null)
		{
			if (Evt.Instance.IsOrderFever)
			{
				moneyLabel.color =  campaignColor;
				// During the campaign, the adjusted amount is shown in the campaign colour.
				moneyLabel.text = Evt.Instance.GetCampaignMoney(mstOrder.money).ToString();
			}
			else
			{
				moneyLabel.color = Color.black;
				moneyLabel.text = mstOrder.money.ToString();
			}
		}
	}
}
