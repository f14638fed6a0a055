/*
 * Holds the shopping cart rental spans as one master record, read through static properties from
 * Mst.Instance.mstShoppingCart. It also holds priced Setting rows, which FindByID looks up by id.
 */
using System;

public class MstShoppingCart
{
	public int firstFreeRentalSpan;
	
	public int freeRentalSpan;
	
	public int returningSpan;
	
	public int freeRentalRecoverSpan;
	
	public Setting[] setting;


	public static int FirstFreeRentalSpan
	{
		get { return Mst.Instance.mstShoppingCart.firstFreeRentalSpan; }
	}


	public static int ReturningSpan
	{
		get { return Mst.Instance.mstShoppingCart.returningSpan; }
	}

	public static int FreeRentalSpan
	{
		get { return Mst.Instance.mstShoppingCart.freeRentalSpan; }
	}

	public static int FreeRentalRecoverSpan
	{
		get { return Mst.Instance.mstShoppingCart.freeRentalRecoverSpan; }
	}


	public class Setting
	{
		public int id;
		
		public int price;
		
		public int extendPrice;
		
		public int span;
	}


	/// <summary>
	/// Returns null when no setting has the id.
	/// </summary>
	public static Setting FindByID(int id)
	{
		return Array.Find(Mst.Instance.mstShoppingCart.setting, m => m.id == id);
	}
}
