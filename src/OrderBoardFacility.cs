/*
 * Runs the order board facility and its delivery truck. A coroutine refreshes the board once per
 * second. On each pass it shows or hides every sheet slot according to the order at the same
 * index, and then checks the princess order for a day change or a failed state. A tap on the
 * facility or on the truck goes to OpenOrReceive. That method collects the completed order when
 * the truck has arrived and otherwise opens the board window, sometimes after a supplemental
 * tutorial. Restore must create the truck before any tap or tutorial event, because those paths
 * use it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 수주 게시판
/// </summary>
public class OrderBoardFacility : FacilityBase
{
	#region json fields
	/// <summary>
	/// Slot i shows the order at index i. Root shows or hides the whole slot, while appeared and
	/// possible are switched on one at a time to mark whether the order can be filled now.
	/// </summary>
	[SerializeField] private Sheet[] sheets = new Sheet[12];
	[Serializable]
	public struct Sheet
	{
		public GameObject root;
		public GameObject appeared;
		public GameObject possible;
	}
	#endregion
	
	/// <summary>
	/// Stays null until CreateTruckRoutine runs. OpenOrReceive and the tutorial handlers read it
	/// directly.
	/// </summary>
	Truck truck;
	/// <summary>
	/// Set while the board window is open, so a second tap does not open another window.
	/// </summary>
	OrderBoardWindow window;
    readonly float updateInterval = 1f;

	public override void Start()
	{
		base.Start();
		StartCoroutine(UpdateOrderSheet());
	}

	public override void OnTap(bool isHome)
	{
		base.OnTap(isHome);
		if (!isHome)
		{
			return;
		}

		OpenOrReceive();
	}

	public override void Restore()
	{
		// Runs as a coroutine so that truck creation can wait for the order manager to finish
		// initializing.
		StartCoroutine(CreateTruckRoutine());
	}

	private IEnumerator CreateTruckRoutine()
	{
		var manager = OrderBoardManager.Instance;
		while (!manager.IsInitialized) yield return null;

		var truck = manager.GenerateTruck();
		this.truck = truck;
		// Tapping the truck does the same thing as tapping the facility.
		truck.onTap = OpenOrReceive;
		truck.onShipComplete = OnShipComplete;
	}

	public void OpenOrReceive()
	{
		// The UI is locked while the truck collects, and the callback passed to Collect unlocks
		// it.
		if (truck.ActionState == Truck.ActionStateType.Arrived)
		{
			var order = OrderBoardManager.Instance.GetCompleteOrder();
			UIManager.Instance.Lock(UIManager.LockType.Transparent);
			truck.Collect(order, () => UIManager.Instance.Unlock());
		}
		else
		{
			if (window != null)
			{
				return;
			}

			// During a tutorial the board opens only when the truck is decidable.
			if (TutorialManager.Instance.InTutorial &&
				!truck.IsDecidable)
			{
				return;
			}

			// The tutorial state is read before and after the supplemental step. If the step was
			// not incomplete before but is incomplete afterwards, the order indices are reloaded
			// before the window opens. The last argument is true only outside a tutorial and at or
			// above the princess order rank.
			var before = TutorialManager.Instance.Supplemental(SupplementalTutorialModel.Categories.PrincessOrder).IsIncompleted;
			TutorialManager.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.PrincessOrder,() =>
			{
				var after = TutorialManager.Instance.Supplemental(SupplementalTutorialModel.Categories.PrincessOrder).IsIncompleted;
				if (!before && after != false)
				{
					OrderBoardManager.Instance.ReloadIndex(() =>
					{
						window = UIManager.Instance.PresentUI<OrderBoardWindow>("OrderBoardWindow");
						window.Initialize(truck);
					});
				}
				else
				{
					window = UIManager.Instance.PresentUI<OrderBoardWindow>("OrderBoardWindow");
					window.Initialize(truck);
				}
			},!TutorialManager.Instance.InTutorial && //쳉튜리얼 미수행 후 트럭이 들리는 경우가 있음 예: 게임 이용정보에서 스킵한 경우 
				!(GameController.Instance.User.RankLevel < PrincessOrderModel.activateRankLevel)); 
		}
	}

	IEnumerator UpdateOrderSheet()
	{
		while (!OrderBoardManager.Instance.IsInitialized)
		{
			yield return null;
		}

		// Unity's overloaded equality makes this false once the component is destroyed, which ends
		// the loop.
		while (this != null)
		{
			for (var i = 0; i < sheets.Length; i++)
			{
				var order = OrderBoardManager.Instance.FindOrInitializeByIndex(i);

				if (order.IsPrincessOrder)
				{
					var princessOrder = (order as PrincessOrderModel);
					// A princess order appears only at or above the activation rank and only while
					// it has not failed.
					var isAppeared = GameController.Instance.User.RankLevel >= PrincessOrderModel.activateRankLevel && !princessOrder.IsFailed;
					sheets[i].root.SetActive(isAppeared);
					// With no products the slot stays visible, but its appeared and possible
					// objects are left as they were.
					if (!isAppeared || princessOrder.products == null)
					{
						continue;
					}
					
					var isPossible = princessOrder.princessOrderState == PrincessOrderModel.States.Activated && princessOrder.IsPossible(GameController.Instance.CostumeInventory);
					sheets[i].appeared.SetActive(!isPossible);
					sheets[i].possible.SetActive(isPossible);
				}
				else
				{
                    var isAppeared = !order.IsDisAppeared && (order.IsKingOrder || order.IsEnabled);
                    sheets[i].root.SetActive(isAppeared);
                    if (!isAppeared)
                    {
                        continue;
                    }

					var isCheck = order.IsEnabled && order.IsPossible(GameController.Instance.Items);
					sheets[i].appeared.SetActive(!isCheck);
                    sheets[i].possible.SetActive(isCheck);
				}
			}
			princessOrderRoutine();
			yield return new WaitForSeconds(updateInterval);
		}
	}

	/// <summary>
	/// Does nothing below the activation rank or when no princess order exists. Otherwise it resets
	/// the daily delivered count when the day changes. If the order has failed to recover, it
	/// builds a new one asynchronously and swaps it in through ChangeOrder.
	/// </summary>
	private void princessOrderRoutine()
	{
		if(GameController.Instance.User.RankLevel < PrincessOrderModel.activateRankLevel)
			return;

		var princessOrder = OrderBoardManager.Instance.GetPrincessOrder();
		if(princessOrder == null)
			return;

		//당일 만료시간 지나면 만료횟수 초기화 & 공주도 갈아준다
		princessOrder.resetTodayDeliveredCountInChangeDay();
		if (princessOrder.IsFailedToRecover)
		{
			PrincessOrderModel.Create((newOrder)=> OrderBoardManager.Instance.ChangeOrder(princessOrder,newOrder));
		}
	}

	/// <summary>
	/// Passes ship completion on only while the window is open.
	/// </summary>
	private void OnShipComplete()
	{
		if (window != null)
		{
			window.OnShipComplete();
		}
	}

	#region tutorial interface
	/// <summary>
	/// Event tags not listed here are ignored.
	/// </summary>
	public void OnEnterTutorial(TutorialEvent e)
	{
		switch (e.tutorial.eventTag)
		{
			case "ComeupTruck":
			{
					// The truck ships while input is locked and the camera follows it. The
					// temporary handler marks it Collected, unlocks input, advances the tutorial
					// and then puts back the normal handler.
					truck.gameObject.SetActive(true);
					truck.ForceChangeAction(Truck.ActionStateType.Ship, "TruckTutorial");
					truck.ForceChangeAction(Truck.ActionStateType.Ship, "AvaTruckTutorial");
					truck.onShipComplete = () =>
					{
                        if(truck == null)
                        {
                            return;
                        }
						truck.ForceChangeAction(Truck.ActionStateType.Collected, "Collected");
						IngameController.Instance.UnlockInput();
						TutorialManager.Instance.CompleteOneStep();

						truck.onShipComplete = OnShipComplete;
					};
					IngameController.Instance.LockInput();
					IngameCamera.Instance.FocusTo(truck.transform, null);
				}
				break;
			case "CarryOrder":
				{
					// Enabling the collider makes the truck tappable. If it cannot be decided yet,
					// the indicator waits for the next ship completion through a handler that runs
					// once.
					truck.collider2D.enabled = true;
					if (truck.IsDecidable)
					{
						TutorialManager.Instance.PushFieldIndicator(truck.gameObject, new Vector3(0, 25f, 0));
					}
					else
					{
						truck.onShipComplete = () =>
						{
                            if(truck == null)
                            {
                                return;
                            }
							TutorialManager.Instance.PushFieldIndicator(truck.gameObject, new Vector3(0, 25f, 0));
							truck.onShipComplete = OnShipComplete;
						};
					}
				}
				break;
			case "BuyFeedMill":
				{
					TutorialManager.Instance.LockAllFieldObjectWithoutTarget();
				}
				break;
		}
	}

	/// <summary>
	/// Leaving a tutorial event needs no cleanup here.
	/// </summary>
	public void OnExitTutorial(TutorialEvent e)
	{
	}
	#endregion
}
