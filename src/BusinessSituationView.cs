/*
 * Shows how a user's business dispatch is going, either for the logged-in player or for another
 * user. Initialize compares the user with the logged-in player to pick which timers and buttons
 * are visible, then loads the BusinessModel asynchronously. If the business is still dispatching,
 * the request grid and countdown are built; otherwise endAt is set to now, onShorten is fired and
 * a finished dialog closes the window. Rows report completion, which restarts the countdown, and
 * conflicts, which reload the model. The countdown counter is registered with
 * RemainingTimeExecuter and stopped when replaced or destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BusinessSituationView : BaseUI
{
	[SerializeField] private Prefab itemPrefab;
	[SerializeField] private Prefab friendItemPrefab;
	[SerializeField] private GameObject loadingIconPos;
	[SerializeField] private UIGrid grid;
	[SerializeField] private BannerLoader bannerLoader;
	[SerializeField] private UILabel periodLabel;
	[SerializeField] private UIButton startingButton;
	[SerializeField] private UIButton rewardButton;
	[SerializeField] private UILabel remainCountLabel;
	[SerializeField] private GameObject disableRemainCount;
    [SerializeField] private GameObject BusinessTimers;
    [SerializeField] private GameObject friendBusinessTimers;
    [SerializeField] private GameObject remainingTimePos;
    [SerializeField] private GameObject friendRemainingTimePos;
    [SerializeField] private GameObject friendUserName;
    [SerializeField] private UILabel friendUserNameLabel;
    private BusinessRewardView businessRewardView;
	private CollaboratorAvatarListView collaboratorAvatarListView;
    private RemainingCounter counter;
    private BusinessRemainingTime remainingTime;
	private BusinessModel businessModel;
	private UserModel user;
	/// <summary>
	/// Receives the business end time whenever it is cut short. BusinessWindow assigns it after
	/// calling Initialize, so the load callback only sees it if that callback runs after the
	/// assignment.
	/// </summary>
	public Action<GameTime> onShorten;

	public void Initialize(UserModel user)
	{
		this.user = user;

        // The layout is chosen before the model loads, so timers and buttons are already in place
        // while the loading icon shows.
        GenerateInitializeView();

        EvtBusiness currentEvent = EvtBusiness.Current;
        if (currentEvent != null)
        {
            periodLabel.text = Localization.Format("BalloonView.Period", currentEvent.startAt.ToString("M/d H:mm"), currentEvent.endAt.ToString("M/d H:mm"));
            bannerLoader.LoadImage(currentEvent.bannerPath);
        }

		// The loading icon sits one depth above the main panel so it draws on top. UpdateView
		// removes it by deleting loadingIconPos's children.
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, MainPanel.depth + 1);
        BusinessModel.Load(user.id.GetValueOrDefault(), (BusinessModel m) =>
        {
            // The view may be closed before the server answers; returning here keeps the callback
            // from touching destroyed widgets.
            if (AlreadyDestroyed()) { return; }

            businessModel = m;
            // Publishing the loaded model on IngameController lets other screens read the same
            // instance.
            IngameController.Instance.BusinessModel = businessModel;
            if (businessModel.IsDispatching)
            {
                UpdateView();
            }
            else
            {
                // A business that is no longer dispatching is treated as ending now, and onShorten
                // passes that time on so the caller can cut its own timer short.
                businessModel.endAt = GameTime.Now;
                if (onShorten != null && businessModel.endAt != null)
                {
                    onShorten.Invoke((GameTime)businessModel.endAt);
                }
                string message = Localization.Get("BusinessSituationView.Neighbor.Finished.Message");
                // The neighbor wording is the default; it is swapped for the own-business wording
                // when the loaded business belongs to the logged-in player.
                if (SingletonBehaviour<GameController>.Instance.User.id == businessModel.userId)
                {
                    message = Localization.Get("BusinessSituationView.MyBusiness.Finished.Message");
                }

                ConfirmDialog dialog = ConfirmDialog.Generate(message, Localization.Get("Common.Dialog.OKButtonText"));
                dialog.OnDisappeared = () =>
                {
                    // The window closes only once the dialog is dismissed. The null checks cover a
                    // window that has already gone.
                    if(navigation != null && navigation.BaseUI != null) { navigation.BaseUI.Close(); }
                };   
            }      
        });   
	}
    
    /// <summary>
    /// For the player's own business, the main timers and the start and reward buttons are shown.
    /// For another user, the friend name is shown, the buttons are hidden, and a friend timer is
    /// created only at home. The timer widget stays hidden until UpdateView starts a counter, and
    /// the start button is always left disabled here.
    /// </summary>
    private void GenerateInitializeView()
    {
        if (SingletonBehaviour<GameController>.Instance.User.id == user.id)
        {
            BusinessTimers.SetActive(true);
            friendBusinessTimers.SetActive(false);
            friendUserName.SetActive(false);
            GenerateRemainingTime(remainingTimePos);
            startingButton.gameObject.SetActive(true);
            rewardButton.gameObject.SetActive(true);
        }
        else
        {
            BusinessTimers.SetActive(false);
            friendUserName.SetActive(true);
            if (IngameController.IsHome)
            {
                friendBusinessTimers.SetActive(true);
                GenerateRemainingTime(friendRemainingTimePos);
            }         
            friendUserNameLabel.text = user.Nickname;
            startingButton.gameObject.SetActive(false);
            rewardButton.gameObject.SetActive(false);
        }
        if (remainingTime != null) {
            // Kept hidden until SetRemianingTimer has a loaded model to count against.
            remainingTime.gameObject.SetActive(false);
        }     
        startingButton.isEnabled = false;
	}
    
	private void UpdateView()
	{
		remainCountLabel.text = businessModel.RemainStartCount.ToString();
		// Each rebuild clears the loading icon and the grid, so UpdateView can run again after a
		// conflict reload without duplicating rows.
		Util.DeleteAllChildren(loadingIconPos.transform);
		Util.DeleteAllChildren(grid.transform);

        SetRemianingTimer();

		// The index runs across both lists. With 3 own requests and 2 friend requests, rows are
		// named item000 to item004 in that order.
		int index = 0;
		foreach (BusinessRequestModel rm in businessModel.businessRequests)
		{
			BusinessRequestItem requestItem = InstantiateItem (index, itemPrefab, rm);
			requestItem.onTapped = OnRequestItemClicked;
            requestItem.onComplete = OnComplete;
            requestItem.onConflictFinish = OnConflictFinish;
            // Only requests from the player's own business are recorded in BusinessStorage;
            // viewing a neighbor's business stores nothing.
            if (businessModel.userId == SingletonBehaviour<GameController>.Instance.User.id.Value)
            {
                BusinessStorage.Record(rm);
            }
			index++;
		}

		foreach (BusinessRequestModel rm in businessModel.friendBusinessRequests)
		{
			BusinessRequestItem requestItem = InstantiateItem (index, friendItemPrefab, rm);
			requestItem.onTapped = OnRequestItemClicked;
            requestItem.onComplete = OnComplete;
            requestItem.onConflictFinish = OnConflictFinish;
            if (businessModel.userId == SingletonBehaviour<GameController>.Instance.User.id.Value)
            {
                BusinessStorage.Record(rm);
            }
			index++;
		}

		grid.Reposition();
	}

	private BusinessRequestItem InstantiateItem(int index, Prefab prefab, BusinessRequestModel rm)
	{
		GameObject go = Util.InstantiateTo (grid.gameObject, prefab);
		// The index is zero-padded, e.g. 7 becomes item007, so sorting by name matches creation
		// order.
		go.name = string.Format ("item{0:000}", index);
		BusinessRequestItem item = go.GetComponent<BusinessRequestItem> ();
		item.Initialize (businessModel, rm, BaseDepth+1);
		return item;
	}
    
	private void ShowReward()
	{
		// The reward view is generated once and reused on later taps.
		if (businessRewardView == null)
		{
			businessRewardView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BusinessRewardView> ("BusinessRewardView");
		}
		navigation.BaseUI.AddChild (businessRewardView);
		navigation.PushUI (businessRewardView, animation:false);
		businessRewardView.Initialize ();
	}

	private void OnRequestItemClicked(BusinessRequestModel rm)
	{
        CollaboratorAvatarListWindow friendBusinessListWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<CollaboratorAvatarListWindow>("CollaboratorAvatarListWindow");
        friendBusinessListWindow.Initialize(rm);
	}

    private void GenerateRemainingTime(GameObject remainingTimePosObj) {
        // The timer widget is created at most once; a later call with the other anchor does
        // nothing.
        if (remainingTime != null) { return; }
        int index = (BaseDepth + 1);
        remainingTime = SingletonBehaviour<UIManager>.Instance.GenerateUI<BusinessRemainingTime>("BusinessRemainingTime");
        Util.Reparent(remainingTimePosObj, remainingTime.gameObject);
        remainingTime.BaseDepth = index;
    }

    private void SetRemianingTimer() {
        if (remainingTime == null) { return; }
        remainingTime.gameObject.SetActive(true);
        // The old counter is stopped before it is replaced, so RemainingTimeExecuter does not keep
        // ticking a stale one. The casts expect startAt and endAt to be set on the loaded model.
        if (counter != null) { RemainingTimeExecuter.StopTimer(counter); }
        counter = new RemainingCounter();
        counter.Initialize((GameTime)businessModel.startAt, (GameTime)businessModel.endAt);
        RemainingTimeExecuter.StartTimer(counter);
        remainingTime.Initialize(counter);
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

    /// <summary>
    /// A request row calls this when it completes. It passes the current end time through onShorten
    /// and, while still dispatching, restarts the countdown from the model's startAt and endAt.
    /// </summary>
    private void OnComplete()
    {
        if (onShorten != null && businessModel.endAt != null)
        {
            onShorten.Invoke((GameTime)businessModel.endAt);
        }
        if (businessModel.IsDispatching)
        {
            SetRemianingTimer();
        }
    }

    void OnDestroy()
    {
        // Releases the counter from the executer so it stops ticking once the view is gone.
        if (counter != null) { RemainingTimeExecuter.StopTimer(counter); }
    }

    /// <summary>
    /// Reloads the model after a row reports a conflict. Unlike Initialize, the player's own
    /// business is always rebuilt even when finished. A finished neighbor business shows the
    /// neighbor message and closes, without changing endAt or calling onShorten.
    /// </summary>
    private void OnConflictFinish() {
        BusinessModel.Load(user.id.GetValueOrDefault(), (BusinessModel m) =>
        {
            if (AlreadyDestroyed()) { return; }

            businessModel = m;
            IngameController.Instance.BusinessModel = businessModel;

            if (SingletonBehaviour<GameController>.Instance.User.id == businessModel.userId || businessModel.IsDispatching)
            {
                UpdateView();
            }
            else
            {
                ConfirmDialog dialog = ConfirmDialog.Generate(Localization.Get("BusinessSituationView.Neighbor.Finished.Message"), Localization.Get("Common.Dialog.OKButtonText"));
                dialog.OnDisappeared = () =>
                {
                    if (navigation != null && navigation.BaseUI != null)
                    {
                        navigation.BaseUI.Close();
                    }
                };
            }
        });
    }
}
