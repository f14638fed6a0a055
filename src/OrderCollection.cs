/*
 * Keeps the user's orders in a list and maps each of a fixed number of slots to an order, creating
 * empty placeholders for unused slots.
 */
using System.Collections.Generic;

public class OrderCollection : List<OrderModel>
{
	private readonly int orderCountMax = 12;

	public OrderCollection() :
		base()
	{
	}

	public OrderCollection(IEnumerable<OrderModel> models) :
		base(models)
	{
	}

	public OrderModel GetKingOrder()
	{
		return Find(m => m.IsKingOrder && !m.IsComplete);
	}

	public PrincessOrderModel GetPrincessOrder()
	{
		OrderModel order = Find(m => m.IsPrincessOrder && !m.IsComplete);
		// The as cast gives null if the found order is not a PrincessOrderModel.
		return order == null ? null : order as PrincessOrderModel;
	}

	public void AddEmptyOrders()
	{
		for (int i = 0; i < orderCountMax; i++)
		{
			OrderModel order = FindOrInitializeByIndex(i);
			// Only newly created placeholders are appended; orders that were found are already in
			// the list.
			if (order.IsNew()) Add(order);
		}
	}

	public OrderModel FindOrInitializeByIndex(int index)
	{
		int num = index;

		OrderModel order;
		if (index == OrderModel.kingOrderNumber)
			order = GetKingOrder();
		else if (index == PrincessOrderModel.orderNumber)
			order = GetPrincessOrder();
		else if (index < OrderModel.lockOrderNumberMin)
		{
			// Slots below lockOrderNumberMin use number index-1, so slot 3 reaching this branch
			// looks for order number 2.
			num = index - 1;
			order = Find(m => m.number == num && !m.IsComplete);
		}
		else
		{
			order = Find(m => m.number == num && !m.IsComplete);
		}

		if (order == null)
		{
			if (index == PrincessOrderModel.orderNumber)
				order = new PrincessOrderModel();
			else
			{
				order = new OrderModel();
				order.number = num;
			}
		}

		return order;
	}

	public OrderModel GetCompleteOrder()
	{
		return Find(m => m.IsComplete);
	}

	public new void Remove(OrderModel model)
	{
		if (model == null) return;
		// Princess and normal orders are matched separately, so equal ids of different kinds do
		// not remove each other.
		RemoveAll(m => model.IsPrincessOrder ? m.IsPrincessOrder && m.id == model.id : !m.IsPrincessOrder && m.id == model.id);
	}
}
