/*
 * Hosts the business event's reward pages as tabs and keeps exactly one page as a child at a time.
 * Each tab handler returns early when its tab is already selected. Otherwise OpenView generates
 * the named page, closes the previous one, fetches the current state through
 * BusinessRewardModel.Index and passes it to the page's InitializeView, and ChangeSelectButton
 * records the tab and repaints the buttons. Initialize is the entry point: it opens the send page
 * without the change flag and with a copied loading icon.
 */
using System;
using UnityEngine;

public class BusinessRewardView : BaseUI
{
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

    private BaseUI currentView;
    /// <summary>
    /// Starts at RewardSend, the enum's zero value, so the send tab's handler does nothing until
    /// another tab has been chosen.
    /// </summary>
    private DispatchReward selectReward;

    /// <summary>
    /// The values double as indexes into rewardButtonArray and rewardButtonSpriteArray, so this
    /// order must match the order of the buttons.
    /// </summary>
    private enum DispatchReward
    {
        RewardSend = 0,
        RewardPoint,
        RewardRanking,
        RewardGodFriendRanking
    };

    public override void Awake()
    {
        base.Awake();
        this.localNavigation = new NavigationController(this, NavigationController.NavigationType.Switch);
    }

    private void Start()
    {
        // When this view is the navigation root there is nothing to go back to, so the back button
        // is hidden.
        if (this.navigation.RootUI == this)
        {
            this.backButton.gameObject.SetActive(false);
        }
    }

    public void Initialize()
    {
        // The loading icon sits one depth above the main panel and is removed when the first state
        // arrives.
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIconPos, MainPanel.depth + 1);
        // false is passed as isChange for the first page; the tab handlers pass true.
        OpenView("BusinessRewardSendView", false,
            c =>
            {
                // currentView is the page that OpenView just created, and OpenView calls this only
                // while that page is still current.
                var sendView = currentView as BusinessRewardSendView;
                sendView.InitializeView(Evt.Instance.evtBusiness, c.receivedRewardIds, c);
                Util.DeleteAllChildren(loadingIconPos.transform);
            });
        ChangeSelectButton(DispatchReward.RewardSend);
    }

    public void OnRewardSendButtonlicked()
    {
        if (selectReward == DispatchReward.RewardSend)
        { return; }
        // Unlike Initialize, tab changes copy no loading icon.
        OpenView("BusinessRewardSendView", true,
           c =>
           {
               var sendView = currentView as BusinessRewardSendView;
               sendView.InitializeView(Evt.Instance.evtBusiness, c.receivedRewardIds, c);
           });
        ChangeSelectButton(DispatchReward.RewardSend);
    }

    public void OnRewardPointButtonClicked()
    {
        if (selectReward == DispatchReward.RewardPoint)
        { return; }
        OpenView("BusinessRewardPointView", true,
           c =>
           {
               var RewardPointView = currentView as BusinessRewardPointView;
               RewardPointView.InitializeView(Evt.Instance.evtBusiness, c.receivedRewardIds, c);
           });
        ChangeSelectButton(DispatchReward.RewardPoint);
    }

    public void OnRewardRankingButtonClicked()
    {
        if (selectReward == DispatchReward.RewardRanking)
        { return; }
        OpenView("BusinessRewardRankingView", true,
           c =>
           {
               var RewardRankingView = currentView as BusinessRewardRankingView;
               RewardRankingView.InitializeView(Evt.Instance.evtBusiness, c.receivedRewardIds, c);
           });
        ChangeSelectButton(DispatchReward.RewardRanking);
    }

    public void OnRewardGodFriendRankingButtonClicked()
    {
        if (selectReward == DispatchReward.RewardGodFriendRanking)
        { return; }
        OpenView("BusinessRewardFriendSupportRankingView", true,
           c =>
           {
               var RewardFriendSupportRankingView = currentView as BusinessRewardFriendSupportRankingView;
               RewardFriendSupportRankingView.InitializeView(Evt.Instance.evtBusiness, c.receivedRewardIds, c);
           });
        ChangeSelectButton(DispatchReward.RewardGodFriendRanking);
    }

    public void OnBackButtonClicked()
    {
        if (this.navigation != null)
        {
            this.navigation.Back();
        }
    }

    private void OpenView(string generatingViewName, bool isChange, Action<BusinessRewardModel.CurrentState> onLoad)
    {
        // Input stays locked from here until the new page's OnAppeared runs UnlockUI.
        LockUI();
        var view = SingletonBehaviour<UIManager>.Instance.GenerateUI<BaseUI>(generatingViewName);
        view.OnAppeared = () => UnlockUI();
        AddChild(view);
        // The old page is closed only after the new one is added, so both exist briefly.
        if (currentView != null)
        {
            currentView.Close(true);
        }
        currentView = view;
        currentView.Open(isChange);
        // The state request is asynchronous; onLoad is skipped if this view or the requesting child
        // was destroyed or replaced before the reply.
        BusinessRewardModel.Index(cs =>
            {
                if (!AlreadyDestroyed())
                {
                    // The loading icon is cleared whenever the reply arrives while this view is
                    // alive, even if the page has since been replaced.
                    Util.DeleteAllChildren(loadingIconPos.transform);
                }
                if (!AlreadyDestroyed() && currentView == view && !view.AlreadyDestroyed())
                {
                    onLoad(cs);
                }
            });
        // The termination banner is re-evaluated on every page open, from whether the current
        // event is active.
        eventTermination.SetActive(!EvtBusiness.Current.IsActive);
    }

    private void ChangeSelectButton(DispatchReward id)
    {
        selectReward = id;
        // The loop is bounded by rewardButtonArray, so rewardButtonSpriteArray needs at least as
        // many entries.
        for (int i = 0; i < rewardButtonArray.Length; i++)
        {
            // Example: RewardPoint (1) gives button 1 the active sprite and every other button the
            // negative one. Setting normalSprite as well keeps the button's normal state on the
            // same sprite.
            var spriteName = i == (int)id ? activeSpriteName : negativeSpriteName;

            rewardButtonSpriteArray[i].spriteName = spriteName;
            rewardButtonArray[i].normalSprite = spriteName;
        }
    }
}
