/*
 * Renders the king order entry on the order board, adding a rank label, an optional campaign badge
 * and its own countdown to the base board item. When the view becomes active, EnableActiveView
 * reads the fever campaign flag once and passes it to both the badge and rank setters, then starts
 * or resets the timer. When the countdown completes, the board index is reloaded and the item
 * rebinds to the freshly fetched king order before redrawing. Throwing the order away is replaced
 * by a butler message.
 */
using UnityEngine;

/// <summary>
/// OrderBoardItem派生:王様オーダーボードアイテム
/// </summary>
public class KingOrderBoardItem : OrderBoardItem 
{
    [SerializeField] private UILabel rankLabel;
    [SerializeField] private Prefab kingTimerPrefab;
    [SerializeField] private GameObject campaignBadge;
    [SerializeField] private UILabel campaignLabel;

    private OrderBoardRemainingTime kingRemainingTime;

    public override void ThrowDustBox()
    {
        ButlerMessagePopup.Generate(Localization.Get("OrderBoardItem.ThrowKingOrderMessage"));
    }

    protected override void GenerateRemainingTime(int remainingTimeDepth)
    {
        // Keeps a single timer instance across repeated calls; the depth argument is not used
        // here.
        if (kingRemainingTime != null)
        {
            return;
        }

        GameObject remainingTimer = Util.InstantiateTo(remainingTimePos, kingTimerPrefab);
        kingRemainingTime = remainingTimer.GetComponent<OrderBoardRemainingTime>();
    }

    protected override void SetRemainingTimer()
    {
        GameTime startAt, finishAt;
        // An enabled order counts from its enablement to effectiveTime hours later, while a
        // not-yet-enabled one counts from now until enabledAt. Both branches read enabledAt.Value,
        // so it must be set.
        if (order.IsEnabled)
        {
            startAt = order.enabledAt.Value;
            finishAt = startAt.AddHours(OrderModel.effectiveTime);
        }
        else
        {
            startAt = GameTime.Now;
            finishAt = order.enabledAt.Value;
        }

        // The first call creates the shared counter and binds OnComplete; later calls only move
        // the time window. kingRemainingTime must already exist from GenerateRemainingTime.
        if (counter == null)
        {
            counter = new RemainingCounter();
            kingRemainingTime.Initialize(counter, startAt, finishAt, OnComplete);
        }
        else
        {
            kingRemainingTime.ResetTimer(startAt, finishAt);
        }
    }

    protected override void EnableActiveView()
    {
        base.EnableActiveView();

        bool isCampaign = Evt.Instance.IsKingOrderFever;
        SetCampaignBadge(isCampaign);

        SetRankLabel(isCampaign);

        SetRemainingTimer();

    }

    protected override void OnComplete()
    {
        SingletonBehaviour<OrderBoardManager>.Instance.ReloadIndex(() =>
        {
            // Rebinds to the king order held by the manager after the reload, so the item can show
            // a different order than before.
            order = SingletonBehaviour<OrderBoardManager>.Instance.GetKingOrder();
            UpdateView();
        });
    }

    void SetRankLabel(bool isCampaign)
    {
        var rank = order.mstOrder.rankPoint;
        if (isCampaign)
        {
            // During the fever campaign the shown rank is the event's conversion of the master
            // rank point instead of the raw value.
            rank = Evt.Instance.GetCampaignRankPoint(order.mstOrder.rankPoint);
        }
        rankLabel.text = rank.ToString();
    }

    void SetCampaignBadge(bool isCampaign)
    {
        // The badge is only ever switched on here; a false flag leaves its current state as it
        // was.
        if (isCampaign)
        {
            campaignBadge.SetActive(true);
            campaignLabel.text = Localization.Format("OrderBoardItem.CampaignLabel", Evt.Instance.evtKingOrderFever.multiplier);
        }
    }
}
