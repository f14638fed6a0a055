// Stands in for the Adjust SDK: com.adjust.sdk.AdjustEvent, one tracked event with its optional revenue.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		internal readonly string EventToken;
		internal double Revenue;
		internal string Currency;

		public AdjustEvent(string eventToken)
		{
			EventToken = eventToken;
		}

		public void setRevenue(double amount, string currency)
		{
			Revenue = amount;
			Currency = currency;
		}
	}
}
