/*
 * Shows the order truck, whose state drives an animator through the State integer, with a 0.5
 * second delay before each change shows. StartShipping loads the order's cargo, and Ship drops one
 * icon per cargo line in turn before the move animation starts. ShipComplete marks the truck
 * Arrived, and Collect then claims the order's reward from the server and moves it to Collected.
 * While shipping, Update keeps its sorting order in step with its moving position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class Truck : FieldObject
{
    /// <summary>
    /// Values are sent to the animator as ints, so their order must match the animator's State
    /// values.
    /// </summary>
    public enum ActionStateType {
        Idle,
        Ship, //オーダー完成時
        Arrived, //到着時
        Collected, //取得時
        Tutorial,
    }

    public ActionStateType ActionState {
        get { return actionState; }
    }

    /// <summary>
    /// Ship and Tutorial are the states that make this false.
    /// </summary>
    public bool IsDecidable {
        get {
            return (ActionState == ActionStateType.Idle || ActionState
                    == ActionStateType.Arrived || ActionState == ActionStateType.Collected);
        }
    }

    [SerializeField]
    Animator trunkAnimator;

    [SerializeField]
    Vector2 pivot;

    ActionStateType actionState = ActionStateType.Idle;
    /// <summary>
    /// Parallel lists in which entry i of each describes one cargo line. They are cleared after the
    /// last icon has fallen.
    /// </summary>
    List<string> cargoImagePaths = new List<string>();
    List<int> cargoItemAmounts = new List<int>();

    [SerializeField]
    string itemSE = "se_common_notice";

    [SerializeField]
    string truckMoveSE = "se_req_roof rack_move";

    public System.Action onTap;
    public System.Action onShipComplete;

    void Start()
    {
        UpdateOrders();
    }

    void Update()
    {
        if (actionState == ActionStateType.Ship)
        {
            UpdateOrders();
        }
    }

    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);

        // Taps away from home do nothing beyond the base handling.
        if (!isHome) return;

        if (onTap != null) onTap();
    }

    public void Initialize(OrderModel completeOrder)
    {
        if (completeOrder == null)
        {
            ExecuteAction(ActionStateType.Idle);
        }
        else
        {
            ExecuteAction(ActionStateType.Arrived);
        }
    }

    public void StartShipping(OrderModel order)
    {
        var req = order.IsPrincessOrder;

        // Princess orders show costume thumbnails with each product's amount. Other orders show
        // each required item's image and amount.
        if (req)
        {
            var pro = order as PrincessOrderModel;
            for (int i = 0; i < pro.products.Count; i++)
            {
                cargoImagePaths.Add(CostumeModel.ThumbnailPath(pro.products[i].mstCostume.id, pro.products[i].mstCostumeColorId));
                cargoItemAmounts.Add(pro.products[i].amount);
            }
        }
        else
        {
            foreach (var item in order.mstOrder.requiredItems)
            {
                var mst = MstItem.FindByID(item.mstItemId);

                cargoImagePaths.Add(mst.imagePath);
                cargoItemAmounts.Add(item.amount);
            }
        }

        ExecuteAction(ActionStateType.Ship);
    }

    public void ForceChangeAction(ActionStateType setActionType, string playAnimationName)
    {
        // Plays the clip directly and sets the state without the delay or the State integer that
        // ExecuteAction uses.
        trunkAnimator.Play(playAnimationName);
        actionState = setActionType;
    }

    public void Collect(OrderModel completeOrder, System.Action callBack = null)
    {
        bool isArrived = ActionState == ActionStateType.Arrived;

        // Without an order, or before the truck has arrived, the callback runs at once and no
        // reward is given.
        if (completeOrder == null || !isArrived)
        {
            if(callBack != null) callBack();
            return;
        }

        if (completeOrder.IsPrincessOrder)
        {
            PrincessOrderModel.Reward((PrincessOrderModel.GainedReward reward) =>
            {
                OrderBoardManager.Instance.RemoveOrder(completeOrder);
                OrderBoardManager.Instance.GetPrincessOrder().enjoyment = reward.enjoyment;
                var point = IconLauncher.Instance.WorldToUIPoint(transform);
                IngameController.Instance.IncreaseRankPoint(reward.rankPoint, point, IconLauncher.IconType.Homing);

                if (callBack != null) callBack();
            });
        }
        else
        {
            // The regular reward is added locally right away by GainReward, while the callback
            // waits for the server.
            OrderModel.Receive(()=>
            {
                OrderBoardManager.Instance.RemoveOrder(completeOrder);
                if (callBack != null) callBack();
            });
            GainReward(completeOrder);
        }

        // Collected is set at once, before either server response arrives.
        ExecuteAction(ActionStateType.Collected);

        if (TutorialManager.Instance.InTutorial)
        {
            TutorialManager.Instance.CompleteOneStep();
        }
    }

    public void ShipComplete()
    {
        actionState = ActionStateType.Arrived;
        // Sets the animator immediately, with no 0.5 second delay.
        trunkAnimator.SetInteger("State", (int)actionState);

        if (onShipComplete != null) onShipComplete();
    }

    protected override void UpdateOrders()
    {
        // Sorting uses the position offset by pivot, and the same index sets both z order and
        // layer order.
        var pos = transform.position + new Vector3 (pivot.x, pivot.y);
        var index = OrderInLayerManager.CalculateOrderInLayer (pos);

        SetZOrder (index);
        SetOrderInLayer (index);
    }

    void ExecuteAction(ActionStateType type)
    {
        actionState = type;
        StartCoroutine(TruckAnimation(type));
    }

    void GainReward(OrderModel completeOrder)
    {
        UserModel user = GameController.Instance.User;
        var iconPoint = IconLauncher.Instance.WorldToUIPoint(transform);
        int money = completeOrder.mstOrder.money;
        int exp = completeOrder.mstOrder.expPoint;
        int rankPoint = completeOrder.mstOrder.rankPoint;

        // King order fever changes only rank point and order fever changes only money. Experience
        // is never adjusted.
        if (completeOrder.IsKingOrder && Evt.Instance.IsKingOrderFever)
        {
            rankPoint = Evt.Instance.GetCampaignRankPoint(rankPoint);
        }

        if (Evt.Instance.IsOrderFever)
        {
            money = Evt.Instance.GetCampaignMoney(money);
        }
            
        user.Money += money;

        IconLauncher.Instance.CreateHomingMoneyIcon(iconPoint, money);
        IngameController.Instance.IncreaseExp(exp, iconPoint, IconLauncher.IconType.Homing);
        IngameController.Instance.IncreaseRankPoint(rankPoint, iconPoint, IconLauncher.IconType.Homing);
    }

    IEnumerator TruckAnimation(ActionStateType type)
    {
        // Every state change shows half a second after it is set.
        yield return new WaitForSeconds(0.5f);

        if (type == ActionStateType.Ship)
        {
            // Ship starts the icon chain, and the State integer for Ship is set only after the
            // last icon.
            CreateFallIcon(0);
        }
        else
        {
            trunkAnimator.SetInteger("State", (int)type);
        }
    }

    /// <summary>
    /// Each icon's callback drops the next one. Example with two cargo lines: index 0, then 1, then
    /// 2 finds no entry, clears the lists and sets State from the current actionState, playing the
    /// move sound only if the truck is still shipping.
    /// </summary>
    void CreateFallIcon(int index)
    {
        if (cargoImagePaths.Count > index)
        {
            Vector3 truckPoint = IconLauncher.Instance.WorldToUIPoint(transform);
            SoundManager.Instance.PlaySound(itemSE);
            IconLauncher.Instance.CreateFallProductIcon(truckPoint, cargoItemAmounts[index], cargoImagePaths[index], () =>
            {
                CreateFallIcon(index + 1);
            });
        }
        else
        {
            cargoImagePaths.Clear();
            cargoItemAmounts.Clear();
            trunkAnimator.SetInteger("State", (int)actionState);

            if (actionState == ActionStateType.Ship)
            {
                SoundManager.Instance.PlaySound(truckMoveSE);
            }
        }
    }
}
