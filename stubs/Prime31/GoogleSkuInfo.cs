// Stands in for the Prime31 Google In-App Billing plug-in: GoogleSkuInfo, a product as the store lists it.
// With no store, a product is named by its id and has no description or price.
public class GoogleSkuInfo
{
	public string productId { get; private set; }
	public string title { get; private set; }
	public string description { get; private set; }
	public string price { get; private set; }

	internal GoogleSkuInfo(string productId)
	{
		this.productId = productId;
		title = productId;
		description = "";
		price = "";
	}
}
