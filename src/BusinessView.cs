/*
 * Screen where the player prepares a business dispatch: assign avatars to requests, check
 * projected rewards and start, or recall the train once no starts remain. Initialize either goes
 * straight to the closed state or loads or creates the BusinessModel. UpdateView then builds the
 * request grid, start button and labels from the model field, which is mirrored on
 * IngameController. Row taps open an appointment or friend dispatcher window, whose callbacks
 * refresh the view. Start and recall go to the server with the UI locked, then grant rewards or
 * charge money or crystal, and close the window.
 */
using UnityEngine;
using System;

public class BusinessView : BaseUI
{
	[SerializeField] private Prefab itemPrefab;
	[SerializeField] private Prefab friendItemPrefab;
	[SerializeField] private GameObject loadingIconPos;
	[SerializeField] private UIGrid grid;
	[SerializeField] private BannerLoader bannerLoader;
	[SerializeField] private UILabel periodLabel;
	[SerializeField] private UIButton startingButton;
	[SerializeField] private UILabel remainCountLabel;
	[SerializeField] private GameObject disableRemainCount;
	[SerializeField] private GameObject endBusinessMessage;
	[SerializeField] private UILabel rideRateLabel;
	[SerializeField] private UILabel rewardPointLabel;
	[SerializeField] private UILabel rewardExpLabel;
	[SerializeField] private UILabel rewardMoneyLabel;
	[SerializeField] private UILabel rewardRankPointLabel;
	[SerializeField] private UIButton recallButton;
	private BusinessRewardView businessRewardView;
	private CollaboratorAvatarListView collaboratorAvatarListView;
	public Action onStart;
	public Action onRecall;
	private BusinessModel model;
	private BusinessAppointmentWindow appointmentWindow;
	private ButlerUseMoneyWindow moneyDialog;
	private ButlerUseCrystalWindow butlerCrystalWindow;
	private static Action<string> bet;

	void Start()
	{
		EvtBusiness currentEvent = EvtBusiness.Current;
		// Without a current event, the period, banner and start button setup are all skipped.
		if (currentEvent == null) { return; }

		periodLabel.text = Localization.Format ("BalloonView.Period", currentEvent.startAt.ToString ("M/d H:mm"), currentEvent.endAt.ToString ("M/d H:mm"));
		bannerLoader.LoadImage (currentEvent.bannerPath);

		// The start button stays disabled, with its remaining-count blocker shown, until
		// SetStartingButton checks the model.
		startingButton.isEnabled = false;
		disableRemainCount.SetActive (true);
	}

	public void Initialize()
	{
		BusinessModel model = IngameController.Instance.BusinessModel;
		// With zero or fewer starts left, nothing is loaded: the closed-business message and
		// recall button are shown for the model already held by IngameController.
		if (model.RemainStartCount <= 0) {
			this.model = model;
			UpdateViewCloseOfBusiness ();
		} else {
			SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo (loadingIconPos, MainPanel.depth + 1);
			LoadModels (IngameController.Instance.User.id.Value, 
			           () => {
				// The load can finish after the view is destroyed; returning keeps the callback
				// away from dead widgets.
				if (AlreadyDestroyed()) { return; }

				UpdateView ();
			},
			           (string message) => {
						if(AlreadyDestroyed()) { return; }

						ShowMessageAndClose(message);
					});

		}
	}

	/// <summary>
	/// After the dialog is dismissed, an active event just closes the window. If the event has
	/// ended, all avatars are unlinked from the train and this view is swapped for the reward view.
	/// </summary>
	private void ShowMessageAndClose(string message)
	{
		ConfirmDialog dialog = ConfirmDialog.Generate (message, "OK");
		dialog.OnDisappeared = () => {
			if(EvtBusiness.Current.IsActive) {
				navigation.BaseUI.Close();
			}
			else {
					Train train = SingletonBehaviour<IngameTerritory>.Instance.GetTrain();
					train.UnlinkAllAvatars();
					ShowReward ();
					navigation.RemoveUI(this);
			}
		};
	}

	/// <summary>
	/// Fetches the user's model. At home, during an active event, with starts remaining, a missing,
	/// new or finished model is replaced by a freshly created one. Either path adds empty friend
	/// request slots, stores the model here and on IngameController, then calls onSuccess; server
	/// errors go to onConflict.
	/// </summary>
	private void LoadModels(int userId, Action onSuccess, Action<string> onConflict)
	{
		BusinessModel.Index (userId, (BusinessModel model) => {
			if(IngameController.IsHome && EvtBusiness.Current.IsActive && (model == null || model.RemainStartCount > 0)) {
				if(model == null || model.IsNew() || model.state == BusinessModel.State.Finished) {
					// If the view is already destroyed, creation is skipped and the code falls
					// through to the fetched model.
					if(AlreadyDestroyed() == false) {
						BusinessModel.Create ((BusinessModel newModel) => {
							newModel.AddEmptyFriendRequests();
							this.model = newModel;
							IngameController.Instance.BusinessModel = this.model;
							onSuccess();
						}, onConflict);
						// Returning stops the code below from also running on the fetched model
						// after a new one was created.
						return;
					}
				}
			}
			model.AddEmptyFriendRequests ();
			this.model = model;
			IngameController.Instance.BusinessModel = this.model;
					onSuccess ();						
			}, onConflict);
	}

	private void UpdateView()
	{
		endBusinessMessage.SetActive (false);
		recallButton.gameObject.SetActive (false);
		startingButton.gameObject.SetActive (true);

		GenerateItems ();
		SetStartingButton ();
		SetLabels ();
	}

	private void UpdateViewCloseOfBusiness()
	{
		endBusinessMessage.SetActive (true);
		recallButton.gameObject.SetActive (true);
		startingButton.gameObject.SetActive (false);
	}

	/// <summary>
	/// Own requests are built before friend requests, sharing one running index. Own rows open the
	/// appointment window; friend rows go through OnFriendRequestItemClicked.
	/// </summary>
	private void GenerateItems()
	{
		Util.DeleteAllChildren(loadingIconPos.transform);
		Util.DeleteAllChildren(grid.transform);
		int index = 0;
		foreach(BusinessRequestModel item in model.businessRequests)
		{
			BusinessRequestItem requestItem = InstantiateItem (index, itemPrefab, item);
			requestItem.onTapped = OnRequestItemClicked;	
			index++;
		}

		foreach(BusinessRequestModel item in model.friendBusinessRequests)
		{
			BusinessRequestItem requestItem = InstantiateItem (index, friendItemPrefab, item);
			requestItem.onTapped = OnFriendRequestItemClicked;
			index++;
		}

		grid.Reposition();
	}

	private BusinessRequestItem InstantiateItem(int index, Prefab prefab, BusinessRequestModel request)
	{
		GameObject go = Util.InstantiateTo (grid.gameObject, prefab);
		go.name = string.Format ("item{0:000}", index);
		BusinessRequestItem item = go.GetComponent<BusinessRequestItem> ();
		item.Initialize (model, request, BaseDepth+1);
		// Every row's clear button routes to OnRequestClearButton, whichever list the row came
		// from.
		item.onClear = OnRequestClearButton;
		return item;
	}

	private void SetStartingButton()
	{
		// The start button is enabled, and the blocker hidden, exactly when the model reports
		// IsDispatchable.
		if (model.IsDispatchable)
		{
			startingButton.isEnabled = true;
			disableRemainCount.SetActive (false);
		}
		else
		{
			startingButton.isEnabled = false;
			disableRemainCount.SetActive (true);
		}
	}

	private void SetLabels()
	{
		// The ride rate is ten percent per assigned avatar: 4 assigned avatars show "40%".
		rideRateLabel.text = (model.AssignedAvatars.Count * 10) + "%";	
		SetRewardLabels (model.Rewards);
		remainCountLabel.text = model.RemainStartCount.ToString ();
	}

	private void SetRewardLabels(BusinessModel.Point point)
	{
		rewardPointLabel.text = point.avgBusinessPoint.ToString();
		rewardRankPointLabel.text = point.avgRankPoint.ToString();
		rewardExpLabel.text = point.avgExpPoint.ToString();
		rewardMoneyLabel.text = point.avgMoney.ToString();
	}

	private void ShowReward()
	{
		if (businessRewardView == null)
		{
			businessRewardView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BusinessRewardView> ("BusinessRewardView");
		}
		navigation.BaseUI.AddChild (businessRewardView);
		navigation.PushUI (businessRewardView, animation: false);
		businessRewardView.Initialize ();
	}

	private void OnRequestItemClicked(BusinessRequestModel r)
	{
		appointmentWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<BusinessAppointmentWindow>("BusinessAppointmentWindow");
		appointmentWindow.Initialize (model, r);
		appointmentWindow.ActAppointment = OnAppointment;
		appointmentWindow.ActChangeRequest = OnChangeRequest;
	}

	private void OnFriendRequestItemClicked(BusinessRequestModel r)
	{
		// Remembers which friend slot is being filled; it is reset to 0 when the dispatcher
		// finishes.
		model.SelectingRequestDisplayNumber = r.displayNumber;
		// An empty friend slot opens the friend dispatcher. A filled slot behaves like an own
		// request and opens the appointment window.
		if (r.Avatar == null)
		{
			FriendDispatcherWindow friendDispatcher = SingletonBehaviour<UIManager>.Instance.PresentUI<FriendDispatcherWindow> ("FriendDispatcherWindow");
			friendDispatcher.Initialize (() => {
				model.SelectingRequestDisplayNumber = 0;
				// Picks up whatever model IngameController holds once the dispatcher finishes,
				// before rebuilding the rows.
				model = IngameController.Instance.BusinessModel;
				GenerateItems ();
				UpdateView ();
			});
		}
		else
		{
			OnRequestItemClicked (r);
		}
	}

	private void OnRequestClearButton(BusinessRequestModel r)
	{
		// The UI stays locked during the server unassign call and is unlocked on both success and
		// failure.
		SingletonBehaviour<UIManager>.Instance.Lock (UIManager.LockType.Normal);
		r.Unassign (model, () => {
			SingletonBehaviour<UIManager>.Instance.Unlock();
			// On success, local state is brought in line: the avatar is removed from the assigned
			// list by id and taken off the train, the request is reset, and the view is redrawn.
			model.AssignedAvatars.RemoveAll( aa => { return aa.id.Value == r.Avatar.id.Value; });
			Train train = SingletonBehaviour<IngameTerritory>.Instance.GetTrain();
			train.UnAssignAvatar( r.Avatar, 0f);
			model.ResetBusinessRequest(r);
			UpdateView ();
		}, (string message) => {
			SingletonBehaviour<UIManager>.Instance.Unlock();
			ConfirmDialog.Generate (message, "OK");
		});
	}

	/// <summary>
	/// Applies each positive reward part with a homing icon. Money is added straight to the user,
	/// and rank points and exp go through IngameController. Business points only get an icon here,
	/// and zero or negative parts are skipped.
	/// </summary>
	private void GainBusinessReward(BusinessModel.Point point)
	{
		if (point.avgMoney > 0)
		{
			SingletonBehaviour<GameController>.Instance.User.Money += point.avgMoney;
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon (Vector3.zero, point.avgMoney);
		}
		if (point.avgRankPoint > 0)
		{
			IngameController.Instance.IncreaseRankPoint (point.avgRankPoint, Vector3.zero, IconLauncher.IconType.Homing);
		}
		if (point.avgExpPoint > 0)
		{
			IngameController.Instance.IncreaseExp (point.avgExpPoint, Vector3.zero, IconLauncher.IconType.Homing);
		}
		if (point.avgBusinessPoint > 0)
		{
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingBusinessPointIcon(Vector3.zero, point.avgBusinessPoint);
		}
	}

	public void OnShowRewardButton()
	{
		ShowReward ();
	}

	public void OnBannerTap()
	{
		EvtBusiness currentEvent = EvtBusiness.Current;
		Application.OpenURL (currentEvent.webUrl);
	}

	public void OnStartButtonClick()
	{
		// On success the returned model is stored and published, rewards are granted, onStart
		// fires and the window closes. On failure, ShowMessageAndClose runs, which shows rewards
		// instead if the event has ended.
		SingletonBehaviour<UIManager>.Instance.Lock (UIManager.LockType.Normal);
		IngameController.Instance.BusinessModel.Start (
			(BusinessModel businessModel) => {
				BusinessStorage.Update(businessModel);
				SingletonBehaviour<UIManager>.Instance.Unlock();
				IngameController.Instance.BusinessModel = businessModel;
				GainBusinessReward(businessModel.Rewards);
				if (onStart != null) { onStart(); }
				navigation.BaseUI.Close ();
			}, (string message) => {
				SingletonBehaviour<UIManager>.Instance.Unlock();
				ShowMessageAndClose(message);
			});
	}
	public void OnRecallButtonClick()
	{
		OpenReturnTrainDialogByMoney (model);
	}

	private void OnAppointment()
	{
		UpdateView ();
	}

	private void OnChangeRequest(BusinessRequestModel requestModel)
	{
		model.ResetBusinessRequest (requestModel);
		UpdateView ();
	}

	private void OpenReturnTrainDialogByMoney(BusinessModel model)
	{
		// The moneyDialog field keeps a second money dialog from opening while one already exists.
		if(moneyDialog != null) { return; }

		int money = EvtBusiness.Current.setting.moneyForActivate;
		moneyDialog = ButlerUseMoneyWindow.GenerateDialog (money, "運転手にコインを支払って\n汽車を呼び戻しますか？", "はい", "いいえ");
		moneyDialog.onOK = (ConfirmDialog md) => {
			// The cost comes from the event settings. With too little money, the crystal dialog is
			// offered instead of a server call.
			if(SingletonBehaviour<GameController>.Instance.User.IsEnoughMoney(money))
			{
				SingletonBehaviour<UIManager>.Instance.Lock (UIManager.LockType.Normal);
				model.ActivateWithMoney(()=>{
					SingletonBehaviour<UIManager>.Instance.Unlock();
					SingletonBehaviour<IconLauncher>.Instance.CreateFallMoneyIcon(Vector3.zero, money, null);
					// Money is subtracted locally only after the server confirms the recall.
					SingletonBehaviour<GameController>.Instance.User.Money -= money;
					onRecall();
					navigation.BaseUI.Close();
				}, (string message)=>{
					SingletonBehaviour<UIManager>.Instance.Unlock();
					ConfirmDialog.Generate(message, "OK");
					navigation.BaseUI.Close();
				});
			}
			else
			{
				OpenReturnTrainByCrystal(model);
			}
		};
	}

	private void OpenReturnTrainByCrystal(BusinessModel model)
	{
		// As with the money dialog, a second crystal window is not opened while one exists.
		if (butlerCrystalWindow != null) { return; }
		int crystal = EvtBusiness.Current.setting.crystalForActivate;
		butlerCrystalWindow = ButlerUseCrystalWindow.GenerateDialog (crystal, "コインが足りません。\nクリスタルを使用して\n汽車を呼び戻しますか？", "はい", "いいえ");
		butlerCrystalWindow.onUseCrystal = (Action<int, Vector3> applyMethod) => {
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
			model.ActivateWithCrystal(()=>{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				// The crystal cost is charged through the callback supplied by the crystal window,
				// and only after the server succeeds. On failure, both the crystal window and this
				// window are closed.
				applyMethod(crystal, Vector3.zero);
				onRecall();
				navigation.BaseUI.Close();
			}, (string message)=>{
				SingletonBehaviour<UIManager>.Instance.Unlock();
				ConfirmDialog.Generate(message, "OK");
				butlerCrystalWindow.Close();
				navigation.BaseUI.Close();
			});
		};
	}
}
