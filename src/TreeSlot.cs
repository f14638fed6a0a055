/*
 * Shows a tree's growth stages and hands taps and chop-time handling to its facility. Utilize sets
 * the recipe, the start time and an empty end time itself, then calls SetRemainingTimer and
 * OnUtilize directly. Progress and completion events then pick which single stage object to show.
 * Collecting plays the reap effect and increments the facility's collected count.
 */
using UnityEngine;

public class TreeSlot : FacilitySlot
{
	[SerializeField]
	private GameObject[] viewLevels;

	public override void Start()
	{
		base.Start();
		UpdateView();

		UpdateOrders();
	}

	public override void OnTap(bool isHome)
	{
		facility.OnTap(isHome);
	}

	public override bool Collect()
	{
		// A withered tree yields nothing and Collect reports false.
		if (facility.Model.IsWithered) {
			return false;
		}
		return base.Collect();
	}

	public override bool Utilize(MstItemRecipe mstItemRecipe, AvatarModel avatarModel, System.Action<bool> onUseDiamondOk)
	{
		facilitySlotModel.MstItemRecipe = mstItemRecipe;
		facilitySlotModel.startAt = GameTime.Now;
		// The end time is cleared before SetRemainingTimer runs.
		facilitySlotModel.SetEndAt(null);

		SetRemainingTimer();

		OnUtilize(mstItemRecipe, null);

		return true;
	}

	protected override void OnUtilize(MstItemRecipe mstItemRecipe, AvatarModel avatarModel)
	{
		status = ViewStatus.Utilizing;
		UpdateView();
	
		UpdateOrders();
	}

	protected override void OnProgress ()
	{
		UpdateView ();

		UpdateOrders ();
	}

	protected override void OnCompleted()
	{
		
		// Completion is marked on both the view status and the model before the facility is
		// notified.
		status = ViewStatus.Completed;
		facilitySlotModel.completed = true;
		UpdateView();

		UpdateOrders();
		HideToolTip();
		facility.OnProduceCompleted();
		
	}

	protected override void OnChopTime(int needCrystal, System.Action<int, Vector3> applyMethod)
	{
		var treeFacility = facility as TreeFacility;
		treeFacility.OnChopTime(needCrystal, applyMethod);
	}


	protected override void OnCollected()
	{
		base.OnCollected();

		var eff = Util.InstantiateTo(gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("ReapWheat"));
		var wheat = eff.GetComponent<ReapWheatEffect>();
		var notHiddenGameObject = viewLevels[3];
		notHiddenGameObject.SetActive(true);
		wheat.Initialize(notHiddenGameObject.GetComponentInChildren<SpriteRenderer>().sprite);
		notHiddenGameObject.SetActive(false);

		UpdateView();

		UpdateOrders();



		// 建物情報を更新
		facility.Model.totalCollected++;


	}

	void UpdateView()
	{
		int only_number = -1;
		if (IsCompleted) {
			only_number = viewLevels.Length - 1;
		} else if (IsUtilizing) {
			var r = counter.ProgressRate();
			// This rate is not capped below 1.0. With four levels a rate of 0.5 shows index 1, and
			// a rate of 1.0 shows index 3, the same level as the completed state.
			only_number = (int)((float)(viewLevels.Length - 1) * 1.0f * r);
		}
		for (int i = 0; i < viewLevels.Length; i++) {
			viewLevels[i].SetActive(only_number == i);
		}
	}

	protected override void UpdateOrders()
	{
		// One above the facility's order, so the tree draws over the facility's sprites in the
		// same layer.
		var orderInLayer = facility.OrderInLayer + 1;
		SetOrderInLayer(orderInLayer);
		SetZOrder(0);
	}

	public override void CloseAllRetainUI()
	{
		base.CloseAllRetainUI();
	}
}
