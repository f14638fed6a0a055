/*
 * Models an order slot and the server calls that act on it under /api/orders. Load fetches both
 * regular and princess orders and emits them as one array, first asking the server to create a
 * princess order when the rank allows it and none is open. The instance calls each target this
 * order's entry point and wrap optional callbacks in null checks. PrincessOrderModel overrides
 * state, enablement, completion and vending, and IsPrincessOrder is decided by that subtype.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class OrderModel : BaseModel
{
    public enum State
    {
        Incomplete = 0,
        Complete = 1,
    }

    public struct Orders
    {
        public List<OrderModel> orders;
        public List<PrincessOrderModel> princessOrders;
    }

    public State state;
    public int number;
    public GameTime createdAt;
    public GameTime? enabledAt;
    public MstOrder mstOrder;

    private static readonly string ResourcePath = "/api/orders";

    public static readonly int effectiveTime = 4;
    public static readonly int rankLockOrderNumberMin = 2;
    public static readonly int lockOrderNumberMin = 9;
    /// <summary>
    /// Has no initializer, so it holds 0, and a regular order numbered 0 counts as the king order.
    /// </summary>
    public static readonly int kingOrderNumber;

    public int reNumber
    {
        get
        {
            if (IsPrincessOrder) return PrincessOrderModel.orderNumber;
            if (IsKingOrder) return kingOrderNumber;

            // Example: number 3 gives 4, number 9 gives 9, and a princess order always gives 1.
            if (this.number < lockOrderNumberMin)
            {
                return number + 1;
            }
            else
            {
                return number;
            }
        }
    }

    public virtual bool IsEnabled
    {
        // Needs enabledAt to be set and strictly in the past; a null enabledAt gives false.
        get { return this.enabledAt != null && this.enabledAt < GameTime.Now; }
    }

    public bool IsPossible(ItemCollection items)
    {
        // An order that is missing from the master data is never possible.
        if (this.IsDisAppeared) return false;
        for (var i = 0; i < this.mstOrder.requiredItems.Length; i++)
        {
            var requiredItem = this.mstOrder.requiredItems[i];
            var dst = items.FindByMstID(requiredItem.mstItemId);
            // Each required item must be held in at least the required amount. One shortfall fails
            // the whole order.
            if (dst.amount < requiredItem.amount) return false;
        }
        return true;
    }

    public Dictionary<ItemModel, int> GetRequiredItemList(ItemCollection items)
    {
        var requiredItems = this.mstOrder.requiredItems;
        Dictionary<ItemModel, int> dictionaly = new Dictionary<ItemModel, int>();
        for (var i = 0; i < requiredItems.Length; i++)
        {
            var dst = items.FindByMstID(requiredItems[i].mstItemId);
            // The value stored is the full required amount, not the shortfall. Example: required 5
            // and held 3 gives an entry of 5. If two requirements resolve to the same ItemModel,
            // Add throws.
            if (dst.amount < requiredItems[i].amount)
            {
                dictionaly.Add(dst, requiredItems[i].amount);
            }
        }
        return dictionaly;
    }

    public bool IsKingOrder
    {
        get { return !IsPrincessOrder && number == kingOrderNumber; }
    }

    public bool IsPrincessOrder
    {
        get { return this is PrincessOrderModel; }
    }

    // 出現条件(アジトのランクとかもろもろ)を満たしていないのでマスタに入っていない注文
    public bool IsDisAppeared
    {
        get { return this.mstOrder == null; }
    }

    public virtual bool IsComplete
    {
        get { return this.state == State.Complete; }
    }

    public static UniRx.IObservable<OrderModel[]> Load(UserModel user)
    {
        // Emits one array and completes. Returning Disposable.Empty means unsubscribing does not
        // stop the request.
        return Observable.Create<OrderModel[]>(observer =>
        {
            Index(orders =>
            {
                List<OrderModel> orderList = new List<OrderModel>(orders.orders);

                if (user.RankLevel >= PrincessOrderModel.activateRankLevel)
                {
                    // True also when the list is empty. The new princess order is appended after
                    // the existing ones, and emission waits for the Create response.
                    if (orders.princessOrders.FindAll(p => !p.IsComplete).Count == 0)
                    {
                        orderList.AddRange(orders.princessOrders.ToArray());
                        PrincessOrderModel.Create(princessOrder =>
                        {
                            orderList.Add(princessOrder);
                            observer.OnNext(orderList.ToArray());
                            observer.OnCompleted();
                        });
                        return;
                    }
                }

                orderList.AddRange(orders.princessOrders.ToArray());
                observer.OnNext(orderList.ToArray());
                observer.OnCompleted();
            });

            return Disposable.Empty;
        });
    }

    public static void Index(Action<Orders> onSuccess)
    {
        // No null check here, so Index callers must pass a callback.
        Action<Orders> onSuccess1 = orders => { onSuccess(orders); };

        Net.HTTP.GetAndParse(
            OrderModel.ResourcePath,
            null,
            onSuccess1);
    }

    public static void Receive(
        Action onSuccess = null,
        Action onError = null)
    {
        // The Receive call targets the collection path, not a single order.
        Action<ZaldeTia.HTTP> onSuccess1 = http => { if (onSuccess != null) onSuccess(); };

        Net.HTTP.Patch(
            OrderModel.ResourcePath + "/receive",
            null,
            onSuccess1,
            null,
            http => { if (onError != null) onError(); return true; });
    }

    public virtual void Complete(
        Action<OrderModel> onSuccess = null,
        Action onError = null)
    {
        Action<OrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess(model); };

        Net.HTTP.PatchAndParse<OrderModel>(
            this.EntryPoint(OrderModel.ResourcePath, "complete"),
            null,
            onSuccess1,
            null,
            http => { if (onError != null) onError(); return true; });
    }

    public void Delete(
        Action<OrderModel> onSuccess = null,
        Action onError = null)
    {
        Action<OrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess(model); };

        Net.HTTP.DeleteAndParse<OrderModel>(
            this.EntryPoint(OrderModel.ResourcePath, string.Empty),
            null,
            onSuccess1,
            null,
            http => { if (onError != null) onError(); return true; });
    }

    public void Reduce(Action<OrderModel> onSuccess = null)
    {
        Action<OrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess(model); };

        Net.HTTP.PostAndParse<OrderModel>(
            this.EntryPoint(OrderModel.ResourcePath, "reduce"),
            null,
            onSuccess1,
            null,
            null);
    }

    public virtual void Vend(Action<OrderModel> onSuccess = null)
    {
        Action<OrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess(model); };

        Net.HTTP.PostAndParse<OrderModel>(
            this.EntryPoint(OrderModel.ResourcePath, "vend"),
            null,
            onSuccess1
            );
    }

    public static void Expand(int number, Action<OrderModel> onSuccess = null)
    {
        WWWForm form = new WWWForm();
        // The slot number travels as a form field of the PATCH request.
        form.AddField("number", number);

        Action<OrderModel> onSuccess1 = model => { if (onSuccess != null) onSuccess(model); };

        Net.HTTP.PatchAndParse<OrderModel>(
            OrderModel.ResourcePath + "/expand",
            form,
            onSuccess1
        );
    }
}
