/*
 * Singleton front for the player's order board. It holds one OrderCollection, built by Initialize
 * or rebuilt by ReloadIndex, and forwards add, remove, lookup and special-order queries to it.
 * These forwarding calls need IsInitialized to be true first. It also spawns the truck, which
 * stays hidden during the tutorial until the tutorial state passes a threshold.
 */
using System.Collections;
using System;
using UnityEngine;
using UniRx;

public class OrderBoardManager : SingletonBehaviour<OrderBoardManager>
{
	[SerializeField]
	private Prefab truckPrefab;
	private OrderCollection orderCollection;

	public bool IsInitialized {
		get { return orderCollection != null; }
	}

	public void Initialize (OrderModel[] models)
	{
		orderCollection = new OrderCollection (models);
		orderCollection.AddEmptyOrders ();
	}

	public Truck GenerateTruck ()
	{
		Truck truck = SingletonBehaviour<IngameTerritory>.Instance.Instantiate<Truck> (truckPrefab);
		if (!IsTutorialTruckAppear ()) {
			truck.gameObject.SetActive (false);
		} else {
			OrderModel order = SingletonBehaviour<OrderBoardManager>.Instance.GetCompleteOrder ();
			truck.Initialize (order);
		}
		return truck;
	}

	public void ReloadIndex (Action onSuccess = null)
	{
		OrderModel
			.Load (SingletonBehaviour<GameController>.Instance.User).Subscribe (newOrders => {
				orderCollection.Clear ();
				orderCollection = new OrderCollection (newOrders);
				orderCollection.AddEmptyOrders ();
				if (onSuccess != null) {
					onSuccess ();
				}
			});
	}

	public void RankUpReload ()
	{
		StartCoroutine (ReloadRoutine ());
	}

	private IEnumerator ReloadRoutine ()
	{
		yield return new WaitForSeconds (2.0f);
		ReloadIndex ();
	}

	public void AddOrder (OrderModel order)
	{
		orderCollection.Add (order);
	}

	public void RemoveOrder (OrderModel order)
	{
		orderCollection.Remove (order);
	}

	public OrderModel FindOrInitializeByIndex (int index)
	{
		return orderCollection.FindOrInitializeByIndex (index);
	}

	public OrderModel GetCompleteOrder ()
	{
		return orderCollection.GetCompleteOrder ();
	}

	public void ChangeOrder (OrderModel beforeOrder, OrderModel newOrder)
	{
		orderCollection.Remove (beforeOrder);
		orderCollection.Add (newOrder);
	}

	public OrderModel GetKingOrder ()
	{
		return orderCollection.GetKingOrder ();
	}

	public PrincessOrderModel GetPrincessOrder ()
	{
		return orderCollection.GetPrincessOrder ();
	}

	private bool IsTutorialTruckAppear ()
	{
		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial) {
			// Outside the tutorial the truck always appears. Inside it the state must exceed 1800,
			// so 1800 hides the truck and 1801 shows it; a missing state counts as 0.
			int tutorialDone = 1800;
			var curretStatus = (int)IngameController.Instance.User.tutorialState.GetValueOrDefault();
			return (tutorialDone < curretStatus);
		}
		return true;
	}
}
