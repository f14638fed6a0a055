using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class IngameController : SceneController
{
	const string checkedAnnouncementDateKey = "Zaldetia/tugume/Checked Announcement Date";
	const float SuspendTimeout = 600f;
	const int CheckAnnouncementSpanHour = 6;
	static int? hostPlayerId;
	static AvatarModel visitAvatar;
	static NeighborModel.Permission neighborPermission;
	GameTime suspendTime;
	UserModel user;
	PoolingPoint poolingPoint;
	FacilityCollection facilityCollection;
	AvatarCollection avatarCollection;
	NurseryFacilityStudentModel[] studentModels;
	Tutor tutor;
	OrderModel[] orderModels;
	RemovedObstacleModel[] obstacleModels;
	TappedLandModel[] tappedLandModels;
	SchoolFacilityStudentModel[] schoolModels;
	WeedModel[] weedModels;
	AnnouncementModel[] announcementModels;
	ShoppingCartNeighborModel[] shoppingCartNeighborModels;
	NeighborVisitHistoryModel[] neighborVisitHistoryModels;
	Dictionary<int, List<NpcAvatarModel>> npcAvatars;
	Dictionary<int, List<FianceAvatarModel>> fianceAvatars;
	ShoppingCartModel[] shoppingCartModels;
	ChopperModel[] chopperModels;
	BusinessModel businessModel;
	LoginBonusModel[] loginBonusModels;

	NeighborHolder neighbor;

	private SceneState state = new SceneState();
	private class SceneState {
		public enum State {
			Loading,
			FirstNews,
			Normal,
			FacilityMove,
			Shop,
			UI,
			Demo,
		}

		public System.Action<State> OnStateChanged;

		public State Current { get; private set; }

		public void Change(State st)
		{
			if(Current != st) {
				Current = st;
				if(OnStateChanged != null) OnStateChanged(st);
			}
		}

		public bool IsNormal { get { return Current == State.Normal; } }
	}

	public class NeighborHolder
	{
		public NeighborModel model;
		public AvatarControl visitAvatar;
		
		public List<ProposalModel> received;
		public List<ProposalModel> sent;

		public NeighborHolder() {
			model = null;
			visitAvatar = null;
			received = new List<ProposalModel>();
			sent = new List<ProposalModel>();
		}

		public NeighborHolder(NeighborModel model) {
			this.model = model;
			this.visitAvatar = null;
			this.received = model.receivedProposals;
			this.sent = model.sentProposals;
		}
	}

	private enum LoadingProgress {
		Asset,
		UserData,
		Facility,
		Avatar,
		Farm,
		Count,
	}

	[SerializeField]
	private IngameUIRoot ingameUIRoot;
	[SerializeField]
	private int fps = 30;
	[SerializeField] PollingController pollingController;
	public bool IsReloadBringFriend;
	public IngameUIRoot IngameUIRoot { get { return ingameUIRoot; } }
	public FacilityReapUI FacilityReapUI { get { return ingameUIRoot.FacilityReapUI; } }

	Shop shop;
	public UserModel User { get { return user; } }
	public NeighborHolder Neighbor { get{ return neighbor; } }
	public AnnouncementModel[] Announcements { get { return announcementModels; } }
	public ShoppingCartModel[] ShoppingCartModels { get { return shoppingCartModels; } }
	public BusinessModel BusinessModel { get { return businessModel; } set { businessModel = value; } }

	protected override int ProgressCount { get { return 5; } }

	public static IngameController Instance {
		get { return Current as IngameController; }
	}

	public static int? HostPlayerId
	{
		get { return hostPlayerId; }
	}

	protected override void Awake()
	{
		Application.targetFrameRate = fps;

		state.OnStateChanged = OnStateChanged;
		state.Change(SceneState.State.Loading);

		base.Awake();

		Invoke("ShowTips", 0.1f);
	}

	void ShowTips()
	{
		scenesLoading.SetTips(true);
	}

	public override void OnError()
	{
		base.OnError();

		DeactivateFieldEvent();
		RemainingTimeExecuter.StopExecuter();
	}

	protected override void OnSceneLoaded()
	{
		if(IsHome && !SingletonBehaviour<TutorialManager>.Instance.InTutorial)
			FirstNewsShow();
		else
			InitializeRoutineEnd();
		
		SingletonBehaviour<AssetManager>.Instance.UnloadCacheAssets();
	}

	void FirstNewsShow()
	{
		state.Change(SceneState.State.FirstNews);

		ShowAnnouncement(() => { ShowLoginBonus(() => { ShowFirstCutin(() => { ShowFiance(() => { ShowBringFriend(() => { StartCoroutine(WaitAllEventRoutine(InitializeRoutineEnd)); }); }); }); }); });
	}

	void InitializeRoutineEnd()
	{
		state.Change(SceneState.State.Normal);

		if(IsHome)
		{
			pollingController.StartPolling();

			var list = new List<SupplementalTutorialModel.Categories>();
			if(User.RankLevel >= SupplementalTutorialModel.SHOW_MAID_APPEARED_RANK) list.Add(SupplementalTutorialModel.Categories.MaidAppeared);
			SingletonBehaviour<TutorialManager>.Instance.ShowInOrderSupplementalTutorial(list);
		}
		else if (!IsWatcher){
			SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.NeighborTreeChopDown, () => { if (SingletonBehaviour<GameController>.Instance.User.Level >= SupplementalTutorialModel.SHOW_NEIGHBOR_TREE_CHOP_DOWN_LEVEL) SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.NeighborTreeChopDown, null, true); }, true);
		}

		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
			SingletonBehaviour<TutorialManager>.Instance.EnterTutorial();

	}

	void ShowAnnouncement(System.Action onEnd)
	{
		bool launchAnnouncement = true;

		GameTime now = GameTime.Now;
		var str = PlayerPrefs.GetString(checkedAnnouncementDateKey, string.Empty);
		if (announcementModels == null || announcementModels.Length == 0) launchAnnouncement = false;
		else
		{
			var datetime = Util.ParseDateTime(str);
			if (datetime != null)
			{
				var displayCheckedDateTime = (GameTime)datetime;
				int split_ham = displayCheckedDateTime.Hour / CheckAnnouncementSpanHour;
				int split_now = now.Hour / CheckAnnouncementSpanHour;
				if (displayCheckedDateTime.Date == now.Date && split_ham == split_now && Array.Exists(announcementModels, m => displayCheckedDateTime < m.startAt && m.startAt <= now) == false) launchAnnouncement = false;
			}
			else if (PlayerPrefs.HasKey(checkedAnnouncementDateKey))
			{
				PlayerPrefs.DeleteKey(checkedAnnouncementDateKey);
				PlayerPrefs.Save();
				str = string.Empty;
			}
		}

		if (launchAnnouncement)
		{
			PlayerPrefs.SetString(checkedAnnouncementDateKey, now.ToString());
			PlayerPrefs.Save();
			var announcementWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AnnouncementWindow>("AnnouncementWindow");
			announcementWindow.OnDisappeared = onEnd;
		}
		else
		{
			onEnd();
			return;
		}
	}

	void ShowLoginBonus(System.Action onEnd)
	{
		// ログインボーナス
		bool existReceivingLoginBonus;
		var bonus = System.Array.Find(loginBonusModels, m => !m.IsSpecial);
		var special = System.Array.Find(loginBonusModels, m => m.IsSpecial);
		if(loginBonusModels.Length == 0)
		{
			existReceivingLoginBonus = true;
		}
		else if(EvtLoginBonus.Exist && EvtLoginBonus.Current.IsActive)
		{
			if(special == null)
			{
				existReceivingLoginBonus = bonus.IsUnreceivedToday;
			}
			else
			{
				var isSpecialMax = special.currentDay >= EvtLoginBonus.Current.MaxDay;
				if(isSpecialMax) existReceivingLoginBonus = special.IsUnreceivedToday && (bonus == null || bonus.IsUnreceivedToday);
				else existReceivingLoginBonus = special.IsUnreceivedToday;
			}
		}
		else
		{
			if(bonus == null) existReceivingLoginBonus = true;
			else existReceivingLoginBonus = bonus.IsUnreceivedToday;
		}

		if(existReceivingLoginBonus)
		{
			var obj = new GameObject();
			var loginBonus = obj.AddComponent<LoginBonusLoadingObject>();
			loginBonus.onWindowClose = onEnd;

			loginBonus.Initialize(bonus, special);

			Instance.Achieve(MstAchievement.Category.TotalLoginDay);
		}
		else {
			onEnd();
		}
	}

	void ShowFirstCutin(System.Action onEnd)
	{
		if(IsHome)
			StartCoroutine(FirstCutinFlow(onEnd));
		else
			onEnd();
	}

	IEnumerator FirstCutinFlow(System.Action onEnd)
	{
		if(poolingPoint.rank != 0) {
			IncreaseRankPoint(poolingPoint.rank, ingameUIRoot.rankSliderTransform.position, IconLauncher.IconType.Popup);
			while(!SingletonBehaviour<EventManager>.Instance.Empty)
				yield return null;
		}
		if(poolingPoint.exp != 0) {
			IncreaseExp(poolingPoint.exp, ingameUIRoot.expSliderTransform.position, IconLauncher.IconType.Popup);
			while(!SingletonBehaviour<EventManager>.Instance.Empty)
				yield return null;
		}
		SingletonBehaviour<AvatarEventChecker>.Instance.CheckAllEvent(true, true);
		while(!SingletonBehaviour<EventManager>.Instance.Empty)
			yield return null;
		onEnd();
	}

	void ShowFiance(System.Action onEnd)
	{
		if(fianceAvatars.Count != 0)
		{
			var keyList = new List<int>(fianceAvatars.Keys);
			var forAvatarID = keyList[0];

			var fList = fianceAvatars[forAvatarID];
			fianceAvatars.Remove(forAvatarID);
			var forAvatar = avatarCollection.Find(m => m.id == forAvatarID);
			if(forAvatar == null)
			{
				ShowFiance(onEnd);
				return;
			}

			var ui = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerBringFriendWindow>("ButlerBringFriendWindow");
			ui.Initialize(forAvatar, fList.ToArray());
			ui.OnExecuteMarry = () => { npcAvatars.Remove(forAvatarID); };
			ui.OnDisappeared = () => ShowFiance(onEnd);
		}
		else
		{
			onEnd();
		}
	}
    
    void ShowBringFriend(System.Action onEnd)
	{
		if(npcAvatars.Count == 0)
		{
			onEnd();
			return;
		}

		var keyList = new List<int>(npcAvatars.Keys);
		var forAvatarID = keyList[0];

		var npcList = npcAvatars[forAvatarID];

		var forAvatar = SingletonBehaviour<GameController>.Instance.Avatars.Find(m => m.id == forAvatarID);
		if(forAvatar == null)
		{
			npcAvatars.Remove(forAvatarID);
			ShowBringFriend(onEnd);
			return;
		}

		var ev = SingletonBehaviour<EventManager>.Instance.Interrupt<EventBringFriend>();
		ev.SetParameters(forAvatar, npcList);
		ev.onEventFinish = () => {
			if (!IsReloadBringFriend)
			{
				npcAvatars.Remove(forAvatarID);
			}
			ShowBringFriend(onEnd);
		};
		SingletonBehaviour<EventManager>.Instance.StartEvent();
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (!SingletonBehaviour<GameController>.Instance.IsReady)
			return;

		if (SingletonBehaviour<GameController>.Instance.IsError)
			return;

		if (pauseStatus)
		{
			suspendTime = GameTime.Now;
			GameController.LocalStorage.Save();
		}
		else
		{
			if(state.Current != SceneState.State.Loading)
				CheckSuspendTime();
		}
	}

	IEnumerator WaitAllEventRoutine(System.Action onEnd)
	{
		while (!SingletonBehaviour<EventManager>.Instance.Empty)
			yield return null;
		onEnd();
	}

	void CheckSuspendTime()
	{
		bool executerRestart = RemainingTimeExecuter.IsRunning;
		bool avatarEventCheckRestart = SingletonBehaviour<AvatarEventChecker>.Instance.IsActive;
		RemainingTimeExecuter.StopExecuter();
		SingletonBehaviour<AvatarEventChecker>.Instance.StopInterval();

		var seconds = (float)((GameTime.Now - suspendTime).TotalMilliseconds / 1000f);
#if !UNITY_EDITOR
		GameEnvironment.Load(env => {
			var serverTime = DateTimeOffset.Parse(env.serverTime);
			if (!SingletonBehaviour<GameController>.Instance.InPurchase && GameTimeHelper.CheckCheat(serverTime, 15)) {
				shouldRelogin = true;
				StartCoroutine(RestartRoutine());
			}
			else if (seconds < 0 || seconds > SuspendTimeout) {
				StartCoroutine(RestartRoutine());
			}
			else {
				if(executerRestart)
					RemainingTimeExecuter.StartExecuter();
				if(avatarEventCheckRestart)
					SingletonBehaviour<AvatarEventChecker>.Instance.StartInterval();
			}
		});
#endif
	}

	IEnumerator RestartRoutine()
	{
		while(SingletonBehaviour<GameController>.Instance.InPurchase)
			yield return null;

		state.Change(SceneState.State.Loading);
		Restart();
	}

	protected override void OnStartMoveNextScene()
	{
		state.Change(SceneState.State.Loading);

		pollingController.StopPolling();

		RemainingTimeExecuter.StopExecuter();
		SingletonBehaviour<AvatarManager>.Instance.StopEnjoyDecoRoutine();

		scenesLoading.SetTips(false);
	}

	protected override IEnumerator WaitForSceneMove()
	{
		if(Loaded == false) {
			yield break;
		}

		if (SingletonBehaviour<FacilityManager>.Instance.SlotRequestQue != null)
		{
			while (SingletonBehaviour<FacilityManager>.Instance.SlotRequestQue.RequestCount > 0)
				yield return null;
		}

		while(!SingletonBehaviour<AvatarManager>.Instance.IsReady)
			yield return null;
	}

	protected override void OnStartLoadNextScene()
	{
		SingletonBehaviour<AvatarManager>.Instance.DestroyAllControl();
		SingletonBehaviour<UIManager>.Instance.OnUIOpen = null;
		SingletonBehaviour<UIManager>.Instance.OnUIClose = null;
	}

	public void MoveDNAReference()
	{
		MoveScene("DNAReference");
	}

	public void MoveDNAManipulate()
	{
		MoveScene("DNAManipulate");
	}

	public void MoveChangeClothes()
	{
		MoveScene("ChangeClothes");
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		GameController.LocalStorage.Save();
	}

	public void VisitFriend(AvatarModel avatar, int toPlayerId, NeighborModel.Permission permission = NeighborModel.Permission.Visitor)
	{
		neighborPermission = permission;
		visitAvatar = avatar;
		hostPlayerId = toPlayerId;
		MoveScene("Ingame");
	}

	public void BackToHome()
	{
		neighborPermission = NeighborModel.Permission.Visitor;
		hostPlayerId = SingletonBehaviour<GameController>.Instance.User.id;
		MoveScene("Ingame");
	}

    public static void ResetVisit()
    {
        // clear old data
        visitAvatar = null;
        hostPlayerId = null;
        neighborPermission = NeighborModel.Permission.Visitor;
    }

	public static bool IsHome
	{
		get
		{
			bool ret = hostPlayerId == null || hostPlayerId == SingletonBehaviour<GameController>.Instance.User.id;;
			return ret;
		}
	}

	public static bool IsWatcher {
		get {
			return neighborPermission == NeighborModel.Permission.Watcher;
		}
	}

	public void AdoptedChildTimerUpdate(System.Action onSuccess = null, System.Action onError = null)
	{
		UserModel.Show(delegate(UserModel userModel)
		{
			this.user.timer = userModel.timer;
			if (onSuccess != null)
			{
				onSuccess();
			}
		}, onError);
	}

	public void OnEnterTutorial(TutorialEvent e)
	{
		switch(e.tutorial.eventTag) {
			case "BringFriend" :
				TutorialModel.SpouseAvatarCandidates(delegate(NpcAvatarModel[] models) {
					BringFriendWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<BringFriendWindow>("BringFriendWindow");
					window.Initialize(SingletonBehaviour<AvatarManager>.Instance.FamilyHead, models);
					window.OnDisappeared = () => {
						if(SingletonBehaviour<TutorialManager>.Instance.InTutorial && SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial.eventTag == "BringFriend") {
							var ev = new TutorialEvent();
							ev.scene = e.scene;
							ev.tutorial = SingletonBehaviour<TutorialManager>.Instance.CurrentTutorial;
							OnEnterTutorial(ev);
						}
					};
				});
				break;
			case "Marriage" :
				SingletonBehaviour<SimpleMessageNoticer>.Instance.Activate();

				var workers = SingletonBehaviour<AvatarManager>.Instance.Workers;
				AvatarCollection.SortBirthday(workers, true);
				AvatarCollection.HeadToFirst(workers);
				SingletonBehaviour<SimpleMessageNoticer>.Instance.Add(Localization.Format("SimpleMessage.MarriageOffer", workers[workers.Count - 1].name));

				var timer = new RemainingCounter();
				timer.Initialize(GameTime.Now, GameTime.Now + System.TimeSpan.FromSeconds(2));
				timer.OnCompleted = () => SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
				RemainingTimeExecuter.StartTimer(timer);
				break;
		}
	}

	public void OnExitTutorial (TutorialEvent e)
	{
	}

	public override void OnUpdatedOperationData()
	{
		if (this.IngameUIRoot != null)
		{
			this.IngameUIRoot.UpdateCrystalSale();
		}
	}

	public override void Escape() {
		if(state.Current == SceneState.State.Shop) {
			if(shop != null)
				shop.Escape();
		}
		else if(state.Current == SceneState.State.FacilityMove) {
			if(transferUI != null)
				transferUI.Escape();
		}
		else if(state.IsNormal) {
			ApplicationExit.ConfirmExit();
		}
	}

	public bool Achieve(MstAchievement.Category category, int amount = 1, int? targetId = null)
	{
		bool result = SingletonBehaviour<GameController>.Instance.User.achievementTrackers.Achieve(category, amount, targetId);

		if(IsHome) {
			if(result) {
				ingameUIRoot.AchievementChangeEffect(true);
				SingletonBehaviour<SoundManager>.Instance.PlaySoundImmediate("se_etc_achievement");
			}
		}

		return result;
	}

	public HomingIcon ObtainItemWithHomingIcon(MstItem mstItem, int amount, Vector3 pos)
	{
		var icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingProductIcon(pos, mstItem, amount);
		SingletonBehaviour<GameController>.Instance.Items.ObtainItem(mstItem.id, amount);
		return icon;
	}

	public HomingIcon ObtainCostumePatternWithHomingIcon(MstItem mstItem, int amount, Vector3 pos)
	{
		var icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingApparelIcon(pos, mstItem, amount);
		SingletonBehaviour<GameController>.Instance.Items.ObtainItem(mstItem.id, amount);
		return icon;
	}

	public HomingIcon ObtainCostumeWithHomingIcon(MstCostume mstCostume, int colorId, int amount, Vector3 pos)
	{
		var icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingCostumeIcon(pos, mstCostume.id, colorId, amount);
		SingletonBehaviour<GameController>.Instance.CostumeInventory.Add(mstCostume.id, colorId, amount);
		return icon;
	}

	public EventLevelUp IncreaseExp(int exp, Vector3 iconPos, IconLauncher.IconType iconType = IconLauncher.IconType.Homing)
	{
		UserModel um = SingletonBehaviour<GameController>.Instance.User;
		int oldLevel = um.Level;

		if(iconType == IconLauncher.IconType.Popup) {
			SingletonBehaviour<IconLauncher>.Instance.CreatePopExpIcon(iconPos, exp);
		}
		else {
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingExpIcon(iconPos, exp);
		}

		um.ExpPoint += exp;

		if(um.Level > oldLevel) {
			ShopStorage.Refresh(oldLevel, um.Level);
			RecipeStorage.CreateRecords(oldLevel, um.Level);
			um.UpdateLevelRecord();

			EventLevelUp ev = SingletonBehaviour<EventManager>.Instance.Interrupt<EventLevelUp>();
			ev.SetParameters(oldLevel, um.Level);
			SingletonBehaviour<EventManager>.Instance.StartEvent();
			return ev;
		}
		return null;
	}

	public EventRankUp IncreaseRankPoint(int rankPoint, Vector3 iconPos, IconLauncher.IconType iconType = IconLauncher.IconType.Homing)
	{
		UserModel um = SingletonBehaviour<GameController>.Instance.User;
		int oldRank = um.RankLevel;

		if(iconType == IconLauncher.IconType.Popup) {
			SingletonBehaviour<IconLauncher>.Instance.CreatePopRankIcon(iconPos, rankPoint, null);
		}
		else {
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingRankIcon(iconPos, rankPoint);
		}

		um.RankPoint += rankPoint;

		if(um.RankLevel > oldRank) {
			EventRankUp ev = SingletonBehaviour<EventManager>.Instance.Interrupt<EventRankUp>();
			ev.SetParameters(oldRank, um.RankLevel);
			SingletonBehaviour<EventManager>.Instance.StartEvent();
			return ev;
		}

		return null;
	}

	public void PlayRankUpField(System.Action onFinish)
	{
		var rank = user.RankLevel;
		if ((rank - 1) % 5 != 0 || rank == 1)
		{
			if (onFinish != null) onFinish();
			return;
		}

		LockInput();
		SingletonBehaviour<BgmManager>.Instance.Stop();

		SingletonBehaviour<IngameCamera>.Instance.IdealZoomAmount = 43f;
		FocusFacility(FacilityCategory.House, () => {
			var facilities = SingletonBehaviour<FacilityManager>.Instance.FindAll<RankUpFacilityBase>(f => f is RankUpFacilityBase);
			foreach (var facility in facilities)
				facility.ShowLevelUpEffect(rank);
			
			StartCoroutine(ChangeBGMRoutine(onFinish));
		});
	}

	private IEnumerator ChangeBGMRoutine(System.Action onFinish)
	{
		yield return new WaitForSeconds(2f);

		SingletonBehaviour<BgmManager>.Instance.PlayPreloadedBgm(true, true);
		SingletonBehaviour<IngameCamera>.Instance.Reset();

		UnlockInput();
		if (onFinish != null) onFinish();
	}

    public void PlayTradeShipArrivingFirst()
    {
        LockInput();
        StartCoroutine(ArriveTradeShipRoutine());
    }

    private IEnumerator ArriveTradeShipRoutine()
    {
        var harbor = SingletonBehaviour<FacilityManager>.Instance.Find<HarborFacility>(f => f is HarborFacility);
        harbor.FirstArriveShip();
        yield return new WaitForSeconds(1.5f);
        SingletonBehaviour<IngameCamera>.Instance.IdealZoomAmount = -9999f;
        FocusFacility(harbor.MstData.category, () => {
            SingletonBehaviour<IngameCamera>.Instance.Reset();
            UnlockInput();
        });
    }

	public void FocusFacility(FacilityCategory category, System.Action onFinish)
	{
		var facility = SingletonBehaviour<FacilityManager>.Instance.Find(f => f.Category == category);

		LockInput();
		SingletonBehaviour<IngameCamera>.Instance.FocusTo(facility.transform, () => {
			if (onFinish != null) onFinish();
		});
	}

	private bool fingerUp = true;
	void OnFingerUp(FingerUpEvent e)
	{
		fingerUp = true;
	}

	private float chargeDelay = 0.01f;
	private float chargeTime = 0.3f;
	void OnFingerConcentration(FingerConcentrationEvent e)
	{
		if(this == null)
			return;

		if(IsHome == false)
			return;

		if(SingletonBehaviour<TutorialManager>.Instance.InTutorial == true)
			return ;

		if(state.IsNormal == false)
			return;

		if(e.Finger.Index != 0)
			return;

		bool turnOff = false;

		if(e.Phase == FingerConcentrationPhase.Began) {
			if(e.Selection != null) {
				FacilityBase f = e.Selection.GetComponent<FacilityBase>();

				if(f != null && f.IsMovable() == true) {
					FocusObject(f);
				}
			}
		}
		else if(e.Phase == FingerConcentrationPhase.Staying) {
			if(e.ElapsedTime < chargeDelay)
				return ;

			FacilityBase f = focusedObject as FacilityBase;

			if(IsMovableFacility(f) == true && e.Selection == f.gameObject) {
				if(e.ElapsedTime - chargeDelay > chargeTime) {
					if(transferUI == null && transferDelayUI != null) {
						FacilityChargeEnd();
						StartTransfer(f);
					}
				}
				else if(e.ElapsedTime > chargeDelay && transferDelayUI == null && fingerUp == true) {
					FacilityChargeStart(f);
					fingerUp = false;
				}
			}
			else {
				turnOff = true;
			}
		}
		else if(e.Phase == FingerConcentrationPhase.Canceled) {
			turnOff = true;
		}

		if(turnOff == true) {
			FacilityChargeEnd();
		}
	}

	private bool IsMovableFacility(FacilityBase facility)
	{
		if(facility == null)
			return false;

		if(facility.IsMovable() == false)
			return false;

		return true;
	}

	private void FacilityChargeStart(FacilityBase facility)
	{
		if(transferDelayUI != null)
			return ;

		transferDelayUI = SingletonBehaviour<UIManager>.Instance.GenerateUI<TransferDelayUI>("TransferDelay");
		transferDelayUI.Initialize(facility);
	}

	private void FacilityChargeEnd()
	{
		if(transferDelayUI == null)
			return;

		transferDelayUI.Close();
		transferDelayUI = null;
	}

	public void StartTransfer(FacilityBase facility, Shop shop = null)
	{
		FocusObject(facility);
		transferUI = SingletonBehaviour<UIManager>.Instance.GenerateUI<TransferUI>("Transfer");
        transferUI.Initialize(facility, shop);
		transferUI.OnClose = () => OnEndFacilityTransfer();

		OnStartFacilityTransfer();
	}

	protected override bool ShouldRelogin()
	{
		if(PreviousSceneName == "Title")
			return false;

		if(IsHome || (GameTime.Now - SingletonBehaviour<GameController>.Instance.LastLoggedAt).TotalSeconds > 1740d)
			return true;

		return shouldRelogin;
	}

	private TransferUI transferUI;
	private TransferDelayUI transferDelayUI;

	protected override IEnumerator LoadSceneRoutine(int elapsedCount)
	{
		int progress;
		string text;

		progress = (int)LoadingProgress.Asset + elapsedCount;
		text = Localization.Get("Loading.IngameController.Asset");
		scenesLoading.SetProgress(progress, text);

		progress = (int)LoadingProgress.UserData + elapsedCount;
		text = Localization.Get("Loading.IngameController.UserData");
		scenesLoading.SetProgress(progress, text);

		yield return StartCoroutine(GetIngameData());

		progress = (int)LoadingProgress.Avatar + elapsedCount;
		text = Localization.Get("Loading.IngameController.Avatar");

		scenesLoading.SetProgress(progress, text);

		SingletonBehaviour<AvatarManager>.Instance.onBackToHome = OnBackToHome;
		SingletonBehaviour<AvatarManager>.Instance.Initialize(avatarCollection, IsHome);

		progress = (int)LoadingProgress.Facility + elapsedCount;
		text = Localization.Get("Loading.IngameController.Facility");
		scenesLoading.SetProgress(progress, text);

		yield return SingletonBehaviour<FacilityManager>.Instance.Initialize(facilityCollection);

		progress = (int)LoadingProgress.Farm + elapsedCount;
		text = Localization.Get("Loading.IngameController.Farm");
		scenesLoading.SetProgress(progress, text);

		if(IsHome) {
			SingletonBehaviour<OrderBoardManager>.Instance.Initialize(orderModels);
			SingletonBehaviour<FacilityManager>.Instance.School.Initialize(schoolModels);
			SingletonBehaviour<VisitedAvatarManager>.Instance.InitializeNeighbors(neighborVisitHistoryModels);
			SingletonBehaviour<VisitedAvatarManager>.Instance.InitializeShoppers(shoppingCartNeighborModels);
		}

		SingletonBehaviour<FacilityManager>.Instance.Nursery.Initialize(studentModels, tutor);
		SingletonBehaviour<FacilityManager>.Instance.RestoreBelongs();
		SingletonBehaviour<FacilityManager>.Instance.InitializeChoppers(chopperModels);
		SingletonBehaviour<ObstacleControl>.Instance.Initialize(obstacleModels, weedModels);
		SingletonBehaviour<UntappedLandControl>.Instance.Initialize(tappedLandModels);
		SingletonBehaviour<IngameTerritory>.Instance.PutExtraFacilities();
		SingletonBehaviour<IngameTerritory>.Instance.PutRoulette();
		if(IsHome)
			UnbestowedModel.Index(SingletonBehaviour<IngameTerritory>.Instance.PutDonation);

		AvatarControl avatar;

		if(IsHome) {
			int headId = SingletonBehaviour<AvatarManager>.Instance.FamilyHead.id.Value;
			avatar = SingletonBehaviour<AvatarManager>.Instance.FindControlByID(headId);
			if(avatar == null) {
				avatar = SingletonBehaviour<AvatarManager>.Instance.GenerateFamilyHead();
			}
		}
		else {
			avatar = SingletonBehaviour<AvatarManager>.Instance.GenerateGuest(visitAvatar);
			neighbor.visitAvatar = avatar;
		}

		if(IsHome)
			RemainingTimeExecuter.StartExecuter();

		InitializeUI();

		PlayBGMWithUserRank(user.RankLevel);

		// IAP
		InAppPurchase.Initialize((purchase, amount, bonus) => {
			amount += bonus;
			GameController.Instance.SendLtv(purchase);
			if (User != null)
			{
				GameController.Instance.User.Crystal += amount;
			}
			if(this != null) {
				IngameUIRoot.IncreaseCrystal(amount);
			}
			ConfirmDialog.Generate(Localization.Get("CrystalRestore.Message"), Localization.Get("CrystalRestore.OK"));
		});
	}

	IEnumerator GetIngameData()
	{
		bool isDone = false;
		if(IsHome) {
			user = SingletonBehaviour<GameController>.Instance.User;
			avatarCollection = SingletonBehaviour<GameController>.Instance.Avatars;
			facilityCollection = SingletonBehaviour<GameController>.Instance.Facilities;
			neighbor = new NeighborHolder();

			bool isPointFlushed = false;
			user.FlushPoolingPoint(false, (poolingPoint) => {
				this.poolingPoint = poolingPoint;
				isPointFlushed = true;
			});

			while(!isPointFlushed)
				yield return null;

			Observable.WhenAll(
				FianceAvatarModel.Index().Do(a => fianceAvatars = FianceAvatarModel.ToDictionary(a)).Select(_ => Unit.Default),
				NpcAvatarModel.Candidates().Do(a => npcAvatars = NpcAvatarModel.ToDictionary(a)).Select(_ => Unit.Default),
				RemovedObstacleModel.Index().Do(a => obstacleModels = a).Select(_ => Unit.Default),
				TappedLandModel.Index().Do(a => tappedLandModels = a).Select(_ => Unit.Default),
				WeedModel.Index().Do(a => weedModels = a).Select(_ => Unit.Default),
				TutorModel.Index().Do(a => tutor = a).Select(_ => Unit.Default),
				SchoolFacilityStudentModel.Index().Do(a => schoolModels = a).Select(_ => Unit.Default),
				NeighborVisitHistoryModel.Index().Do(a => { neighborVisitHistoryModels = a.visitedNeighbor;shoppingCartNeighborModels = a.shoppingCart; }).Select(_ => Unit.Default),
				AnnouncementModel.Index().Do(a => announcementModels = a).Select(_ => Unit.Default),
				OrderModel.Load(user).Do(a => orderModels = a).Select(_ => Unit.Default),
				ShoppingCartModel.Index().Do(a => shoppingCartModels = a).Select(_ => Unit.Default),
				LoginBonusModel.Index().Do(a => loginBonusModels = a).Select(_ => Unit.Default)).Subscribe(_ => {
					NurseryFacilityStudentModel.Index().Subscribe(s => { studentModels = s; isDone = true; });
				});
			
		}
		else {
			SingletonBehaviour<AvatarEventChecker>.Instance.ReloadProposal(null);
			NeighborModel.Visit((int)hostPlayerId, neighborPermission, (model) => {
				user = model.user;
				avatarCollection = model.avatars;
				facilityCollection = model.facilities;
				neighbor = new NeighborHolder(model);
				obstacleModels = model.removedObstacles;
				tappedLandModels = model.tappedLands;
				studentModels = model.nurseryFacilityStudents;
				tutor = new Tutor() {
					tutor = model.tutor,
				};
				Debug.Log("visit to " + user.nickname);
				isDone = true;
			});
		}

		while(!isDone)
			yield return null;

		bool isChoppersLoaded = false;
		ChopperModel.Index(User.id.Value, (a) => {
			chopperModels = a;
			isChoppersLoaded = true;
		});

		bool isBusinessLoaded = false;
		if (EvtBusiness.Exist)
		{
			BusinessModel.LoadOrCreate(user.id.GetValueOrDefault(), IsHome,
				(model) => {
					businessModel = model;
					isBusinessLoaded = true;
				},
				(message) => {
					businessModel = new BusinessModel();
					isBusinessLoaded = true;
				});
		}
		else
		{
			isBusinessLoaded = true;
		}

		while(!isChoppersLoaded || !isBusinessLoaded)
			yield return null;
	}

	private void InitializeUI()
	{
		SingletonBehaviour<UIManager>.Instance.OnUIOpen = OnUIOpen;
		SingletonBehaviour<UIManager>.Instance.OnUIClose = OnUIClose;

		ingameUIRoot.Initialize(SingletonBehaviour<GameController>.Instance.User, neighbor.model);

		shop = ingameUIRoot.Shop;
		shop.OnOpen = OnShopOpened;
		shop.OnClose = OnShopClosed;

		SingletonBehaviour<IngameCamera>.Instance.OnDrag = OnCameraDrag;

		Vector3 basePosition;

		if(IsHome) {
			basePosition = new Vector3(995f, 272f);
		}
		else {
			basePosition = new Vector3(2177f, -377f);
		}

		SingletonBehaviour<IngameCamera>.Instance.JumpTo(basePosition);
		SingletonBehaviour<IngameCamera>.Instance.IdealZoomAmount = 43f;
		SingletonBehaviour<IngameCamera>.Instance.ZoomAmount = 43f;

		if(IsHome == false)
			DeactivateFieldEvent();
	}

	public bool IsUpdateAnnouncementModel { get { return isUpdateAnnouncementModel; } }
	private bool isUpdateAnnouncementModel;
	public void UpdateAnnouncementModel()
	{
		StartCoroutine("_UpdateAnnouncementModel");
	}
	private IEnumerator _UpdateAnnouncementModel()
	{
		bool isDone = false;
		isUpdateAnnouncementModel = false;
		AnnouncementModel.Index().Subscribe((a) => { announcementModels = a; isDone = true; });
		while (!isDone)
			yield return null;
		isUpdateAnnouncementModel = true;
	}

	public void UpdateShoppingCartModels(System.Action<ShoppingCartModel[]> action)
	{
		ShoppingCartModel.Index().Subscribe((a) => { shoppingCartModels = a; action(shoppingCartModels); });
	}

	void OnStateChanged(SceneState.State st)
	{
		Debug.Log("state to : " + st);
		switch(st) {
			case SceneState.State.Normal:
				UnfocusObject();
				SingletonBehaviour<IngameCamera>.Instance.SetSteer(true);
				SingletonBehaviour<IngameCamera>.Instance.Reset();
				SingletonBehaviour<IngameCamera>.Instance.IntoDragMode();
				SingletonBehaviour<UIManager>.Instance.CloseAllUI();
				if(transferUI != null) {
					transferUI.OnMoveCancel();
				}
				shop.Close();
				break;
			case SceneState.State.Loading:
				break;
			case SceneState.State.FirstNews:
				SingletonBehaviour<IngameCamera>.Instance.Reset();
				break;
			case SceneState.State.FacilityMove:
				break;
			case SceneState.State.Shop:
				SingletonBehaviour<UIManager>.Instance.CloseAllUI();
				SingletonBehaviour<IngameCamera>.Instance.SetSteer(true);
				SingletonBehaviour<IngameCamera>.Instance.Reset();
				SingletonBehaviour<IngameCamera>.Instance.IntoDragMode();
				break;
			case SceneState.State.UI:
				break;
			case SceneState.State.Demo:
				break;
		}

		if(IsHome)
		{
			if(st == SceneState.State.Normal)
			{
				ActivateFieldEvent();
			}
			else
			{
				DeactivateFieldEvent();
			}
		}
	}

	private void ActivateFieldEvent()
	{
		SingletonBehaviour<SimpleMessageNoticer>.Instance.Activate();

		if(SingletonBehaviour<TutorialManager>.Instance.InTutorial == false)
		{
			SingletonBehaviour<ObstacleControl>.Instance.Active = true;
			SingletonBehaviour<AvatarEventChecker>.Instance.StartInterval();
		}
	}

	private void DeactivateFieldEvent()
	{
		SingletonBehaviour<SimpleMessageNoticer>.Instance.Deactivate();
		SingletonBehaviour<ObstacleControl>.Instance.Active = false;
		SingletonBehaviour<AvatarEventChecker>.Instance.StopInterval();
	}

	public void OnShopOpened()
	{
		SingletonBehaviour<IngameCamera>.Instance.Reset();
		state.Change(SceneState.State.Shop);

		if(transferUI != null) {
			transferUI.OnMoveCancel();
		}
	}

	public void OnShopClosed()
	{
		if(state.Current != SceneState.State.UI) {
			state.Change(SceneState.State.Normal);
		}
	}

	public void OnUIOpen(BaseUI ui)
	{
		if(state.Current != SceneState.State.FirstNews && state.Current != SceneState.State.Shop) {
			state.Change(SceneState.State.UI);
		}

		if(shop.CurrentStatus == Shop.Status.Open){
			shop.Close();
		}

		foreach (var uiView in SingletonBehaviour<UIManager>.Instance.RootNavigationController.UIs.ToArray())
		{
			var toolTip = uiView as ToolTipUI;
			if (toolTip != null && toolTip != ui && toolTip.IsPermittedCloseWhenUIOpen) 
			{
				toolTip.Close();
			}
		}

		if(ui is ToolTipUI) {
			SingletonBehaviour<IngameCamera>.Instance.SetBounds(ui);
		}
	}

	public void OnUIClose(BaseUI ui)
	{
		if (state.Current != SceneState.State.FirstNews && state.Current != SceneState.State.Shop && SingletonBehaviour<UIManager>.Instance.UICount == 0) {
			StartCoroutine(CheckAllUIClosingAndStateToNomalDelay(0.5f));
		}
	}

	System.Collections.IEnumerator CheckAllUIClosingAndStateToNomalDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		if(SingletonBehaviour<UIManager>.Instance.UICount == 0) {
			state.Change(SceneState.State.Normal);
		}
	}

	public void OnCameraDrag()
	{
		if(state.Current != SceneState.State.FacilityMove && state.Current != SceneState.State.Shop) {
			state.Change(SceneState.State.Normal);
		}
	}

	public void OnStartFacilityTransfer()
	{
		if(state.Current != SceneState.State.Shop) {
			state.Change(SceneState.State.FacilityMove);
		}
	}

	public void OnEndFacilityTransfer()
	{
		transferUI = null;
		if(state.Current != SceneState.State.Shop && state.Current != SceneState.State.UI) {
			state.Change(SceneState.State.Normal);
		}
	}

	private void OnBackToHome()
	{
		pollingController.Check();
	}

	#region Object Focusing

	private FieldObject focusedObject;

	private void FocusObject(FieldObject fo)
	{
		UnfocusObject();
		focusedObject = fo;
	}

	private void UnfocusObject()
	{
		focusedObject = null;
	}

	#endregion

	void OnTap(TapGesture gesture)
	{
		List<FieldObject> fObjs = null;

		if(gesture.Selection != null) {
			fObjs = new List<FieldObject>(gesture.Selection.GetComponents<FieldObject>());
		}

		if(fObjs != null && fObjs.Count > 0) {
			FocusObject(fObjs[0]);
		}
		else {
			fObjs = null;
			UnfocusObject();
		}

		if(state.Current == SceneState.State.Normal) {
			// Normal

			Vector3 pos = Camera.main.ScreenToWorldPoint(gesture.Position);

			if(IsWalkable(fObjs, pos)) {
				AvatarControl a = GetMoveAvatar();
				if(a != null && a.CanMoveFreely()) {
					a.MoveToTarget(pos);
					FocusObject(a);
				}

				GridUV gridUV = TerritorySettings.transformToGridPoint(pos);
				TerritoryAttribute territoryAttr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(gridUV);
				FacilityBase facility = (territoryAttr == null) ? null : territoryAttr.Facility;

				if(facility != null && facility.IsWalkable(gridUV) == true) {
					facility.OnTap(IsHome);
				}
			}
			else if(fObjs != null) {
				foreach(FieldObject fObj in fObjs) {
					fObj.OnTap(IsHome);
				}
			}
		}
		else if(state.Current == SceneState.State.FacilityMove) {
			if(transferUI == null) {
				Debug.LogError("Error: transferUI is null.");
				return ;
			}

			if(fObjs != null) {
				if(fObjs.Contains(transferUI.Facility) == false) {
					transferUI.OnMoveCancel();
					foreach(FieldObject fObj in fObjs) {
						fObj.OnTap(IsHome);
					}
                }

            }
            else {
                transferUI.OnMoveCancel();
            }
        }
        else if(state.Current == SceneState.State.Shop) {
            if(shop.CurrentStatus != Shop.Status.Open) {
                if(transferUI == null) {
                    // Shopを開いているときにかぎり、TransferUIからではなく直接shopを開くことができる。
                    // TransferUIを介さず開いたShopではnullとなる。
                    return ;
                }

                if(fObjs != null) {
                    if(fObjs.Contains(transferUI.Facility) == false) {
                        transferUI.OnMoveCancel();
                    }
                }
                else {
                    transferUI.OnMoveCancel();
                }
            }
            else {
                if(fObjs != null) {
                    state.Change(SceneState.State.Normal);
                    foreach(FieldObject fObj in fObjs) {
                        fObj.OnTap(IsHome);
                    }
                }
                else {
                    state.Change(SceneState.State.Normal);
                }
            }
        }
        else if(state.Current == SceneState.State.UI) {
            if(fObjs != null) {
                state.Change(SceneState.State.Normal);
                foreach(FieldObject fObj in fObjs) {
                    fObj.OnTap(IsHome);
                }
            }
            else {
                state.Change(SceneState.State.Normal);
            }
        }
    }

    bool IsWalkable(List<FieldObject> fObjs, Vector3 pos)
	{
		GridUV gridUV = TerritorySettings.transformToGridPoint(pos);
		TerritoryAttribute territoryAttr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(gridUV);

		FacilityBase facility = (territoryAttr == null) ? null : territoryAttr.Facility;

		if(fObjs != null) {
			foreach(FieldObject fObj in fObjs) {
				if(fObj == null)
					continue;

				if(fObj != facility) {
					return false;
				}
			}
		}

		if(facility != null && facility.IsWalkable(gridUV) == true) {
			return true;
		}

		if(territoryAttr == null)
			return false;

		return territoryAttr.IsMovable;
	}

	AvatarControl GetMoveAvatar()
	{
		if(IsHome) {
			AvatarModel model = SingletonBehaviour<AvatarManager>.Instance.FamilyHead;
			return SingletonBehaviour<AvatarManager>.Instance.FindControlByID(model.id.Value);
		}
		else {
			return neighbor.visitAvatar;
		}
	}
}
