/*
 * Moves a farm stock slot around its farm's walk area while producing, and holds it still while
 * hungry or while its progress view is open. SetStatus is the single state switch. It fires the
 * matching animator trigger, picks a random target for Walk and arms a two-second timer for Idle.
 * For Hungry and Wait it disables the component so Update stops. Update alternates Walk and Idle,
 * moving toward the target and refreshing facing and sorting each frame. Target picking and drop
 * clamping both read the farm's FreeWalkArea and the TerritorySettings grid conversions.
 */
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(Animator))]
public class StockSlot : FacilitySlot
{
	enum StockStatus
	{
		Hungry,
		Walk,
		Idle,
		Wait,
	}

	[ReadOnlyField]
	[SerializeField]
	int sortingOrder;

	[SerializeField]
	private float speed = 1.0f;
	private Move2DUniformLinear move2d;
	private readonly Vector3 utilizingViewOffset = new Vector3(0.0f, 20.0f, 0.0f);

	const float animChangeSeconds = 2.0f;
	[ReadOnlyField]
	[SerializeField]
	StockStatus stockStatus;

	[ReadOnlyField]
	[SerializeField]
	float idleTimer;

	FacilityModel.Direction prevDirection;
	[SerializeField]
	private string moveTapSE = string.Empty;

	public Vector2 MoveTarget { get { return move2d.Target; } }

	// Use this for initialization
	void Awake ()
	{
		// Built in Awake because Start, RestorePosition and SetStatus all use move2d.
		move2d = new Move2DUniformLinear (transform, speed, Move2DBase.Mode.Local);
	}

	public override void Start ()
	{
		base.Start();

		// Waiting and Completed both start hungry, and a slot still producing starts walking. Any
		// other status leaves the state unchanged.
		switch (facilitySlotModel.UtilizeStatus) {
		case FacilitySlotModel.Status.Waiting:
		case FacilitySlotModel.Status.Completed:
			SetStatus (StockStatus.Hungry);
			break;
		case FacilitySlotModel.Status.Utilizing:
			SetStatus (StockStatus.Walk);
			break;
		}

		UpdateOrders();
		prevDirection = facility.Direction;
	}

	public void RestorePosition()
	{
		transform.localPosition = GetRandomTargetPos();
		move2d.SetTarget(transform.localPosition);
		// Picks back or front facing with even odds: values 500 to 999 face back and 0 to 499 face
		// front.
		var val = UnityEngine.Random.Range(0, 1000);
		if (val >= 500) {
			SetBack();
		} else {
			SetFront();
		}
		UpdateOrders();
	}

	protected override void UpdateOrders()
	{
		SetOrderInLayer (facility.OrderInLayer);

		var zOrder = facility.CalculateZOrder (transform.position, false);
		SetZOrder (zOrder);
	}

	protected override void SetOrderInLayer (int order)
	{
		sortingOrder = order;
		base.SetOrderInLayer (sortingOrder);
	}

	// Update is called once per frame
	void Update ()
	{
		if (stockStatus == StockStatus.Walk) {
			// The direction is compared with the previous frame's value, so a change of the farm's
			// direction triggers exactly one new target.
			if (prevDirection != facility.Direction) {
				move2d.SetTarget(GetRandomTargetPos());
			}
			prevDirection = facility.Direction;
			if (!move2d.IsArrivedTarget) {
				move2d.BeforeUpdate();
				move2d.Update();
				UpdateDirection();
				UpdateOrders();
				// Arrival is checked again after moving, so Idle begins on the same frame the
				// target is reached.
				if (move2d.IsArrivedTarget) {
					SetStatus(StockStatus.Idle);
				}
			}
		} else if (stockStatus == StockStatus.Idle) {
			idleTimer -= Time.deltaTime;
			if (idleTimer <= 0.0f) {
				SetStatus(StockStatus.Walk);
			}
		}
	}

	protected override void OnChopTime(int needCrystal, System.Action<int, Vector3> applyMethod)
	{
		base.OnChopTime(needCrystal, applyMethod);
	}

	protected override void OnUtilize (MstItemRecipe mstItemRecipe, AvatarModel avatarModel)
	{
		base.OnUtilize (mstItemRecipe, avatarModel);

		// tutorial event complete
		SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();

		SetStatus(StockStatus.Walk);
	}

	protected override void OnCompleted()
	{
		base.OnCompleted();

		// tutorial event complete
		SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();

		SetStatus(StockStatus.Hungry);
	}

	private void OnUtilizeingViewDisappeared()
	{
		if (IsUtilizing) {
			SetStatus(StockStatus.Walk);
		}
	}

	public override void OnTap(bool isHome)
	{
		if (!isHome) {
			return;
		}

		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial
			&& SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial.eventTag == "BuyChicken") {
			return;
		}
		// Waiting and Completed pass the tap to the facility; only a producing slot shows its own
		// progress view.
		switch (status) {
		case ViewStatus.Waiting:
			facility.OnTap (isHome);
			break;
		case ViewStatus.Utilizing:
			if (!string.IsNullOrEmpty(moveTapSE)) {
				SingletonBehaviour<SoundManager>.Instance.PlaySound(moveTapSE, 0);
			}
			base.OnTap (isHome);
			utilizingView.SetOffset(utilizingViewOffset);
			utilizingView.onDisappeared = OnUtilizeingViewDisappeared;
			// Wait disables Update, so the slot stays put until the progress view disappears.
			// OnUtilizeingViewDisappeared then resumes walking if production is still running.
			SetStatus(StockStatus.Wait);
			break;
		case ViewStatus.Completed:
			facility.OnTap (isHome);
			break;
		}
	}

	public override void CloseAllRetainUI ()
	{
		base.CloseAllRetainUI ();

		facility.CloseAllRetainUI ();
	}

	private void SetStatus(StockStatus nextSta)
	{
		stockStatus = nextSta;
		switch (stockStatus) {
			case StockStatus.Hungry:
				animator.SetTrigger("Hungry");
				break;
			case StockStatus.Walk:
				animator.SetTrigger("Walk");
				break;
			case StockStatus.Idle:
			case StockStatus.Wait:
				animator.SetTrigger("Idle");
				break;
		}

		if (stockStatus == StockStatus.Walk) {
			move2d.SetTarget(GetRandomTargetPos());
		}
		if (stockStatus == StockStatus.Idle) {
			idleTimer = animChangeSeconds;
		}

		if (stockStatus == StockStatus.Hungry || stockStatus == StockStatus.Wait) {
			enabled = false;
		} else {
			enabled = true;
		}
	}

	private void UpdateDirection()
	{
		var vel = move2d.Velocity;

		// Movement under 0.01 in x keeps the current facing, so mostly vertical moves do not flip
		// the sprite. Moving right shows the back and moving left shows the front.
		if (Mathf.Abs(vel.x) >= 0.01f) {
			var isVelRight = move2d.Velocity.x > 0;
			if (isVelRight) {
				SetBack();
			} else {
				SetFront();
			}
		}
	}

	public void AdjustDropPosition()
	{
		var farmFacility = facility as StockFarmFacility;
		var walkArea = farmFacility.GetComponent<FreeWalkArea>();
		Vector3 areaBase = walkArea.LocalAreaBase; // base area
		Vector3 areaSize = walkArea.LocalAreaSize; // size of the area
		var gridBase = TerritorySettings.gridBase; // grid offset from lefttop

		// 外枠に少し設けるマージン
		var marginLeft   = 10f;
		var marginTop    = 10f;
		var marginRight  = areaSize.x - 10f;
		var marginBottom = areaSize.y - 10f;

		// The position is made relative to the area base and shifted by the grid base before
		// conversion. These offsets are reversed after clamping, and z is kept.
		var position = transform.localPosition - areaBase;

		var uvMap = TerritorySettings.transformToUV(position + gridBase);
		var adjustedU = Mathf.Clamp(uvMap.x, marginLeft,  marginRight);
		var adjustedV = Mathf.Clamp(uvMap.y, marginTop, marginBottom);

		var ajustedPosition = TerritorySettings.transformToXY(adjustedU, adjustedV) + areaBase - gridBase;
		ajustedPosition.z = transform.localPosition.z;

		transform.localPosition = ajustedPosition;

		if (farmFacility.Direction == FacilityModel.Direction.Back) {
			SetBack();
		}

		// Setting the target to the dropped position stops any walk toward the old target.
		move2d.SetTarget(transform.localPosition);
	}

	private Vector2 GetRandomTargetPos()
	{
		var farmFacility = facility as StockFarmFacility;
		var targetPosList = new System.Collections.Generic.List<Vector2>();

		// Gathers the current targets of every stock slot in the farm, this one included, in world
		// space. They are passed to the walk area along with the farm transform.
		foreach (var hoge in farmFacility.Slots.ConvertAll((FacilitySlot s) => s.gameObject)) {

			if(hoge == null){
				continue;
			}

			var stockSlot = hoge.GetComponent<StockSlot>();

			if(stockSlot == null) {
				continue;
			}

			targetPosList.Add(farmFacility.transform.TransformPoint(stockSlot.MoveTarget));

		}
		var walkArea = farmFacility.GetComponent<FreeWalkArea>();

		if (walkArea == null) {
			// Without a FreeWalkArea the slot keeps its current position as the target.
			return transform.localPosition;
		}

		return walkArea.GetRandomTargetPos(targetPosList, farmFacility.transform);
	}

	public override void MoveStart()
	{
		base.MoveStart();
		UpdateOrders();
	}

	public override void MoveEnd()
	{
		base.MoveEnd();
		UpdateOrders();
	}

	public void DropStart()
	{
		enabled = false;
		collider2D.enabled = false;

		// A very high sorting order draws the dragged slot above renderers with lower orders in
		// the same sorting layer.
		int orderInLayer = 32000;
		SetOrderInLayer(orderInLayer);
	}
}
