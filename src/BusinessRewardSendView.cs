/*
 * Builds the list of starting rewards for the business event and pays out one reward when its
 * row's receive button is pressed. InitializeView writes the started-count total into a label and
 * then has GenerateItems rebuild the grid from the event's reward list, one row per Starting
 * reward. OnReceiveButton locks the UI and asks BusinessRewardModel to receive the row's reward.
 * In the reply it grants the first reward kind that has a value, launches a homing icon, marks the
 * row received and unlocks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BusinessRewardSendView : BaseUI
{
    /// <summary>
    /// Matched as a substring anywhere in an item's type, to choose the apparel icon over the
    /// product icon.
    /// </summary>
    private const string TypeCostumePattern = "CostumePattern";
    /// <summary>
    /// Fixed depth that HomingEffectSet gives every homing icon's facility panel.
    /// </summary>
    private const int FacilityReapUIPanelDepth = 580;

    [SerializeField]
    private Prefab itemPrefab;
    [SerializeField]
    private UIScrollView scrollView;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private UILabel send;
    [SerializeField]
    private string sendUnit;

    /// <summary>
    /// Rows whose running index reaches this value are also collected into preLoadList; with 8
    /// Starting rewards, rows 6 and 7 are collected.
    /// </summary>
    private const int OneTimeDisplayList = 6;

    public UIScrollView ScrollView
    {
        get { return scrollView; }
    }

    /// <summary>
    /// Both steps read the same sumStartedCount, so the label and the completion marks come from
    /// one value.
    /// </summary>
    public void InitializeView(EvtBusiness evt, List<int> itemIndex, BusinessRewardModel.CurrentState currentState)
    {
        setDailyShipment(currentState.sumStartedCount);
        GenerateItems(evt, itemIndex, currentState.sumStartedCount);
    }

    private void GenerateItems(EvtBusiness evt, List<int> itemIndex, int shippingCount)
    {
        // Clearing first lets the list be rebuilt without stacking a second copy of every row.
        Util.DeleteAllChildren(grid.transform);

        var preLoadList = new List<GameObject>();

        // index advances only for Starting rewards, so row names and the preload threshold ignore
        // every other category.
        var index = 0;
        foreach (var e in evt.evtBusinessRewards)
        {
            // Example: with startCount 10, a count of 10 or more completes the row and 9 does not.
            var isComplete = e.category == EvtBusinessReward.Category.Starting && shippingCount >= e.startCount;
            // A row counts as received when its reward id is anywhere in the received-id list,
            // whatever the list's order.
            var isReceive = itemIndex.IndexOf(e.id) != -1;

            if (e.category == EvtBusinessReward.Category.Starting)
            {
                var item = InstantiateItem(e, index, isComplete, isReceive);
                if (index >= OneTimeDisplayList)
                {
                    preLoadList.Add(item);
                }
                index++;
            }
        }
        grid.Reposition();

        // The top pivot and the position reset start the rebuilt list at its first row.
        scrollView.contentPivot = UIWidget.Pivot.Top;
        scrollView.ResetPosition();
    }

    private GameObject InstantiateItem(EvtBusinessReward ebr, int index, bool isComplete, bool isReceive)
    {
        var item = Util.InstantiateTo(grid.gameObject, itemPrefab);
        // Zero-padded to three digits, so index 7 becomes item007 and names sort in index order.
        item.name = string.Format("item{0:000}", index);
        var send = item.GetComponent<BusinessRewardSendItem>();
        send.Initialize(ebr, isReceive); // ここで画像のセットまできっちりやっておかないとScrollView内でおかしなことになる
        send.CheckComplete(isComplete);
        return item;
    }

    private void setDailyShipment(int dailyShipCount)
    {
        send.text = dailyShipCount.ToString() + sendUnit;
    }

    public void OnReceiveButton(BusinessRewardSendItem listItem)
    {
        // pos is never changed, so every homing icon is created at the origin.
        HomingIcon icon = null;
        var pos = Vector3.zero;

        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
        BusinessRewardModel.Receive(listItem.EvtId, model =>
            {
                // The reward is found again by the id in the reply, searched in the current
                // event's reward list.
                var get = Evt.Instance.evtBusiness.evtBusinessRewards.Find(item => item.id == model.evtBusinessRewardId);

                // Kinds are tested in this order and only the first with a value is granted. If
                // none has a value, nothing is granted and the row stays unreceived, but the UI is
                // still unlocked.
                if (get.mstDecorationFacilityId.HasValue)
                {
                    foreach (var decorationModel in model.decorationFacilities)
                    {
                        SingletonBehaviour<FacilityManager>.Instance.AddPresentDecoration(decorationModel);
                    }
                    // The shop entry found by facility id supplies the icon image, is recorded in
                    // ShopStorage, and the shop menu is then refreshed.
                    var mstShop = MstShop.FindByFacilityID(get.mstDecorationFacilityId.Value);
                    icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingDecorationIcon(pos, mstShop.imagePath, get.amount.GetValueOrDefault());
                    HomingEffectSet(icon);

                    ShopStorage.Record(mstShop);
                    IngameController.Instance.IngameUIRoot.Shop.UpdateMenuItem();
                    listItem.IsReceive = true;
                    listItem.CheckComplete();
                }
                else if (get.mstItemId.HasValue)
                {
                    var mstItem = MstItem.FindByID(get.mstItemId.Value);
                    var isCostumePattern = mstItem.type.IndexOf(TypeCostumePattern) > -1;
                    if (isCostumePattern)
                    {
                        icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingApparelIcon(pos, MstItem.FindByID(get.mstItemId.Value), get.amount.GetValueOrDefault());
                    }
                    else
                    {
                        icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingProductIcon(pos, MstItem.FindByID(get.mstItemId.Value), get.amount.GetValueOrDefault());
                    }
                    // A missing amount is granted as 0 through GetValueOrDefault.
                    SingletonBehaviour<GameController>.Instance.Items.ObtainItem(get.mstItemId.Value, get.amount.GetValueOrDefault());
                    HomingEffectSet(icon);
                    listItem.IsReceive = true;
                    listItem.CheckComplete();
                }
                else if (get.money.HasValue)
                {
                    SingletonBehaviour<GameController>.Instance.User.Money += get.money.Value;
                    icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(pos, get.money.Value);
                    HomingEffectSet(icon);
                    listItem.IsReceive = true;
                    listItem.CheckComplete();
                }
                else if (get.crystal.HasValue)
                {
                    SingletonBehaviour<GameController>.Instance.User.Crystal += get.crystal.Value;
                    icon = SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIcon(pos, get.crystal.Value);
                    HomingEffectSet(icon);
                    listItem.IsReceive = true;
                    listItem.CheckComplete();
                }

                SingletonBehaviour<UIManager>.Instance.Unlock();
            });
    }

    private void HomingEffectSet(HomingIcon icon)
    {
        // The icon gets a fixed panel depth, then the shared UIEffFollow prefab is instantiated as
        // its child.
        icon.FacilityPanel.depth = FacilityReapUIPanelDepth;
        Util.InstantiateTo(icon.gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("UIEffFollow"));
    }
}
