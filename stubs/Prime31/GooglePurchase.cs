// Stands in for the Prime31 Google In-App Billing plug-in: GooglePurchase, one bought product. The
// stand-in has no store key, so the purchase carries no signature.
using System.Collections.Generic;
using Newtonsoft.Json;

public class GooglePurchase
{
	public string productId { get; private set; }
	public string orderId { get; private set; }
	public string originalJson { get; private set; }
	public string signature { get; private set; }

	internal GooglePurchase(string productId, string orderId)
	{
		this.productId = productId;
		this.orderId = orderId;
		originalJson = JsonConvert.SerializeObject(new Dictionary<string, string> {
			{ "orderId", orderId },
			{ "productId", productId },
		});
		signature = "";
	}
}
