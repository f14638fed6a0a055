/// <summary>
/// One way to rent a shopping cart: how long it lasts and what it costs. The free course has no
/// setting of its own and costs nothing.
/// </summary>
public class RentalCartCourse
{
	/// <summary>
	/// Id of the MstShoppingCart setting, or 0 for the free course.
	/// </summary>
	public int mstShoppingCartSettingId;

	private int span;

	private int price;

	private bool isFree;

	/// <summary>
	/// Rental time in seconds.
	/// </summary>
	public int Span
	{
		get
		{
			return span;
		}
	}

	/// <summary>
	/// Price in crystals.
	/// </summary>
	public int Price
	{
		get
		{
			return price;
		}
	}

	public bool IsFree
	{
		get
		{
			return isFree;
		}
	}

	public RentalCartCourse(MstShoppingCart.Setting setting)
	{
		mstShoppingCartSettingId = setting.id;
		span = setting.span;
		price = setting.price;
		isFree = false;
	}

	/// <summary>
	/// The free rental of the first cart. Its very first rental lasts longer than the later ones.
	/// </summary>
	public static RentalCartCourse Free(ShoppingCartModel cart)
	{
		RentalCartCourse course = new RentalCartCourse();
		course.span = cart.IsRentableFreeFirst ? MstShoppingCart.FirstFreeRentalSpan : MstShoppingCart.FreeRentalSpan;
		course.isFree = true;
		return course;
	}

	private RentalCartCourse()
	{
	}
}
