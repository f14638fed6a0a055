/*
 * Shows the balloon event's reward pages as three tabs (shipment, point, ranking), with one child
 * view per tab. Each view is created once, the first time its tab is needed, and kept for later
 * switches. Switching tabs locks the UI, closes the view for the tab in selectReward, opens the
 * new one and unlocks when the new view has appeared. Each switch then reloads reward data through
 * BalloonRewardModel.Index into the new view. ChangeSelectButton records the chosen tab and
 * repaints the tab buttons.
 */
using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// 気球報酬ページ
/// </summary>
public class BalloonRewardView : BaseUI {

	/// <summary>
	/// Tab that is showing now. It starts at the enum's default, RewardShipment (0), so the
	/// shipment handler returns early until another tab has been chosen.
	/// </summary>
	private ButtonReward selectReward;

	[SerializeField]
	private string buttonBackName;

	[SerializeField]
	private string activeSpriteName;

	[SerializeField]
	private string negativeSpriteName;

	[SerializeField]
	private GameObject loadingIconPos;

	[SerializeField]
	private UIButton[] rewardButtonArray;

	[SerializeField]
	private UISprite[] rewardButtonSpriteArray;

	[SerializeField]
	private GameObject changeRewardMenu;

	[SerializeField]
	private GameObject navigationBar;

	[SerializeField]
	private UIButton backButton;

	[SerializeField]
	private GameObject eventTermination;

	private BalloonRewardShipmentView rewardShipmentView;
	private BalloonRewardPointView rewardPointView;
	private BalloonRewardRankingView rewardRankingView;

	//０：ページ選択用ボタン報酬一覧でのカテゴリーグルグルを０にすることに注意
	enum ButtonReward{RewardShipment,RewardPoint,RewardRanking}


	public override void Awake() {
		base.Awake();
		// Navigation of the Switch type, for the child tab views.
		localNavigation = new NavigationController(this, NavigationController.NavigationType.Switch);
	}

	public void Initialize(){

		// Runs only while the shipment view does not exist yet, so later calls do not add a second
		// copy.
		if (rewardShipmentView == null) {
			rewardShipmentView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonRewardShipmentView>("BalloonRewardShipmentView");
			AddChild(rewardShipmentView);
			// Opened without animation; as the first page there is no other view to close.
			rewardShipmentView.Open (false);
			SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, MainPanel.depth + 1);

			BalloonRewardModel.Index (cs => {
				// The reply arrives later, so the view may have been destroyed by then; this guard
				// stops work on a dead view.
				if(AlreadyDestroyed()) return;
				rewardShipmentView.InitializeView(Evt.Instance.evtBalloon,cs.receivedRewardIds,cs);
				// The loading icon copied above is removed only when the data has arrived.
				Util.DeleteAllChildren(loadingIconPos.transform);
			});
			eventTermination.SetActive (!EvtBalloon.Current.IsActive);

			ChangeSelectButton (ButtonReward.RewardShipment);
		}



	}
	void Start() {
		// As the root page there is nothing to go back to, so the back button is hidden.
		if(navigation.RootUI == this) {
			backButton.gameObject.SetActive(false);
		}
	}

	public void OnRewardShipmentButtonlicked(){

		if(selectReward == ButtonReward.RewardShipment) {
			return;
		}
		// The lock is released through OnAppeared once the new view has appeared, which blocks
		// taps during the transition.
		LockUI();
		if (rewardShipmentView == null) {
			rewardShipmentView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonRewardShipmentView>("BalloonRewardShipmentView");
		}
		rewardShipmentView.OnAppeared = () =>  UnlockUI();
		AddChild(rewardShipmentView);

		// Only the view for the current tab is closed. The case for the tab being chosen cannot
		// occur because of the early return.
		switch (selectReward) {
		case ButtonReward.RewardPoint:
			rewardPointView.Close(true);
			rewardShipmentView.Open(true);
			break;
		case ButtonReward.RewardRanking:
			rewardRankingView.Close(true);
			rewardShipmentView.Open(true);
			break;
		}

		BalloonRewardModel.Index (cs => {
			if(AlreadyDestroyed()) return;
			rewardShipmentView.InitializeView(Evt.Instance.evtBalloon,cs.receivedRewardIds,cs);
		});
		// The termination notice shows while the event is inactive and is refreshed on every tab
		// switch.
		eventTermination.SetActive (! EvtBalloon.Current.IsActive);
		ChangeSelectButton (ButtonReward.RewardShipment);
	}

	public void OnRewardPointButtonClicked(){

		if(selectReward == ButtonReward.RewardPoint) return;

		LockUI();
		if (rewardPointView == null) {
			rewardPointView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonRewardPointView>("BalloonRewardPointView");
		}
		rewardPointView.OnAppeared = () => 	UnlockUI();
		AddChild(rewardPointView);

		switch (selectReward) {
		case ButtonReward.RewardShipment:
			rewardShipmentView.Close(true);
			rewardPointView.Open(true);
			break;
		case ButtonReward.RewardRanking:
			rewardRankingView.Close(true);
			rewardPointView.Open(true);
			break;
		}

		BalloonRewardModel.Index (cs => {
			if(AlreadyDestroyed()) return;
			rewardPointView.InitializeView(Evt.Instance.evtBalloon,cs.receivedRewardIds,cs);
		});
		eventTermination.SetActive (! EvtBalloon.Current.IsActive);
		ChangeSelectButton (ButtonReward.RewardPoint);
	}
	public void OnRewardRankingButtonClicked(){


		if(selectReward == ButtonReward.RewardRanking) return;

		LockUI();

		if (rewardRankingView == null) {
			rewardRankingView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BalloonRewardRankingView>("BalloonRewardRankingView");
		}
		rewardRankingView.OnAppeared = () =>  UnlockUI();
		AddChild(rewardRankingView);
		switch (selectReward) {
		case ButtonReward.RewardShipment:
			rewardShipmentView.Close(true);
			rewardRankingView.Open(true);
			break;
		case ButtonReward.RewardPoint:
			rewardPointView.Close(true);
			rewardRankingView.Open(true);
			break;
		}

		BalloonRewardModel.Index (cs => {
			if(AlreadyDestroyed()) return;
			rewardRankingView.InitializeView(Evt.Instance.evtBalloon,cs.receivedRewardIds,cs);
		});
		eventTermination.SetActive (! EvtBalloon.Current.IsActive);
		ChangeSelectButton (ButtonReward.RewardRanking);
	}
	public void OnBackButtonClicked() {
		if(navigation != null) {
			navigation.Back(true);
		}
	}


	/// <summary>
	/// Marks the button whose index equals the chosen tab's value as active and the rest as
	/// inactive. For example, RewardPoint (1) with three buttons gives index 1 the active sprite
	/// and indexes 0 and 2 the negative sprite. Both the UISprite and the button's normalSprite are
	/// set, and the sprite array must be at least as long as the button array.
	/// </summary>
	private void ChangeSelectButton(ButtonReward id){
		string addtionalName = null;
		switch (id) {
		case ButtonReward.RewardShipment:
			selectReward = id;
			for (int i = 0; i < rewardButtonArray.Length; i++) {
				if (i == (int)ButtonReward.RewardShipment) {
					addtionalName = activeSpriteName;
				} else {
					addtionalName = negativeSpriteName;
				}
				rewardButtonSpriteArray [i].spriteName = addtionalName;
				rewardButtonArray [i].normalSprite = addtionalName;
			}
			break;
		case ButtonReward.RewardPoint:
			selectReward = id;
			for (int i = 0; i < rewardButtonArray.Length; i++) {
				if (i == (int)ButtonReward.RewardPoint) {
					addtionalName = activeSpriteName;
				} else {
					addtionalName = negativeSpriteName;
				}
				rewardButtonSpriteArray [i].spriteName = addtionalName;
				rewardButtonArray [i].normalSprite = addtionalName;
			}
			break;
		case ButtonReward.RewardRanking:
			selectReward = id;
			for (int i = 0; i < rewardButtonArray.Length; i++) {
				if (i == (int)ButtonReward.RewardRanking) {
					addtionalName = activeSpriteName;
				} else {
					addtionalName = negativeSpriteName;
				}
				rewardButtonSpriteArray [i].spriteName = addtionalName;
				rewardButtonArray [i].normalSprite = addtionalName;
			}
			break;
		}
	}
}
