/*
 * Hosts the business screens. Each Initialize method creates its view at most once, wires its
 * callbacks and sets it as the root UI, so which method the caller uses decides whether the window
 * opens for preparing, following progress, friend dispatching or rewards.
 */
using UnityEngine;
using System;

public class BusinessWindow : WindowUI
{
	private BusinessView businessView;
	private BusinessSituationView businessSituationView;
	private BusinessRewardView rewardView;
	private BusinessFriendDispatcherView dispacherView;
	public Action onStart;
	public Action onRecall;

	public void Initialize()
	{
		if (businessView == null) {
			businessView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BusinessView>("BusinessView");
			// The callbacks are copied onto the view before its Initialize runs. Later
			// reassignment of this window's onStart or onRecall does not reach the view.
			businessView.onStart = onStart;
			businessView.onRecall = onRecall;
			businessView.Initialize();
			SetRootUI(businessView);
		}
	}

	public void InitializeSituation(UserModel user, Action<GameTime> onShorten)
	{
		if (businessSituationView == null) {
			businessSituationView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BusinessSituationView>("BusinessSituationView");
			businessSituationView.Initialize(user);
            // Assigned after Initialize has already started the model load.
            businessSituationView.onShorten = onShorten;
			SetRootUI(businessSituationView);
		}
	}

	public void InitializeFriendDispatcher(UserModel user, BusinessModel model, Action onComplete)
	{
		if (dispacherView == null) {
			dispacherView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BusinessFriendDispatcherView>("BusinessFriendDispatcherView");
			SetRootUI (dispacherView);
			dispacherView.Initialize (user, model);
			// onCompleted is set after Initialize, once the view is already the root UI.
			dispacherView.onCompleted = onComplete;
		}
	}

	public void InitializeRewards()
	{
		if (rewardView == null) {
			rewardView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BusinessRewardView>("BusinessRewardView");
			SetRootUI (rewardView);
			rewardView.Initialize();
		}
	}
}
