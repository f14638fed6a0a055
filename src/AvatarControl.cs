using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// Older copies of ActionStatus, ActionGroup and ComStatus: the build takes CommonEnum.cs's, which fit every caller.
#if AVATARCONTROL_OLD_ENUMS
/// <summary>
/// 行動
/// </summary>
[System.Serializable]
public enum ActionStatus
{
	/// <summary>
	/// The numeric value of each member is its index in actStateTable in Awake, so new members must
	/// be added in the same position there.
	/// </summary>
	Invalid,		//無効
	Wait,			//待機
	Walk,			//移動
	LeaveFacility,	//施設脱出
	EnterFacility,	//施設進入
	WorkingFacility,//施設作業
	WorkingFacility2,//施設作業
	WorkingFacility3,//施設作業
	Preasure, 		//「おやさいのめ」のプレイ→重複禁止
	Sleep,			//ねむっている→重複禁止
	Invisible,		//見えない：海へ出る直前
	Totter,			//よろめき：出航の瞬間
}

/// <summary>
/// アクショングループ
/// </summary>
[System.Serializable]
public enum ActionGroup
{
	CanTap,			//タップ可能行動
	Working,		//労働行動
	EnterFacility,  //施設進入行動
	LeaveFacility,  //施設退場行動
	Unique,			//重複禁止
}

/// <summary>
/// コントロール
/// </summary>
[System.Serializable]
public enum ComStatus
{
	/// <summary>
	/// The numeric value of each member is its index in comStateTable in Awake, so the order here
	/// and there must match.
	/// </summary>
	Invalid,		//無効
	GotoWalk,		//歩いて移動中
	ReturnWalk,		//歩いて戻り中
	GotoSchool,		//学校(まで歩く)
	ReturnSchool,	//学校(から戻ってくる)
	LeaveMyHouse,	//マイハウスから出発
	EnterMyHouse,	//おうちへ帰る
	PlowField,		//耕地
	VisitedNeighbor,//ご近所さん訪問
	Nursery,		//保育
	Construct,		//建築中
	StockFarm,		//牧場
	FeedMill,		//飼料工場
	Manufacturer,	//工場
	Apparel,		//服飾
	Amusement,		//エンタメ施設

	EnterFacility,	//施設進入行動
	LeaveFacility,	//施設退場行動

	VisitedShopper,	//買い物に来訪中の人
	GoToShopping,	//お買い物へ
	ReturnShopping,	//おかえりなさい

	GotoTutor,		//教育へ
	LeaveTutor,		//教育施設（収容施設）脱出
	ReturnTutor,	//教育から帰ってくる

	MaidWalk,		//世話を焼きに行く

	GotoPraingBaby, //ベビーを褒めに行く
	WaitPraingBaby, //ベビーを褒める待機中
	ReturnPraingBaby, //ベビーを褒めて帰ってくる

	GotoTrain,		//列車(に乗りに行く)
	EnterTrain,		//列車（に進入)
	ReturnTrain,	//列車(から降りてくる)
	LeaveTrain,		//列車（から降りる）
}
#endif

/// <summary>
/// AvatarController.
/// </summary>
public class AvatarControl : FieldObject
{
	/// <summary>
	/// コントロール
	/// </summary>
	[System.Flags]
	private enum ComInput
	{
		/// <summary>
		/// Direction bits only matter together with FacilityAction, where Down picks the second
		/// work animation. Inputs are combined per frame and cleared every frame.
		/// </summary>
		Invalid			= 0,
		Up				= 1 << 0,
		Down			= 1 << 1,
		Left			= 1 << 2,
		Right			= 1 << 3,
		Walk			= 1 << 4,
		FacilityAction	= 1 << 5,
		EnterFacility	= 1 << 6,
		LeaveFacility	= 1 << 7,
	}

	/// <summary>
	/// コントロール
	/// </summary>
	private enum ComSignal
	{
		Reset,
	}

	/// <summary>
	/// Direction Threshold.
	/// </summary>
	private const float DirectionThreshold = 0.1f;

	/// <summary>
	/// Epsilon.
	/// </summary>
	private const float epsilon = 0.5f;

	/// <summary>
	/// Square Epsilon.
	/// </summary>
	private const float sqrEpsilon = 0.25f;

	/// <summary>
	/// BoneRef.
	/// </summary>
	private AvatarBoneReference boneReference;

	/// <summary>
	/// Front AvatarAnimation.
	/// </summary>
	[SerializeField]
	private AvatarAnimationControl frontAnim;

	/// <summary>
	/// Back AvatarAnimation.
	/// </summary>
	[SerializeField]
	private AvatarAnimationControl backAnim;

	/// <summary>
	/// Moving is.
	/// </summary>
	[SerializeField, ReadOnlyField]
	private bool isMoving;

	/// <summary>
	/// ActionStatus.
	/// </summary>
	[SerializeField, ReadOnlyField]
	private ActionStatus actStatus = ActionStatus.Wait;

	/// <summary>
	/// Previous ActionStatus.
	/// </summary>
	[SerializeField, ReadOnlyField]
	private ActionStatus prevActStatus = ActionStatus.Wait;

	/// <summary>
	/// ComStatus.
	/// </summary>
	[SerializeField, ReadOnlyField]
	private ComStatus comStatus;

	/// <summary>
	/// Direction Status.
	/// </summary>
	[SerializeField, ReadOnlyField]
	private DirectionStatus dirStatus = new DirectionStatus();

	/// <summary>
	/// Previous Direction Status.
	/// </summary>
	[SerializeField, ReadOnlyField]
	private DirectionStatus prevDirStatus = new DirectionStatus();

	/// <summary>
	/// ActionState Table.
	/// </summary>
	private ActionStateBase[] actStateTable;

	/// <summary>
	/// ComState Table.
	/// </summary>
	private ComStateBase[] comStateTable;

	/// <summary>
	/// Move State Table.
	/// </summary>
	private Move2DBase[] moveStateTable;

	/// <summary>
	/// AvatarModel.
	/// </summary>
	private AvatarModel modelData;

	/// <summary>
	/// Atlas.
	/// </summary>
	private AvatarAtlas atlas;

	/// <summary>
	/// Facility.
	/// </summary>
	[SerializeField, ReadOnlyField]
	private FacilityBase facility;

	/// <summary>
	/// Path Parts Renderer.
	/// </summary>
	private AvatarPartsRenderer partsRenderer;

	/// <summary>
	/// Assign Property.
	/// </summary>
	private AssignProperty assignProperty;

	/// <summary>
	/// ComControl.
	/// </summary>
	private ComControl comControl;

	/// <summary>
	/// MoveControl.
	/// </summary>
	private MoveControl moveControl;

	/// <summary>
	/// SortingOrder.
	/// </summary>
	[SerializeField, ReadOnlyField]
	private int sortingOrder;

	/// <summary>
	/// Cached in Awake. Position reads return zero until then.
	/// </summary>
	private Transform cachedTransform = null;
	private float alpha;

	/// <summary>
	/// Reset BoneScale.
	/// </summary>
	public void ResetBoneScale()
	{
		if (boneReference != null) {
			var outScale = Vector3.one;
			boneReference.boneRootFront.transform.localScale = outScale;
			boneReference.boneRootBack.transform.localScale = outScale;
		}
	}

	/// <summary>
	/// Position.
	/// </summary>
	public Vector2 Position
	{
		get
		{
			// Before Awake has cached the transform, this reads as the origin and logs the model
			// name.
			if (null == cachedTransform) {
				Debug.LogWarning("AvatarControl cachedTransform is null.");
				Debug.LogWarning(ModelData.name);
				return Vector2.zero;
			}
			return cachedTransform.position;
		}

		set
		{
			// Keeps the current z, which carries draw order. Only x and y follow the value.
			cachedTransform.position = new Vector3(value.x, value.y, cachedTransform.position.z);
		}
	}

    /// <summary>
    /// IsFront.
    /// </summary>
    public override bool IsFront { get { return dirStatus.IsFront; } }

	/// <summary>
	/// IsLeft.
	/// </summary>
	public bool IsLeft { get { return dirStatus.IsLeft; } }

	/// <summary>
	/// Transparency.
	/// </summary>
	public float Alpha
	{
		get
		{
			return this.alpha;
		}

		set
		{
			this.alpha = value;
			// Writes alpha into every SpriteRenderer returned for this object. Each assignment
			// walks them all again.
			foreach (var sprite in Util.GetAllComponents<SpriteRenderer>(gameObject)) {
				var color = sprite.color;
				color.a = this.alpha;
				sprite.color = color;
			}
		}
	}

	/// <summary>
	/// Facility.
	/// </summary>
	public FacilityBase Facility
	{
		get { return this.facility; }
		set { this.facility = value; }
	}

	/// <summary>
	/// ActStatus.
	/// </summary>
	public ActionStatus ActStatus { get { return actStatus; } }

	/// <summary>
	/// ComStatus.
	/// </summary>
	public ComStatus ComStatus { get { return comStatus; } }

	/// <summary>
	/// ActionState.
	/// </summary>
	public ActionStateBase ActState{ get { return actStateTable[(int)actStatus]; } }

	/// <summary>
	/// ActionState.
	/// </summary>
	public ComStateBase ComState{ get { return comStateTable[(int)comStatus]; } }

	/// <summary>
	/// ActionState.
	/// </summary>
	public Move2DBase MoveState { get { return isMoving ? moveStateTable[1] : moveStateTable[0]; } }

	/// <summary>
	/// ModelData.
	/// </summary>
	public AvatarModel ModelData { get { return modelData; } }

	/// <summary>
	/// ID.
	/// </summary>
	public int Id { get { return (int)ModelData.id; } }

	/// <summary>
	/// Atlas.
	/// </summary>
	public AvatarAtlas Atlas { get { return atlas; } }

	/// <summary>
	/// PartsRenderer.
	/// </summary>
	public AvatarPartsRenderer PartsRenderer { get { return partsRenderer; } }

	/// <summary>
	/// CurrentAnimatorController.
	/// </summary>
	public RuntimeAnimatorController CurrentAnimatorController { get { return frontAnim.GetCurrentAnimatorController(); } }

	/// <summary>
	/// OnReady.
	/// </summary>
	public System.Action onReady
	{
		set
		{
			var callback = value;
			// A ready avatar runs the callback immediately. Otherwise it replaces the atlas's
			// packed callback. A null value is ignored either way.
			if (this.IsReady) {
				if (null != callback) {
					callback.Invoke();
				}
			}
			else {
				if (null != callback) {
					this.atlas.PackedCallback = callback;
				}
			}
		}
	}

	/// <summary>
	/// Ready Flag.
	/// </summary>
	public bool IsReady
	{
		get
		{
			// Requires model data, an atlas and a packed atlas. InitializeHituji avatars never
			// satisfy it.
			return modelData != null && atlas != null && atlas.IsReady;
		}
	}

	/// <summary>
	/// ArriveToHome.
	/// </summary>
	public System.Action<AvatarControl> onArrivedToHome;

	/// <summary>
	/// ArriveTargetFacility.
	/// </summary>
	public System.Action<AvatarControl> onArrivedTargetFacility;

	/// <summary>
	/// ArriveFromFacility.
	/// </summary>
	public System.Action<AvatarControl> onArrivedFromFacility;

	/// <summary>
	/// Tap Trigger.
	/// </summary>
	public System.Action<bool, AvatarControl> extraTapTrigger;

	/// <summary>
	/// Awake.
	/// </summary>
	void Awake()
	{
		cachedTransform = gameObject.transform;
		Alpha = 1f;
		boneReference = GetComponent<AvatarBoneReference>();

		// Setup ActionState.
		actStateTable = new ActionStateBase[] {
			null,
			new ActionStateWait(this),
			new ActionStateWalk(this),
			new ActionStateLeaveFacility(this),
			new ActionStateEnterFacility(this),
			new ActionStateWorkingFacility(this),
			new ActionStateWorkingFacility2(this),
			new ActionStateWorkingFacility3(this),
			new ActionStatePreasure(this),
			new ActionStateSleep(this),
            new ActionStateInvisible(this),
            new ActionStateTotter(this),
		};
		
		// Check ActionStateTable.
		if (actStateTable.Length != (int)ActionStatus.StatusCount) { // 現在の行動の定義数
			// 12 is the member count of ActionStatus. Index 0 stays null for Invalid.
			Debug.LogError("Error: actStateTable is corrupted.");
		}

		// Setup ComState.
		comStateTable = new ComStateBase[] {
			null,
			new ComStateGotoWalk(this),
			new ComStateReturnWalk(this),
			new ComStateGotoSchool(this),
			new ComStateReturnSchool(this),
			new ComStateLeaveMyHouse(this),
			new ComStateEnterMyHouse(this),
			new ComStatePlowField(this),
			new ComStateVisitedNeighbor(this),
			new ComStateNursery(this),
			new ComStateConstruct(this),
			new ComStateStockFarm(this),
			new ComStateFeedMill(this),
			new ComStateManufacturer(this),
			new ComStateApparel(this),
			new ComStateAmusement(this),
			new ComStateEnterFacility(this),
			new ComStateLeaveFacility(this),
			new ComStateVisitedShopper(this),
			new ComStateGotoShopping(this),
			new ComStateReturnShopping(this),
			new ComStateGotoTutor(this),
			new ComStateLeaveTutor(this),
			new ComStateReturnTutor(this),
			new ComStateMaidWalk(this),
			new ComStateGotoPraingBaby(this),
			new ComStateWaitPraingBaby(this),
			new ComStateReturnPraingBaby(this),
			new ComStateGotoTrain(this),
			new ComStateEnterTrain(this),
			new ComStateReturnTrain(this),
			new ComStateLeaveTrain(this),
		};

		// Check ComStateTable.
		if (comStateTable.Length != (int)ComStatus.StatusCount) { // コントロールの定義数
			// 32 is the member count of ComStatus. Index 0 stays null for Invalid.
			Debug.LogError("Error: comStateTable is corrupted.");
		}

		// Setup Move2DTable.
		moveStateTable = new Move2DBase[] {
			new Move2DStop(this.transform),
			new Move2DUniformLinear(this.transform), // 直進運動
	    };

		// The control and move helpers are created after the tables because they call back into
		// this avatar's state.
		ComInitialize();
		MoveInitialize();
	}

	/// <summary>
	/// Initialize.
	/// </summary>
	public void Initialize(AvatarModel model, AvatarAtlas atlas)
	{
		modelData = model;
		this.atlas = atlas;

		// Initialize Status.
		dirStatus.Set(true, true);
		prevDirStatus.Set(dirStatus.IsFront, dirStatus.IsLeft);
		// Paired with Release in OnDestroy. Every avatar that initialises with an atlas holds one
		// reference to it.
		atlas.Retain();

		// Setup Script.
		partsRenderer = GetComponent<AvatarPartsRenderer>();
		partsRenderer.Initialize(atlas);
		partsRenderer.SetAgeScale(model.Age);
		// SetSprites runs now if the atlas is already packed. Otherwise it is stored on the atlas
		// and removed again in OnDestroy.
		onReady = this.SetSprites;
		// Syncs isMoving with whatever action is current, so MoveState picks the right entry
		// before the first Update.
		if (ActState != null) {
			this.isMoving = ActState.IsMoveAction;
		}
	}

	/// <summary>
	/// 執事アバター用の初期化
	/// </summary>
	public void InitializeHituji()
	{
		// No atlas is set on this path, so IsReady stays false and onReady callbacks are never run
		// immediately.
		modelData = AvatarModel.Dummy.Butler;

		// Initialize Status.
		dirStatus.Set(true, true);
		prevDirStatus.Set(dirStatus.IsFront, dirStatus.IsLeft);

		// Setup Script.
		partsRenderer = GetComponent<AvatarPartsRenderer>();

		// Replaces the linear-move entry with one at speed 45. This affects every walk of this
		// avatar, since index 1 is the only moving state.
		moveStateTable[1] = new Move2DUniformLinear(this.transform, speed: 45f); // 直進運動
	}

	/// <summary>
	/// OnDestroy.
	/// </summary>
	void OnDestroy()
	{
		// Avatars set up without an atlas skip the release.
		if (null != atlas) {
			atlas.RemovePackedCallback(this.SetSprites);
			atlas.Release();
		}
	}

	/// <summary>
	/// Update.
	/// </summary>
	void Update()
	{
		// Update Timer.
		comControl.timer += Time.deltaTime;

		// Execute.
		ComUpdate();
		// Order matters. ComUpdate has just set this frame's inputs. ActionUpdate turns them into
		// an action, MoveUpdate moves using that action's move state, and DirectionUpdate redraws.
		ActionUpdate();
		MoveUpdate();
		// Forced when the action changed this frame, so the sprite set is refreshed even if
		// front/back did not flip.
		DirectionUpdate(actStatus != prevActStatus);
		if (this.ActState != null) {
			this.ActState.StateUpdate();
		}
		
		// prevActStatus is last frame's action while ActionUpdate runs. ActionUpdate's
		// home-arrival check depends on that.
		prevActStatus = actStatus;
		
		// Set AvatarLayer By Attribute
		ChangeLayerByAttribute();
	}

	/// <summary>
	/// SetSprites.
	/// </summary>
	void SetSprites()
	{
		this.PartsRenderer.SetAvatarSprites();
	}

	/// <summary>
	/// Override. Call by tapping.
	/// </summary>
	public override void OnTap(bool isHome)
	{
		// Only Wait and Walk are tappable. An extra tap trigger replaces the facility's handler
		// and also ends the method, so the rival-territory branch below is skipped.
		if (IsActionGroup(ActionGroup.CanTap)) {
			if (null != extraTapTrigger) {
				extraTapTrigger(isHome, this);
				return;
			}
			else {
				if (null != facility) {
					facility.OnAvatarTap(isHome);
				}
			}
		}

		// ライバル領地にいるアバターなら
		if (!isHome) {
			// Reached for any tap outside the home territory that no extra trigger consumed,
			// whether or not the action is tappable. An avatar known to the AvatarManager opens
			// the rival window, and any other avatar opens the neighbour detail.
			if (null != SingletonBehaviour<AvatarManager>.Instance.FindControlByID(this.Id)) {

				// ウォッチャーさんならならない
				if (IngameController.IsWatcher) {
					return;
				}

				// ライバルアバター「領地に遊びに来ている」
				// 通常のアバターと違って交流詳細系
				//	・あいさつ★
				//	・ほめる★
				//	・おくりもの
				var win = SingletonBehaviour<UIManager>.Instance.PresentUI<OtherTerritoryWindow>("OtherTerritoryWindow");
				win.View.Initialize(this.modelData);
			}
			// ご近所さん訪れ中アバターなら
			else {
				// ご近所さん訪問中アバター「ご近所さんへ訪問中」
				// ライバルアバターと違ってほめるしないので…
				// アバター詳細A >> ビュー2へ遷移
				var win = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarDetailWindow>("AvatarDetailWindow");
				win.View.InitializeNeighbor(this.modelData);
			}
		}
	}

	/// <summary>
	/// Get TerritoryAttribute.
	/// </summary>
	private static TerritoryAttribute GetTerritoryAttribute(Vector2 pos)
	{
		GridUV uv = TerritorySettings.transformToGridPoint(pos);
		return SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(uv);
	}

	/// <summary>
	/// Set Front-Back and Left-Right.
	/// </summary>
	public void SetDirection(bool isFront, bool isLeft)
	{
		dirStatus.Set(isFront, isLeft);
		DirectionUpdate();
	}

	/// <summary>
	/// 自由に動けるかの正常値
	/// </summary>
	/// <returns><c>true</c>, if free move was cained, <c>false</c> otherwise.</returns>
	public bool CanMoveFreely()
	{
		// Outside the home territory this is always true. At home it is false while busy,
		// enjoying, leaving a facility or assigned to a school.
		if (IngameController.IsHome) {
			if (ModelData.IsBusy) {
				return false;
			}
			if (ModelData.IsEnjoying) {
				return false;
			}
			if (comStatus == ComStatus.LeaveFacility) {
				return false;
			}
			if (Facility is SchoolFacility) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// マイハウスから出発
	/// </summary>
	public void StartFromMyHouse(FacilityBase target, float delaySeconds)
	{
		MyHouseFacility myHouse = SingletonBehaviour<FacilityManager>.Instance.Find<MyHouseFacility>(f => f is MyHouseFacility);

		// Facility
		Position = GetMyHouseEntrancePos();
		SetDirection(isFront: true, isLeft: false);
		SetActionStatus(ActionStatus.Invisible);
		// Position is set first because SetTarget with a facility copies the current position as
		// targetPos.
		comControl.SetTarget(target, myHouse, delaySeconds);
		// Set last so LeaveMyHouse.Reset sees the new target and the house as departure.
		SetComStatus(ComStatus.LeaveMyHouse);
	}

	/// <summary>
	/// マイハウスから出発
	/// </summary>
	public void StartFromMyHouse(Vector2 target, float delaySeconds)
	{
		MyHouseFacility myHouse = SingletonBehaviour<FacilityManager>.Instance.Find<MyHouseFacility>(f => f is MyHouseFacility);

		// Position
		Position = GetMyHouseEntrancePos();
		SetDirection(isFront: true, isLeft: false);
		// Starting invisible hides the avatar until the leave state's ChangeAction sets alpha back
		// to 1.
		SetActionStatus(ActionStatus.Invisible); // ActionStatus.Walkだと出発時にチラ付きあり
		comControl.SetTarget(target, myHouse, delaySeconds);
		SetComStatus(ComStatus.LeaveMyHouse);
	}

	public void StartFromTerritoryEntrance(Vector2 target)
	{
		// Fixed world start point. The avatar walks in facing back and to the left.
		var startPos = new Vector3(2908f, -729f);
		Position = startPos;
		SetDirection(isFront: false, isLeft: true);
		SetActionStatus(ActionStatus.Walk);
		comControl.SetTarget(target);
		SetComStatus(ComStatus.GotoWalk);
	}

	/// <summary>
	/// 初期化ごとにマイハウス付近にって指定施設へ移動する
	/// </summary>
	public void MoveToTarget(FacilityBase target)
	{
		SetActionStatus(ActionStatus.Walk);
		comControl.SetTarget(target);
		SetComStatus(ComStatus.GotoWalk);
	}

	/// <summary>
	/// マイハウス付近に移動する
	/// </summary>
	public void MoveToTarget(Vector2 target)
	{
		SetActionStatus(ActionStatus.Walk);
		comControl.SetTarget(target);
		SetComStatus(ComStatus.GotoWalk);
	}

	/// <summary>
	/// ロードアバターのロードの続きから施設ごとにちゃんとした場所に歩く
	/// </summary>
	public void PutToTarget(FacilityBase target)
	{
		// Restores a loaded avatar at the facility's saved spot and resumes the matching facility
		// control. Unknown facility types resume as Invalid.
		Position = target.GetRestoreAvatarPosition(this);
		SetActionStatus(ActionStatus.Wait);
		comControl.SetTarget(target);
		SetComStatus(GetFacilityComStatus(target));
	}

	/// <summary>
	/// ロードアバターのロードの続きから施設ごとにちゃんとした場所に歩く
	/// </summary>
	public void PutToTarget(Vector3 target)
	{
		Position = target;
		SetActionStatus(ActionStatus.Wait);
		comControl.SetTarget(target);
		// A plain position restore runs no control state.
		SetComStatus(ComStatus.Invalid);
	}

	/// <summary>
	/// マイハウスに帰還
	/// </summary>
	public void ReturnToMyHouse(FacilityBase fromFacility, float delaySeconds)
	{
		SetActionStatus(ActionStatus.Wait);
		// The delay is measured against comControl.timer, which SetComStatus resets, so it counts
		// from this call.
		comControl.SetTarget(SingletonBehaviour<FacilityManager>.Instance.MyHouseFacility, fromFacility, delaySeconds);
		SetComStatus(ComStatus.LeaveFacility);
	}

	/// <summary>
	/// 頭が帰還
	/// </summary>
	public void ReturnToHeadPoint(Vector2 waitPoint, FacilityBase fromFacility, float delaySeconds)
	{
		SetActionStatus(ActionStatus.Wait);
		comControl.SetTarget(waitPoint, fromFacility, delaySeconds);
		SetComStatus(ComStatus.LeaveFacility);
	}

	/// <summary>
	/// 帰還完了時に呼ばれる、前提は状態クラスがLeaveBase系統であるか
	/// </summary>
	private void OnArrivedToHome()
	{
		if (null != onArrivedToHome) {
			onArrivedToHome(this);
		}
	}

	/// <summary>
	/// マイハウスから出発していた？
	/// </summary>
	public bool IsAppearedFromMyHouse()
	{
		// True for every control status except LeaveMyHouse.
		return comStatus != ComStatus.LeaveMyHouse;
	}

	/// <summary>
	/// 待機状態への移行
	/// </summary>
	public void ToWait()
	{
		SetActionStatus(ActionStatus.Wait);
	}

	/// <summary>
	/// ご近所さん訪問してきたときにセットする
	/// </summary>
	public void SetVisitedNeighbor(Vector2 startPos)
	{
		Position = startPos;
		// Target equals the start point. Wandering inside the visit area is chosen later by the
		// visitor state.
		comControl.SetTarget(pos: startPos);
		SetComStatus(ComStatus.VisitedNeighbor);
	}

	/// <summary>
	/// 買い物客をセットする
	/// </summary>
	public void SetVisitedShopper(Vector2 startPos)
	{
		Position = startPos;
		comControl.SetTarget(pos: startPos);
		SetComStatus(ComStatus.VisitedShopper);
		// Shoppers keep this animation override until something resets the animator.
		OverrideAnimation(SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation("Shopping"));
	}

	/// <summary>
	/// 保育されてる園児に反応状態をセットする
	/// </summary>
	public void SetNurseryState(NurseryFacilityStudentModel model)
	{
		if (model == null) {
			return;
		}

		// Waiting children are left exactly as they are, including their facing.
		if (model.state == NurseryFacilityStudentModel.States.Pleasure) {
			return; // 待機中園児
		}

		SetDirection(isFront: true, isLeft: dirStatus.IsLeft);
		if (model.state == NurseryFacilityStudentModel.States.Angry) {
			SetActionStatus(ActionStatus.Sleep);
		}
		else if (model.state == NurseryFacilityStudentModel.States.Expressionless) {
			OverrideAnimation(SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation("Expressionless"));
		}

		// Restarts the nursery timer. Reset gives a Preasure action 5 seconds before it next
		// moves, and anything else 1 second.
		SignalToCom(ComSignal.Reset);
	}

	/// <summary>
	/// NurseryChild.ViewでOnArriveしてからでないと動けない状態を見越して、
	/// 主導権を人の手から戻す
	/// </summary>
	public void WakeUpNursery()
	{
		// Drops any override such as the expressionless animation, then hands control back via
		// Wait.
		ResetAnimator();
		SetActionStatus(ActionStatus.Wait);
	}

	/// <summary>
	/// 保育の園児に手でポンポンされているとき呼ばれる
	/// </summary>
	public void PraiseReaction(NurseryFacilityStudentModel model)
	{
		if (model == null) {
			return;
		}

		// モデルの状態から決める
		SetDirection(isFront: true, isLeft: dirStatus.IsLeft);
		if (model.state == NurseryFacilityStudentModel.States.Angry) {
			SetActionStatus(ActionStatus.Sleep);
		}
		else if (model.state == NurseryFacilityStudentModel.States.Pleasure) {
			SetActionStatus(ActionStatus.Preasure);
			// updateの処理でOverrideAnimation呼んでるので
			// ここでVegetableFace呼ぶのは禁止
		}
		else if (model.state == NurseryFacilityStudentModel.States.Expressionless) {
			OverrideAnimation(SingletonBehaviour<AvatarManager>.Instance.FindAvatarAnimation("Expressionless"));
			SetActionStatus(ActionStatus.Wait);
		}

		SignalToCom(ComSignal.Reset);
	}

	/// <summary>
	/// 保育の園児をなでなでしたときに呼ぶ
	/// </summary>
	public void TeacherStrokeAction()
	{
		SetActionStatus(ActionStatus.Preasure);
		SignalToCom(ComSignal.Reset);
	}

	/// <summary>
	/// 保育の先生作業中のアバター用
	/// </summary>
	public void TeacherWorkingAction()
	{
		SetActionStatus(ActionStatus.WorkingFacility);
		SignalToCom(ComSignal.Reset);
	}

	/// <summary>
	/// 建築物に建築アバターとして配置された時に呼ぶ
	/// </summary>
	public void AssignedConstruction()
	{
		// Only an avatar already working a construction is refreshed. Reset re-divides the
		// construction's vertices among its current avatars.
		if (comStatus != ComStatus.Construct) {
			return;
		}

		SignalToCom(ComSignal.Reset);
	}

	/// <summary>
	/// 海船に乗れたか
	/// </summary>
	public bool EnteredBoat()
	{
		// True only for an avatar listed on a SeaFacility, in EnterFacility control and Wait
		// action, whose scale already differs from 1.
		if (null == Facility) {
			return false;
		}
		else if (false == (Facility is SeaFacility)) {
			return false;
		}
		else if (false == Facility.Avatars.Contains(this)) {
			return false;
		}
		else if (comStatus != ComStatus.EnterFacility) {
			return false;
		}
		else if (actStatus != ActionStatus.Wait) {
			return false;
		}

		// 縮小値が1以上でないと見切れないので警戒に1かどうか
		float x;
		float y;
		float dx;
		float dy;
		float mag;

		x = Mathf.Abs(transform.localScale.x);
		y = Mathf.Abs(transform.localScale.y);

		dx = Mathf.Abs(x - 1);
		dy = Mathf.Abs(y - 1);

		mag = 0.001f;

		// A scale within 0.001 of 1 on both axes means the shrink into the boat has not started.
		if (dx < mag && dy < mag) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// 施設移動終了で呼ぶ
	/// </summary>
	public void FacilityMoveEnd()
	{
		// 施設に向かって移動中だった場合は施設の滞在状態に変更する
		if (comStatus == ComStatus.GotoWalk) {
			// Only an avatar still walking toward a facility switches to that facility's control.
			// Other statuses keep their control and are just reset.
			ComStatus comSta = GetFacilityComStatus(comControl.TargetFacility);
			SetComStatus(comSta);
		}

		SignalToCom(ComSignal.Reset);
		SetActionStatus(ActionStatus.Wait);
	}

	/// <summary>
	/// タイルオブジェクトで屋に逃げんだわよ方式
	/// </summary>
	public void PushOutFromTileObject(TileObject tileObj)
	{
		// Pushes the avatar out of a tile object along uv axes. The candidates are where the
		// avatar's row and column cross the object's top and bottom lines, and the closest one
		// wins.
		Vector2 avaUV = TerritorySettings.transformToUV(Position);
		Vector2 topUV = TerritorySettings.transformToUV(tileObj.GetTopPoint());
		Vector2 bottomUV = TerritorySettings.transformToUV(tileObj.GetBottomPoint());

		// 四角形の4頂点
		Vector2[] objectPoints = new Vector2[] {
			new Vector2(bottomUV.x, avaUV.y),
			new Vector2(avaUV.x, bottomUV.y),
			new Vector2(topUV.x, avaUV.y),
			new Vector2(avaUV.x, topUV.y)
		};

		// 上下左右の４頂点に一番近い頂点が脱出方向
		Vector2 nearestPoint = topUV;
		float nearestPointLength = float.MaxValue;
		foreach (Vector2 point in objectPoints) {
			Vector2 di = point - avaUV;
			float diLength = di.magnitude;

			if (diLength < nearestPointLength) {
				nearestPoint = point;
				nearestPointLength = diLength;
			}
		}

		// WorldPosに変換する
		Vector2 start = Position;
		Position = TerritorySettings.transformToXY(nearestPoint.x, nearestPoint.y);

		// データに合わせて逃げる
		Vector2 diff = Position - start;
		// Moves 3 more world units in the escape direction so the avatar ends clearly outside.
		Position += 3f * diff.normalized; // +少しだけ追加で逃げる
		bool isFront = dirStatus.IsFront;
		bool isLeft = dirStatus.IsLeft;
		// Facing changes only on an axis where the push moved more than 0.001. Otherwise the old
		// facing is kept.
		bool split = 0.001f < Mathf.Abs(diff.y);
		if (split) {
			isFront = diff.y < 0;
		}

		if (0.001f < Mathf.Abs(diff.x)) {
			isLeft = diff.x < 0;
		}

		SetDirection(isFront, isLeft);
		SetActionStatus(ActionStatus.Totter);

		// 移動中だったら、強制的に行き先の施設を予定座標にしておく
		if (comStatus == ComStatus.GotoWalk && null == comControl.TargetFacility) {

			GridUV gridUV = TerritorySettings.transformToGridPoint(comControl.TargetPos);
			TerritoryAttribute tarAttr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(gridUV);
			// If a plain position walk targeted a tile of this same object, the target is replaced
			// by the new position and control stops. Otherwise the avatar would walk back in.
			if (tarAttr.TileObj == tileObj) {
				comControl.SetTarget(Position);
				SetComStatus(ComStatus.Invalid);
			}
		}

		SignalToCom(ComSignal.Reset);
	}

	/// <summary>
	/// Set ActionStatus.
	/// </summary>
	private void SetActionStatus(ActionStatus nextSta)
	{

		// The old state's LeaveAction runs before the status changes, so it can still see its own
		// state and the next one.
		if (ActState != null) {
			ActState.LeaveAction(nextSta);
		}

		actStatus = nextSta;
		// isMoving must be updated before MoveState is read, so the target goes to the move state
		// that matches the new action.
		isMoving = ActState.IsMoveAction;
		// Hands the stored move target to the move state now selected, so switching between stop
		// and linear movement keeps the same destination.
		MoveState.SetTarget(moveControl.Target);

		if (ActState != null) {
			ActState.ChangeAction();
		}
	}

	/// <summary>
	/// 渡された行動可能な行動グループかどうか判定する
	/// </summary>
	/// <returns><c>true</c>, if action group was ised, <c>false</c> otherwise.</returns>
	public bool IsActionGroup(ActionGroup group)
	{
		// Invalid has no state object and belongs to no group.
		if (ActState == null) {
			return false;
		}

		return ActState.IsGroup(group);
	}

	/// <summary>
	/// Set ComStatus.
	/// </summary>
	public void SetComStatus(ComStatus nextSta)
	{
		// The old control state is left first, then the timer restarts for delay checks, then the
		// new state's Reset runs. A Reset that calls SetComStatus itself redirects to another
		// state before this call returns.
		LeaveCom(nextSta);
		comStatus = nextSta;
		comControl.timer = 0.0f;
		SignalToCom(ComSignal.Reset);
	}

	/// <summary>
	/// アクション更新処理
	/// </summary>
	void ActionUpdate()
	{
		// A control input wins when it asks for a different action from last frame's. Otherwise
		// the current action can hand over to its ConnectStatus once its animation has finished.
		ActionStatus nextActStatus = SelectAction();

		// コントロールが指示を出していたら優先的に行う
		if (nextActStatus != ActionStatus.Invalid &&
			nextActStatus != prevActStatus) {
			SetActionStatus(nextActStatus);

			// マイハウスに帰っただった時には帰還直後施設NULLのタイミングで
			if (prevActStatus == ActionStatus.EnterFacility && this.facility == null) {
				// Arrival home is detected as leaving EnterFacility while no facility is assigned.
				// Since prevActStatus is last frame's action, this fires on the frame the enter
				// walk ends.
				OnArrivedToHome();
			}

			return;
		}

		// なければアニメーションが終わるタイミングで逃げる
		ActionStatus connectActStatus = ActionStatus.Invalid;
		bool isFront = this.dirStatus.IsFront;
		AvatarAnimationControl cont = isFront ? frontAnim : backAnim;
		// Only the animator of the side currently shown is asked whether playback has ended.
		if (cont.IsPlayEnd()) {
			connectActStatus = ActState.ConnectStatus;
		}

		if (connectActStatus != ActionStatus.Invalid && connectActStatus != prevActStatus) {
			SetActionStatus(connectActStatus);

			if (prevActStatus == ActionStatus.EnterFacility && this.facility == null) {
				OnArrivedToHome();
			}
		}
	}

	/// <summary>
	/// 向き更新処理
	/// </summary>
	void DirectionUpdate(bool force = false)
	{
		// The previous direction is stored after both updates, so ChangeOfUpDown compares against
		// last frame.
		ChangeOfUpDown(force);
		ChangeOfLeftRight();
		prevDirStatus.Set(dirStatus.IsFront, dirStatus.IsLeft);
	}

	/// <summary>
	/// 上下方向転換
	/// </summary>
	void ChangeOfUpDown(bool force)
	{
		var animSta = ActState.AnimStatus;
		bool isFront = dirStatus.IsFront;
		bool prevFront = prevDirStatus.IsFront;
		// Sprites are swapped only when front/back flips, or when forced because the action
		// changed this frame. The animation state is pushed every frame to the controller on the
		// side being shown.
		if (force || isFront != prevFront) {
			partsRenderer.ChangeAnimationSprite(isFront);
		}

		AvatarAnimationControl anim = isFront ? frontAnim : backAnim;
		anim.ChangeAnimation(animSta);
	}

	/// <summary>
	/// 左右方向転換
	/// </summary>
	void ChangeOfLeftRight()
	{
		// +1 for front-left and back-right, and -1 for front-right and back-left. The back sprites
		// are therefore mirrored the opposite way from the front ones. Only the sign of x changes,
		// so any enter or leave scaling is kept.
		float rotY = (dirStatus.IsFront ? 1f : -1f) * (dirStatus.IsLeft ? 1f : -1f);
		Vector3 sca = cachedTransform.localScale;
		sca.x = rotY * Mathf.Abs(sca.x);
		cachedTransform.localScale = sca;
	}

	/// <summary>
	/// BoxCollider2Dを持つアタッチコンポーネントのactive状態を変更する
	/// </summary>
	public void SetColliderActive(bool flag)
	{
		// Only colliders on this GameObject itself are switched, not those on children.
		foreach (var comp in gameObject.GetComponents<BoxCollider2D>()) {
			comp.enabled = flag;
		}
		foreach (var comp in gameObject.GetComponents<CircleCollider2D>()) {
			comp.enabled = flag;
		}
		foreach (var comp in gameObject.GetComponents<EdgeCollider2D>()) {
			comp.enabled = flag;
		}
		foreach (var comp in gameObject.GetComponents<PolygonCollider2D>()) {
			comp.enabled = flag;
		}
	}

	/// <summary>
	/// マイハウスの入口の座標を取得
	/// </summary>
	/// <returns>マイハウス位置とマイハウスにある入口の相対位置</returns>
	public Vector2 GetMyHouseEntrancePos()
	{
		MyHouseFacility myHouse = SingletonBehaviour<FacilityManager>.Instance.Find<MyHouseFacility>(f => f is MyHouseFacility);

		if (myHouse == null) {
			return Vector2.zero;
		}

		// The entrance path is local to the house, and its first point is added to the house
		// position without the transform. A missing house returns the origin.
		Vector2Path path = myHouse.GetEntranceLocalPath(this);

		return (Vector2)myHouse.Position + path.path[0];
	}

	/// <summary>
	/// マイハウスの入口の最後尾の座標を取得
	/// </summary>
	/// <returns>マイハウス位置とマイハウスにある入口の相対位置</returns>
	private Vector2 GetMyHouseEntranceEndPos()
	{
		MyHouseFacility myHouse = SingletonBehaviour<FacilityManager>.Instance.Find<MyHouseFacility>(f => f is MyHouseFacility);

		if (myHouse == null) {
			return Vector2.zero;
		}

		Vector2Path path = myHouse.GetEntranceLocalPath(this);
		// Last point of the same entrance path. The path must not be empty.
		int lastIndex = path.path.Length - 1;

		return (Vector2)myHouse.Position + path.path[lastIndex];
	}

    /// <summary>
    /// 立ち位置によってレイヤー変更
    /// </summary>
    public void ChangeLayerByAttribute()
    {
        UpdateOrders();
    }

	/// <summary>
	/// 保育で園児とあそんでいるかどうか
	/// </summary>
	/// <returns><c>true</c>, if nursery playing was ised, <c>false</c> otherwise.</returns>
	public bool IsNurseryPlaying()
	{
		return comStatus == ComStatus.Nursery;
	}

    /// <summary>
    /// 指示権
    /// </summary>
    protected override void UpdateOrders()
    {
        // The layer comes from the facility under the avatar in three cases. Those are standing on
        // its own assigned facility, leaving while over any facility tile, or leaving a tutor
        // facility while over one. Amusement uses the assigned facility. Everything else sorts by
        // screen position with z 0.
        TerritoryAttribute attr = GetTerritoryAttribute(Position);

        // Assignable.
        if (OnAssignFacility(attr) ||
            comStatus == ComStatus.LeaveFacility && attr.Facility != null ||
            comStatus == ComStatus.LeaveTutor && attr.Facility != null)
        {
            // 施設にアサインされているとき、その施設の指示権を最重視する。
            FacilityBase targetFacility = attr.Facility;

            // 指示権　＝　施設の指示権
            SetOrderInLayer(targetFacility.OrderInLayer);

            // Z指示権　＝　施設の座標　と足元座標から計算した値
            Vector3 pos = targetFacility.transform.position;
            // z combines the facility's z with the value it computes for the avatar's feet, so the
            // avatar interleaves with that facility's parts.
            float zo = pos.z + targetFacility.CalculateZOrder(cachedTransform.position, true);

            SetZOrder(zo);
        }

        else if (comStatus == ComStatus.Amusement)
        {
            SetOrderInLayer(Facility.OrderInLayer);
            float hogehoge = Facility.transform.position.z + Facility.CalculateZOrder(cachedTransform.position, true);
            SetZOrder(hogehoge);
        }
        else
        {
            // Orderの割り当て方に特別なルールはない。
            SetOrderInLayer(OrderInLayerManager.CalculateOrderInLayer(cachedTransform.position));
            // Outside facilities z is reset, so only the order in layer separates avatars.
            SetZOrder(0f);
        }
    }

	/// <summary>
	/// 変更後の指示権と ZOrderを設定する
	/// </summary>
	protected override void SetOrderInLayer(int order)
	{
		// Skips the base call when the order is unchanged, since this runs every frame.
		if (sortingOrder == order) {
			return;
		}

		sortingOrder = order;
		base.SetOrderInLayer(sortingOrder);
	}

    /// <summary>
    /// 施設にアサインされているかを検出する
    /// </summary>
    private bool OnAssignFacility(TerritoryAttribute attr)
    {
        // True only when the tile's facility is the one assigned to this avatar.
        if (attr == null)
        {
            return false;
        }

        if (attr.Facility == null)
        {
            return false;
        }

        if (attr.Facility != Facility)
        {
            return false;
        }

        return true;
    }

	/// <summary>
	/// Move To TargetFacility End.
	/// </summary>
	public void OnArrivedTargetFacility()
	{
		if (null != onArrivedTargetFacility) {
			onArrivedTargetFacility(this);
		}
	}

	/// <summary>
	/// Come Back Home End.
	/// </summary>
	public void OnArrivedFromFacility()
	{
		if (null != onArrivedFromFacility) {
			onArrivedFromFacility(this);
		}
	}

	/// <summary>
	/// 通常の上書き
	/// </summary>
	public void OverrideAnimation(AvatarAnimation avatarAnimation)
	{
		// Front and back are swapped together so turning round keeps the override.
		frontAnim.ChangeAnimatorController(avatarAnimation.front);
		backAnim.ChangeAnimatorController(avatarAnimation.back);
	}

	/// <summary>
	/// 動的な上書き
	/// </summary>
	public void OverrideAnimation(DynamicAvatarAnimation avatarAnimation)
	{
		frontAnim.ChangeAnimatorController(avatarAnimation.front);
		backAnim.ChangeAnimatorController(avatarAnimation.back);
	}

	/// <summary>
	/// 上書きした後の状態に戻す
	/// </summary>
	public void ResetAnimator()
	{
		frontAnim.ResetAnimator();
		backAnim.ResetAnimator();
	}

	/// <summary>
	/// 行動を選択する
	/// </summary>
	private ActionStatus SelectAction()
	{
		ActionStatus nextStatus = ActionStatus.Invalid;

		// 移動中
		if (isMoving) {
			nextStatus = SelectActionMove();
		}
		// 止まってるとき
		else {
			nextStatus = SelectActionStop();
		}

		return nextStatus;
	}

	/// <summary>
	/// 行動を選択する（停止状態）
	/// </summary>
	private ActionStatus SelectActionStop()
	{
		// 入場
		if (comControl.ContainsInput(ComInput.EnterFacility)) {
			// Stopped priority is enter, then leave, then facility work, then walk.
			return ActionStatus.EnterFacility;
		}

		// 退場
		if (comControl.ContainsInput(ComInput.LeaveFacility)) {
			return ActionStatus.LeaveFacility;
		}

		// 施設に対する行動指示
		if (comControl.ContainsInput(ComInput.FacilityAction)) {
			return GetFacilityActionStatus();
		}

		// 移動
		bool isTotter = ActStatus == ActionStatus.Totter;
		// Walk is ignored during Totter, so the stagger plays out and connects to Wait.
		if (comControl.ContainsInput(ComInput.Walk) && !isTotter) {
			return ActionStatus.Walk;
		}

		return ActionStatus.Invalid;
	}

	/// <summary>
	/// 行動を選択する（移動中）
	/// </summary>
	private ActionStatus SelectActionMove()
	{
		// 施設に対する行動指示
		if (comControl.ContainsInput(ComInput.FacilityAction)) {
			// While moving, a facility-work input still stops the walk at once.
			return GetFacilityActionStatus();
		}

		// 入退場と移動してない状態になると移行する
		if (!comControl.ContainsInput(ComInput.Walk) &&
			!comControl.ContainsInput(ComInput.EnterFacility) &&
			!comControl.ContainsInput(ComInput.LeaveFacility)) {
			// With any of Walk, Enter or Leave present, a moving avatar keeps its current action.
			// Enter and leave actions therefore only begin from a stopped state. With none of
			// them, the avatar drops to Wait.
			return ActionStatus.Wait;
		}

		return ActionStatus.Invalid;
	}

	/// <summary>
	/// 施設に行う行動を取得する。
	/// </summary>
	private ActionStatus GetFacilityActionStatus()
	{
		// Down selects the second work animation and anything else the first. This method never
		// returns WorkingFacility3.
		if (comControl.ContainsInput(ComInput.Down)) {
			return ActionStatus.WorkingFacility2;
		}

		return ActionStatus.WorkingFacility;
	}

	/// <summary>
	/// IsTakingOverButler.
	/// </summary>
	public bool IsTakingOverButler
	{
		get
		{
			// Avatars without an assign property never take over the butler role.
			return this.assignProperty != null ? this.assignProperty.IsTakingOverButler : false;
		}
	}

	/// <summary>
	/// Set AssignProperty.
	/// </summary>
	public void SetAssignProperty(AssignProperty property)
	{
		this.assignProperty = property;
	}

	/// <summary>
	/// Set DelaySeconds.
	/// </summary>
	public void SetDelaySeconds(float seconds)
    {
        // Overrides the delay of the current target. Leave states compare it with the timer that
        // SetComStatus reset.
        comControl.DelaySeconds = seconds;
    }

    /// <summary>
    /// Initialize ComControl.
    /// </summary>
    void ComInitialize()
	{
		comControl = new ComControl(this);
	}

	/// <summary>
	/// Update ComControl.
	/// </summary>
	void ComUpdate()
	{
		// Clears last frame's inputs before the current control state issues new ones.
		// ActionUpdate then reads only this frame's inputs.
		comControl.ClearInput();
		if (ComState != null) {
			ComState.ComUpdate();
		}
	}

	/// <summary>
	/// Leave ComStatus.
	/// </summary>
	void LeaveCom(ComStatus nextSta)
	{
		if (ComState != null) {
			ComState.LeaveCom(nextSta);
		}
	}

	/// <summary>
	/// 制御クラスへの信号
	/// </summary>
	void SignalToCom(ComSignal signal)
	{
		// Avatars in Invalid control have no state to signal.
		if (ComState == null) {
			return;
		}

		switch (signal) {
			case ComSignal.Reset:
				ComState.Reset();
				break;
		}
	}

	/// <summary>
	/// Get FacilityComStatus.
	/// </summary>
	private static ComStatus GetFacilityComStatus(FacilityBase facility)
	{
		// Null or unlisted facility types map to Invalid, which runs no control. Sea and
		// exploration facilities use the generic enter state.
		if (facility != null) {
			if (facility is MyHouseFacility) {
				return ComStatus.EnterMyHouse;
			}
			else if (facility is PlowFieldFacility) {
				return ComStatus.PlowField;
			}
			else if (facility is NurseryFacility) {
				return ComStatus.Nursery;
			}
			else if (facility is StockFarmFacility) {
				return ComStatus.StockFarm;
			}
			else if (facility is ConstructionFacility) {
				return ComStatus.Construct;
			}
			else if (facility is ManufacturerFacility) {
				// A manufacturer whose master category is FeedMill gets its own control. The
				// master record must exist.
				MstFacility mstData = MstFacility.FindByID(facility.Model.mstFacilityId);
				if (mstData.category == FacilityCategory.FeedMill) {
					return ComStatus.FeedMill;
				}
				return ComStatus.Manufacturer;
			}
			else if (facility is ApparelFacility) {
				return ComStatus.Apparel;
			}
			else if (facility is SeaFacility) {
				return ComStatus.EnterFacility;
			}
			else if (facility is ExplorationFacility) {
				return ComStatus.EnterFacility;
			}
			else if (facility is AmusementDecoFacility) {
				return ComStatus.Amusement;
			}
			else if (facility is ShoppingCartFacility) {
				return ComStatus.GoToShopping;
			}
		}

		return ComStatus.Invalid;
	}

	/// <summary>
	/// Initialize MoveControl.
	/// </summary>
	void MoveInitialize()
	{
		moveControl = new MoveControl(this);
	}

	/// <summary>
	/// Update MoveControl.
	/// </summary>
	void MoveUpdate()
	{
		// Facing follows velocity only while the avatar is still short of its target, so arriving
		// does not turn it.
		MoveState.BeforeUpdate();
		MoveState.Update();
		if (MoveState.IsArrivedTarget == false) {
			MoveDirectionUpdate();
		}
	}

	/// <summary>
	/// Update MoveDirectionControl.
	/// </summary>
	void MoveDirectionUpdate()
	{
		bool isFront = dirStatus.IsFront;
		bool isLeft = dirStatus.IsLeft;
		Vector2 velocity = MoveState.Velocity;
		// Velocity components of 0.1 or less keep the old facing, so near-vertical or
		// near-horizontal walks do not flicker between sides.
		if (Mathf.Abs(velocity.y) > DirectionThreshold) {
			isFront = (velocity.y < 0.0f);
		}
		if (Mathf.Abs(velocity.x) > DirectionThreshold) {
			isLeft = (velocity.x < 0.0f);
		}

		dirStatus.Set(isFront, isLeft);
	}

	#region Direction

	/// <summary>
	/// Direction Status.
	/// </summary>
	[System.Serializable]
	private class DirectionStatus
	{
		/// <summary>
		/// Front.
		/// </summary>
		[SerializeField]
		private bool front;

		/// <summary>
		/// Left.
		/// </summary>
		[SerializeField]
		private bool left;

		/// <summary>
		/// Constructor.
		/// </summary>
		public DirectionStatus()
		{
			// New avatars start facing front and left.
			Set(true, true);
		}

		/// <summary>
		/// IsFront.
		/// </summary>
		public bool IsFront { get { return front; } }

		/// <summary>
		/// IsLeft.
		/// </summary>
		public bool IsLeft { get { return left; } }

		/// <summary>
		/// Set Value.
		/// </summary>
		public void Set(bool f, bool l)
		{
			front = f;
			left = l;
		}
	}

	#endregion // Direction

	#region ActionState

	/// <summary>
	/// The enter walk uses the walk animation. Shrinking and fading come from the base class.
	/// </summary>
	public class ActionStateEnterFacility : ActionStateEnterBase
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public ActionStateEnterFacility(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.EnterFacility, isMove: true, animSta: AnimationStatus.Walk, connectSta: ActionStatus.Invalid)
		{
		}
	}

    /// <summary>
    /// ActionStateInvisible.
    /// </summary>
    public class ActionStateInvisible : ActionStateBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ActionStateInvisible(AvatarControl avatarMain)
            : base(avatarMain, ActionStatus.Invisible, isMove: false, animSta: AnimationStatus.Idle, connectSta: ActionStatus.Invalid)
        {
        }

        /// <summary>
        /// Change Alpha.
        /// </summary>
        public override void ChangeAction()
        {
            // Invisible hides every sprite by alpha, and leaving it always restores full opacity.
            avatar.Alpha = 0.0f;
        }

        /// <summary>
        /// Change Alpha.
        /// </summary>
        public override void LeaveAction(ActionStatus nextAction)
        {
            avatar.Alpha = 1.0f;
        }
    }

    /// <summary>
    /// ActionStateLeaveFacility.
    /// </summary>
    public class ActionStateLeaveFacility : ActionStateLeaveBase
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public ActionStateLeaveFacility(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.LeaveFacility, isMove: true, animSta: AnimationStatus.Walk, connectSta: ActionStatus.Invalid)
		{
		}
	}

	/// <summary>
	/// 「おやさいのめ」を再生中
	/// </summary>
	public class ActionStatePreasure : ActionStateBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStatePreasure(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.Preasure, isMove: false, animSta: AnimationStatus.Happy, connectSta: ActionStatus.Invalid)
		{
			// Unique marks actions that must not overlap. Only Preasure and Sleep carry it here.
			groupList.Add(ActionGroup.Unique);
		}
	}

	/// <summary>
	/// ActionStateSleep.
	/// </summary>
	public class ActionStateSleep : ActionStateBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateSleep(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.Sleep, isMove: false, animSta: AnimationStatus.Sleep, connectSta: ActionStatus.Invalid)
		{
			// 「待機」→「睡眠」
			groupList.Add(ActionGroup.Unique);
		}
	}

	/// <summary>
	/// ActionStateTotter.
	/// </summary>
	public class ActionStateTotter : ActionStateBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateTotter(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.Totter, isMove: false, animSta: AnimationStatus.Totter, connectSta: ActionStatus.Wait)
		{
			// 「よろめき」→「待機」
			groupList.Add(ActionGroup.Working);
		}
	}

	/// <summary>
	/// Action State Wait.
	/// </summary>
	public class ActionStateWait : ActionStateBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateWait(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.Wait, isMove: false, animSta: AnimationStatus.Idle, connectSta: ActionStatus.Invalid)
		{
			// Only Wait and Walk accept taps.
			groupList.Add(ActionGroup.CanTap);
		}
	}

	/// <summary>
	/// Action State Walk.
	/// </summary>
	public class ActionStateWalk : ActionStateBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateWalk(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.Walk, isMove: true, animSta: AnimationStatus.Walk, connectSta: ActionStatus.Invalid)
		{
			groupList.Add(ActionGroup.CanTap);
		}
	}

	/// <summary>
	/// Action State WorkingFacility.
	/// </summary>
	public class ActionStateWorkingFacility : ActionStateBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateWorkingFacility(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.WorkingFacility, isMove: false, animSta: AnimationStatus.FacilityAction, connectSta: ActionStatus.Invalid)
		{
			groupList.Add(ActionGroup.Working);
		}
	}

	/// <summary>
	/// Action State WorkingFacility2.
	/// </summary>
	public class ActionStateWorkingFacility2 : ActionStateBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateWorkingFacility2(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.WorkingFacility2, isMove: false, animSta: AnimationStatus.FacilityAction2, connectSta: ActionStatus.Invalid)
		{
			groupList.Add(ActionGroup.Working);
		}
	}

	/// <summary>
	/// Action State WorkingFacility3.
	/// </summary>
	public class ActionStateWorkingFacility3 : ActionStateBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateWorkingFacility3(AvatarControl avatarMain)
			: base(avatarMain, ActionStatus.WorkingFacility3, isMove: false, animSta: AnimationStatus.FacilityAction3, connectSta: ActionStatus.Invalid)
		{
			groupList.Add(ActionGroup.Working);
		}
	}

	/// <summary>
	/// Action State Class.
	/// </summary>
	public abstract class ActionStateBase
	{
		/// <summary>
		/// AvatarMain.
		/// </summary>
		protected AvatarControl avatar;

		/// <summary>
		/// Move Flag.
		/// </summary>
		protected readonly bool isMoveAction;

		/// <summary>
		/// ActionStatus.
		/// </summary>
		protected readonly ActionStatus actStatus;

		/// <summary>
		/// AnimationStatus.
		/// </summary>
		protected readonly AnimationStatus animStatus;

		/// <summary>
		/// Connect ActionStatus.
		/// </summary>
		protected readonly ActionStatus connectActStatus;

		/// <summary>
		/// ActionGroupList.
		/// </summary>
		protected readonly List<ActionGroup> groupList;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateBase(AvatarControl avatarMain, ActionStatus actSta, bool isMove, AnimationStatus animSta, ActionStatus connectSta)
		{
			// Each state is built once in Awake and reused, so fields here persist across entries.
			avatar = avatarMain;
			actStatus = actSta;
			isMoveAction = isMove;
			animStatus = animSta;
			connectActStatus = connectSta;
			groupList = new List<ActionGroup>();
		}

		/// <summary>
		/// ActionStatus.
		/// </summary>
		public ActionStatus Status { get { return actStatus; } }

		/// <summary>
		/// IsMoveAction.
		/// </summary>
		public bool IsMoveAction { get { return isMoveAction; } }

		/// <summary>
		/// AnimationStatus.
		/// </summary>
		public AnimationStatus AnimStatus { get { return animStatus; } }

		/// <summary>
		/// ConnectActionStatus.
		/// </summary>
		public ActionStatus ConnectStatus { get { return connectActStatus; } }

		/// <summary>
		/// If belonging to a given group, return true.
		/// </summary>
		public bool IsGroup(ActionGroup group)
		{
			return groupList.Contains (group);
		}

		/// <summary>
		/// ChangeAction.
		/// </summary>
		public virtual void ChangeAction()
		{
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public virtual void StateUpdate()
		{
		}

		/// <summary>
		/// Leave ActionStatus.
		/// </summary>
		public virtual void LeaveAction(ActionStatus nextAction)
		{
		}

		/// <summary>
		/// Return specified ComState.
		/// </summary>
		protected T currentComState<T>() where T : ComStateBase
		{
			// Null when the current control state is not of type T.
			return avatar.ComState as T;
		}
	}

	/// <summary>
	/// 施設進入時の挙動
	/// </summary>
	public abstract class ActionStateEnterBase : ActionStateBase
	{
		/// <summary>
		/// Epsilon.
		/// </summary>
		protected const float epsilon = 0.5f;

		/// <summary>
		/// Vanish Rate.
		/// </summary>
		protected const float vanishRate = 0.5f;

		/// <summary>
		/// Min Scale.
		/// </summary>
		protected const float minScale = 0.01f;

		/// <summary>
		/// Max Scale.
		/// </summary>
		protected const float maxScale = 1f;

		/// <summary>
		/// Min Alpha.
		/// </summary>
		protected const float minAlpha = 0.01f;

		/// <summary>
		/// Max Alpha.
		/// </summary>
		protected const float maxAlpha = 1f;

		/// <summary>
		/// StartScale.
		/// アバター縮小開始
		/// </summary>
		protected float startScale;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateEnterBase(AvatarControl avatarMain, ActionStatus actSta, bool isMove, AnimationStatus animSta, ActionStatus connectSta)
			: base(avatarMain, actSta, isMove, animSta, connectSta)
		{
			groupList.Add(ActionGroup.EnterFacility);
		}

		/// <summary>
		/// ChangeAction.
		/// </summary>
		public override void ChangeAction()
		{
			// Captures the horizontal scale magnitude at the moment the action starts. Every
			// SetScale call in this state is relative to it.
			startScale = Mathf.Abs(avatar.transform.localScale.x);
		}

		/// <summary>
		/// State Update.
		/// 制御タイプと連動して縮小処理
		/// </summary>
		public override void StateUpdate()
		{
			ComStateEnterBase comState = currentComState<ComStateEnterBase>();

			// なし（おうちにいるはず）
			if (comState == null) {
				SetScale(startScale);
				return;
			}

			int pathCount = comState.PathCount;

			// 通常徒歩経路
			if (pathCount < 2 || comState.CurrentPathIndex != (pathCount - 1)) {
				// Shrinking applies only on the last leg of a path of two or more points. Every
				// earlier leg, and any path of one point, keeps startScale.
				SetScale(startScale);
				return;
			}

			// 最後の区間の距離が短すぎるなら縮小しない
			if (comState.CurrentPathDistance < epsilon) {
				// A last leg shorter than 0.5 is not shrunk, which also keeps the division below
				// well away from zero.
				SetScale(startScale);
				return;
			}

			// 現在位置から終点までの距離を計算する。
			Vector2 diff = avatar.MoveState.Target - avatar.Position;
			float farLength = diff.magnitude;

			// 残り距離÷区間距離を縮小値とする
			float rate = Mathf.Clamp(farLength / comState.CurrentPathDistance, minScale, maxScale);
			SetScale(rate);

			// 区間の後半で少しずつ消していく
			float alpha = 0f;
			// Within 0.5 of the target, alpha stays at 0 and the avatar is fully transparent.
			if (farLength > epsilon) {
				// Example for a 40-unit leg: roadLength is 20 and roadPos sits 20 units back from
				// the target. With 40 units left alpha is 1, with 30 units left it is 0.5, and
				// from 20 units left onward the dot test fails and alpha stays 0.
				float roadLength = comState.CurrentPathDistance * vanishRate;
				Vector2 roadPos = avatar.MoveState.Target + roadLength * -diff.normalized;
				Vector2 roadVec = roadPos - avatar.Position;

				// プラスならまだ消え始める地点に届いていない
				if (Vector2.Dot(roadVec, diff) > 0) {
					alpha = Mathf.Clamp(roadVec.magnitude / roadLength, minScale, maxScale);
				}
			}
			avatar.Alpha = alpha;
		}

		/// <summary>
		/// Set Scale.
		/// </summary>
		protected void SetScale(float scale)
		{
			// Keeps the sign of each axis, so the left/right mirroring set by ChangeOfLeftRight
			// survives the resize.
			float x = avatar.transform.localScale.x >= 0 ? 1f : -1f;
			float y = avatar.transform.localScale.y >= 0 ? 1f : -1f;

			Vector3 sca = avatar.transform.localScale;
			sca.x = x * scale * startScale;
			sca.y = y * scale * startScale;
			avatar.transform.localScale = sca;
		}
	}

	/// <summary>
	/// 施設退場時の挙動
	/// </summary>
	public abstract class ActionStateLeaveBase : ActionStateBase
	{
		/// <summary>
		/// Epsilon.
		/// </summary>
		protected const float epsilon = 0.5f;

		/// <summary>
		/// Min Scale.
		/// </summary>
		protected const float minScale = 0.01f;

		/// <summary>
		/// Max Scale.
		/// </summary>
		protected const float maxScale = 1f;

		/// <summary>
		/// DefaultScale.
		/// </summary>
		protected float defaultScale;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ActionStateLeaveBase(AvatarControl avatarMain, ActionStatus actSta, bool isMove, AnimationStatus animSta, ActionStatus connectSta)
			: base(avatarMain, actSta, isMove, animSta, connectSta)
		{
			groupList.Add(ActionGroup.LeaveFacility);
		}

		/// <summary>
		/// ChangeAction.
		/// </summary>
		public override void ChangeAction()
		{
			// defaultScale is always 1, so the avatar grows from 0.01 to full size. Unlike the
			// enter state, the current scale is not captured.
			defaultScale = Mathf.Abs(1f);
			// Starts at the minimum size at once, so the first rendered frame of a leave is
			// already shrunk.
			SetScale(minScale);
			avatar.Alpha = 1f;
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void StateUpdate()
		{
			// Grows the avatar only while the tracer is on index 1, the leg from the first to the
			// second point. Any other index, or no leave state, holds the default scale.
			ComStateLeaveBase comState = currentComState<ComStateLeaveBase>();

			// なし（おうちにいるはず）
			if (comState == null) {
				SetScale(defaultScale);
				return;
			}

			// ２点目に向かっていない？
			if (comState.CurrentPathIndex != 1) {
				SetScale(defaultScale);
				return;
			}

			// 区間の距離が短すぎるなら拡大しない
			if (comState.CurrentPathDistance < epsilon) {
				SetScale(defaultScale);
				return;
			}

			// 目標地点までの残り距離
			float nowLength = (avatar.MoveState.Target - avatar.Position).magnitude;

			// 進んだ割合を拡大値とする
			float rate = Mathf.Clamp(1f - nowLength / comState.CurrentPathDistance, minScale, maxScale);
			// Grows with the share of the second leg already walked. Example: a 40-unit leg with
			// 10 units left gives 0.75. The result is clamped to [0.01, 1].
			SetScale(rate);
		}

		/// <summary>
		/// LeaveAction.
		/// </summary>
		public override void LeaveAction(ActionStatus nextAction)
		{
			// Restores full scale whichever action follows, including when a leave is cut short.
			SetScale(defaultScale);
		}

		/// <summary>
		/// Set Scale.
		/// </summary>
		protected void SetScale(float scale)
		{
			float x = avatar.transform.localScale.x >= 0 ? 1f : -1f;
			float y = avatar.transform.localScale.y >= 0 ? 1f : -1f;

			Vector3 sca = avatar.transform.localScale;
			sca.x = x * scale * defaultScale;
			sca.y = y * scale * defaultScale;
			avatar.transform.localScale = sca;
		}
	}

	#endregion // ActionState

	#region AssignProperty

	/// <summary>
	/// Passed in from outside. It only records whether this avatar takes over the butler role.
	/// </summary>
	public class AssignProperty
	{
		public AssignProperty(bool isTakingOver)
		{
			// Fixed at construction. There is no setter outside this class.
			IsTakingOverButler = isTakingOver;
		}

		// Is takeover the role of a butler?
		public bool IsTakingOverButler { get; private set; }
	}

	#endregion // AssignProperty

	#region ComControl

	/// <summary>
	/// Avatar Control Class.
	/// </summary>
	private class ComControl
	{
		private AvatarControl avatar;

		//================================
		// Attribute
		//================================
		/// <summary>
		/// Timer.
		/// </summary>
		public float timer;

		/// <summary>
		/// ControlInput.
		/// </summary>
		private ComInput comInput;

		/// <summary>
		/// TargetPosition.
		/// </summary>
		private Vector2 targetPos;

		/// <summary>
		/// TargetFacility.
		/// </summary>
		private FacilityBase targetFacility;

		/// <summary>
		/// FromFacility.
		/// </summary>
		private FacilityBase fromFacility;

		/// <summary>
		/// DelaySeconds.
		/// </summary>
		private float delaySeconds;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComControl(AvatarControl control)
		{
			avatar = control;
		}

		/// <summary>
		/// TargetPosition.
		/// </summary>
		public Vector2 TargetPos
		{
			get
			{
				return targetPos;
			}
		}

		/// <summary>
		/// TargetFacility.
		/// </summary>
		public FacilityBase TargetFacility
		{
			get
			{
				return targetFacility;
			}
		}

		/// <summary>
		/// FromFacility.
		/// </summary>
		public FacilityBase FromFacility
		{
			get
			{
				return fromFacility;
			}
		}

		/// <summary>
		/// DelaySeconds.
		/// </summary>
		public float DelaySeconds
		{
			get
			{
				return delaySeconds;
			}
			set
			{
				delaySeconds = value;
			}
		}

		/// <summary>
		/// Set Target.
		/// </summary>
		public void SetTarget(Vector2 pos, FacilityBase from = null, float delay = 0.0f)
		{
			targetPos = pos;
			targetFacility = null;
			fromFacility = from;
			delaySeconds = delay;
		}

		/// <summary>
		/// Set Target.
		/// </summary>
		public void SetTarget(FacilityBase facility, FacilityBase from = null, float delay = 0.0f)
		{
			// A facility target records the avatar's position at call time as targetPos. Callers
			// that move the avatar must set Position before calling this.
			targetPos = avatar.Position;
			targetFacility = facility;
			fromFacility = from;
			delaySeconds = delay;
		}

		/// <summary>
		/// Set ControlInput.
		/// </summary>
		public void SetInput(ComInput comInput)
		{
			// Inputs are ORed together and cleared at the start of every ComUpdate. Each input
			// lasts a single frame, so states must re-issue Walk or Enter/Leave on every frame
			// they want it.
			this.comInput |= comInput;
		}

		/// <summary>
		/// Clear ControlInput.
		/// </summary>
		public void ClearInput()
		{
			comInput = ComInput.Invalid;
		}

		/// <summary>
		/// Check ControlInput.
		/// </summary>
		public bool ContainsInput(ComInput flags)
		{
			// True only when every requested bit is set. An empty request (Invalid) always
			// matches.
			if((comInput & flags) != flags) {
				return false;
			}
			else {
				return true;
			}
		}
	}

	#endregion // ComControl

	#region ComState

	/// <summary>
	/// Avatar Amusemen Controll Class.
	/// </summary>
	public class ComStateAmusement : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		protected PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// AmusementDecoFacility
		/// </summary>
		private AmusementDecoFacility amusement;

		/// <summary>
		/// VertexProperty.
		/// </summary>
		private VertexProperty verProperty;

		/// <summary>
		/// Arrived.
		/// </summary>
		private bool isArrived;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateAmusement(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Requires the target to be an AmusementDecoFacility. Walks from the avatar's local
			// position straight to the assigned vertex.
			isArrived = false;
			amusement = avatar.comControl.TargetFacility as AmusementDecoFacility;
			verProperty = amusement.GetVertexProperty(avatar);

			Vector2 avaPos = amusement.transform.InverseTransformPoint(avatar.Position);
			List<Vector2> path = new List<Vector2>();
			path.Add(avaPos);
			path.Add(verProperty.vertex);
			// Points are in the amusement's local space, hence its game object.
			pathTracer.SetPath(amusement.gameObject, path, false);
			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			// Once seated, work input is repeated every frame, so the avatar stays in the facility
			// action.
			if (isArrived) {
				avatar.comControl.SetInput(ComInput.FacilityAction);
				return;
			}

			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					// Registers as the playing avatar and faces the vertex's preferred side before
					// working.
					amusement.SetPlayingAvatar(avatar);
					bool isFront = GetAvatarFront();
					bool isLeft = GetAvatarLeft();

					avatar.SetDirection(isFront, isLeft);
					avatar.comControl.SetInput(ComInput.FacilityAction);
					isArrived = true;
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// Left or Right.
		/// </summary>
		private bool GetAvatarLeft()
		{
			bool isLeft;
			if (verProperty.horizon == VertexProperty.Horizon.Left) {
				isLeft = true;
			}
			else if (verProperty.horizon == VertexProperty.Horizon.Right) {
				isLeft = false;
			}
			else {
				isLeft = avatar.IsLeft;
			}

			// A back-facing facility that animates with the avatar flips left and right.
			if (amusement.Direction == FacilityModel.Direction.Back && amusement.IsAnimationWithAvatar) {
				isLeft = !isLeft;
			}

			return isLeft;
		}

		/// <summary>
		/// Front or Back.
		/// </summary>
		private bool GetAvatarFront()
		{
			bool isFront;
			if (verProperty.vertical == VertexProperty.Vertical.Down) {
				isFront = true;
			}
			else if (verProperty.vertical == VertexProperty.Vertical.Up) {
				isFront = false;
			}
			else {
				isFront = avatar.IsFront;
			}

			return isFront;
		}
	}

	/// <summary>
	/// Avatar Apparel Controll Class.
	/// </summary>
	public class ComStateApparel : ComStateWorkingBase
	{
		/// <summary>
		/// Apparel.
		/// </summary>
		private ApparelFacility apparel;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateApparel(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// The facility reference must be set before base.Reset, which reads vertex counts
			// through it.
			apparel = avatar.comControl.TargetFacility.GetComponent<ApparelFacility>();
			base.Reset();
		}

		/// <summary>
		/// Get VertexProperty Count.
		/// </summary>
		protected override int GetVertexPropertyCount()
		{
			return apparel.GetVertexPropertyCount();
		}

		/// <summary>
		/// Get VertexProperty.
		/// </summary>
		protected override VertexProperty GetVertexProperty(int index)
		{
			return apparel.GetVertexProperty(index);
		}
	}

	/// <summary>
	/// Avatar Construct Controll Class.
	/// </summary>
	public class ComStateConstruct : ComStateWorkingBase
	{
		/// <summary>
		/// Assign number.
		/// </summary>
		int assignNum;

		/// <summary>
		/// ConstructionFacility
		/// </summary>
		ConstructionFacility construction;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateConstruct(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// 建築物に入った瞬間のリフレッシュ
			construction = avatar.comControl.TargetFacility.GetComponent<ConstructionFacility>();
			// Every Reset rebuilds the slot from the facility's current avatar list, so
			// AssignedConstruction re-runs this whenever the assignment changes.
			CacheWorkPath();

			var avatars = construction.Avatars;
			int aCount = avatars.Count;
			assignNum = avatars.IndexOf(avatar);

			// まだ入っていないので、最後のスロットに入れる
			if (assignNum < 0) {
				// An avatar not yet in the facility's list is counted as one more occupant and
				// takes the slot after the last one. The split above then already allows for it.
				assignNum = avatars.Count;
				aCount++;
			}

			if (aCount <= 0) {
				vertexRangeMin = 0;
				vertexRangeMax = GetVertexPropertyCount();
			}
			else {
				// 配置先設定
				var mstData = MstFacility.FindByID(construction.Model.mstFacilityId);

				int newIndex = assignNum;

				if (null != mstData) {
					if (mstData.category == FacilityCategory.Sea) {
						// 海施設はそのまま
					}
					else if (mstData.category == FacilityCategory.Mine || mstData.category == FacilityCategory.Mountain) {
						// 配置先は（下）（左）（右）にしましょう
						// だけどそのまま使うと、（下）（左）（左）みたいになることがあるので、これをフィルターに掛ける
						if (aCount >= 3) {
							// For Mine and Mountain categories with three or more avatars, slots
							// are remapped 0→1, 1→0 and everything else→2. With exactly two
							// avatars they are swapped. One avatar keeps slot 0.
							if (assignNum == 0) {
								newIndex = 1;

							}
							else if (assignNum == 1) {
								newIndex = 0;
							}
							else {
								newIndex = 2;
							}
						}
						else if (aCount >= 2) {

							if (assignNum == 0) {
								newIndex = 1;

							}
							else {
								newIndex = 0;
							}
						}
					}
					else {
						// 配置先は（下）（左）（右）にしましょう
						// だけどそのまま使うと、（下）（左）（左）みたいになることがあるので、これをフィルターに掛ける
						if (aCount >= 3) {
							// Other non-Sea categories with three or more avatars remap 0→0, 1→2
							// and everything else→1. With fewer than three avatars the slot is
							// used as is. Sea facilities and a missing master record always keep
							// the raw slot.
							if (assignNum == 0) {
								newIndex = 0;
							}
							else if (assignNum == 1) {
								newIndex = 2;
							}
							else {
								newIndex = 1;
							}
						}
					}
				}

				// Shares the facility's vertices out into aCount contiguous slots, and the first
				// `remainder` slots get one extra vertex. Example: 7 vertices and 3 avatars give
				// cellSpace 2 and remainder 1. Slot 0 is [0,3), slot 1 is [3,5) and slot 2 is
				// [5,7).
				int pathCount = GetVertexPropertyCount();
				int cellSpace = pathCount / aCount;
				int remainder = pathCount % aCount;

				if (remainder <= 0) {
					vertexRangeMin = newIndex * cellSpace;
					vertexRangeMax = (newIndex + 1) * cellSpace;
				}
				else {
					if (newIndex < remainder) {
						vertexRangeMin = newIndex * cellSpace + newIndex;
						vertexRangeMax = (newIndex + 1) * cellSpace + newIndex + 1;

					}
					else {
						vertexRangeMin = newIndex * cellSpace + remainder;
						vertexRangeMax = (newIndex + 1) * cellSpace + remainder;
					}
				}
			}

			// Only the tracer path is set here. The move target is set on the first stopped frame
			// in ComStateWorkingBase.ComUpdate, because timer is 0.
			timer = 0.0f;
			FacilityBase tarFacility = avatar.comControl.TargetFacility;
			pathTracer.SetPath(tarFacility.gameObject,
							   SelectMovePath(out targetIndex),
							   false);
		}

		/// <summary>
		/// Get VertexProperty Count.
		/// </summary>
		protected override int GetVertexPropertyCount()
		{
			return construction.GetVertexPropertyCount();
		}

		/// <summary>
		/// Get VertexProperty.
		/// </summary>
		protected override VertexProperty GetVertexProperty(int index)
		{
			return construction.GetVertexProperty(index);
		}
	}

	/// <summary>
	/// Avatar Enter-Facility Controll Class.
	/// </summary>
	public class ComStateEnterFacility : ComStateEnterBase
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateEnterFacility(AvatarControl avatarMain) : base(avatarMain)
        {
        }

		/// <summary>
		/// Get ArriveFacility.
		/// </summary>
		protected override FacilityBase GetArriveFacility()
		{
			// Enters whatever facility is the current target.
			return avatar.comControl.TargetFacility;
		}
	}

	/// <summary>
	/// Avatar Enter-MyHouse Controll Class.
	/// </summary>
	public class ComStateEnterMyHouse : ComStateEnterBase
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateEnterMyHouse(AvatarControl avatarMain) : base(avatarMain)
        {
        }

		/// <summary>
		/// Get ArriveFacility.
		/// </summary>
		protected override FacilityBase GetArriveFacility()
		{
			return SingletonBehaviour<FacilityManager>.Instance.Find<MyHouseFacility>(f => f is MyHouseFacility);
		}
	}

    /// <summary>
    /// Avatar Enter-Train Controll Class.
    /// </summary>
    public class ComStateEnterTrain : ComStateEnterBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateEnterTrain(AvatarControl avatarMain) : base(avatarMain)
        {
        }

        /// <summary>
        /// Reset.
        /// </summary>
        public override void Reset()
        {
            // Walks from the current position to the train's end point in world space. distance
            // feeds the shrink in the enter action.
            Train train = SingletonBehaviour<IngameTerritory>.Instance.GetTrain();
            var paths = new List<Vector2>();
            paths.Add(avatar.Position);
            paths.Add((Vector2)train.EndPos.position);

            pathTracer.SetPath(facility: null, path: paths, reverse: false);
            avatar.moveControl.SetTarget(pathTracer.Point);
            this.distance = (avatar.MoveState.Target - avatar.Position).magnitude;
        }

        /// <summary>
        /// 制御更新処理
        /// </summary>
        public override void ComUpdate()
        {
            if (avatar.MoveState.IsArrivedTarget)
            {
                if (pathTracer.IsEndPoint)
                {
                    avatar.OnArrivedTargetFacility();
                    // Cleared after the first call because this branch repeats every frame at the
                    // end point.
                    avatar.onArrivedTargetFacility = null; // 使用済みのOnArrivedのコールバックを消去せなあかん
                }
                else
                {
                    pathTracer.Next();
                    avatar.comControl.SetInput(ComInput.EnterFacility);
                    avatar.moveControl.SetTarget(pathTracer.Point);
                    this.distance = (avatar.MoveState.Target - avatar.Position).magnitude;
                }
            }
            else
            {
                avatar.comControl.SetInput(ComInput.EnterFacility);
            }
        }

        /// <summary>
        /// Get ArriveFacility.
        /// </summary>
        protected override FacilityBase GetArriveFacility()
        {
            return null;
        }
    }

	/// <summary>
	/// Avatar FeedMill Controll Class.
	/// </summary>
	public class ComStateFeedMill : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		protected PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateFeedMill(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Walks back along the entrance path from the point nearest the avatar to vertex 0. A
			// missing or short path keeps the tracer's previous path.
			var facility = avatar.comControl.TargetFacility;

			if (facility != null) {
				Vector2Path _path = facility.GetEntranceLocalPath(avatar);

				if (VerifyPath(_path)) {
					Vector2 avaPos = facility.transform.InverseTransformPoint(avatar.Position);
					int index = FindNearestIndex(_path.path, avaPos);

					// indexから逆行した方が良いケース
					if (index > 0) {
						// Opposite-pointing vectors to index and index-1 mean the avatar lies
						// between them, so the walk starts at index-1. Example: standing between
						// v2 and v3 with v3 nearest gives avaPos, v2, v1, v0.
						Vector2 iVec = _path.path[index] - avaPos;
						Vector2 bVec = _path.path[index - 1] - avaPos;
						if (Vector2.Dot(iVec, bVec) <= 0) {
							--index;
						}
					}

					// indexから最初の頂点まで歩く
					List<Vector2> path = new List<Vector2>();
					path.Add(avaPos);
					for (int i = index; i >= 0; --i) {
						path.Add(_path.path[i]);
					}
					pathTracer.SetPath(facility.gameObject, path);
				}
			}

			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					var facility = avatar.comControl.TargetFacility;
					// At the end point the avatar faces back, to the left unless the facility
					// faces back. Work input is repeated every frame.
					bool isFront = false;
					bool isLeft = facility.Direction != FacilityModel.Direction.Back;
					avatar.SetDirection(isFront, isLeft);
					avatar.comControl.SetInput(ComInput.FacilityAction);
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}
	}

	/// <summary>
	/// ベビーを褒めに行く
	/// </summary>
	public class ComStateGotoPraingBaby : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		private PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// ComStateGotoPraingBaby
		/// </summary>
		/// <param name="avatarMain">AvatarMain.</param>
		public ComStateGotoPraingBaby(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// リセットしようず
		/// </summary>
		public override void Reset()
		{
			var point = SingletonBehaviour<IngameTerritory>.Instance.SchoolRoad;
			avatar.moveControl.SetTarget(point);
		}

		/// <summary>
		/// 更新しようず
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					ComStatus tarSta = ComStatus.WaitPraingBaby;
					avatar.SetComStatus(tarSta);
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// 別の行動に移行する場合の処理
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			pathTracer.Clear();
		}
	}

	/// <summary>
	/// Avatar GotoSchool-Facility Controll Class.
	/// </summary>
	public class ComStateGotoSchool : ComStateSchoolBase
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateGotoSchool(AvatarControl avatarMain) : base(avatarMain)
        {
        }

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Needs a SchoolFacility target. Any failure below falls back to a tile search toward
			// the control target.
			var school = avatar.comControl.TargetFacility as SchoolFacility;

			bool isUseOtherComStatus = true;
			if (school != null) {
				Vector2Path vp = school.GotoLocalPath;

				if (VerifyPath(vp)) {
					Vector2[] path = vp.path;
					Vector2 avaPos = school.transform.InverseTransformPoint(avatar.Position);

					// Joins the school path at the first segment within 60 units. Points stay in
					// the school's local space, so the school object is passed.
					int index = AnalyzePosRelation(vp.path, avaPos);
					if (index >= 0) {
						// 学校の経路の近くなら
						isUseOtherComStatus = false;

						// index以降を辿る
						List<Vector2> returnPath = new List<Vector2>();
						Vector2 nearestPoint = Geometry2D.GetNearestPoint(path[index], path[index + 1], avaPos);
						returnPath.Add(nearestPoint);
						for (var i = (index + 1); i < path.Length; ++i) {
							returnPath.Add(path[i]);
						}

						// AvatarControlのpathを登録する
						pathTracer.SetPath(school.gameObject, returnPath, reverse: false);
					}
					else {

						// 近くないことの判定（pathの最初と二つ目の位置からpathの始点に戻れることを条件にする
						Vector2 pos0 = school.transform.TransformPoint(path[0]);
						Vector2 pos1 = school.transform.TransformPoint(path[1]);

						GridUV grid0 = TerritorySettings.transformToGridPoint(pos0);
						GridUV grid1 = TerritorySettings.transformToGridPoint(pos1);
						GridUV avaGrid = TerritorySettings.transformToGridPoint(avatar.Position);

						List<Vector2> returnPath = null;
						// Far from the path, the search goes to the first path tile when the
						// avatar's u is at or below it. Otherwise it goes halfway toward the
						// second path tile, from u clamped between the two tiles.
						if (avaGrid.u <= grid0.u) {
							returnPath = SearchPath(grid0);

							returnPath.Add(pos1);
							for (int i = 2; i < path.Length; ++i) {
								returnPath.Add(school.transform.TransformPoint(path[i]));
							}
						}
						else {
							int minU = Mathf.Min(grid0.u, grid1.u);
							int maxU = Mathf.Max(grid0.u, grid1.u);
							GridUV newGrid0 = new GridUV(Mathf.Clamp(avaGrid.u, minU, maxU), grid0.v);
							GridUV newGrid1 = (newGrid0 + grid1) / 2;
							returnPath = SearchPath(newGrid1);

							returnPath.Add(pos1);
							for (int i = 2; i < path.Length; ++i) {
								returnPath.Add(school.transform.TransformPoint(path[i]));
							}
						}

						// This route mixes searched points with transformed path points, all in
						// world space, so no facility is passed. Next skips the first point.
						isUseOtherComStatus = false;
						pathTracer.SetPath(facility: null, path: returnPath, reverse: false);
						pathTracer.Next();
					}
				}
			}

			if (isUseOtherComStatus) {
				pathTracer.SetPath(facility: null, path: SearchPathToComTarget(), reverse: false);
				pathTracer.Next();
			}

			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {

				if (pathTracer.IsEndPoint) {
					// Finishing the school path ends control. Whatever happens next is started
					// elsewhere.
					avatar.SetComStatus(ComStatus.Invalid);
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}
	}

	/// <summary>
	/// Avatar GotoShopping Controll Class.
	/// </summary>
	public class ComStateGotoShopping : ComStateSchoolBase
	{
		private bool cartArrived = false;
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateGotoShopping(AvatarControl avatarMain) : base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// The walk is the cart position followed by the cart's go path, all relative to the
			// cart. A non-cart target leaves the tracer untouched.
			var cart = avatar.comControl.TargetFacility as ShoppingCartFacility;

			if (cart != null) {
				var paths = new List<Vector2>();
				paths.Add(cart.TargetCartPosition);
				foreach (var p in cart.GotoLocalPath.path) {
					paths.Add(p);
				}

				cartArrived = false;
				pathTracer.SetPath(facility: cart.gameObject, path: paths);
				avatar.moveControl.SetTarget(pathTracer.Point);
			}
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate() {
			// An avatar already at the cart's restore spot stops at once. Unity's Vector2 equality
			// tolerates only tiny differences.
			if (this.IsRestore()) {
				avatar.SetComStatus(ComStatus.Invalid);
				return;
			}

			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					avatar.SetComStatus(ComStatus.Invalid);
				}
				else {
					pathTracer.Next();
					// The cart sound plays only on the first intermediate point, but the arrival
					// callback runs at every one.
					if (!cartArrived) {
						SingletonBehaviour<SoundManager>.Instance.PlaySound("se_etc_shopping_cart", 0);
					}
					cartArrived = true;
					avatar.OnArrivedTargetFacility();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			} else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		private bool IsRestore() {
			ShoppingCartFacility cart = avatar.comControl.TargetFacility as ShoppingCartFacility;
			return avatar.Position == cart.GetRestoreAvatarPosition(avatar);
		}
	}

	/// <summary>
	/// Avatar GotoTrain Controll Class.
	/// </summary>
	public class ComStateGotoTrain : ComStateBase
	{
		private Train train;
		/// <summary>
		/// PathTracer.
		/// </summary>
		protected PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateGotoTrain(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Uses the train's path transforms in world space, so no facility is passed.
			train = SingletonBehaviour<IngameTerritory>.Instance.GetTrain();
			List<Vector2> path = new List<Vector2>();
			foreach (Transform p in train.Paths) {
				path.Add(p.position);
			}

			pathTracer.SetPath(null, path);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {

				if (pathTracer.IsEndPoint) {
					avatar.SetComStatus(ComStatus.EnterTrain);
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}
	}

	/// <summary>
	/// Avatar GotoWalk Controll Class.
	/// </summary>
	public class ComStateGotoWalk : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		private PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateGotoWalk(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// School targets are handed to GotoSchool before any search. The return skips the
			// rest.
			if (avatar.comControl.TargetFacility is SchoolFacility) {
				avatar.SetComStatus(ComStatus.GotoSchool);
				return;
			}

			List<Vector2> path = SearchPathToComTarget();

			if (avatar.comControl.TargetFacility is PlowFieldFacility) {
				// 畑の場合は
				// 畑の中のタイルを斜めに歩いて行くので
				// 最後の目的地点がタイルの角になっているはずなので
				// ・・・畑の中心まで歩かせるために、目的地点を変更する
				if (path.Count > 1) {
					// The tile search ends on a corner of the field tile. The last point is moved
					// to the corner on the side the avatar approaches from.
					Vector2 wPos = path[path.Count - 1];
					GridUV gridUV = TerritorySettings.transformToGridPoint(wPos);

					Vector2 vec = wPos - path[path.Count - 2];

					Vector2 correctWpos;

					// キャラクター動線見て補正を入れます
					float dotDownAxisU = Vector2.Dot(vec, Vector2.up);
					// Moving down ends at the top corner and moving up at the bottom. A purely
					// sideways approach ends at the right corner when moving left, and the left
					// corner otherwise.
					if (dotDownAxisU < 0) {
						correctWpos = TerritorySettings.tileTop(gridUV);
					}
					else if (dotDownAxisU > 0) {
						correctWpos = TerritorySettings.tileBottom(gridUV);
					}
					else {
						float dotRightAxisU = Vector2.Dot(vec, Vector2.right);
						if (dotRightAxisU < 0) {
							correctWpos = TerritorySettings.tileRight(gridUV);
						}
						else {
							correctWpos = TerritorySettings.tileLeft(gridUV);
						}
					}

                    path[path.Count - 1] = correctWpos;
                }
                else {
                    // 始点こそ終点という場合に補正を入れます
                    GridUV gridUV = TerritorySettings.transformToGridPoint(path[0]);
					// A one-point route already ends on the field tile, so it goes to that tile's
					// top corner.
					path[0] = TerritorySettings.tileTop(gridUV);
				}
			}

			pathTracer.SetPath(facility: null, path: path, reverse: false);
			// Skips the first point so the walk heads to the second one.
			pathTracer.Next();
			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					// The status changes before the callback, so the callback sees the facility's
					// control already reset.
					ComStatus nextSta = GetFacilityComStatus(avatar.comControl.TargetFacility);
					avatar.SetComStatus(nextSta);
					avatar.OnArrivedTargetFacility();
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// 別の行動に移行する場合の処理
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			pathTracer.Clear();
		}

        /// <summary>
        /// 行動するように仕向けられている施設かどうか
        /// </summary>
        private bool CheckExplorationFacility()
        {
            FacilityBase targetFacility = avatar.comControl.TargetFacility;

            if (targetFacility != null)
            {
                if (targetFacility is SeaFacility)
                {
                    return true;
                }
                else if (targetFacility is ExplorationFacility)
                {
                    return true;
                }
                else if (targetFacility is SchoolFacility)
                {
                    return true;
                }
            }

            return false;
        }
	}

	/// <summary>
	/// Avatar LeaveFacility Controll Class.
	/// </summary>
	public class ComStateLeaveFacility : ComStateLeaveBase
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateLeaveFacility(AvatarControl avatarMain) : base(avatarMain)
        {
        }

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Facility.
			FacilityBase fac = GetDepartureFacility();
			// Schools and carts have their own return states. The return stops base.Reset from
			// building an entrance path as well.
			if (fac is SchoolFacility) {
				avatar.SetComStatus(ComStatus.ReturnSchool);
				return;
			} else if (fac is ShoppingCartFacility) {
				avatar.SetComStatus(ComStatus.ReturnShopping);
				return;
			}

			base.Reset();
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			// Runs the leave walk only while still inside. The first frame outside switches to
			// ReturnWalk.
			if (InFacility()) {
				base.ComUpdate();
			}
			else {
				// 施設から出たら帰り専用Walkに飛ばされますね・・・
				ArrivedEndPoint();
			}
		}

		/// <summary>
		/// Get Departure Facility.
		/// </summary>
		protected override FacilityBase GetDepartureFacility()
		{
			return avatar.comControl.FromFacility;
		}

		/// <summary>
		/// ArrivedEndPoint.
		/// </summary>
		protected override void ArrivedEndPoint()
		{
			avatar.SetComStatus(ComStatus.ReturnWalk);
		}

		/// <summary>
		/// 施設にいる？
		/// </summary>
		/// <returns>If in facility, return true.</returns>
		private bool InFacility()
		{
			FacilityBase departureFac = GetDepartureFacility();
            if (departureFac is SeaFacility || departureFac is ExplorationFacility)
            {
                // 施設の入口タイル中心を基準に、アバターと次の経路点が同じ側にあるかで判定する。
                Vector2 fromFacilityCenter = TerritorySettings.tileCenter(departureFac.GetEntranceTile(avatar));
                Vector2 tracerPoint = pathTracer.Point;

                // Sea and exploration use the entrance tile centre. Zero or a positive dot means
                // the avatar and the next path point are on the same side, so it is still inside.
                return Vector2.Dot(avatar.Position - fromFacilityCenter, tracerPoint - fromFacilityCenter) >= 0.0f;
            }
            // 畑だった場合は退場しないので入っていないことにして返す
            else if (departureFac is PlowFieldFacility) {
                // A field never runs a leave walk, so leaving it goes straight to ReturnWalk.
                return false;
            }
            else
            {
                // Elsewhere the avatar is inside while the tile under it belongs to the departure
                // facility.
                GridUV gridUv = TerritorySettings.transformToGridPoint(avatar.Position);
                TerritoryAttribute attr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(gridUv);

                if (attr.Facility == null)
                {
                    return false;
                }

                if (attr.Facility != departureFac)
                {
                    return false;
                }

                return true;
            }
		}
	}

	/// <summary>
	/// Avatar ReturnMyHouse Controll Class.
	/// </summary>
	public class ComStateLeaveMyHouse : ComStateLeaveBase
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateLeaveMyHouse(AvatarControl avatarMain) : base(avatarMain)
        {
        }

		/// <summary>
		/// Get DepartureFacility.
		/// </summary>
		protected override FacilityBase GetDepartureFacility()
		{
			return SingletonBehaviour<FacilityManager>.Instance.Find<MyHouseFacility>(f => f is MyHouseFacility);
		}

		/// <summary>
		/// Get ReturnFacility.
		/// </summary>
		protected override void ArrivedEndPoint()
		{
 			// Hands over to GotoWalk toward the stored facility, or toward the stored position
 			// when no facility was given.
 			FacilityBase target = avatar.comControl.TargetFacility;
			if (target != null) {
				avatar.MoveToTarget(target);
			}
			else {
				avatar.MoveToTarget(avatar.comControl.TargetPos);
			}
		}
	}

	/// <summary>
	/// Avatar LeaveTrain Controll Class.
	/// </summary>
	public class ComStateLeaveTrain : ComStateLeaveBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateLeaveTrain(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Only an avatar in Wait is treated as on board. Others go straight to the walk away
			// from the train.
			if (InTrain()) {
				Train train = SingletonBehaviour<IngameTerritory>.Instance.GetTrain();
				List<Vector2> path = new List<Vector2>();
				path.Add(avatar.Position);
				// The walk is a single world-space leg to the last path point. distance feeds the
				// grow in the leave action.
				int lastIndex = train.Paths.Length - 1;
				path.Add(train.Paths[lastIndex].position);

				pathTracer.SetPath(null, path, false);
				avatar.moveControl.SetTarget(pathTracer.Point);
				this.distance = (avatar.MoveState.Target - avatar.Position).magnitude;
			}
			else {
				// 施設から出たら帰り専用Walkに飛ばされますね・・・
				ArrivedEndPoint();
			}
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			//降りるまで時間がかかることを考慮して、移動待機時間を設ける
			if (avatar.comControl.timer < avatar.comControl.DelaySeconds) {
				// Holds still until DelaySeconds after the status was set.
				return;
			}

			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					// 列車の施設を離れるコントロールが帰る
					ArrivedEndPoint();
				}
				else {
					pathTracer.Next();
					avatar.moveControl.SetTarget(pathTracer.Point);
					this.distance = (avatar.MoveState.Target - avatar.Position).magnitude;
					avatar.comControl.SetInput(ComInput.LeaveFacility);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.LeaveFacility);
			}
		}

		/// <summary>
		/// Get Departure Facility.
		/// </summary>
		protected override FacilityBase GetDepartureFacility()
		{
			return null;
		}

		/// <summary>
		/// Get ReturnFacility.
		/// </summary>
		protected override void ArrivedEndPoint()
		{
			// Hands over to the train return walk.
			avatar.SetComStatus(ComStatus.ReturnTrain);
		}

		/// <summary>
		/// 施設にいる？
		/// </summary>
		/// <returns>If in facility, return true.</returns>
		private bool InTrain()
		{
			//・・・とりあえずActionStatus.Waitか否かでええか
			return avatar.ActState.Status == ActionStatus.Wait;
		}
	}

	/// <summary>
	/// Avatar MaidWalk Controll Class.
	/// </summary>
	public class ComStateMaidWalk : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		protected PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateMaidWalk(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Requires a NurseryFacility target. The route is the tile search plus the nursery's
			// maid position.
			var nurseryFacility = avatar.comControl.TargetFacility as NurseryFacility;
			var path = SearchPath(nurseryFacility);
			path.Add(nurseryFacility.MaidPos);
			pathTracer.SetPath(facility: null, path: path, reverse: false);
			avatar.moveControl.SetTarget(pathTracer.Point);
			pathTracer.Next();
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					avatar.OnArrivedTargetFacility();
					avatar.SetComStatus(ComStatus.Invalid);
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// 別の行動に移行する場合の処理
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			pathTracer.Clear();
		}
	}

	/// <summary>
	/// Avatar Manufacturer Controll Class.
	/// </summary>
	public class ComStateManufacturer : ComStateWorkingBase
	{
		/// <summary>
		/// ManufacturerFacility
		/// </summary>
		ManufacturerFacility manufacturer;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateManufacturer(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// The facility reference must be set before base.Reset reads vertex counts.
			manufacturer = avatar.comControl.TargetFacility.GetComponent<ManufacturerFacility>();
			base.Reset();
		}

		/// <summary>
		/// Get VertexProperty Count.
		/// </summary>
		protected override int GetVertexPropertyCount()
		{
			return manufacturer.GetVertexPropertyCount();
		}

		/// <summary>
		/// Get VertexProperty.
		/// </summary>
		protected override VertexProperty GetVertexProperty(int index)
		{
			return manufacturer.GetVertexProperty(index);
		}
	}

	/// <summary>
	/// Avatar Nursery Controll Class.
	/// </summary>
	public class ComStateNursery : ComStateBase
	{
		/// <summary>
		/// Wait Time(between actions).
		/// </summary>
		protected const float waitTime = 1f;

		/// <summary>
		/// Wait Time of Preasure Action.
		/// </summary>
		protected const float PreasureTime = 5f;

		/// <summary>
		/// Timer.
		/// </summary>
		protected float timer;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateNursery(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			// The timer runs only while stopped, not asleep, and with no nursery UI open for this
			// child. Moving avatars get Walk until they arrive.
			if (avatar.ActState.IsMoveAction == false) {
				if (avatar.ActStatus != ActionStatus.Sleep) {
					NurseryChild child = avatar.GetComponent<NurseryChild>();

					if (null != child && child.IsOpenUI) {
						// 園児を触っていると待機状態になるの抑えようず
					}
					else {
						// On expiry one Walk input starts a move. After arrival no input follows,
						// so the action drops to Wait and the next stopped frame calls Reset to
						// restart the timer.
						if (timer > 0.0f) {
							timer -= Time.deltaTime;
							if (timer <= 0.0f) {
								avatar.comControl.SetInput(ComInput.Walk);
								avatar.moveControl.SetTarget(SelectMoveTarget());
							}
						}
						else {
							Reset();
						}
					}
				}
			}
			else if (avatar.MoveState.IsArrivedTarget) {
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Happy reactions hold 5 seconds before the next move, and other stops hold 1 second.
			timer = (avatar.ActStatus == ActionStatus.Preasure) ? PreasureTime : waitTime;
		}

		/// <summary>
		/// 無表情かどうか
		/// </summary>
		protected bool IsExpressionless()
		{
			NurseryChild child = avatar.GetComponent<NurseryChild>();
			if (child == null) {
				return false;
			}

			return child.IsExpressionless;
		}

		/// <summary>
		/// Select Move-Target.
		/// </summary>
		protected virtual Vector2 SelectMoveTarget()
		{
			FacilityBase target = avatar.comControl.TargetFacility;

			if (null == target) {
				return avatar.Position;
			}

			FreeWalkArea actionableArea = GetFreeWalkArea();
			if (null == actionableArea) {
				return avatar.Position;
			}

			// ターゲットが居る移動点のローカル座標を記録する
			List<Vector2> targetList = new List<Vector2>();
			// Current move targets of all listed avatars are passed as occupied points for the
			// random pick.
			foreach (AvatarControl ava in target.Avatars) {
				if (null == ava) {
					continue;
				}
				targetList.Add(ava.moveControl.Target);
			}

			// 行動可能範囲の中から、ターゲットが居る場所以外をランダムに選んで、
			Vector2 localPos = actionableArea.GetRandomTargetPos(targetList, target.transform);

			// ワールド座標に直してリターンさせる。
			return target.transform.TransformPoint(localPos);
		}

		/// <summary>
		/// 自由に歩ける場所
		/// </summary>
		protected virtual FreeWalkArea GetFreeWalkArea()
		{
			// Without a FreeWalkArea on the target, SelectMoveTarget keeps the avatar where it is.
			return avatar.comControl.TargetFacility.GetComponent<FreeWalkArea>();
		}
	}

	/// <summary>
	/// Avatar PlowField Controll Class.
	/// </summary>
	public class ComStatePlowField : ComStateBase
	{
		/// <summary>
		/// Change-Action Time.
		/// </summary>
		private const float changeTime = 1.0f;

		/// <summary>
		/// Sides of the current field tile, chosen by which side of its centre the avatar stands.
		/// </summary>
		private enum Direction
		{
			Bottom = 0,
			Top,
			Left,
			Right,
		}

		/// <summary>
		/// Timer.
		/// </summary>
		private float timer = changeTime;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStatePlowField(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset.
		/// </summary>
		public override void Reset()
		{
			// The timer restarts at 1 second. Its first countdown begins when the avatar stops.
			timer = changeTime;
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			// Stopped avatars wait 1 second, then walk to a new corner. After expiry, the next
			// stopped frame restarts the timer.
			if (avatar.ActState.IsMoveAction == false) {
				if (timer > 0.0f) {
					timer -= Time.deltaTime;
					if (timer <= 0.0f) {
						avatar.comControl.SetInput(ComInput.Walk);
						avatar.moveControl.SetTarget(SelectMoveTarget());
					}
				}
				else {
					Reset();
				}
			}
			else if (avatar.MoveState.IsArrivedTarget) {
				// On arrival the avatar works with 50% odds when allowed. Otherwise it walks on to
				// another corner at once.
				bool isAction = false;
				// 近くで別のアバターが作業していたら止まらない
				if (CanStop()) {
					isAction = (UnityEngine.Random.Range(0, 100) < 50);
				}

				if (isAction) {
					// ACTION!!
					bool isLeft = (SearchPlowFieldForAction() < 0);
					avatar.SetDirection(avatar.IsFront, isLeft);
					avatar.comControl.SetInput(ComInput.FacilityAction);
				}
				else {
					// Next Action Setting.
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(SelectMoveTarget());
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// Stop if possible.
		/// </summary>
		private bool CanStop()
		{
			// Working avatars within 16 world units block stopping here, as does having no field
			// within 5 units to either side.
			float threshold = 16.0f;
			foreach (AvatarControl avatar in SingletonBehaviour<AvatarManager>.Instance.Controllers) {
				if (this.avatar == avatar) {
					continue;
				}

				if ((avatar.Position - this.avatar.Position).magnitude > threshold) {
					continue;
				}

				if (avatar.IsActionGroup(ActionGroup.Working)) {
					return false;
				}
			}

			if (SearchPlowFieldForAction() == 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Search PlowField for Action.
		/// </summary>
		private int SearchPlowFieldForAction()
		{
			float[] array;
			// Probes 5 units to the facing side first, then the other side. It returns -1 for a
			// field on the left, 1 on the right and 0 for none.
			if (avatar.IsLeft) {
				array = new float[] { -5.0f, 5.0f };
			}
			else {
				array = new float[] { 5.0f, -5.0f };
			}

			foreach (float length in array) {
				Vector2 point = avatar.Position;
				point.x += length;

				GridUV gridUV = TerritorySettings.transformToGridPoint(point);
				TerritoryAttribute attr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(gridUV);
				if (attr.Facility is PlowFieldFacility) {
					return (Mathf.Sign(length) < 0) ? -1 : 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Select Move-Target.
		/// </summary>
		private Vector2 SelectMoveTarget()
		{
			// Targets are the two corners across the current tile, plus corners on neighbouring
			// field tiles. There are always at least two, so the random pick below cannot be
			// empty.
			List<Vector3> targetList = new List<Vector3>();

			// まず現在位置が畑のタイルの範囲内か判定する。
			GridUV gridUV = CheckAvatarInPlowField(avatar.Position, 1.5f);
			// An avatar not on a field tile, within 1.5 units, is sent to its facility's position.
			if (gridUV.u < 0) {
				Debug.LogWarning("Not Avatar in plowfield");
				return avatar.Facility.Position; // 暫定対応
			}

			// 現在地によって行くべきターゲットを絞る
			Direction diagDir = CheckDirectionFromTileCenter(gridUV);
			// Standing left or right of centre offers the top and bottom corners, and standing
			// above or below offers the right and left corners.
			switch (diagDir) {
				case Direction.Left:
				case Direction.Right:
					// 南北方向に絞る
					targetList.Add(TerritorySettings.tileTop(gridUV));
					targetList.Add(TerritorySettings.tileBottom(gridUV));
					break;

				case Direction.Bottom:
				case Direction.Top:
					// 東西方向に絞る
					targetList.Add(TerritorySettings.tileRight(gridUV));
					targetList.Add(TerritorySettings.tileLeft(gridUV));
					break;
			}

			// 今いる方向の隣のタイルに畑があったら、畑に行けるターゲットリストに追加する
			List<GridUV> dirList = new List<GridUV>();

			// Neighbour tiles outside 0..86 in u or v are not probed.
			int xmin = 0, xmax = 86;
			int ymin = 0, ymax = 86;

			switch (diagDir) {
				case Direction.Right:
					if (gridUV.u > xmin) {
						dirList.Add(new GridUV(gridUV.u - 1, gridUV.v));
					}
					if (gridUV.v < ymax) {
						dirList.Add(new GridUV(gridUV.u, gridUV.v + 1));
					}
					break;

				case Direction.Left:
					if (gridUV.u < xmax) {
						dirList.Add(new GridUV(gridUV.u + 1, gridUV.v));
					}
					if (gridUV.v > ymin) {
						dirList.Add(new GridUV(gridUV.u, gridUV.v - 1));
					}
					break;

				case Direction.Top:
					if (gridUV.u > xmin) {
						dirList.Add(new GridUV(gridUV.u - 1, gridUV.v));
					}
					if (gridUV.v > ymin) {
						dirList.Add(new GridUV(gridUV.u, gridUV.v - 1));
					}
					break;

				case Direction.Bottom:
					if (gridUV.u < xmax) {
						dirList.Add(new GridUV(gridUV.u + 1, gridUV.v));
					}
					if (gridUV.v < ymax) {
						dirList.Add(new GridUV(gridUV.u, gridUV.v + 1));
					}
					break;
			}

			// 動ける場所が畑だったらリストに入れる
			foreach (GridUV uv in dirList) {
				TerritoryAttribute tAttr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(uv);
				if (IsPlowField(tAttr)) {
					switch (diagDir) {
						case Direction.Left:
							targetList.Add(TerritorySettings.tileLeft(uv));
							break;
						case Direction.Right:
							targetList.Add(TerritorySettings.tileRight(uv));
							break;
						case Direction.Top:
							targetList.Add(TerritorySettings.tileTop(uv));
							break;
						case Direction.Bottom:
							targetList.Add(TerritorySettings.tileBottom(uv));
							break;
					}
				}
			}

			// ランダムに探索範囲を選ぶ
			int selectIndex = UnityEngine.Random.Range(0, targetList.Count);
			// Random.Range with int bounds excludes the upper bound, so any index is valid.
			return targetList[selectIndex];
		}

		/// <summary>
		/// Check the avatar of the field.
		/// </summary>
		/// <returns>If avatar in PlowField, return index of Row. <br /> If not, Not avatar or not plowfield avatar, return -1 .</returns>
		private GridUV CheckAvatarInPlowField(Vector2 checkPos, float checkRange = 0.25f)
		{
			// The position itself is tried first, then points checkRange away along each axis. The
			// first one on a field tile gives the grid, and none gives (-1,-1).
			Vector2[] checkPoints = {
				checkPos,
				checkPos - new Vector2(checkRange, 0.0f),
				checkPos + new Vector2(checkRange, 0.0f),
				checkPos - new Vector2(0.0f, checkRange),
				checkPos + new Vector2(0.0f, checkRange)
			};

			foreach (Vector2 check in checkPoints) {
				TerritoryAttribute attr = GetTerritoryAttribute(check);
				if (!IsPlowField(attr)) {
					continue;
				}

				return TerritorySettings.transformToGridPoint(check);
			}

			return new GridUV(-1, -1);
		}

		/// <summary>
		/// Is PlowField?
		/// </summary>
		private bool IsPlowField(TerritoryAttribute attr)
		{
			if (attr == null) {
				return false;
			}

			if (attr.Facility == null) {
				return false;
			}

			// Only facilities in the Field category count as field.
			return (attr.Facility.Category == FacilityCategory.Field);
		}

		/// <summary>
		/// Check Direction from TileCenter.
		/// </summary>
		private Direction CheckDirectionFromTileCenter(GridUV uv)
		{
			Vector2 tilePoint = TerritorySettings.tileCenter(uv);
			Vector2 diff = avatar.Position - tilePoint;

			// When the two offsets are equal in size, Top or Bottom is chosen. A point exactly at
			// the centre counts as Bottom.
			if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y)) {
				return (diff.x > 0.0f) ? Direction.Right : Direction.Left;
			}
			else {
				return (diff.y > 0.0f) ? Direction.Top : Direction.Bottom;
			}
		}
	}


	/// <summary>
	/// Avatar ReturnPraingBaby Controll Class.
	/// </summary>
	public class ComStateReturnPraingBaby : ComStateBase
	{
        /// <summary>
        /// PathTracer.
        /// </summary>
        protected PathTracer pathTracer = new PathTracer();

        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateReturnPraingBaby(AvatarControl avatarMain) : base(avatarMain)
        {
        }

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Uses the school's return path. Near it, the avatar joins it, and from at or beyond
			// its second tile in v, a tile search leads there. Otherwise control falls back to a
			// search toward the control target.
			var school = SingletonBehaviour<FacilityManager>.Instance.School;

			bool isUseOtherComStatus = true;
			if (school != null) {
				Vector2Path vp = school.ReturnLocalPath;

				if (VerifyPath(vp)) {
					Vector2[] path = vp.path;
					Vector2 avaPos = school.transform.InverseTransformPoint(avatar.Position);

					// Points here are in the school's local space, matching the school object
					// passed below.
					int index = AnalyzePosRelation(vp.path, avaPos);
					if (index >= 0) {
						// 学校の経路の近くなら
						isUseOtherComStatus = false;

						// index以降を辿る
						List<Vector2> returnPath = new List<Vector2>();
						Vector2 nearestPoint = Geometry2D.GetNearestPoint(path[index], path[index + 1], avaPos);
						returnPath.Add(nearestPoint);
						for (var i = (index + 1); i < path.Length; ++i) {
							returnPath.Add(path[i]);
						}

						// AvatarControlのpathを登録する
						pathTracer.SetPath(school.gameObject, returnPath, reverse: false);
					}
					else {

						// 近くないことの判定（pathの最初と二つ目の位置からpathの始点に戻れることを条件にする
						Vector2 pos0 = school.transform.TransformPoint(path[0]);
						Vector2 pos1 = school.transform.TransformPoint(path[1]);

						GridUV grid0 = TerritorySettings.transformToGridPoint(pos0);
						GridUV grid1 = TerritorySettings.transformToGridPoint(pos1);
						GridUV avaGrid = TerritorySettings.transformToGridPoint(avatar.Position);

						// Takes this route only when the avatar's v is at or beyond the second
						// path tile's v. Otherwise the fallback search below is used.
						if (avaGrid.v >= grid1.v) {
							// 戻ってこれるならば
							isUseOtherComStatus = false;

							// 戻る
							int minU = Mathf.Min(grid0.u, grid1.u);
							int maxU = Mathf.Max(grid0.u, grid1.u);
							GridUV newGrid0 = new GridUV(Mathf.Clamp(avaGrid.u, minU, maxU), grid1.v);
							GridUV newGrid1 = (newGrid0 + grid1) / 2;
							List<Vector2> returnPath = SearchPath(newGrid1);

							// 施設へ戻る
							returnPath.Add(pos1);
							for (int i = 2; i < path.Length; ++i) {
								Vector2 p = school.transform.TransformPoint(path[i]);
								returnPath.Add(p);
							}

							pathTracer.SetPath(facility: null, path: returnPath, reverse: false);
							pathTracer.Next();
						}
					}
				}
			}

			if (isUseOtherComStatus) {
				pathTracer.SetPath(facility: null, path: SearchPathToComTarget(), reverse: false);
				pathTracer.Next();
			}

			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {

				if (pathTracer.IsEndPoint) {

					//【特別処理フラグ】もどってきたのが子供の場合は【特別な処理】を行う
					if (avatar.ModelData.IsHead) {
						// Head avatars report arrival here and stop. Every other avatar goes on
						// into the house.
						avatar.OnArrivedToHome();
						avatar.SetComStatus(ComStatus.Invalid);
					}
					else {
						avatar.SetComStatus(ComStatus.EnterMyHouse);
					}
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// 別の行動に移行する場合の処理
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			pathTracer.Clear();
		}

        /// <summary>
        /// 返しが必要な位置にいるか
        /// </summary>
        protected int AnalyzePosRelation(Vector2[] path, Vector2 pos)
        {
            // Returns the first segment whose closest point is under 60 units from pos, or -1. pos
            // must be in the same space as the path points.
            if (path.Length < 2)
            {
                return -1;
            }

            for (int i = 0; i < path.Length - 1; ++i)
            {
                Vector2 first = path[i];
                Vector2 second = path[i + 1];

                Vector2 target = Geometry2D.GetNearestPoint(first, second, pos);
                if ((target - pos).magnitude < 60.0f)
                {
                    return i;
                }
            }

            return -1;
        }
	}
	/// <summary>
	/// Avatar Return-School Controll Class.
	/// </summary>
	public class ComStateReturnSchool : ComStateSchoolBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateReturnSchool(AvatarControl avatarMain) : base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Same joining rules as ReturnPraingBaby, but the school is the departure facility.
			var school = avatar.comControl.FromFacility as SchoolFacility;

			bool isUseOtherComStatus = true;
			if (school != null) {
				Vector2Path vp = school.ReturnLocalPath;

				if (VerifyPath(vp)) {
					Vector2[] path = vp.path;
					Vector2 avaPos = school.transform.InverseTransformPoint(avatar.Position);

					int index = AnalyzePosRelation(vp.path, avaPos);
					if (index >= 0) {
						// 学校の経路の近くなら
						isUseOtherComStatus = false;

						// index以降を辿る
						List<Vector2> returnPath = new List<Vector2>();
						Vector2 nearestPoint = Geometry2D.GetNearestPoint(path[index], path[index + 1], avaPos);
						returnPath.Add(nearestPoint);
						for (var i = (index + 1); i < path.Length; ++i) {
							returnPath.Add(path[i]);
						}

						// AvatarControlのpathを登録する
						pathTracer.SetPath(school.gameObject, returnPath, reverse: false);
					}
					else {

						// 近くないことの判定（pathの最初と二つ目の位置からpathの始点に戻れることを条件にする
						Vector2 pos0 = school.transform.TransformPoint(path[0]);
						Vector2 pos1 = school.transform.TransformPoint(path[1]);

						GridUV grid0 = TerritorySettings.transformToGridPoint(pos0);
						GridUV grid1 = TerritorySettings.transformToGridPoint(pos1);
						GridUV avaGrid = TerritorySettings.transformToGridPoint(avatar.Position);

						if (avaGrid.v >= grid1.v) {
							// 戻ってこれるならば
							isUseOtherComStatus = false;

							// 戻る
							int minU = Mathf.Min(grid0.u, grid1.u);
							int maxU = Mathf.Max(grid0.u, grid1.u);
							GridUV newGrid0 = new GridUV(Mathf.Clamp(avaGrid.u, minU, maxU), grid1.v);
							GridUV newGrid1 = (newGrid0 + grid1) / 2;
							List<Vector2> returnPath = SearchPath(newGrid1);

							// 施設へ戻る
							returnPath.Add(pos1);
							for (int i = 2; i < path.Length; ++i) {
								Vector2 p = school.transform.TransformPoint(path[i]);
								returnPath.Add(p);
							}

							pathTracer.SetPath(facility: null, path: returnPath, reverse: false);
							pathTracer.Next();
						}
					}
				}
			}

			if (isUseOtherComStatus) {
				pathTracer.SetPath(facility: null, path: SearchPathToComTarget(), reverse: false);
				pathTracer.Next();
			}

			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {

				//学校の経路を歩き終えたら
				if (pathTracer.IsEndPoint) {
					// At the end of the school path the avatar sets off toward the stored target
					// facility.
					avatar.MoveToTarget(avatar.comControl.TargetFacility);
				}
				//まだ学校にいたら
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}
	}

	/// <summary>
	/// Avatar Return-Shopping Controll Class.
	/// </summary>
	public class ComStateReturnShopping : ComStateSchoolBase
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComStateReturnShopping(AvatarControl avatarMain) : base(avatarMain)
        {
        }

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Joins the cart's return path only when within 60 units of it. Otherwise a tile
			// search toward the control target is used.
			var cart = avatar.comControl.FromFacility as ShoppingCartFacility;

			bool isUseOtherComStatus = true;
			if (cart != null) {
				Vector2Path vp = cart.ReturnLocalPath;

				if (VerifyPath(vp)) {
					Vector2[] path = vp.path;
					Vector2 avaPos = cart.transform.InverseTransformPoint(avatar.Position);

					int index = AnalyzePosRelation(vp.path, avaPos);
					if (index >= 0) {
						isUseOtherComStatus = false;

						// index以降を辿る
						List<Vector2> returnPath = new List<Vector2>();
						Vector2 nearestPoint = Geometry2D.GetNearestPoint(path[index], path[index + 1], avaPos);
						returnPath.Add(nearestPoint);
						for (var i = (index + 1); i < path.Length; ++i) {
							returnPath.Add(path[i]);
						}

						// AvatarControlのpathを登録する
						pathTracer.SetPath(cart.gameObject, returnPath, reverse: false);
					}
				}
			}

			if (isUseOtherComStatus) {
				pathTracer.SetPath(facility: null, path: SearchPathToComTarget(), reverse: false);
				pathTracer.Next();
			}

			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {

				if (pathTracer.IsEndPoint) {
					// Reports the return before the AvatarManager sends the avatar home.
					avatar.OnArrivedFromFacility();

					// 店舗から帰宅する
					avatar.comControl.SetInput(ComInput.Walk);
					// No departure facility and no delay are passed for this walk home.
					SingletonBehaviour<AvatarManager>.Instance.ReturnToMyHouse(avatar, fromFacility: null, delaySeconds: 0f);
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}
	}

	/// <summary>
	/// Avatar ReturnTrain Controll Class.
	/// </summary>
	public class ComStateReturnTrain : ComStateSchoolBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateReturnTrain(AvatarControl avatarMain) : base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Walks the train path backward from the segment nearest the avatar. The points are
			// local to the train, hence its object.
			bool isUseOtherComStatus = true;
			Train train = SingletonBehaviour<IngameTerritory>.Instance.GetTrain();

			if (train != null) {
				var pathList = new List<Vector2>();
				foreach (Transform p in train.Paths) {
					pathList.Add(p.localPosition);
				}

				// Reversing the list makes the return run from the last path transform to the
				// first.
				pathList.Reverse();

				Vector2[] path = pathList.ToArray();
				//path:これは列車経路のvector2の配列。順張りか逆張りかを気にせずに使える

				Vector2 avaPos = train.transform.InverseTransformPoint(avatar.Position);
				int index = AnalyzePosRelation(path, avaPos);
				if (index >= 0) {
					isUseOtherComStatus = false;

					// index以降を辿る
					List<Vector2> returnPath = new List<Vector2>();
					Vector2 nearestPoint = Geometry2D.GetNearestPoint(path[index], path[index + 1], avaPos);
					returnPath.Add(nearestPoint);
					for (var i = (index + 1); i < path.Length; ++i) {
						returnPath.Add(path[i]);
					}

					// AvatarControlのpathを登録する
					pathTracer.SetPath(train.gameObject, returnPath, reverse: false);
				}
			}

			if (isUseOtherComStatus) {
				pathTracer.SetPath(facility: null, path: SearchPathToComTarget(), reverse: false);
				pathTracer.Next();
			}

			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {

				if (pathTracer.IsEndPoint) {
					// Reports the return before the AvatarManager sends the avatar home.
					avatar.OnArrivedFromFacility();
					Debug.Log("--------------- COM Return train OnArrived --------------");
					// 列車から帰宅する
					avatar.comControl.SetInput(ComInput.Walk);
					SingletonBehaviour<AvatarManager>.Instance.ReturnToMyHouse(avatar, fromFacility: null, delaySeconds: 0f);
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}
	}

	/// <summary>
	/// Avatar Return-Walk Controll Class.
	/// </summary>
	public class ComStateReturnWalk : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		private PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateReturnWalk(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// After leaving a field, the first point may be swapped for a tile corner. When it is,
			// Next is not called, so the avatar walks to that corner first.
			bool isPathSettingPlowFieldReturn = false;
			var path = SearchPathToComTarget();
			Vector2 plowFieldAdjuster;

			if (avatar.comControl.FromFacility is PlowFieldFacility) {
				// 動線が良くなかった、調整
				if (AdjustFirstPosForPlowField(path, out plowFieldAdjuster)) {
					isPathSettingPlowFieldReturn = true;
					path[0] = plowFieldAdjuster;
					pathTracer.SetPath(facility: null, path: path, reverse: false);
				}
			}

			// なかったのでデフォルト行動
			if (!isPathSettingPlowFieldReturn) {
				// The default route skips its first point like the other searched walks.
				pathTracer.SetPath(facility: null, path: path, reverse: false);
				pathTracer.Next();
			}

			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					ComStatus nextSta = GetFacilityComStatus(avatar.comControl.TargetFacility);
					avatar.SetComStatus(nextSta);
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// 別の行動に移行する場合の処理
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			pathTracer.Clear();
		}

		/// <summary>
		/// 畑の方向転換を加味した補正経路
		/// </summary>
		private bool AdjustFirstPosForPlowField(List<Vector2> path, out Vector2 adjustPos)
		{
			// Paths of one point are left alone. adjustPos starts as the original first point, so
			// a false return changes nothing.
			adjustPos = path[0];
			if (path.Count <= 1) {
				return false;
			}

			Vector2 avaPos = avatar.Position;
			GridUV fromGridUV = TerritorySettings.transformToGridPoint(path[0]);

			// Legs moving more than 3 units vertically are treated as vertical. Anything flatter
			// counts as horizontal.
			const float Epsilon = 3.0f;
			bool success = false;
			Vector2 wayVec = path[1] - path[0];

			// Only adjusts when the avatar is behind path[0] along the first leg. It then picks
			// the side corner toward path[1].
			if (Mathf.Abs(wayVec.y) > Epsilon) {
				bool isTop = wayVec.y > 0.0f;

				if (isTop) {
					if (path[0].y > avaPos.y) {
						success = true;

						if (path[1].x > avaPos.x) {
							adjustPos = TerritorySettings.tileLeft(fromGridUV);
						}
						else {
							adjustPos = TerritorySettings.tileRight(fromGridUV);
						}
					}
				}
				else {
					if (path[0].y < avaPos.y) {
						success = true;

						if (path[1].x > avaPos.x) {
							adjustPos = TerritorySettings.tileLeft(fromGridUV);
						}
						else {
							adjustPos = TerritorySettings.tileRight(fromGridUV);
						}
					}
				}
			}
			else {
				// wayVec.x below 0 is what this code names isRight.
				bool isRight = wayVec.x < 0.0f;

				if (isRight) {
					if (path[0].x < avaPos.x) {
						success = true;

						if (path[1].y > avaPos.y) {
							adjustPos = TerritorySettings.tileBottom(fromGridUV);
						}
						else {
							adjustPos = TerritorySettings.tileTop(fromGridUV);
						}
					}
				}
				else {
					if (path[0].x > avaPos.x) {
						success = true;

						if (path[1].y > avaPos.y) {
							adjustPos = TerritorySettings.tileBottom(fromGridUV);
						}
						else {
							adjustPos = TerritorySettings.tileTop(fromGridUV);
						}
					}
				}
			}

			if (!success) {
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Avatar Stock-Farm Controll Class.
	/// </summary>
	public class ComStateStockFarm : ComStateWorkingBase
	{
		/// <summary>
		/// StockFarmFacility
		/// </summary>
		StockFarmFacility stockFarm;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateStockFarm(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// The facility reference must be set before base.Reset reads vertex counts.
			stockFarm = avatar.comControl.TargetFacility.GetComponent<StockFarmFacility>();
			base.Reset();
		}

		/// <summary>
		/// Get VertexProperty Count.
		/// </summary>
		protected override int GetVertexPropertyCount()
		{
			return stockFarm.GetVertexPropertyCount();
		}

		/// <summary>
		/// Get VertexProperty.
		/// </summary>
		protected override VertexProperty GetVertexProperty(int index)
		{
			return stockFarm.GetVertexProperty(index);
		}
	}

	/// <summary>
	/// 教育関連の移動の基底
	/// </summary>
	public class ComStateTutor : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		private PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateTutor(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Skips the first point of the searched route. The base route is empty.
			pathTracer.SetPath(facility: null, path: SearchTargetPath(), reverse: false);
			pathTracer.Next();
			avatar.moveControl.SetTarget(pathTracer.Point);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					OnArrivedTarget();
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// 別の行動に移行する場合の処理
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			pathTracer.Clear();
		}

		/// <summary>
		/// 目標のパスを得る
		/// </summary>
		protected virtual List<Vector2> SearchTargetPath()
		{
			return new List<Vector2>();
		}

		/// <summary>
		/// 目標地点に着いたら
		/// </summary>
		protected virtual void OnArrivedTarget()
		{
			avatar.OnArrivedTargetFacility();
		}
	}

	/// <summary>
	/// 教育施設に入る
	/// </summary>
	public class ComStateGotoTutor : ComStateTutor
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateGotoTutor(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// 目標のパスを得るにょ
		/// </summary>
		protected override List<Vector2> SearchTargetPath()
		{
			return SearchPath(SingletonBehaviour<FacilityManager>.Instance.Nursery);
		}

		/// <summary>
		/// 目標地点に着いたら
		/// </summary>
		protected override void OnArrivedTarget()
		{
			// Reports arrival first, then sets off into the nursery as an ordinary facility walk.
			base.OnArrivedTarget();

			// 施設に入る
			avatar.MoveToTarget(SingletonBehaviour<FacilityManager>.Instance.Nursery);
		}
	}

	/// <summary>
	/// 教育施設から出る
	/// </summary>
	public class ComStateLeaveTutor : ComStateLeaveFacility
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateLeaveTutor(AvatarControl avatarMain) : base(avatarMain)
		{
		}

		/// <summary>
		/// 出発施設の取得
		/// </summary>
		protected override FacilityBase GetDepartureFacility()
		{
			// The departure is always the nursery, whatever FromFacility holds.
			return SingletonBehaviour<FacilityManager>.Instance.Nursery;
		}

		/// <summary>
		/// 施設退場後は教育からの帰り道へ
		/// </summary>
		protected override void ArrivedEndPoint()
		{
			avatar.SetComStatus(ComStatus.ReturnTutor);
		}
	}

	/// <summary>
	/// 教育施設から帰ってくる
	/// </summary>
	public class ComStateReturnTutor : ComStateTutor
	{
		public ComStateReturnTutor(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// 目標のパスを得るにゃ
		/// </summary>
		protected override List<Vector2> SearchTargetPath()
		{
			// Walks to the territory entrance tile. Arrival only raises the target-arrival
			// callback.
			return SearchPath(SingletonBehaviour<IngameTerritory>.Instance.TerritoryEntranceUV);
		}
	}

	/// <summary>
	/// ご近所さん訪問中の動作
	/// </summary>
	public class ComStateVisitedNeighbor : ComStateBase
	{
		/// <summary>
		/// Change-Action Time.
		/// </summary>
		private const float changeTime = 1f;

		/// <summary>
		/// Threshold.
		/// </summary>
		private const float threshold = 30f;

		/// <summary>
		/// Timer.
		/// </summary>
		private float timer = changeTime;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateVisitedNeighbor(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			// Same wander cycle as the nursery, with a fixed 1-second stop and no UI check.
			if (avatar.ActState.IsMoveAction == false) {
				if (timer > 0.0f) {
					timer -= Time.deltaTime;
					if (timer <= 0.0f) {
						avatar.comControl.SetInput(ComInput.Walk);
						avatar.moveControl.SetTarget(SelectMoveTarget());
					}
				}
				else {
					Reset();
				}
			}
			else if (avatar.MoveState.IsArrivedTarget) {
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			timer = changeTime;
		}

		/// <summary>
		/// Select Move-Target.
		/// </summary>
		private Vector2 SelectMoveTarget()
		{
			// 領地座標系のU, V軸
			Vector2 u = TerritorySettings.axisU;
			Vector2 v = TerritorySettings.axisV;

			VisitedAvatar visitedAvatar = SingletonBehaviour<VisitedAvatarManager>.Instance.FindVisitedAvatar(avatar);
			if (visitedAvatar == null) {
				return avatar.Position;
			}

			// 行き先の動く範囲は訪問アバターが保持している前提
			// U方向の移動範囲
			float moveU = UnityEngine.Random.Range(threshold, visitedAvatar.AreaSizeU - threshold);
			// V方向への移動範囲
			float moveV = UnityEngine.Random.Range(threshold, visitedAvatar.AreaSizeV - threshold);

			// Picks a point inside the visit area with a 30-unit margin on each side along U and
			// V. Example: an area size of 200 gives a move in [30, 170].
			return (visitedAvatar.AreaStartPos + moveU * u + moveV * v);
		}
	}

	/// <summary>
	/// 買い物客
	/// </summary>
	public class ComStateVisitedShopper : ComStateBase
	{
		/// <summary>
		/// Change-Action Time.
		/// </summary>
		protected const float changeTime = 1f;

		/// <summary>
		/// Threshold.
		/// </summary>
		protected const float threshold = 30f;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateVisitedShopper(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// The avatar who visited this territory by the shopping cart.
		/// </summary>
		private VisitedShoppingAvatar shopper;

		/// <summary>
		/// Timer.
		/// </summary>
		private float timer = changeTime;

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			// Same wander cycle as the neighbour visit.
			if (avatar.ActState.IsMoveAction == false) {
				if (timer > 0f) {
					timer -= Time.deltaTime;
					if (timer <= 0f) {
						avatar.comControl.SetInput(ComInput.Walk);
						avatar.moveControl.SetTarget(SelectMoveTarget());
					}
				} else {
					Reset();
				}
			} else if (avatar.MoveState.IsArrivedTarget) {
			} else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			timer = changeTime;
			// The shopper is looked up on every Reset. Without one, the avatar stays put.
			shopper = SingletonBehaviour<VisitedAvatarManager>.Instance.FindVisitedAvatar(avatar) as VisitedShoppingAvatar;
		}

		/// <summary>
		/// Select Move-Target.
		/// </summary>
		private Vector2 SelectMoveTarget()
		{
			Vector2 u = TerritorySettings.axisU;
			Vector2 v = TerritorySettings.axisV;
			if (shopper == null) {
				return avatar.Position;
			}

			// 行き先の動く範囲は訪問アバターが保持している前提
			float moveU = UnityEngine.Random.Range(threshold, shopper.AreaSizeU - threshold);
			float moveV = UnityEngine.Random.Range(threshold, shopper.AreaSizeV - threshold);

			return shopper.AreaStartPos + moveU * u + moveV * v;
		}
	}

	/// <summary>
	/// 褒められて３０秒後に戻っていくことを表現するため、
	/// ３０秒間その場で待機させるクラスです。
	/// </summary>
	public class ComStateWaitPraingBaby : ComStateBase
	{
		/// <summary>
		/// 待機のコルーチン
		/// </summary>
		private Coroutine waitCoroutine;
		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateWaitPraingBaby(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// リセットしようず
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// A wait already running is not started again, so the Reset calls from
			// SetComStatus and other signals do not queue extra waits.
			if (waitCoroutine == null) {
				waitCoroutine = avatar.StartCoroutine(WaitRoutine());
			}
		}

		/// <summary>
		/// 更新しようず
		/// </summary>
		public override void ComUpdate()
		{
			// Walk is requested every frame while waiting.
			avatar.comControl.SetInput(ComInput.Walk);
		}

		/// <summary>
		/// ３０秒待機のコルーチン
		/// </summary>
		/// <returns></returns>
		private IEnumerator WaitRoutine()
		{
			// Runs on the avatar's MonoBehaviour, so it stops if the avatar is destroyed or
			// deactivated.
			yield return new WaitForSeconds(30f);
			waitCoroutine = null;
			avatar.SetComStatus(ComStatus.ReturnPraingBaby);
		}
	}

	/// <summary>
	/// Avatar ComState Base Class.
	/// </summary>
	public abstract class ComStateBase
	{
		/// <summary>
		/// AvatarMain.
		/// </summary>
		protected AvatarControl avatar;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateBase(AvatarControl avatarMain)
		{
			avatar = avatarMain;
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public virtual void ComUpdate()
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public virtual void Reset()
		{
		}

		/// <summary>
		/// 別の行動に移行する場合の処理
		/// </summary>
		public virtual void LeaveCom(ComStatus nextSta)
		{
		}

		/// <summary>
		/// Facilityまでのpathを探索
		/// </summary>
		protected List<Vector2> SearchPath(FacilityBase facility)
		{
			// The search targets the facility's entrance tile for this avatar. The facility is
			// passed to both ends so that IsValidTile accepts that entrance.
			GridUV gridUV = facility.GetEntranceTile(avatar);
			SearchLocation start = new SearchLocation(avatar, type: SearchLocation.Type.Tile, uv: avatar.GetGridPoint(), facility: facility);
			SearchLocation target = new SearchLocation(avatar, type: SearchLocation.Type.Tile, uv: gridUV, facility: facility);
			return SearchPath(start, target);
		}
		/// <summary>
		/// Facilityまでのpathを探索
		/// </summary>
		protected List<Vector2> SearchPath(GridUV targetUV)
		{
			SearchLocation start = new SearchLocation(avatar, type: SearchLocation.Type.Tile, uv: avatar.GetGridPoint(), facility: null);
			SearchLocation target = new SearchLocation(avatar, type: SearchLocation.Type.Tile, uv: targetUV, facility: null);
			return SearchPath(start, target);
		}
		private List<Vector2> SearchPath(SearchLocation start, SearchLocation target)
		{
			// When no route is found, the fallback is a straight line from the current position to
			// the centre of the target tile. The result always has at least two points.
			List<Vector2> path = PathFinding.SearchPath<SearchLocation, SearchNode>(start, target);
			Debug.Log(path.Count);
			if (path.Count <= 0) {
				path.Add(avatar.Position);
				path.Add(TerritorySettings.tileCenter(target.UV));
			}    //経路が見つからなければ現在地から目的地に直行する

			return path;
		}

		/// <summary>
		/// 自分のTargetPosition(施設)までのpathを探索
		/// </summary>
		protected List<Vector2> SearchPathToComTarget()
		{
			// With a target facility set, the search goes to its entrance. Otherwise it goes to
			// the tile containing TargetPos.
			FacilityBase targetFacility = avatar.comControl.TargetFacility;

			if (targetFacility != null) {
				return SearchPath(targetFacility);
			}
			else {
				GridUV gridUV = TerritorySettings.transformToGridPoint(avatar.comControl.TargetPos);
				return SearchPath(gridUV);
			}
		}

		/// <summary>
		/// 指定したパスは要件を満たしているか
		/// </summary>
		protected bool VerifyPath(Vector2Path vec2Path)
		{
			// A usable path needs at least two points. Callers index path[0] and path[1] after
			// this check.
			if (vec2Path == null) {
				return false;
			} else if (vec2Path.path == null) {
				return false;
			} else if (vec2Path.path.Length < 2) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// パスの中から指定した座標に最も近い点のインデックスを返す。
		/// </summary>
		protected int FindNearestIndex(Vector2[] path, Vector2 pos)
		{
			// The path must not be empty. On equal distances the earlier index is kept.
			int index = 0;
			Vector2 v = path[index] - pos;
			float minLength = v.magnitude;

			for (var i = 1; i < path.Length; ++i) {
				float length = (path[i] - pos).magnitude;
				if (minLength > length) {
					index = i;
					minLength = length;
				}
			}

			return index;
		}

		/// <summary>
		/// SearchNode.
		/// </summary>
		private class SearchLocation : PathFinding.Location
		{
			/// <summary>
			/// Parameter Type.
			/// </summary>
			public enum Type
			{
				/// <summary>
				/// Tile is a whole tile. The Point types are corners of the tile in uv, used as
				/// extra nodes along seams between tile objects.
				/// </summary>
				Tile = 0,
				PointTop,
				PointBottom,
				PointLeft,
				PointRight,
			}

			private AvatarControl avatar;
			private Type type;
			private GridUV uv;
			private FacilityBase facility;

			/// <summary>
			/// Constructor.
			/// </summary>
			public SearchLocation(AvatarControl avatar, Type type, GridUV uv, FacilityBase facility)
			{
				this.avatar = avatar;
				this.type = type;
				this.uv = uv;
				this.facility = facility;
			}

			/// <summary>
			/// SearchNodeType.
			/// </summary>
			public Type LocType
			{
				get
				{
					return type;
				}
			}

			/// <summary>
			/// GridUV.
			/// </summary>
			public GridUV UV
			{
				get
				{
					return uv;
				}
			}

			/// <summary>
			/// Position.
			/// </summary>
			public Vector2 Position
			{
				get
				{
					// Tile nodes sit at the tile centre and point nodes at the named corner of
					// their tile.
					Vector2 ret;
					switch (type) {
						case SearchLocation.Type.PointTop:
							ret = TerritorySettings.tileTop(uv);
							break;
						case SearchLocation.Type.PointBottom:
							ret = TerritorySettings.tileBottom(uv);
							break;
						case SearchLocation.Type.PointLeft:
							ret = TerritorySettings.tileLeft(uv);
							break;
						case SearchLocation.Type.PointRight:
							ret = TerritorySettings.tileRight(uv);
							break;
						default:
							ret = TerritorySettings.tileCenter(uv);
							break;
					}
					return ret;
				}
			}

			/// <summary>
			/// Get Join-SearchNode.
			/// </summary>
			public List<PathFinding.Location> GetJoinLocation(PathFinding.Location targetLoc)
			{
				if (type == Type.Tile) {
					return GetJoinTileLocation(targetLoc);
				}
				else {
					return GetJoinPointLocation(targetLoc);
				}
			}

			/// <summary>
			/// Culculate Heuristic.
			/// </summary>
			public float CulculateHeuristic(PathFinding.Location targetLoc)
			{
				if (!(targetLoc is SearchLocation)) {
					return float.MaxValue;
				}

				var target = targetLoc as SearchLocation;
				// The cost estimate is the Manhattan distance between tiles. Point nodes get a 0.5
				// nudge that depends on a reference tile chosen by the point's type.
				float ret = ManhattanDistance(target.uv, uv);
				if (type != Type.Tile) {
					int xMax = 86;
					int yMax = 86;

					GridUV pos;
					switch (type) {
						case Type.PointBottom:
							pos = new GridUV(xMax, yMax);
							break;
						case Type.PointLeft:
							pos = new GridUV(xMax, 0);
							break;
						case Type.PointRight:
							pos = new GridUV(0, yMax);
							break;
						default:
							pos = GridUV.zero;
							break;
					}

					float dist = ManhattanDistance(pos, uv);
					float targetDist = ManhattanDistance(pos, target.uv);
					// Example: a PointTop node on (10,10) with the target on (5,5) uses reference
					// (0,0). The node is 20 from it and the target 10, so the estimate is 10 - 0.5
					// = 9.5. If the node were nearer the reference than the target is, the
					// estimate would be 10.5.
					if (dist > targetDist) {
						ret -= 0.5f;
					}
					else {
						ret += 0.5f;
					}
				}

				return ret;
			}

			/// <summary>
			/// ループ回避の条件を指定
			/// 遷移先の位置も同じなら回避する
			/// </summary>
			public bool Equals(PathFinding.Location loc)
			{
				if (!(loc is SearchLocation)) {
					return false;
				}

				var target = loc as SearchLocation;

				if (type == Type.Tile) {
					if (target.type != Type.Tile) {
						return false;
					}

					return target.uv == uv;
				}
				else {
					if (target.type == Type.Tile) {
						return false;
					}

					// 同座標、同種別
					if (target.uv == uv && target.type == type) {
						return true;
					}

					// 同じ点を別のタイルから表している場合
					int distance = ManhattanDistance(uv, target.uv);
					// Two point nodes on tiles two steps apart diagonally can be the same corner.
					// For example, PointBottom of (3,3) and PointTop of (4,4) are one node for
					// loop detection.
					if (distance == 2) {
						GridUV offset = target.uv - uv;
						if ((offset == new GridUV(1, 1)) && (type == Type.PointBottom) && (target.type == Type.PointTop)) {
							return true;
						}

						if ((offset == new GridUV(-1, -1)) && (type == Type.PointTop) && (target.type == Type.PointBottom)) {
							return true;
						}

						if ((offset == new GridUV(1, -1)) && (type == Type.PointLeft) && (target.type == Type.PointRight)) {
							return true;
						}

						if ((offset == new GridUV(-1, 1)) && (type == Type.PointRight) && (target.type == Type.PointLeft)) {
							return true;
						}
					}
					else if (distance == 1) {
						// On tiles one step apart, a corner of one tile can coincide with a
						// different corner of the neighbour. These four offsets list the pairs
						// treated as equal.
						GridUV offset = target.uv - uv;
						if (offset == new GridUV(1, 0)) {
							if ((type == Type.PointBottom) && (target.type == Type.PointRight)) {
								return true;
							}

							if ((type == Type.PointLeft) && (target.type == Type.PointTop)) {
								return true;
							}
						}

						if (offset == new GridUV(-1, 0)) {
							if ((type == Type.PointRight) && (target.type == Type.PointBottom)) {
								return true;
							}

							if ((type == Type.PointTop) && (target.type == Type.PointLeft)) {
								return true;
							}
						}

						if (offset == new GridUV(0, 1)) {
							if ((type == Type.PointBottom) && (target.type == Type.PointLeft)) {
								return true;
							}

							if ((type == Type.PointRight) && (target.type == Type.PointTop)) {
								return true;
							}
						}

						if (offset == new GridUV(0, -1)) {
							if ((type == Type.PointLeft) && (target.type == Type.PointBottom)) {
								return true;
							}

							if ((type == Type.PointTop) && (target.type == Type.PointRight)) {
								return true;
							}
						}
					}
				}

				return false;
			}

			/// <summary>
			/// マンハッタン距離
			/// </summary>
			public static int ManhattanDistance(GridUV p0, GridUV p1)
			{
				// Example: (3,7) and (5,4) are 2 + 3 = 5 apart.
				var d = p0 - p1;
				return (Mathf.Abs(d.u) + Mathf.Abs(d.v));
			}

			/// <summary>
			/// Get Join-SearchNode at Tile.
			/// </summary>
			private List<PathFinding.Location> GetJoinTileLocation(PathFinding.Location targetLoc)
			{
				List<PathFinding.Location> locList = new List<PathFinding.Location>();

				// 歩ける隣接ノードの集まるリスト
				var walkableGridUVList = new List<SearchLocation>();

				GridUV start = uv - new GridUV(1, 1);
				GridUV size = new GridUV(3, 3);
				TerritorySettings.ForEachTile(start, size, (tileUV) => {
					if (tileUV == uv) {
						return;
					}

					if (IsValidTile(tileUV)) {
						// 歩ける隣接ノードのリストに加える
						walkableGridUVList.Add(new SearchLocation(avatar, Type.Tile, tileUV, facility));
					}
				});

				var target = targetLoc as SearchLocation;
				// targetは目的地
				if (target != null) {
					GridUV targetUV = target.UV;
					int currentDistance = ManhattanDistance(uv, targetUV);

					// Culls diagonal road neighbours. Such a neighbour is dropped when exactly one
					// of the two tiles orthogonally between it and this tile is a road strictly
					// closer to the target. The route then steps through that road tile instead of
					// cutting the corner. With zero or two such tiles the diagonal stays.
					var deleteList = new List<SearchLocation>();
					foreach (SearchLocation pl in walkableGridUVList) {
						// 隣接タイルは対象外
						if (ManhattanDistance(pl.UV, uv) <= 1) {
							continue;
						}

						// 道でないタイルは対象外
						if (!IsRoadTile(pl)) {
							continue;
						}

						int dimTile = 0;
						foreach (SearchLocation pl2 in walkableGridUVList) {
							// 自分自身とは比較しない
							if (pl == pl2) {
								continue;
							}

							// まず、探索対象のタイルに隣接しているか確認する
							if (ManhattanDistance(pl2.UV, pl.UV) > 1) {
								continue;
							}

							// 現在地より目標地点に近いタイルである必要がある
							if (currentDistance <= ManhattanDistance(pl2.UV, targetUV)) {
								continue;
							}

							// そのタイルが道であること
							if (IsRoadTile(pl2)) {
								++dimTile;
							}
						}

						// 条件を満たす隣接タイルが1つであれば、削除リストに加える
						if (dimTile != 1) {
							// Only exactly one qualifying road tile removes the diagonal.
							continue;
						}

						deleteList.Add(pl);
					}

					// リストから削除する
					foreach (SearchLocation ln in deleteList) {
						walkableGridUVList.Remove(ln);
					}
				}

				foreach (SearchLocation ln in walkableGridUVList) {
					locList.Add(ln);
				}

				// tile分割線上の点をノードリストに追加
				GridUV left = uv + new GridUV(-1, -1);
				GridUV top = uv + new GridUV(0, -1);
				GridUV right = uv + new GridUV(-1, 0);

				GridUV topBottom = uv + new GridUV(1, -1);
				GridUV leftRight = uv + new GridUV(-1, 1);
				GridUV rightTop = uv + new GridUV(1, 0);
				GridUV bottomLeft = uv + new GridUV(0, 1);

				GridUV bottom = uv + new GridUV(1, 1);

				// Adds this tile's corner points as nodes when two blocked neighbouring tiles meet
				// there as a seam between different tile objects. This lets paths run along the
				// gap between objects.
				if (IsBetweenTileObjects(left, top) || IsBetweenTileObjects(left, right)) {
					locList.Add(new SearchLocation(avatar, Type.PointTop, uv, facility));
				}

				if (IsBetweenTileObjects(rightTop, bottom) || IsBetweenTileObjects(bottomLeft, bottom)) {
					locList.Add(new SearchLocation(avatar, Type.PointBottom, uv, facility));
				}

				if (IsBetweenTileObjects(top, topBottom) || IsBetweenTileObjects(topBottom, rightTop)) {
					locList.Add(new SearchLocation(avatar, Type.PointLeft, uv, facility));
				}

				if (IsBetweenTileObjects(right, leftRight) || IsBetweenTileObjects(leftRight, bottomLeft)) {
					locList.Add(new SearchLocation(avatar, Type.PointRight, uv, facility));
				}

				return locList;
			}

			/// <summary>
			/// Get Join-SearchNode at Point.
			/// </summary>
			private List<PathFinding.Location> GetJoinPointLocation(PathFinding.Location targetLoc)
			{
				List<PathFinding.Location> locList = new List<PathFinding.Location>();

				// 点に接するタイルの領域をとる
				GridUV start;
				// Picks the 2×2 block of tiles around this corner point. The tile the point was
				// taken from is skipped, and only walkable tiles become tile nodes.
				switch (type) {
					case SearchLocation.Type.PointTop:
						start = uv - new GridUV(1, 1);
						break;
					case SearchLocation.Type.PointLeft:
						start = uv - new GridUV(0, 1);
						break;
					case SearchLocation.Type.PointRight:
						start = uv - new GridUV(1, 0);
						break;
					default:
						start = uv;
						break;
				}

				GridUV size = new GridUV(2, 2);
				TerritorySettings.ForEachTile(start, size, (tileUV) => {
					if (tileUV == uv) {
						return;
					}

					if (IsValidTile(tileUV)) {
						locList.Add(new SearchLocation(avatar, SearchLocation.Type.Tile, tileUV, facility));
					}
				});

				GridUV topRight;
				GridUV bottomLeft;
				GridUV leftRight;
				GridUV rightLeft;

				switch (type) {
					case SearchLocation.Type.PointTop:
						topRight = uv + new GridUV(-1, -1);
						bottomLeft = uv + new GridUV(0, -1);
						leftRight = uv + new GridUV(-1, 0);
						rightLeft = uv + new GridUV(0, 0);
						break;
					case SearchLocation.Type.PointLeft:
						topRight = uv + new GridUV(0, -1);
						bottomLeft = uv + new GridUV(1, -1);
						leftRight = uv + new GridUV(0, 0);
						rightLeft = uv + new GridUV(1, 0);
						break;
					case SearchLocation.Type.PointRight:
						topRight = uv + new GridUV(-1, 0);
						bottomLeft = uv + new GridUV(0, 0);
						leftRight = uv + new GridUV(-1, 1);
						rightLeft = uv + new GridUV(0, 1);
						break;
					default:
						topRight = uv + new GridUV(0, 0);
						bottomLeft = uv + new GridUV(1, 0);
						leftRight = uv + new GridUV(0, 1);
						rightLeft = uv + new GridUV(1, 1);
						break;
				}

				// From a corner, the search can also continue to the left or right corners of
				// adjacent tiles, again only along seams between two different tile objects.
				if (IsBetweenTileObjects(topRight, bottomLeft)) {
					locList.Add(new SearchLocation(avatar, SearchLocation.Type.PointLeft, topRight, facility));
				}

				if (IsBetweenTileObjects(topRight, leftRight)) {
					locList.Add(new SearchLocation(avatar, SearchLocation.Type.PointRight, topRight, facility));
				}

				if (IsBetweenTileObjects(rightLeft, bottomLeft)) {
					locList.Add(new SearchLocation(avatar, SearchLocation.Type.PointLeft, rightLeft, facility));
				}

				if (IsBetweenTileObjects(rightLeft, leftRight)) {
					locList.Add(new SearchLocation(avatar, SearchLocation.Type.PointRight, rightLeft, facility));
				}

				return locList;
			}

			/// <summary>
			/// SearchNodeが有効か？
			/// タイル上にあり、タイル上に障害物があるか？
			/// </summary>
			private bool IsValidTile(GridUV tileUV)
			{
				TerritoryAttribute attr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(tileUV);
				// 領地外
				if (attr == null) {
					return false;
				}

				// A movable tile is always walkable. Otherwise a facility tile counts only if the
				// facility says it is walkable, or if it is the entrance tile of the facility
				// being searched for. That lets a route end on the target's entrance even though
				// the facility blocks walking.
				if (attr.IsMovable) {
					return true;
				}

				// 施設がない
				if (attr.Facility == null) {
					return false;
				}

				FacilityBase facility = attr.Facility;
				// 歩行可能な場所ではない
				if (!facility.IsWalkable(tileUV)) {

					// 施設が希望地点と違う
					if (facility != this.facility) {
						return false;
					}

					// 施設の入口タイルではない
					if (tileUV != this.facility.GetEntranceTile(avatar)) {
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// 自分が道かどうか
			/// </summary>
			public static bool IsRoadTile(PathFinding.Location loc)
			{
				SearchLocation target = loc as SearchLocation;
				if (target == null) {
					return false;
				}

				if (target.LocType != Type.Tile) {
					return false;
				}

				TerritoryAttribute attr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(target.UV);
				if (attr == null) {
					return false;
				}

				if (attr.Facility == null) {
					if (attr.GetTileType(target: null) == TerritoryTileType.ROAD) {
						return true;
					}
				}
				else {
					FacilityBase facility = attr.Facility;
					if (facility.MstData.IsRoadDecoration() && facility.IsWalkable(target.UV)) {
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// 障害物と障害物の間にあるかどうか
			/// </summary>
			private bool IsBetweenTileObjects(GridUV uv0, GridUV uv1)
			{
				// A seam needs two valid, orthogonally adjacent tiles, both blocked, not both
				// untapped, and each carrying a different TileObject. Failing any of these returns
				// false.
				if (!TerritorySettings.IsValidUV(uv0)) {
					return false;
				}

				if (!TerritorySettings.IsValidUV(uv1)) {
					return false;
				}

				if (ManhattanDistance(uv0, uv1) != 1) {
					return false;
				}

				TerritoryAttribute attr0 = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(uv0);
				TerritoryAttribute attr1 = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(uv1);

				// どちらかが歩行可能
				if (attr0.IsMovable || attr1.IsMovable) {
					return false;
				}

				// 未解禁 = 歩行可能
				if (attr0.UntappedBlock != null && attr1.UntappedBlock != null) {
					return false;
				}

				TileObject tileObj0 = attr0.TileObj;
				TileObject tileObj1 = attr1.TileObj;

				// どちらかがTileObject未登録
				if (tileObj0 == null || tileObj1 == null) {
					return false;
				}

				// TileObjectが同じ
				if (tileObj0 == tileObj1) {
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Search Node Class.
		/// </summary>
		private class SearchNode : PathFinding.Node
		{
			/// <summary>
			/// Stepping onto a road costs 1.0 and onto anything else 2.1. Two road steps (2.0) are
			/// therefore cheaper than one off-road step, so short detours along roads win.
			/// </summary>
			private const float roadJoinCost = 1.0f;
			private const float defaultJoinCost = 2.1f;

            /// <summary>
			/// Constructor.
			/// </summary>
			public SearchNode() : base()
			{
			}

			/// <summary>
			/// 隣接ノードへ遷移する際のコストを算出する
			/// </summary>
			public override float CalculateJoinCost(PathFinding.Location joinLoc)
			{
				if (SearchLocation.IsRoadTile(joinLoc)) {
					return cost + roadJoinCost;
				}

				return cost + defaultJoinCost;
			}
		}
	}

	/// <summary>
	/// Avatar Enter-Base Controll Class.
	/// </summary>
	public abstract class ComStateEnterBase : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		protected PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Distance.
		/// </summary>
		protected float distance;

		/// <summary>
		/// PathCount.
		/// </summary>
		public int PathCount
		{
			get
			{
				return pathTracer.PathCount;
			}
		}

		/// <summary>
		/// CurrentPathIndex.
		/// </summary>
		public int CurrentPathIndex
		{
			get
			{
				return pathTracer.CurrentIndex;
			}
		}

		/// <summary>
		/// CurrentPathDistance.
		/// </summary>
		public float CurrentPathDistance
		{
			get
			{
				return distance;
			}
		}

		/// <summary>
		/// 目的地施設の取得
		/// </summary>
		protected abstract FacilityBase GetArriveFacility();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateEnterBase(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// The arrival facility's entrance path is walked the opposite way from leaving.
			// distance holds the first leg, which the enter action uses for shrinking.
			FacilityBase target = GetArriveFacility();
			pathTracer.SetPath(target.gameObject, target.GetEntranceLocalPath(avatar));
			pathTracer.Reverse();
			avatar.moveControl.SetTarget(pathTracer.Point);
			this.distance = (avatar.MoveState.Target - avatar.Position).magnitude;
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			// At the end point no input is issued, so the next ActionUpdate drops to Wait and may
			// raise arrival home.
			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint == false) {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.EnterFacility);
					avatar.moveControl.SetTarget(pathTracer.Point);
					this.distance = (avatar.MoveState.Target - avatar.Position).magnitude;
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.EnterFacility);
			}
		}

		/// <summary>
		/// 別の行動に移行する場合の処理
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			pathTracer.Clear();
		}
	}

	/// <summary>
	/// Avatar Leave-Base Controll Class.
	/// 退場処理もここに記載されています
	/// </summary>
	public abstract class ComStateLeaveBase : ComStateBase
	{
		/// <summary>
		/// 歩く場所
		/// </summary>
		protected PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Distance.
		/// </summary>
		protected float distance;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateLeaveBase(AvatarControl avatarMain) : base(avatarMain)
		{
		}

		/// <summary>
		/// CurrentPathIndex.
		/// </summary>
		public int CurrentPathIndex
		{
			get
			{
				return pathTracer.CurrentIndex;
			}
		}

		/// <summary>
		/// CurrentPathDistance.
		/// </summary>
		public float CurrentPathDistance
		{
			get
			{
				return this.distance;
			}
		}

		/// <summary>
		/// 出発地点の施設を取得する
		/// </summary>
		protected abstract FacilityBase GetDepartureFacility();

		/// <summary>
		/// 経路の終点に着いたときの処理
		/// </summary>
		protected abstract void ArrivedEndPoint();

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// A usable entrance path is followed as is. Otherwise a two-point local path from the
			// avatar to the entrance tile centre is used.
			FacilityBase facility = GetDepartureFacility();
			if (facility != null) {
				Vector2Path path = facility.GetEntranceLocalPath(avatar);

				if (VerifyPath(path)) {
					pathTracer.SetPath(facility.gameObject, path);
				}
				else {
					Vector3 tilePos = TerritorySettings.tileCenter(facility.GetEntranceTile(avatar));
					Vector2[] paths = {
						facility.transform.InverseTransformPoint(avatar.Position),
						facility.transform.InverseTransformPoint(tilePos)
					};

					pathTracer.SetPath(facility.gameObject, paths, reverse: false);
				}

				avatar.moveControl.SetTarget(pathTracer.Point);
				this.distance = (avatar.MoveState.Target - avatar.Position).magnitude;
			}
			else {
				// Without a departure facility the avatar targets its own spot, and distance 0
				// keeps the leave action at full scale.
				avatar.moveControl.SetTarget(avatar.Position);
				this.distance = 0f;
			}
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate() {
            // Nothing moves until DelaySeconds have passed since the status was set.
            if (avatar.comControl.timer < avatar.comControl.DelaySeconds) {
                return;
            }

			if (avatar.MoveState.IsArrivedTarget) {
				if (pathTracer.IsEndPoint) {
					ArrivedEndPoint();
				}
				else {
					pathTracer.Next();
					avatar.moveControl.SetTarget(pathTracer.Point);
					this.distance = (avatar.MoveState.Target - avatar.Position).magnitude;

					ComInput comInput;

					// Only house, sea and exploration departures use the leave action with its
					// grow effect. Other departures walk normally.
					if (CheckLeaveActionFacility()) {
						comInput = ComInput.LeaveFacility;
					}
					else {
						comInput = ComInput.Walk;
					}

					avatar.comControl.SetInput(comInput);
				}
			}
			else {

				ComInput comInput;

				if (CheckLeaveActionFacility()) {
					comInput = ComInput.LeaveFacility;
				}
				else {
					comInput = ComInput.Walk;
				}

				avatar.comControl.SetInput(comInput);
			}
		}

		/// <summary>
		/// Update Exit
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			// pathTracer clearance
			pathTracer.Clear();

			// 透明度とスケールを元に戻す
			if (avatar.Alpha != 1.0f) {
				avatar.Alpha = 1.0f;
			}
			// Whatever ends a leave, the avatar returns to unit scale with its mirroring kept and
			// to full opacity.
			ResetScale();
		}
		private void ResetScale()
		{
			float x = avatar.transform.localScale.x >= 0 ? 1f : -1f;
			float y = avatar.transform.localScale.y >= 0 ? 1f : -1f;

			Vector3 sca = avatar.transform.localScale;
			sca.x = x;
			sca.y = y;
			avatar.transform.localScale = sca;
		}

		/// <summary>
		/// 指定した施設から行動が取れるかどうかの検査
		/// </summary>
		private bool CheckLeaveActionFacility()
		{
			FacilityBase fromFacility = avatar.comControl.FromFacility;
			if (fromFacility != null) {
				if (fromFacility is MyHouseFacility) {
					return true;
				}
				else if (fromFacility is SeaFacility) {
					return true;
				}
				else if (fromFacility is ExplorationFacility) {
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Avatar School-Base Controll Class.
	/// </summary>
	public abstract class ComStateSchoolBase : ComStateBase
	{
		/// <summary>
		/// PathTracer.
		/// </summary>
		protected PathTracer pathTracer = new PathTracer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateSchoolBase(AvatarControl avatarMain) : base(avatarMain)
		{
		}

		/// <summary>
		/// Update Exit
		/// </summary>
		public override void LeaveCom(ComStatus nextSta)
		{
			// pathTracer clearance
			pathTracer.Clear();
		}

		/// <summary>
		/// 返しが必要な位置にいるか
		/// </summary>
		protected int AnalyzePosRelation(Vector2[] path, Vector2 pos)
		{
			if (path.Length < 2) {
				return -1;
			}

			for (int i = 0; i < path.Length - 1; ++i) {
				Vector2 first = path[i];
				Vector2 second = path[i + 1];

				Vector2 target = Geometry2D.GetNearestPoint(first, second, pos);
				if ((target - pos).magnitude < 60.0f) {
					return i;
				}
			}

			return -1;
		}
	}

	/// <summary>
	/// Avatar Working-Base Controll Class.
	/// </summary>
	public abstract class ComStateWorkingBase : ComStateBase
	{
        /// <summary>
		/// PathTracer.
		/// </summary>
		protected PathTracer pathTracer = new PathTracer();
        /// <summary>
        /// Wait Time(between actions).
        /// </summary>
        protected const float waitTime = 3.0f;

		/// <summary>
		/// VertexRangeMin.
		/// </summary>
		protected int vertexRangeMin;

		/// <summary>
		/// VertexRangeMax.
		/// </summary>
		protected int vertexRangeMax;

		/// <summary>
		/// Index of Current-Select.
		/// </summary>
		protected int targetIndex;

		/// <summary>
		/// Timer.
		/// </summary>
		protected float timer;

		/// <summary>
		/// Work-Path.
		/// </summary>
		protected Vector2[] workPath;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ComStateWorkingBase(AvatarControl avatarMain)
			: base(avatarMain)
		{
		}

		/// <summary>
		/// Get VertexProperty Count.
		/// </summary>
		protected abstract int GetVertexPropertyCount();

		/// <summary>
		/// Get VertexProperty.
		/// </summary>
		protected abstract VertexProperty GetVertexProperty(int index);

		/// <summary>
		/// Reset Value.
		/// </summary>
		public override void Reset()
		{
			// Caches the facility's vertices and opens the full range. timer 0 makes the first
			// stopped frame pick a route.
			FacilityBase target = avatar.comControl.TargetFacility;
			CacheWorkPath();
			vertexRangeMin = 0;
			vertexRangeMax = GetVertexPropertyCount();
			timer = 0;
			pathTracer.SetPath(target.gameObject, SelectMovePath(out targetIndex), false);
		}

		/// <summary>
		/// State Update.
		/// </summary>
		public override void ComUpdate()
		{
			// Losing the target facility ends control.
			if (avatar.comControl.TargetFacility == null) {
				avatar.SetComStatus(ComStatus.Invalid);
				return;
			}

			// When stopped, the avatar waits out the timer and then walks a new route. Because the
			// first stopped frame starts a walk, this fires once per pause.
			if (avatar.ActState.IsMoveAction == false) {
				if (timer <= 0.0f) {
					FacilityBase target = avatar.comControl.TargetFacility;
					pathTracer.SetPath(target.gameObject, SelectMovePath(out targetIndex), false);
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
				else {
					timer -= Time.deltaTime;
				}
			}
			else if (avatar.MoveState.IsArrivedTarget) {

				// At the route end the avatar faces the vertex's fixed sides, keeping its current
				// facing where a side is Free. Work input is sent once, with Up or Down choosing
				// the animation. timer then holds it for 3 seconds.
				if (pathTracer.IsEndPoint) {
					// 方向の決定
					VertexProperty vp = GetVertexProperty(targetIndex);

					var isFront = (vp.vertical != VertexProperty.Vertical.Free) ?
								(vp.vertical == VertexProperty.Vertical.Down) : avatar.IsFront;

					var isLeft = (vp.horizon != VertexProperty.Horizon.Free) ?
								 (vp.horizon == VertexProperty.Horizon.Left) : avatar.IsLeft;

					avatar.SetDirection(isFront, isLeft);

					// 作業指示
					avatar.comControl.SetInput(ComInput.FacilityAction);
					// UpOnly and DownOnly fix the animation. Otherwise the choice is 50/50.
					if (vp.ContainsOption(VertexProperty.Option.UpOnly)) {
						avatar.comControl.SetInput(ComInput.Up);

					} else if (vp.ContainsOption(VertexProperty.Option.DownOnly)) {
						avatar.comControl.SetInput(ComInput.Down);

					}
					else {
						// ランダムでUpかDown
						var input = (UnityEngine.Random.Range(0, 2) != 0) ? ComInput.Up : ComInput.Down;
						avatar.comControl.SetInput(input);
					}

					// 次の座標が決まるまでWait
					timer = waitTime;
				}
				else {
					pathTracer.Next();
					avatar.comControl.SetInput(ComInput.Walk);
					avatar.moveControl.SetTarget(pathTracer.Point);
				}
			}
			else {
				avatar.comControl.SetInput(ComInput.Walk);
			}
		}

		/// <summary>
		/// Select Move-Path.
		/// </summary>
		protected Vector2[] SelectMovePath(out int selectIndex)
		{
			// Range is [vertexRangeMin, vertexRangeMax). An empty range returns the avatar's own
			// position with selectIndex -1. A range of one returns that vertex alone and does not
			// consider the nearest vertex.
			int length = vertexRangeMax - vertexRangeMin;

			// Empty.
			if (length <= 0) {
				selectIndex = -1;
				return new Vector2[] { avatar.Position };
			}
			// Single.
			else if (length <= 1) {
				selectIndex = vertexRangeMin;
				return new Vector2[] { GetVertexProperty(selectIndex).vertex };
			}

			// 最も近い頂点を選択候補から除く
			int nearestIndex = FindNearestIndex();

			// 除いた頂点へ向かう場合は移動しない
			var exceptIdxList = new List<int>();
			// The nearest vertex comes from the whole cached work path, so it can lie outside this
			// slot's range. Candidates are the range minus that vertex, minus WorkSkip vertices,
			// and minus any vertex within 0.001 of the avatar's position.
			for (int i = vertexRangeMin; i < vertexRangeMax; ++i) {
				if (i == nearestIndex) {
					continue;
				}

				// 「スルーする」フラグが立てられている場所には行かない
				var nv = GetVertexProperty(i);
				if (nv.ContainsOption(VertexProperty.Option.WorkSkip)) {
					continue;
				}

				// 今いる場所と同じ頂点は除く
				if ((avatar.Position - nv.vertex).magnitude < 0.001f) {
					continue;
				}

				exceptIdxList.Add(i);
			}

			// 頂点候補からランダムに選択する
			selectIndex = exceptIdxList[UnityEngine.Random.Range(0, exceptIdxList.Count)];

			// Builds the walk from the nearest vertex toward the chosen one, one vertex at a time.
			// Example: nearest 2 and chosen 5 gives step +1 and a walk over v2, v3, v4, v5, or v3,
			// v4, v5 when v2 is skipped below. The chosen index never equals the nearest one
			// because the loop above excluded it, so step is never zero.
			int beginIndex = nearestIndex;
			int step = (int)Mathf.Sign(selectIndex - beginIndex);
			int sensing = beginIndex + step;

			Vector2 beginPos = GetVertexProperty(beginIndex).vertex;
			Vector2 sensingPos = GetVertexProperty(sensing).vertex;
			Vector2 forward = sensingPos - beginPos;

			// When the nearest vertex lies ahead of the avatar or level with it, along the
			// direction toward the next vertex, it is dropped and the walk starts one vertex
			// further on. If that next vertex is already the chosen one, the walk is that single
			// vertex.
			if (Vector2.Dot(beginPos - avatar.Position, forward) >= 0.0f) {
				// 向いている方向に歩きますよ
				beginIndex = sensing;
			}

			// Holds |selectIndex - beginIndex| + 1 points. The loop fills every slot but the last,
			// and the last slot is always the chosen vertex.
			var ret = new Vector2[Mathf.Abs(selectIndex - beginIndex) + 1];
			for (int i = beginIndex; i != selectIndex; i += step) {
				ret[Mathf.Abs(i - beginIndex)] = GetVertexProperty(i).vertex;
			}

			ret[ret.Length - 1] = GetVertexProperty(selectIndex).vertex;
			return ret;
		}

		/// <summary>
		/// Find Nearest-Index.
		/// </summary>
		protected int FindNearestIndex()
		{
			// Works in the facility's local space, matching the cached vertices.
			FacilityBase target = avatar.comControl.TargetFacility;
			Vector2 avaPos = target.transform.InverseTransformPoint(avatar.Position);
			return FindNearestIndex(workPath, avaPos);
		}

		/// <summary>
		/// Cache Work-Path.
		/// </summary>
		protected void CacheWorkPath()
		{
			// A snapshot of every vertex, not just this slot's. It is rebuilt on each Reset.
			List<Vector2> points = new List<Vector2>();
			int pointCount = GetVertexPropertyCount();
			for (int i = 0; i < pointCount; ++i) {
				points.Add(GetVertexProperty(i).vertex);
			}
			workPath = points.ToArray();
		}
	}

	#endregion // ComState

	#region MoveControl

	/// <summary>
	/// Avatar Control Class.
	/// </summary>
	private class MoveControl
	{
		/// <summary>
		/// AvatarControl.
		/// </summary>
		private AvatarControl avatar;

		/// <summary>
		/// Target.
		/// </summary>
		private Vector2 target;

		/// <summary>
		/// Constructor.
		/// </summary>
		public MoveControl(AvatarControl control)
		{
			avatar = control;
		}

		/// <summary>
		/// Target.
		/// </summary>
		public Vector2 Target
		{
			get { return target; }
		}

		/// <summary>
		/// Set Target.
		/// </summary>
		public void SetTarget(Vector2 pos)
		{
			// Stores the target and hands it to the move state active now. SetActionStatus passes
			// it on again when the move state changes.
			target = pos;
			avatar.MoveState.SetTarget(pos);
		}
	}

	#endregion // MoveControl
}
