// Stands in for MiniJSON: the namespace MiniJSON and its Json class. Files of src/ import the namespace
// (InAppPurchase.cs, InAppProduct.cs, BusinessRequestModel.cs, BringFriend*.cs) but call none of its
// members, so the class has none.
namespace MiniJSON
{
	public static class Json
	{
	}
}
