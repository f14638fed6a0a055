/*
 * Represents a product that a neighbor holds in the shopping cart, resolved against master data on
 * demand. mstProductId selects an MstProduct, which is cached after its first lookup. A non-null
 * mstCostumeColorId marks a costume named through MstCostume, and otherwise the name comes from
 * the item the product points to.
 */
using ZaldeTia;

public class ShoppingCartNeighborModel : BaseModel
{
	public int? mstProductId;

	public int? mstCostumeColorId;
	
	public int amount;
	
	public GameTime returnAt;
	
	public NeighborVisitHistoryModel.User user;

	public AvatarModel avatar;

	public bool Purchased { get; set; }

	public bool IsCostumeType { get { return mstCostumeColorId != null; } }
	
	private MstProduct mstProduct;

	private MstCostume mstcostume;

	/// <summary>
	/// Multiplies the unit cart price by amount, for example 50 × 3 = 150. mstProductId must be
	/// set.
	/// </summary>
	public int Price { get { return MstProduct.shoppingCartMoney * amount; } }

	public string ProductName { 
		get {
			if (IsCostumeType) {
				return MstCostume.name;
			} else {
				var mstItem = MstItem.FindByID((int)MstProduct.productId);
				
				return mstItem.name;
			}
		}
	}

	private MstProduct MstProduct {
		get {
			if (mstProduct == null) {
				mstProduct = MstProduct.FindById((int)mstProductId);
			}
			return mstProduct;
		}
	}


	public ItemModel GetProduct(ItemCollection items)
	{
		// Returns null for costumes or when there is no product id, so a costume's id is never
		// looked up among items.
		if (mstProductId == null || IsCostumeType) {
			return null;
		}
		
		return items.FindByMstID(MstProduct.productId);
	}


	public MstCostume MstCostume {
		get {
			if (!IsCostumeType) {
				return null;
			}

			if (mstcostume == null) {
				mstcostume = MstCostume.FindByID(MstProduct.productId);
			}
			return mstcostume;
		}
	}
}
