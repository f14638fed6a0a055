/*
 * Shows the order board: it builds one board item per configured prefab, tracks the item the
 * player selects, and turns that order into a truck shipment or a discard. Initialize(truck) must
 * run first, because it stores the truck and builds the items that send clicks back through
 * OnSelectItem. OnTruck checks stock against the selected order and then ships through
 * DecideTruck, or opens the shortage dialog, whose crystal button ships through UseDiamondTruck,
 * or shows an error dialog. Both shipping paths consume stock inside the truck's Collect callback
 * and count the achievement. They then add the model passed to the Complete or Vend callback,
 * start the truck and close.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrderBoardWindow : WindowUI
{
    [SerializeField]
    List<Prefab> OrderItemPrefabList = new List<Prefab>();

    [SerializeField] UIGrid uiGrid;
    [SerializeField] OrderBoardDetail orderDetail;
    [SerializeField] UIButton dustboxButtonObj;
    [SerializeField] UIButton truckButtonObj;
    [SerializeField] GameObject loadingIconPos;

    /// <summary>
    /// Count of leading items hidden during the tutorial; GetRange needs orderItemList to hold at
    /// least this many entries or it throws.
    /// </summary>
    int RoyalOrderRangeMax = 2;
    List<OrderBoardItem> orderItemList = new List<OrderBoardItem>();

    Truck truck;

    /// <summary>
    /// Item whose order is shown in the detail pane; null means nothing is selected, and then
    /// OnTruck and OnDustBox return at once.
    /// </summary>
    OrderBoardItem selectingItem;

    /// <summary>
    /// Created on the first tutorial selection and reused after that.
    /// </summary>
    Indicator truckButtonIndicator = null;       //OKボタンの上を指すやつ
    ConfirmDialog dustConfirmDialog = null;
    ShortageItemDialog shortageItemDialog = null;

    public void Initialize(Truck truck)
    {
        this.truck = truck;

        // Both action buttons stay disabled until OnSelectItem accepts an enabled order.
        dustboxButtonObj.isEnabled = false;
        truckButtonObj.isEnabled = false;

        GenarateOrderItems();
    }

    void GenarateOrderItems()
    {
        // Items get a depth one above the window's base depth so they draw over it.
        int depth = BaseDepth + 1;
        for (int i = 0; i < OrderItemPrefabList.Count; i++)
        {
            GameObject itemObj = Util.InstantiateTo(uiGrid.gameObject, OrderItemPrefabList[i]);
            // Names are zero-padded, so index 3 gives "OrderItem03".
            itemObj.name = "OrderItem" + string.Format("{0:00}", i);

            OrderBoardItem item = itemObj.GetComponent<OrderBoardItem>();
            // Index i pairs prefab i with the manager's order i, so the order of the prefab list
            // decides which order each slot shows.
            OrderModel order = SingletonBehaviour<OrderBoardManager>.Instance.FindOrInitializeByIndex(i);
            item.Initialize(order, depth);
            item.onSelect = OnSelectItem;
            orderItemList.Add(item);
        }
        // Reposition runs once, after every child is added, so the grid lays them all out
        // together.
        uiGrid.Reposition();

        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            // In the tutorial the first two slots have their counters stopped and are hidden.
            OrderBoardItem[] royalOrderItem = orderItemList.GetRange(0, RoyalOrderRangeMax).ToArray();

            foreach (OrderBoardItem item in royalOrderItem)
            {
                item.StopCounter();
                item.gameObject.SetActive(false);
            }
        }
    }

    public void OnTruck()
    {
        if (selectingItem == null)
        {
            return;
        }

        if (selectingItem.Order.IsEnabled)
        {
            // Kept in a local because ResetWindow below clears selectingItem before any shipping
            // or shortage callback runs.
            OrderModel order = selectingItem.Order;

            bool isCompleteAll;
            // Princess orders are checked against the costume inventory; all other orders are
            // checked against the item collection.
            if (order.IsPrincessOrder)
            {
                PrincessOrderModel princessOrder = selectingItem.Order as PrincessOrderModel;
                isCompleteAll = princessOrder.IsPossible(SingletonBehaviour<GameController>.Instance.CostumeInventory);
            }
            else
            {
                ItemCollection items = SingletonBehaviour<GameController>.Instance.Items;
                isCompleteAll = order.IsPossible(items);
            }

            if(isCompleteAll)
            {
                DecideTruck(order);
            }
            else
            {
                OpenShortageDialog(order);
            }
        }
        else
        {
            GenerateErrorDialog();
        }

        // Runs on every path past the null check, even right after a dialog opens, so the
        // selection is always cleared.
        selectingItem.SetActiveToggle(false);
        ResetWindow();
    }
    public void OnDustBox()
    {
        if (selectingItem == null)
        {
            return;
        }

        // Only one discard dialog is created; its onOK reads selectingItem when OK is pressed, not
        // when the dialog opened.
        if (dustConfirmDialog == null)
        {
            dustConfirmDialog = ConfirmDialog.Generate(
                Localization.Get("OrderBoardWindow.ThrowOrder.Message"),
                Localization.Get("OrderBoardWindow.ThrowOrder.OK"),
                Localization.Get("OrderBoardWindow.ThrowOrder.Cancel"));
            dustConfirmDialog.onOK = delegate(ConfirmDialog d)
            {
                selectingItem.ThrowDustBox();
                ResetWindow();
            };
        }
    }

    public void OnSelectItem(OrderBoardItem item)
    {
        // Resetting first clears the detail pane and buttons; a disabled order then returns below
        // with nothing selected.
        if (IsResetDetail(item))
        {
            ResetWindow();
        }

        if (!item.Order.IsEnabled)
        {
            return;
        }

        selectingItem = item;
        orderDetail.ActiveDetail(selectingItem.Order);    //orderをmodelに渡して、modelから依頼内容をViewへ流す感じ

        // The truck button is enabled only when the truck reports IsDecidable; otherwise
        // OnShipComplete can enable it later.
        if (selectingItem != null && truck.IsDecidable)
        {
            truckButtonObj.isEnabled = true;

            if (SingletonBehaviour<TutorialManager>.Instance.InTutorial &&
                truckButtonIndicator == null)
            {
                truckButtonIndicator = SingletonBehaviour<TutorialManager>.Instance.PushUIIndicator(truckButtonObj.gameObject, Indicator.Direction.Down, new Vector3(0, 40, 0));
                // Reparented under this window with depth 100 so it draws above the window's
                // content.
                Util.Reparent(gameObject, truckButtonIndicator.gameObject);
                truckButtonIndicator.BaseDepth = 100;
            }
        }
        // Discarding stays unavailable for the whole tutorial.
        if (!SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            dustboxButtonObj.isEnabled = true;
        }
    }

    /// <summary>
    /// Decides whether selecting this item should clear the current detail first. Non-princess
    /// orders never do. A princess order in Ready state always does. A failed princess order does
    /// only while a princess item is selected; for example, pressing a failed item while a princess
    /// order is open resets the pane.
    /// </summary>
    bool IsResetDetail(OrderBoardItem selectItem)
    {
        if (!selectItem.Order.IsPrincessOrder)
        {
            return false;
        }

        PrincessOrderModel order = selectItem.Order as PrincessOrderModel;
        if (order.princessOrderState == PrincessOrderModel.States.Ready)
        {
            return true;
        }
        else if (selectingItem != null && selectingItem.Order.IsPrincessOrder && order.IsFailed) // FailedButtonの押下時の依頼bodyの初期化を行う
        {
            return true;
        }

        return false;
    }

    public void OnShipComplete()
    {
        if (selectingItem != null)
        {
            truckButtonObj.isEnabled = true;
        }
    }

    /// <summary>
    /// Opens at most one shortage dialog listing what is missing, and wires its crystal button to
    /// paid shipping.
    /// </summary>
    void OpenShortageDialog(OrderModel selectOrder)
    {
        if (shortageItemDialog != null)
        {
            return;
        }

        if (selectOrder.IsPrincessOrder)
        {
            PrincessOrderModel order = selectOrder as PrincessOrderModel;
            // Missing costumes are keyed by a pair of ints with the missing amount as the value;
            // the inventory is wrapped in a new CostumeItemCollection for the check.
            Dictionary<KeyValuePair<int, int>, int> lackList = order.GetRequiredCostumeList(new CostumeItemCollection(SingletonBehaviour<GameController>.Instance.CostumeInventory));
            if (lackList.Count > 0 && shortageItemDialog == null)
            {
                shortageItemDialog = ShortageItemDialog.Generate(
                    Localization.Get("ShortageItemDialog.Notice"),
                    Localization.Get("OrderBoardWindow.ShortageItemDialog.OK"),
                    Localization.Get("OrderBoardWindow.ShortageItemDialog.Cancel"),
                    lackList, string.Empty);
            }
        }
        else
        {
            ItemCollection Items = SingletonBehaviour<GameController>.Instance.Items;
            Dictionary<ItemModel, int> lackList = selectOrder.GetRequiredItemList(Items);
            if (lackList.Count > 0)
            {
                shortageItemDialog = ShortageItemDialog.Generate(
                Localization.Get("ShortageItemDialog.Notice"),
                Localization.Get("OrderBoardWindow.ShortageItemDialog.OK"),
                Localization.Get("OrderBoardWindow.ShortageItemDialog.Cancel"),
                lackList, string.Empty);
            }
        }

        // IsEnabled is read when the crystal button is pressed, not when the dialog opened; a
        // disabled order shows the error dialog, and its OK also closes the shortage dialog.
        shortageItemDialog.onUseCrystal = delegate (System.Action<int, Vector3> applyMethod)
        {
            if (selectOrder.IsEnabled)
            {
                UseDiamondTruck(selectOrder, shortageItemDialog.NeedCrystalAmount, applyMethod);
            }
            else
            {
                ConfirmDialog errorDialog = GenerateErrorDialog();
                errorDialog.onOK = delegate (ConfirmDialog d)
                {
                    if (shortageItemDialog != null)
                    {
                        shortageItemDialog.Close();
                    }
                };
            }
        };
    }

    void DecideTruck(OrderModel order)
    {
        // The UI stays locked from here until the Complete callback unlocks it.
        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);

        //選択解除
        foreach (OrderBoardItem item in orderItemList)
        {
            // Hides every board item, not just the selected one.
            item.gameObject.SetActive(false);
        }

        // The truck is loaded with the manager's complete order for display, while the selected
        // order is the one consumed and completed.
        OrderModel showOrder = SingletonBehaviour<OrderBoardManager>.Instance.GetCompleteOrder();
        truck.Collect(showOrder, delegate ()
        {
            // BoardItemのorderが王族orのとき、ここでアイテムの消費を行う
            if (order.IsPrincessOrder)
            {
                ForwardOrderCostume(order as PrincessOrderModel);
            }
            else
            {
                ForwardOrderItem(order);
            }

            // Stock is consumed and the achievement is counted before order.Complete is called.
            SingletonBehaviour<OrderBoardManager>.Instance.ChangeOrder(order, order);
            OrderAchieve(order);

            order.Complete(delegate (OrderModel model)
                {
                    SingletonBehaviour<UIManager>.Instance.Unlock();

                    // Enjoyment carries over only when both the finished order and its replacement
                    // are princess orders.
                    if(order.IsPrincessOrder && model.IsPrincessOrder)
                    {
                        (model as PrincessOrderModel).addAndTakeOverEnjoyment(order as PrincessOrderModel);
                    }

                    // If AlreadyDestroyed() is true, the truck is not started, the new model is
                    // not added and Close is skipped.
                    if (!AlreadyDestroyed())
                    {
                        OnStartTruck(order);

                        SingletonBehaviour<OrderBoardManager>.Instance.AddOrder(model);
                        Close();
                    }
                });
        });
    }

    /// <summary>
    /// Follows the same sequence as DecideTruck, but completes through Vend, applies the crystal
    /// cost, and leaves the board items visible.
    /// </summary>
    void UseDiamondTruck(OrderModel order, int needCrystal, System.Action<int, Vector3> applyMethod)
    {
        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);

        OrderModel showOrder = SingletonBehaviour<OrderBoardManager>.Instance.GetCompleteOrder();
        truck.Collect(showOrder, delegate ()
        {
            // BoardItemのorderが王族orのとき、ここでアイテムの消費を行う
            if (order.IsPrincessOrder)
            {
                ForwardOrderCostume(order as PrincessOrderModel);
            }
            else
            {
                ForwardOrderItem(order);
            }

            SingletonBehaviour<OrderBoardManager>.Instance.ChangeOrder(order, order);
            OrderAchieve(order);

            order.Vend(delegate (OrderModel model)
            {
                SingletonBehaviour<UIManager>.Instance.Unlock();

                if (order.IsPrincessOrder && model.IsPrincessOrder)
                {
                    (model as PrincessOrderModel).addAndTakeOverEnjoyment(order as PrincessOrderModel);
                }

                if (!AlreadyDestroyed())
                {
                    // The crystal cost is applied before the truck starts, and only while the
                    // window still exists.
                    if (applyMethod != null)
                    {
                        applyMethod(needCrystal, Vector3.zero);
                    }
                    OnStartTruck(order);
                    SingletonBehaviour<OrderBoardManager>.Instance.AddOrder(model);
                    Close();
                }
            });
        });
    }

    void OnStartTruck(OrderModel order)
    {
        //ここでチュートリアルを進める処理も行う
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
            SingletonBehaviour<TutorialManager>.Instance.LockAllFieldObjectWithoutTarget(new GameObject[] { truck.gameObject });
        }

        //トラック発進!!
        truck.StartShipping(order);
    }

    /// <summary>
    /// Clears the selection, hides the detail pane and disables both buttons; only OnSelectItem
    /// enables them again.
    /// </summary>
    void ResetWindow()
    {
        selectingItem = null;
        orderDetail.DeactiveDetail();

        dustboxButtonObj.isEnabled = false;
        truckButtonObj.isEnabled = false;
    }

    /// <summary>
    /// Decreases each required item by its amount, then marks the order Complete and clears
    /// enabledAt.
    /// </summary>
    void ForwardOrderItem(OrderModel order)
    {
        foreach (MstOrderItem entity in order.mstOrder.requiredItems)
        {
            ItemModel mstItem = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(entity.mstItemId);
            mstItem.DecreaseAmount(entity.amount);
        }

        order.state = OrderModel.State.Complete;
        order.enabledAt = null;
    }

    /// <summary>
    /// Removes each product's costume by costume id, colour id and amount; this method leaves the
    /// order's state unchanged.
    /// </summary>
    void ForwardOrderCostume(PrincessOrderModel order)
    {
        CostumeCollection costumes = SingletonBehaviour<GameController>.Instance.CostumeInventory;
        for (int i = 0; i < order.products.Count; i++)
            costumes.Remove(order.products[i].mstCostume.id, order.products[i].mstCostumeColorId, order.products[i].amount);
    }

    ConfirmDialog GenerateErrorDialog()
    {
        ConfirmDialog dialog = ConfirmDialog.Generate(
            Localization.Get("OrderBoardWindow.NotEnabled.Message"),
            Localization.Get("OrderBoardWindow.NotEnabled.OK"));
        return dialog;
    }

    /// <summary>
    /// Stops every item's counter before the base close runs.
    /// </summary>
    public override void Close(bool animation)
    {
        foreach (OrderBoardItem item in orderItemList)
        {
            item.StopCounter();
        }
        base.Close(animation);
    }

    protected override void OnAppear()
    {
        //Closeしてからもう一度呼ぶとき、paramsがいらないので、Initializeから分離している
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            // In the tutorial this points at the third item, so orderItemList needs at least three
            // entries at this point.
            SingletonBehaviour<TutorialManager>.Instance.PushUIIndicator(orderItemList[2].gameObject, Indicator.Direction.Up, new Vector3(0, -40, 0));
        }
        base.OnAppear();
    }

    protected override void WillDisappear()
    {
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            SingletonBehaviour<TutorialManager>.Instance.PopUIIndicatorTo(2);
        }
        base.WillDisappear();
    }

    void OrderAchieve(OrderModel order)
    {
        // King orders are checked first, so an order flagged as both king and princess counts as a
        // king order; each completion adds 1.
        if (order.IsKingOrder)
        {
            IngameController.Instance.Achieve(MstAchievement.Category.CompleteKingOrder, 1);
        }
        else if (order.IsPrincessOrder)
        {
            IngameController.Instance.Achieve(MstAchievement.Category.CompletePrincessOrder, 1);
        }
        else
        {
            IngameController.Instance.Achieve(MstAchievement.Category.CompleteOrder, 1);
        }
    }
}
