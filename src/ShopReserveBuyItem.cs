/// <summary>
/// A purchase put on hold while the player charges money: the item chosen in the shop and the
/// facility already placed for it. Giving up the charge removes the placed facility.
/// </summary>
public class ShopReserveBuyItem
{
	private readonly MstShop mstShop;

	private readonly FacilityBase reserveObj;

	public ShopReserveBuyItem(MstShop mstShop, FacilityBase reserveObj)
	{
		this.mstShop = mstShop;
		this.reserveObj = reserveObj;
	}

	public MstShop MstShop
	{
		get { return mstShop; }
	}

	/// <summary>
	/// The placed facility waiting for the purchase.
	/// </summary>
	public FacilityBase ReserveObj
	{
		get { return reserveObj; }
	}
}
