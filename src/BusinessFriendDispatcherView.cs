/*
 * Lists a friend's business requests so the player can send an avatar to one. Initialize shows the
 * current event's period and banner, stores the business model and builds one item per request.
 * The model's own requests come first with one prefab, and its friend requests follow with
 * another. Tapping an item opens the appointment window; once an appointment is made, onCompleted
 * is raised and the navigation's base UI is closed.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class BusinessFriendDispatcherView : BaseUI
{
	[SerializeField]
	private Prefab itemPrefab;

	[SerializeField]
	private Prefab friendItemPrefab;

	[SerializeField]
	private GameObject loadingIconPos;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private BannerLoader bannerLoader;

	[SerializeField]
	private UILabel periodLabel;

	[SerializeField]
	private UILabel friendUserNameLabel;

	private BusinessRewardView businessRewardView;

	private CollaboratorAvatarListView collaboratorAvatarListView;

	private RemainingCounter counter;

	private BusinessRemainingTime remainingTime;

	private BusinessModel businessModel;

	public Action onCompleted;

	public void Initialize(UserModel user, BusinessModel model)
	{
		EvtBusiness current = EvtBusiness.Current;
		if (current != null)
		{
			// Start and end are shown as month/day hour:minute; with no current event, the period
			// label and banner keep their previous content.
			periodLabel.text = Localization.Format("BalloonView.Period", current.startAt.ToString("M/d H:mm"), current.endAt.ToString("M/d H:mm"));
			bannerLoader.LoadImage(current.bannerPath);
		}
		businessModel = model;
		GenerateItems(user);
	}

	private void GenerateItems(UserModel user)
	{
		Util.DeleteAllChildren(loadingIconPos.transform);
		Util.DeleteAllChildren(grid.transform);
		friendUserNameLabel.text = user.Nickname;
		// One index runs across both lists, so names continue: three own requests become item000
		// to item002, and the first friend request becomes item003.
		int num = 0;
		foreach (BusinessRequestModel businessRequest in businessModel.businessRequests)
		{
			InstantiateItem(num, itemPrefab, businessRequest).onTapped = OnRequestItemClicked;
			num++;
		}
		foreach (BusinessRequestModel friendBusinessRequest in businessModel.friendBusinessRequests)
		{
			InstantiateItem(num, friendItemPrefab, friendBusinessRequest).onTapped = OnRequestItemClicked;
			num++;
		}
		grid.Reposition();
	}

	private BusinessRequestItem InstantiateItem(int index, Prefab prefab, BusinessRequestModel rm)
	{
		GameObject gameObject = Util.InstantiateTo(grid.gameObject, prefab);
		gameObject.name = $"item{index:000}";
		BusinessRequestItem component = gameObject.GetComponent<BusinessRequestItem>();
		// Items get a depth one above this view, which they use for their remaining-time widgets.
		component.Initialize(businessModel, rm, BaseDepth + 1);
		return component;
	}

	private void OnRequestItemClicked(BusinessRequestModel rm)
	{
		BusinessAppointmentWindow businessAppointmentWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<BusinessAppointmentWindow>("BusinessAppointmentWindow");
		// The window is given the in-game controller's business model, not the model held by this
		// view.
		businessAppointmentWindow.Initialize(IngameController.Instance.BusinessModel, rm);
		businessAppointmentWindow.ActAppointment = delegate
		{
			OnComplete();
		};
	}

	public void OnBannerTap()
	{
		EvtBusiness current = EvtBusiness.Current;
		Application.OpenURL(current.webUrl);
	}

	private void OnComplete()
	{
		if (onCompleted != null)
		{
			onCompleted();
		}
		if (navigation != null && (navigation.BaseUI != null))
		{
			navigation.BaseUI.Close();
		}
	}
}
